/*
 * Handler signature taking client and terminal IDs plus an integer lock index.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler(int ClientID, int TerminalID, int LockIndex);
}
