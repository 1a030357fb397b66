/*
 * Handler signature adding an integer DataType to the client and terminal IDs.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventSetAccessControlDataEventHandler(int ClientID, int TerminalID, int DataType);
}
