/*
 * Handler signature with three byte values, an integer size, and the minutiae as both a
 * VARIANT-marshalled object and a BSTR string.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler(int ClientID, int TerminalID, byte minType, byte minCount, byte matching, int minSize, [MarshalAs(UnmanagedType.Struct)] object binMin, [MarshalAs(UnmanagedType.BStr)] string strMin);
}
