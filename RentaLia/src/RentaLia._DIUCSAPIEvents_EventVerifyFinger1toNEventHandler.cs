/*
 * Handler signature matching the one-to-one finger variant except that an input ID length takes
 * the place of the user ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [MarshalAs(UnmanagedType.Struct)] object FingerData);
}
