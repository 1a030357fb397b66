/*
 * Handler signature whose only argument is the terminal ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler(int TerminalID);
}
