/*
 * Handler signature with client and terminal IDs and no payload parameters.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetTerminalOptionEventHandler(int ClientID, int TerminalID);
}
