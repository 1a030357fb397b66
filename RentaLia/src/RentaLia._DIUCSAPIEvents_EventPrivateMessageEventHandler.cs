/*
 * Handler signature taking a terminal ID and an integer parameter named Reserved.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventPrivateMessageEventHandler(int TerminalID, int Reserved);
}
