/*
 * Handler signature with a user ID, auth mode, security and antipassback levels, and finger data
 * as a VARIANT-marshalled object.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [MarshalAs(UnmanagedType.Struct)] object FingerData);
}
