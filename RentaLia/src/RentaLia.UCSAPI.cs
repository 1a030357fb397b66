namespace RentaLia
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface: IUCSAPI with the events of the default source interface; it names
    /// UCSAPIClass as the class that creates the server.
    /// </summary>
    [ComImport]
    [Guid("5E7EBFE8-AB6B-4D16-BDDC-DEC628F508AF")]
    [CoClass(typeof(UCSAPIClass))]
    public interface UCSAPI : IUCSAPI, _DIUCSAPIEvents_Event
    {
    }

    /// <summary>
    /// Result code and data objects of the server. No type library is at hand, so these carry no
    /// DispIds. The data objects come back as IDispatch and are cast to IServerUserData,
    /// ITerminalUserData and IAccessLogData.
    /// </summary>
    public partial class UCSAPIClass
    {
        public virtual extern int ErrorCode { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] get; }

        public virtual extern object ServerUserData { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        public virtual extern object TerminalUserData { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        public virtual extern object AccessLogData { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    /// <summary>
    /// User built on the server side and sent with AddUserToTerminal; InitUserData clears the
    /// previous one. Its IID is not known here, so it is declared without ComImport and DispIds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IServerUserData
    {
        int ErrorCode { get; }

        int UserID { get; set; }

        string UniqueID { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

        string UserName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

        int IsAdmin { get; set; }

        int IsIdentify { get; set; }

        int IsFace1toN { get; set; }

        int AuthType { get; set; }

        string Password { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }

        int IsCheckSimilarFinger { get; set; }

        void InitUserData();

        void SetAuthType(int IsAndOperation, int IsFinger, int Option3, int IsPassword, int IsCard, int Option6);

        /// <summary>
        /// Initialize is 1 for the first card of the user and 0 for the ones added after it.
        /// </summary>
        void SetCardData(int Initialize, [MarshalAs(UnmanagedType.BStr)] string CardNumber);

        /// <summary>
        /// Initialize is 1 for the first finger of the user and 0 for the ones added after it; the
        /// two samples go as VARIANTs.
        /// </summary>
        void SetFPSampleData(int Initialize, int Option, int SampleDataLength, [MarshalAs(UnmanagedType.Struct)] object SampleData1, [MarshalAs(UnmanagedType.Struct)] object SampleData2);

        /// <summary>
        /// The answer comes back through EventAddUser.
        /// </summary>
        void AddUserToTerminal(int ClientID, int TerminalID, int Option);
    }

    /// <summary>
    /// Access log record that the server holds while EventGetAccessLog or EventRealTimeAccessLog is
    /// raised. Its IID is not known here, so it is declared without ComImport and DispIds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAccessLogData
    {
        int UserID { get; }

        string DateTime { [return: MarshalAs(UnmanagedType.BStr)] get; }

        int AuthMode { get; }

        int AuthType { get; }

        int IsAuthorized { get; }

        int AuthResult { get; }

        int CurrentIndex { get; }

        int TotalNumber { get; }

        /// <summary>
        /// The count comes back through EventGetAccessLogCount.
        /// </summary>
        void GetAccessLogCountFromTerminal(int ClientID, int TerminalID, int Option);

        /// <summary>
        /// Each record comes back through EventGetAccessLog.
        /// </summary>
        void GetAccessLogFromTerminal(int ClientID, int TerminalID, int Option);
    }
}
