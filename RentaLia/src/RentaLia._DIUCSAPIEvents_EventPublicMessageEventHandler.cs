/*
 * Handler signature with client and terminal IDs and no further data.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventPublicMessageEventHandler(int ClientID, int TerminalID);
}
