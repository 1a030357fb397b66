/*
 * Handler signature taking client and terminal IDs plus a byte-sized siren count.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler(int ClientID, int TerminalID, byte cntSiren);
}
