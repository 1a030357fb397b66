/*
 * Handler signature taking a client ID, a terminal ID and a version string marshalled as a COM
 * BSTR; ComVisible(false) keeps the delegate out of COM type exports.
 */
namespace RentaLia
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventFirmwareVersionEventHandler(int ClientID, int TerminalID, [MarshalAs(UnmanagedType.BStr)] string Version);
}
