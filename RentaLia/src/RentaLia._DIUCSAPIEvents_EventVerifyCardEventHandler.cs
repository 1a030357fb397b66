/*
 * Handler signature with no client ID, taking an auth mode, an antipassback level and the card
 * text as a BSTR.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventVerifyCardEventHandler(int TerminalID, int AuthMode, int AntipassbackLevel, [MarshalAs(UnmanagedType.BStr)] string TextRFID);
}
