/*
 * Handler signature delivering three BSTR-marshalled strings (proxy address, logon ID, logon
 * password) together with client and terminal IDs.
 */
namespace RentaLia
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public delegate void _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler(int ClientID, int TerminalID, [MarshalAs(UnmanagedType.BStr)] string ProxyAddr, [MarshalAs(UnmanagedType.BStr)] string LogonID, [MarshalAs(UnmanagedType.BStr)] string LogonPwd);
}
