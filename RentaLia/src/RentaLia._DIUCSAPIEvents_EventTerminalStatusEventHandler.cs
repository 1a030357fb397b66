/*
 * Handler signature with integer terminal, door and cover status codes for a client and terminal.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventTerminalStatusEventHandler(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus);
}
