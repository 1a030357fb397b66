/*
 * Handler signature with a current index, a total number and a VARIANT-marshalled face object.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventRegistFaceEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [MarshalAs(UnmanagedType.Struct)] object FaceInfo);
}
