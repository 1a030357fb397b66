/*
 * Handler signature taking only a client ID and a terminal ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetUserInfoListEventHandler(int ClientID, int TerminalID);
}
