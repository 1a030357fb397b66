/*
 * Handler signature with just client and terminal IDs and no payload parameters.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetUserDataEventHandler(int ClientID, int TerminalID);
}
