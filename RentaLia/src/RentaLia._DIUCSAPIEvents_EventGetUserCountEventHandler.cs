/*
 * Handler signature reporting separate admin and user counts for a client and terminal.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetUserCountEventHandler(int ClientID, int TerminalID, int AdminCount, int UserCount);
}
