/*
 * Declares a managed wrapper for a COM component. UCSAPIClass sends each call to the underlying
 * COM object by dispatch ID. _DIUCSAPIEvents lists the IDispatch callbacks that object can fire
 * back. The delegates give handlers for some of those callbacks the matching signatures. Nearly
 * every command returns void, and the event interface declares events keyed by the same ClientID
 * and TerminalID pair that carry counts, versions, status and progress. Strings cross as BSTRs,
 * and binary payloads cross as VARIANTs unwrapped into object.
 */
namespace RentaLia
{


    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.ComSourceInterfaces("RentaLia._DIUCSAPIEvents\0RentaLia.IUCSAPIEvents\0\0")]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("77896119-EEE5-4C4B-A280-E39406E3A8A9")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public partial class UCSAPIClass : global::RentaLia.IUCSAPI, RentaLia.UCSAPI, RentaLia._DIUCSAPIEvents_Event, RentaLia.IUCSAPIEvents_Event
    {
        
        /// <summary>
        /// This class is a ComImport class. Constructing it makes the runtime create the COM object
        /// registered under the class GUID. Each extern InternalCall method has no managed body and
        /// is routed to that object. DispId 1 is this method's dispatch number. MaxClient and Port
        /// are passed as plain 32-bit ints with no range check here. A failing HRESULT from the
        /// object is thrown as an exception, because no method declares PreserveSig.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern void ServerStart(int MaxClient, int Port);
        
        /// <summary>
        /// Takes no arguments and hands nothing back. Any failure from the COM object surfaces only
        /// as an exception, the same as for the other commands.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern void ServerStop();
        
        /// <summary>
        /// Despite the Get prefix, this returns void. Whatever count the COM object works out is
        /// not the return value of this call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern void GetTerminalCount();
        
        /// <summary>
        /// TextFWPath is marshalled as a BSTR. The marshaller allocates it for the call and frees
        /// it afterwards, so the path lives only for the duration of the call. _DIUCSAPIEvents
        /// declares EventFirmwareUpgrading, with CurrentIndex and TotalNumber, and
        /// EventFirmwareUpgraded, both with the same ClientID and TerminalID pair. For example,
        /// CurrentIndex 3 of TotalNumber 12 is a quarter of the way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void UpgradeFirmwareToTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextFWPath);
        
        /// <summary>
        /// Returns void, so the version is not handed back here. EventFirmwareVersion is the event
        /// declared with a Version string for the same ClientID and TerminalID pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        public virtual extern void GetFirmwareVersionFromTerminal(int ClientID, int TerminalID);
        
        /// <summary>
        /// EventOpenDoor is declared with exactly this (ClientID, TerminalID) signature.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        public virtual extern void OpenDoorToTerminal(int ClientID, int TerminalID);
        
        /// <summary>
        /// EventGetTAFunction carries an int TAMode for the same pair. It has the same type as the
        /// TAMode that SetTAFunctionToTerminal sends.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        public virtual extern void GetTAFunctionFromTerminal(int ClientID, int TerminalID);
        
        /// <summary>
        /// TAMode is passed through unchecked. EventSetTAFunction carries only the pair, not the
        /// mode that was set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        public virtual extern void SetTAFunctionToTerminal(int ClientID, int TerminalID, int TAMode);
        
        /// <summary>
        /// The eight strings come in a fixed order: all four start times, then all four end times.
        /// StartTime1 pairs with EndTime1 only by position. Passing them interleaved as start, end,
        /// start, end compiles and silently shifts every pair. The text format of each time is not
        /// checked here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        public virtual extern void SetTATimeToTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartTime1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartTime2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartTime3, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartTime4, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime3, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime4);
        
        /// <summary>
        /// EventControlPeripheralDevice echoes PeripheralDeviceID and ControlCommand, but its first
        /// parameter is named Handle instead of ClientID. Both are int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        public virtual extern void ControlPeripheralDevice(int ClientID, int TerminalID, int PeripheralDeviceID, int ControlCommand);
        
        /// <summary>
        /// Takes neither ClientID nor TerminalID, so nothing in its arguments ties the skin path to
        /// one terminal. The path crosses as a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(38)]
        public virtual extern void SetSkinResource([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string SkinPath);
        
        /// <summary>
        /// Takes the same pair as the other terminal commands and returns void.
        /// EventGetTerminalOption and EventSetTerminalOption are declared with this same pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(39)]
        public virtual extern void TerminalOptionDialog(int ClientID, int TerminalID);
        
        /// <summary>
        /// Returns void. The two accessors below take no ClientID or TerminalID, so they read
        /// whatever state the COM object holds rather than data for a terminal named in the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(40)]
        public virtual extern void EnrollFromTerminal(int ClientID, int TerminalID);
        
        /// <summary>
        /// SpecialName with the get_ prefix marks this as an indexed property getter with DispId
        /// 43. This class declares no matching property, so C# callers invoke it as the method
        /// get_FingerID(i). nIndex is not range-checked on this side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(43)]
        public virtual extern int get_FingerID(int nIndex);
        
        /// <summary>
        /// Keyed by a finger ID, the kind of int get_FingerID returns, plus a sample number. A
        /// caller therefore reads an ID by index first and then asks for each sample's length. For
        /// example: index 0 gives ID 5, then call get_FPSampleDataLength(5, 0) and
        /// get_FPSampleDataLength(5, 1).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(45)]
        public virtual extern int get_FPSampleDataLength(int nFingerID, int nSampleNum);
        
        /// <summary>
        /// Status carries no door index. SetDoorStatusToACU, with DispId 59, takes a DoorID as
        /// well.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(46)]
        public virtual extern void SetDoorStatusToTerminal(int ClientID, int TerminalID, int Status);
        
        /// <summary>
        /// FileType is an unchecked int that comes before the BSTR path. EventUserFileUpgrading,
        /// which reports CurrentIndex and TotalNumber, and EventUserFileUpgraded are declared with
        /// the same pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(47)]
        public virtual extern void SendUserFileToTerminal(int ClientID, int TerminalID, int FileType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextFilePath);
        
        /// <summary>
        /// displayTime is a 16-bit short, so an int value needs an explicit cast, and anything
        /// above 32767 does not fit. EventPrivateMessage is declared as (TerminalID, Reserved),
        /// without a ClientID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(48)]
        public virtual extern void SendPrivateMessageToTerminal(int ClientID, int TerminalID, int Reserved, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextMessage, short displayTime);
        
        /// <summary>
        /// After the int Show come five strings in order: StartDate, EndDate, StartTime, EndTime,
        /// TextMessage. All of them are strings, so swapping any two, such as the message and
        /// EndTime, compiles without complaint.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(49)]
        public virtual extern void SendPublicMessageToTerminal(int ClientID, int TerminalID, int Show, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartDate, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndDate, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string StartTime, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextMessage);
        
        /// <summary>
        /// Unlike most commands, this takes no ClientID. TerminalID and UserID match the parameters
        /// of EventAntipassback. EventAntipassbackEx adds ReaderID and WiegandID, which this call
        /// does not take.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        public virtual extern void SendAntipassbackResultToTerminal(int TerminalID, int UserID, int Result);
        
        /// <summary>
        /// The returned BSTR is copied into a managed string and freed by the marshaller, so the
        /// caller holds only the managed copy. A null BSTR comes back as null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Runtime.InteropServices.DispId(51)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string get_TerminalMacAddr(int TerminalID);
        
        /// <summary>
        /// No ClientID. TimezoneName crosses as a BSTR, and its format is not checked here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(52)]
        public virtual extern void SetTerminalTimezone(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TimezoneName);
        
        /// <summary>
        /// Takes only TerminalID and an int ErrorType, neither of which is validated on this side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(53)]
        public virtual extern void SetError(int TerminalID, int ErrorType);
        
        /// <summary>
        /// wgdType and FilePath go together. EventSetWiegandFormat carries only the ClientID and
        /// TerminalID pair back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(54)]
        public virtual extern void SetWiegandFormatToTerminal(int ClientID, int TerminalID, int wgdType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FilePath);
        
        /// <summary>
        /// After the pair come six ints, by position: SignalType, SignalValue, DoorControl,
        /// AlarmControl, Reserved1, Reserved2. EventEmergency reports SignalType and SignalValue in
        /// the same order. EventSetEmergency carries only the pair.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(57)]
        public virtual extern void SetEmergencyToTerminal(int ClientID, int TerminalID, int SignalType, int SignalValue, int DoorControl, int AlarmControl, int Reserved1, int Reserved2);
        
        /// <summary>
        /// EventTerminalControl is declared with all four of these parameters in the same order,
        /// including the lowercase lockType.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(58)]
        public virtual extern void SendTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType);
        
        /// <summary>
        /// Status comes before DoorID. Both are int, so swapped arguments compile and are passed
        /// through as given.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(59)]
        public virtual extern void SetDoorStatusToACU(int ClientID, int TerminalID, int Status, int DoorID);
        
        /// <summary>
        /// Takes no ClientID or TerminalID, so the arguments name no target terminal. The year is
        /// an Int16 and the other fields are bytes, so DateTime parts need casts, for example
        /// (short)dt.Year and (byte)dt.Month. A byte holds 0 to 255, so a time like 14:05:09 fits,
        /// but nothing here checks that Mon is 1 to 12.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(60)]
        public virtual extern void SetTerminalTime(System.Int16 year, byte Mon, byte Day, byte Hour, byte min, byte sec);
        
        /// <summary>
        /// minType and minCount are single bytes. EventGetFpMinutiaeFromTerminal echoes both, adds
        /// matching and minSize, and delivers the data twice: as binMin in a VARIANT and as strMin
        /// in a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(61)]
        public virtual extern void GetFpMinutiaeFromTerminal(int ClientID, int TerminalID, byte minType, byte minCount);
    }
    
    /// <summary>
    /// This is an IDispatch-only interface, so the COM object invokes each member by its DispId.
    /// Those numbers, not the member order, must match what the object fires. The numbering is
    /// separate from UCSAPIClass's DispIds, and 24 is unused. UCSAPIClass names this interface
    /// first in its double-null-terminated ComSourceInterfaces list.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("76A80718-A0CB-4D30-9795-92A0712E0629")]
    [global::System.Runtime.InteropServices.TypeLibTypeAttribute(global::System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [global::System.Runtime.InteropServices.InterfaceTypeAttribute(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DIUCSAPIEvents
    {
        /// <summary>
        /// TerminalIP arrives as a BSTR converted to a managed string. TerminalID is the value the
        /// commands take to address this terminal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(1)]
        void EventTerminalConnected(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TerminalIP);
        
        /// <summary>
        /// Carries only TerminalID, so tracking which IDs are connected means pairing this event
        /// with EventTerminalConnected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2)]
        void EventTerminalDisconnected(int TerminalID);
        
        /// <summary>
        /// Carries only TerminalID. No log content travels in the arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(3)]
        void EventRealTimeAccessLog(int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(4)]
        void EventGetAccessLog(int ClientID, int TerminalID);
        
        /// <summary>
        /// LogCount is reported for the same ClientID and TerminalID pair that EventGetAccessLog
        /// uses.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(5)]
        void EventGetAccessLogCount(int ClientID, int TerminalID, int LogCount);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(6)]
        void EventAddUser(int ClientID, int TerminalID, int UserID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(7)]
        void EventDeleteUser(int ClientID, int TerminalID, int UserID);
        
        /// <summary>
        /// Admins and users are reported as two separate ints, for example AdminCount 2 and
        /// UserCount 40.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(8)]
        void EventGetUserCount(int ClientID, int TerminalID, int AdminCount, int UserCount);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(9)]
        void EventGetUserInfoList(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(10)]
        void EventGetUserData(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(11)]
        void EventAuthTypeWithUserID(int TerminalID, int UserID);
        
        /// <summary>
        /// TextRFID is a string, not a number, so any leading zeros it contains survive the
        /// marshalling. AuthMode and AntipassbackLevel recur in the password and finger verify
        /// events.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(12)]
        void EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextRFID);
        
        /// <summary>
        /// Unlike EventVerifyCard, this carries a UserID along with the Password string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(13)]
        void EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password);
        
        /// <summary>
        /// FingerData arrives as a VARIANT unwrapped into object. A handler has to test or cast it
        /// to whatever type the COM object stored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(14)]
        void EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
        
        /// <summary>
        /// Carries no UserID. InputIDLength takes its place, and FingerData is the same VARIANT
        /// payload as in the 1-to-1 event.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(15)]
        void EventVerifyFinger1toN(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
        
        /// <summary>
        /// CurrentIndex and TotalNumber give progress. For example, 5 of 20 means 25 percent. Guard
        /// against TotalNumber being 0 before dividing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(16)]
        void EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(17)]
        void EventFirmwareUpgraded(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(18)]
        void EventFirmwareVersion(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(19)]
        void EventOpenDoor(int ClientID, int TerminalID);
        
        /// <summary>
        /// Three status ints. EventTerminalStatusEx, with DispId 40, repeats them in the same order
        /// and appends LockStatus, OpenStatus and three reserved values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(20)]
        void EventTerminalStatus(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus);
        
        /// <summary>
        /// The first argument is named Handle here, while the command that shares this name takes
        /// ClientID in that position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(21)]
        void EventControlPeripheralDevice(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(22)]
        void EventSetTAFunction(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(23)]
        void EventSetTATime(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(25)]
        void EventGetTAFunction(int ClientID, int TerminalID, int TAMode);
        
        /// <summary>
        /// The ID is a string here, while EventAuthTypeWithUserID carries an int UserID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(26)]
        void EventAuthTypeWithUniqueID(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UniqueID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(27)]
        void EventDeleteAllUser(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(28)]
        void EventPictureLog(int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(29)]
        void EventAntipassback(int TerminalID, int UserID);
        
        /// <summary>
        /// DataType is the only detail given. The event does not say which data was set beyond that
        /// int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(30)]
        void EventSetAccessControlData(int ClientID, int TerminalID, int DataType);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(31)]
        void EventFingerImageData(int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(32)]
        void EventUserFileUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(33)]
        void EventUserFileUpgraded(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(34)]
        void EventPrivateMessage(int TerminalID, int Reserved);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(35)]
        void EventPublicMessage(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(36)]
        void EventSetSmartCardLayout(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(37)]
        void EventSetWiegandFormat(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(38)]
        void EventGetTerminalOption(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(39)]
        void EventSetTerminalOption(int ClientID, int TerminalID);
        
        /// <summary>
        /// This is a superset of EventTerminalStatus with ten parameters. The first five match that
        /// event in order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(40)]
        void EventTerminalStatusEx(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(41)]
        void EventEmergency(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(42)]
        void EventSetEmergency(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(43)]
        void EventTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType);
        
        /// <summary>
        /// FaceInfo is a VARIANT unwrapped into object and arrives with CurrentIndex and
        /// TotalNumber, so the data can come in pieces that a handler has to collect.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(44)]
        void EventRegistFace(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FaceInfo);
        
        /// <summary>
        /// The status comes in two forms: binStatus as a VARIANT and strStatus as a BSTR. lenStatus
        /// travels alongside them and is not checked against either on this side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(45)]
        void EventACUStatus(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus);
        
        /// <summary>
        /// Has the same three-part layout as EventACUStatus: a length, a VARIANT and a BSTR, here
        /// for the option data.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(46)]
        void EventGetOptionFromACU(int ClientID, int TerminalID, int lenOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strOption);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(47)]
        void EventSetOptionToACU(int ClientID, int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(48)]
        void EventGetLockScheduleFromACU(int ClientID, int TerminalID, int LockIndex);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(49)]
        void EventSetLockScheduleToACU(int ClientID, int TerminalID);
        
        /// <summary>
        /// Six ints, all passed by position: TerminalID, Account, Qualifier, Event, Partition,
        /// TargetID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(50)]
        void EventAlarmFromACU(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID);
        
        /// <summary>
        /// cntSiren is a single byte, so it ranges from 0 to 255.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(51)]
        void EventGetSirenFromTerminal(int ClientID, int TerminalID, System.Byte cntSiren);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(52)]
        void EventSetSirenToTerminal(int ClientID, int TerminalID);
        
        /// <summary>
        /// Carries only TerminalID. No time values travel in the arguments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(53)]
        void EventGetTerminalTime(int TerminalID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(54)]
        void EventGetFpMinutiaeFromTerminal(int ClientID, int TerminalID, System.Byte minType, System.Byte minCount, System.Byte matching, int minSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binMin, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMin);
        
        /// <summary>
        /// Extends EventAntipassback with ReaderID and WiegandID after the same two leading
        /// parameters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(55)]
        void EventAntipassbackEx(int TerminalID, int UserID, int ReaderID, int WiegandID);
        
        /// <summary>
        /// All three strings arrive as BSTRs converted to managed strings, in the order ProxyAddr,
        /// LogonID, LogonPwd.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(56)]
        void EventGetVoipInfoFromTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProxyAddr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonPwd);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(57)]
        void EventSetVoipInfoToTerminal(int ClientID, int TerminalID);
    }

    /// <summary>
    /// ComVisible(false) keeps this delegate out of COM type information. Its parameters mirror
    /// EventACUStatus exactly, including the VARIANT and BSTR marshalling, so a handler sees the
    /// same arguments the event carries.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventACUStatusEventHandler(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus);
    
    /// <summary>
    /// Mirrors EventAddUser parameter for parameter.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAddUserEventHandler(int ClientID, int TerminalID, int UserID);
    
    /// <summary>
    /// Mirrors EventAlarmFromACU, with the six ints in the same order.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAlarmFromACUEventHandler(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAntipassbackEventHandler(int TerminalID, int UserID);
    
    /// <summary>
    /// Mirrors EventAntipassbackEx, including ReaderID and WiegandID.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAntipassbackExEventHandler(int TerminalID, int UserID, int ReaderID, int WiegandID);
    
    /// <summary>
    /// Keeps the BSTR marshalling of EventAuthTypeWithUniqueID, so UniqueID reaches the handler as
    /// a string.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UniqueID);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler(int TerminalID, int UserID);
    
    /// <summary>
    /// Keeps the parameter name Handle from EventControlPeripheralDevice.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventDeleteAllUserEventHandler(int ClientID, int TerminalID);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventDeleteUserEventHandler(int ClientID, int TerminalID, int UserID);
    
    /// <summary>
    /// Mirrors EventEmergency, with SignalType and SignalValue ahead of the two reserved ints.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventEmergencyEventHandler(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventFingerImageDataEventHandler(int TerminalID);
    
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler(int ClientID, int TerminalID);
    
    /// <summary>
    /// Mirrors EventFirmwareUpgrading, whose CurrentIndex and TotalNumber report upgrade progress
    /// for the pair.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
}
