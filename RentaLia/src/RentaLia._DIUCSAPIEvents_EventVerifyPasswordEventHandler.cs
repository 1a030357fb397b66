/*
 * Handler signature with a user ID, auth mode, antipassback level and a BSTR password, and no
 * client ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventVerifyPasswordEventHandler(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [MarshalAs(UnmanagedType.BStr)] string Password);
}
