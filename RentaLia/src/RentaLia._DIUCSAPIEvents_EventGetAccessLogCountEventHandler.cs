/*
 * Handler signature taking a client ID, a terminal ID and an integer log count.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetAccessLogCountEventHandler(int ClientID, int TerminalID, int LogCount);
}
