/*
 * Handler signature passing only the terminal ID, with no client ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler(int TerminalID);
}
