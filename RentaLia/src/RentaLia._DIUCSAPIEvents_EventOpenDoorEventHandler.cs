/*
 * Handler signature taking a client ID and a terminal ID, nothing else.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventOpenDoorEventHandler(int ClientID, int TerminalID);
}
