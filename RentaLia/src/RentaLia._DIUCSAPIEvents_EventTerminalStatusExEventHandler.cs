/*
 * Repeats the terminal, door and cover status parameters, then adds lock and open status and three
 * reserved integers, ten parameters in all.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventTerminalStatusExEventHandler(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3);
}
