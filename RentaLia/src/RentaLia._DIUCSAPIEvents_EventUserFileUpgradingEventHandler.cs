/*
 * Handler signature with a current index and a total number beside client and terminal IDs.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventUserFileUpgradingEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
}
