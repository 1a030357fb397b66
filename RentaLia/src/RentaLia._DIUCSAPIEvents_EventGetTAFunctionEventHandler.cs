/*
 * Handler signature taking client and terminal IDs plus an integer TAMode value.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetTAFunctionEventHandler(int ClientID, int TerminalID, int TAMode);
}
