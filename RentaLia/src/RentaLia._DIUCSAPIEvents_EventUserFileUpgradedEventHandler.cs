/*
 * Handler signature with client and terminal IDs and no payload parameters.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventUserFileUpgradedEventHandler(int ClientID, int TerminalID);
}
