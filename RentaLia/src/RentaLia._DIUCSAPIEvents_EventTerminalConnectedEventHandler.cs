/*
 * Handler signature taking a terminal ID and its IP address as a BSTR string.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventTerminalConnectedEventHandler(int TerminalID, [MarshalAs(UnmanagedType.BStr)] string TerminalIP);
}
