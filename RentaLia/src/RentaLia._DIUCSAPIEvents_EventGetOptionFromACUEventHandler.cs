/*
 * Handler signature passing an option length, then the option as a VARIANT-marshalled object and
 * as a BSTR string.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetOptionFromACUEventHandler(int ClientID, int TerminalID, int lenOption, [MarshalAs(UnmanagedType.Struct)] object binOption, [MarshalAs(UnmanagedType.BStr)] string strOption);
}
