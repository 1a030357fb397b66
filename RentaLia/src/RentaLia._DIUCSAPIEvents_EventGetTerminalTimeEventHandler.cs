/*
 * Handler signature carrying a terminal ID alone, with no client ID.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetTerminalTimeEventHandler(int TerminalID);
}
