/*
 * Handler signature carrying only a client ID and a terminal ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetAccessLogEventHandler(int ClientID, int TerminalID);
}
