/*
 * Handler signature carrying integer lock status and lock type with client and terminal IDs.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventTerminalControlEventHandler(int ClientID, int TerminalID, int LockStatus, int lockType);
}
