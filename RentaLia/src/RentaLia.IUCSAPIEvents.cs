/*
 * Receives IUCSAPIEvents callbacks from UCSAPIClass through a COM connection point and hands them
 * to .NET event handlers. IUCSAPIEvents is the vtable interface the event source calls, and
 * IUCSAPIEvents_Event is the event view that ComEventInterface ties to
 * IUCSAPIEvents_EventProvider. Subscribing runs the provider's explicit event, which rebinds the
 * handler to the matching IUCSAPIEvents_ delegate type with Convertir and passes it to an add_ or
 * remove_ method. An advised IUCSAPIEvents_SinkHelper then receives every call and invokes the one
 * delegate it holds. Each event's parameter list must agree across interface method, delegate and
 * sink method, or rebinding or dispatch fails.
 */
namespace RentaLia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Second source interface of UCSAPIClass (ComSourceInterfaces), with the same calls as
    /// _DIUCSAPIEvents. Its IID is the one IUCSAPIEvents_EventProvider asks the connection point
    /// container for. No type library is at hand, so it is declared without DispIds, in the order
    /// of _DIUCSAPIEvents.
    /// </summary>
    [ComImport]
    [Guid("37755E72-BDEF-4789-8ABF-09E0A8F8AE57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUCSAPIEvents
    {
        /// <summary>
        /// Calls are matched by vtable slot in declaration order, not by name or DispId, so moving,
        /// removing or inserting a method shifts every later one. With no PreserveSig each method
        /// is an HRESULT call, so an exception thrown by a handler goes back to the source as a
        /// failure HRESULT. The BStr TerminalIP arrives as a managed string.
        /// </summary>
        void EventTerminalConnected(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TerminalIP);
        /// <summary>
        /// Takes TerminalID alone, like the other events here that carry no ClientID.
        /// </summary>
        void EventTerminalDisconnected(int TerminalID);
        void EventRealTimeAccessLog(int TerminalID);
        /// <summary>
        /// Events with a ClientID carry it first and TerminalID second; this pair is the common
        /// head of most methods below.
        /// </summary>
        void EventGetAccessLog(int ClientID, int TerminalID);
        /// <summary>
        /// LogCount is passed through as a plain int; nothing here checks its range.
        /// </summary>
        void EventGetAccessLogCount(int ClientID, int TerminalID, int LogCount);
        void EventAddUser(int ClientID, int TerminalID, int UserID);
        void EventDeleteUser(int ClientID, int TerminalID, int UserID);
        /// <summary>
        /// AdminCount and UserCount are two separate ints, in that order.
        /// </summary>
        void EventGetUserCount(int ClientID, int TerminalID, int AdminCount, int UserCount);
        void EventGetUserInfoList(int ClientID, int TerminalID);
        void EventGetUserData(int ClientID, int TerminalID);
        void EventAuthTypeWithUserID(int TerminalID, int UserID);
        /// <summary>
        /// TextRFID is a BSTR marshalled as a managed string; a null BSTR arrives as null.
        /// </summary>
        void EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextRFID);
        void EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password);
        /// <summary>
        /// UnmanagedType.Struct marks FingerData as a VARIANT, so the handler gets whatever managed
        /// object the VARIANT converts to, such as a byte[] when it holds a SAFEARRAY of bytes.
        /// </summary>
        void EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
        /// <summary>
        /// Same VARIANT marshalling as EventVerifyFinger1to1, but with no UserID, and InputIDLength
        /// placed between AuthMode and SecurityLevel.
        /// </summary>
        void EventVerifyFinger1toN(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
        /// <summary>
        /// CurrentIndex and TotalNumber form the pair that EventUserFileUpgrading and
        /// EventRegistFace also carry.
        /// </summary>
        void EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
        void EventFirmwareUpgraded(int ClientID, int TerminalID);
        /// <summary>
        /// Version arrives as a managed string converted from its BSTR.
        /// </summary>
        void EventFirmwareVersion(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version);
        void EventOpenDoor(int ClientID, int TerminalID);
        /// <summary>
        /// Three status ints follow the ClientID and TerminalID head; EventTerminalStatusEx repeats
        /// these five and adds five more.
        /// </summary>
        void EventTerminalStatus(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus);
        /// <summary>
        /// The only method whose first argument is named Handle instead of ClientID; it is passed
        /// on unchanged.
        /// </summary>
        void EventControlPeripheralDevice(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand);
        void EventSetTAFunction(int ClientID, int TerminalID);
        void EventSetTATime(int ClientID, int TerminalID);
        void EventGetTAFunction(int ClientID, int TerminalID, int TAMode);
        /// <summary>
        /// UniqueID arrives as a string, unlike the int UserID of EventAuthTypeWithUserID.
        /// </summary>
        void EventAuthTypeWithUniqueID(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UniqueID);
        void EventDeleteAllUser(int ClientID, int TerminalID);
        void EventPictureLog(int TerminalID);
        /// <summary>
        /// EventAntipassbackEx repeats these two arguments and adds ReaderID and WiegandID.
        /// </summary>
        void EventAntipassback(int TerminalID, int UserID);
        void EventSetAccessControlData(int ClientID, int TerminalID, int DataType);
        void EventFingerImageData(int TerminalID);
        void EventUserFileUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
        void EventUserFileUpgraded(int ClientID, int TerminalID);
        /// <summary>
        /// Reserved is forwarded just as it is received.
        /// </summary>
        void EventPrivateMessage(int TerminalID, int Reserved);
        void EventPublicMessage(int ClientID, int TerminalID);
        void EventSetSmartCardLayout(int ClientID, int TerminalID);
        void EventSetWiegandFormat(int ClientID, int TerminalID);
        void EventGetTerminalOption(int ClientID, int TerminalID);
        void EventSetTerminalOption(int ClientID, int TerminalID);
        /// <summary>
        /// Ten ints: the five of EventTerminalStatus, then LockStatus, OpenStatus and three
        /// Reserved values, all forwarded as received.
        /// </summary>
        void EventTerminalStatusEx(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3);
        /// <summary>
        /// Starts with TerminalID and no ClientID, and ends with two Reserved ints.
        /// </summary>
        void EventEmergency(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2);
        void EventSetEmergency(int ClientID, int TerminalID);
        /// <summary>
        /// lockType is lower-case only here; parameter names play no part in vtable calls, only
        /// order and types do.
        /// </summary>
        void EventTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType);
        /// <summary>
        /// FaceInfo is a VARIANT like FingerData, and the CurrentIndex and TotalNumber pair comes
        /// before it.
        /// </summary>
        void EventRegistFace(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FaceInfo);
        /// <summary>
        /// Carries the status in three parts: the int lenStatus, the VARIANT binStatus and the BSTR
        /// strStatus. Nothing here relates lenStatus to the size of binStatus.
        /// </summary>
        void EventACUStatus(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus);
        /// <summary>
        /// Same three-part layout as EventACUStatus, for the option data.
        /// </summary>
        void EventGetOptionFromACU(int ClientID, int TerminalID, int lenOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strOption);
        void EventSetOptionToACU(int ClientID, int TerminalID);
        void EventGetLockScheduleFromACU(int ClientID, int TerminalID, int LockIndex);
        void EventSetLockScheduleToACU(int ClientID, int TerminalID);
        /// <summary>
        /// Starts with TerminalID only; the five ints after it are forwarded unchanged.
        /// </summary>
        void EventAlarmFromACU(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID);
        /// <summary>
        /// cntSiren is a System.Byte, one unsigned byte from 0 to 255, not an int like the other
        /// counts.
        /// </summary>
        void EventGetSirenFromTerminal(int ClientID, int TerminalID, System.Byte cntSiren);
        void EventSetSirenToTerminal(int ClientID, int TerminalID);
        void EventGetTerminalTime(int TerminalID);
        /// <summary>
        /// Three System.Byte arguments, then an int size, a VARIANT and a BSTR, in that order;
        /// turning a Byte into an int here changes the signature this slot is called with.
        /// </summary>
        void EventGetFpMinutiaeFromTerminal(int ClientID, int TerminalID, System.Byte minType, System.Byte minCount, System.Byte matching, int minSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binMin, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMin);
        void EventAntipassbackEx(int TerminalID, int UserID, int ReaderID, int WiegandID);
        /// <summary>
        /// Three BSTR strings arrive as managed strings, in the order ProxyAddr, LogonID, LogonPwd.
        /// </summary>
        void EventGetVoipInfoFromTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProxyAddr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonPwd);
        /// <summary>
        /// Last slot, so a method added after it leaves every earlier slot where it is.
        /// </summary>
        void EventSetVoipInfoToTerminal(int ClientID, int TerminalID);
    }

    /// <summary>
    /// Managed view of the IUCSAPIEvents connection point. The events take the _DIUCSAPIEvents
    /// delegates: UCSAPIClass implements both event interfaces and C# cannot implement an event
    /// explicitly in a ComImport class, so one set of events serves both.
    /// IUCSAPIEvents_EventProvider turns each handler into its IUCSAPIEvents delegate.
    /// </summary>
    [ComEventInterface(typeof(IUCSAPIEvents), typeof(IUCSAPIEvents_EventProvider))]
    [ComVisible(false)]
    public interface IUCSAPIEvents_Event
    {
        /// <summary>
        /// Adding a handler to this event on a UCSAPIClass runs the explicit implementation in
        /// IUCSAPIEvents_EventProvider, which rebinds the handler to
        /// IUCSAPIEvents_EventTerminalConnectedEventHandler. The handler's method must take (int,
        /// string), or that rebinding throws.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalConnectedEventHandler EventTerminalConnected;
        event _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler EventTerminalDisconnected;
        event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler EventRealTimeAccessLog;
        event _DIUCSAPIEvents_EventGetAccessLogEventHandler EventGetAccessLog;
        event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler EventGetAccessLogCount;
        event _DIUCSAPIEvents_EventAddUserEventHandler EventAddUser;
        event _DIUCSAPIEvents_EventDeleteUserEventHandler EventDeleteUser;
        event _DIUCSAPIEvents_EventGetUserCountEventHandler EventGetUserCount;
        event _DIUCSAPIEvents_EventGetUserInfoListEventHandler EventGetUserInfoList;
        event _DIUCSAPIEvents_EventGetUserDataEventHandler EventGetUserData;
        /// <summary>
        /// Every event here takes a _DIUCSAPIEvents delegate, so one handler method serves both
        /// event interfaces. Removing it needs the same target and method it was added with.
        /// </summary>
        event _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler EventAuthTypeWithUserID;
        event _DIUCSAPIEvents_EventVerifyCardEventHandler EventVerifyCard;
        event _DIUCSAPIEvents_EventVerifyPasswordEventHandler EventVerifyPassword;
        event _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler EventVerifyFinger1to1;
        event _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler EventVerifyFinger1toN;
        event _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler EventFirmwareUpgrading;
        event _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler EventFirmwareUpgraded;
        /// <summary>
        /// The handler gets Version as a string already converted from the BSTR.
        /// </summary>
        event _DIUCSAPIEvents_EventFirmwareVersionEventHandler EventFirmwareVersion;
        event _DIUCSAPIEvents_EventOpenDoorEventHandler EventOpenDoor;
        event _DIUCSAPIEvents_EventTerminalStatusEventHandler EventTerminalStatus;
        event _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler EventControlPeripheralDevice;
        event _DIUCSAPIEvents_EventSetTAFunctionEventHandler EventSetTAFunction;
        event _DIUCSAPIEvents_EventSetTATimeEventHandler EventSetTATime;
        event _DIUCSAPIEvents_EventGetTAFunctionEventHandler EventGetTAFunction;
        event _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler EventAuthTypeWithUniqueID;
        event _DIUCSAPIEvents_EventDeleteAllUserEventHandler EventDeleteAllUser;
        event _DIUCSAPIEvents_EventPictureLogEventHandler EventPictureLog;
        event _DIUCSAPIEvents_EventAntipassbackEventHandler EventAntipassback;
        event _DIUCSAPIEvents_EventSetAccessControlDataEventHandler EventSetAccessControlData;
        event _DIUCSAPIEvents_EventFingerImageDataEventHandler EventFingerImageData;
        event _DIUCSAPIEvents_EventUserFileUpgradingEventHandler EventUserFileUpgrading;
        event _DIUCSAPIEvents_EventUserFileUpgradedEventHandler EventUserFileUpgraded;
        event _DIUCSAPIEvents_EventPrivateMessageEventHandler EventPrivateMessage;
        event _DIUCSAPIEvents_EventPublicMessageEventHandler EventPublicMessage;
        event _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler EventSetSmartCardLayout;
        event _DIUCSAPIEvents_EventSetWiegandFormatEventHandler EventSetWiegandFormat;
        event _DIUCSAPIEvents_EventGetTerminalOptionEventHandler EventGetTerminalOption;
        event _DIUCSAPIEvents_EventSetTerminalOptionEventHandler EventSetTerminalOption;
        /// <summary>
        /// The handler receives ten ints in the order of the IUCSAPIEvents method, with the three
        /// Reserved values last.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalStatusExEventHandler EventTerminalStatusEx;
        event _DIUCSAPIEvents_EventEmergencyEventHandler EventEmergency;
        event _DIUCSAPIEvents_EventSetEmergencyEventHandler EventSetEmergency;
        event _DIUCSAPIEvents_EventTerminalControlEventHandler EventTerminalControl;
        /// <summary>
        /// FaceInfo reaches the handler as an object already converted from its VARIANT.
        /// </summary>
        event _DIUCSAPIEvents_EventRegistFaceEventHandler EventRegistFace;
        event _DIUCSAPIEvents_EventACUStatusEventHandler EventACUStatus;
        event _DIUCSAPIEvents_EventGetOptionFromACUEventHandler EventGetOptionFromACU;
        event _DIUCSAPIEvents_EventSetOptionToACUEventHandler EventSetOptionToACU;
        event _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler EventGetLockScheduleFromACU;
        event _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler EventSetLockScheduleToACU;
        event _DIUCSAPIEvents_EventAlarmFromACUEventHandler EventAlarmFromACU;
        /// <summary>
        /// The handler's method must take cntSiren as a byte; an int parameter cannot be rebound to
        /// the IUCSAPIEvents delegate type.
        /// </summary>
        event _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler EventGetSirenFromTerminal;
        event _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler EventSetSirenToTerminal;
        event _DIUCSAPIEvents_EventGetTerminalTimeEventHandler EventGetTerminalTime;
        event _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler EventGetFpMinutiaeFromTerminal;
        event _DIUCSAPIEvents_EventAntipassbackExEventHandler EventAntipassbackEx;
        event _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler EventGetVoipInfoFromTerminal;
        /// <summary>
        /// The order of events here has no effect on calls; only the method order of IUCSAPIEvents
        /// decides which slot is which.
        /// </summary>
        event _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler EventSetVoipInfoToTerminal;
    }

    /// <summary>
    /// Each delegate below has the parameter list of its IUCSAPIEvents method. Convertir rebinds a
    /// _DIUCSAPIEvents handler to it, and the sink helper stores it in its field and calls it.
    /// ComVisible(false) keeps these types out of what COM sees. The MarshalAs attributes repeat
    /// the interface's, but the call that reaches a delegate is managed to managed, so the BStr has
    /// already become a string by then.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventTerminalConnectedEventHandler(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TerminalIP);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventTerminalDisconnectedEventHandler(int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventRealTimeAccessLogEventHandler(int TerminalID);
    /// <summary>
    /// Two ints, ClientID then TerminalID, matching the sink method's call.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetAccessLogEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetAccessLogCountEventHandler(int ClientID, int TerminalID, int LogCount);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAddUserEventHandler(int ClientID, int TerminalID, int UserID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventDeleteUserEventHandler(int ClientID, int TerminalID, int UserID);
    /// <summary>
    /// AdminCount before UserCount, as the sink method passes them.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetUserCountEventHandler(int ClientID, int TerminalID, int AdminCount, int UserCount);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetUserInfoListEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetUserDataEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler(int TerminalID, int UserID);
    /// <summary>
    /// TextRFID reaches the handler as the string the interface method received.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventVerifyCardEventHandler(int TerminalID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextRFID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventVerifyPasswordEventHandler(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password);
    /// <summary>
    /// FingerData is the managed value already converted from the VARIANT at the interface method;
    /// the delegate passes it through as object.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventVerifyFinger1to1EventHandler(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
    /// <summary>
    /// Same object marshalling as the one-to-one delegate above; only the int parameters differ.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventVerifyFinger1toNEventHandler(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventFirmwareUpgradingEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventFirmwareUpgradedEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventFirmwareVersionEventHandler(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventOpenDoorEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventTerminalStatusEventHandler(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus);
    /// <summary>
    /// Handle comes first, as in the interface method.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventControlPeripheralDeviceEventHandler(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetTAFunctionEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetTATimeEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetTAFunctionEventHandler(int ClientID, int TerminalID, int TAMode);
    /// <summary>
    /// A single string after TerminalID, as the interface method passes it.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UniqueID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventDeleteAllUserEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventPictureLogEventHandler(int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAntipassbackEventHandler(int TerminalID, int UserID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetAccessControlDataEventHandler(int ClientID, int TerminalID, int DataType);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventFingerImageDataEventHandler(int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventUserFileUpgradingEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventUserFileUpgradedEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventPrivateMessageEventHandler(int TerminalID, int Reserved);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventPublicMessageEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetSmartCardLayoutEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetWiegandFormatEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetTerminalOptionEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetTerminalOptionEventHandler(int ClientID, int TerminalID);
    /// <summary>
    /// Ten ints in the interface's order; the sink passes all of them, including the three Reserved
    /// values.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventTerminalStatusExEventHandler(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3);
    /// <summary>
    /// TerminalID first with no ClientID, and two Reserved ints last.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventEmergencyEventHandler(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetEmergencyEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventTerminalControlEventHandler(int ClientID, int TerminalID, int LockStatus, int lockType);
    /// <summary>
    /// FaceInfo as object, after the CurrentIndex and TotalNumber pair.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventRegistFaceEventHandler(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FaceInfo);
    /// <summary>
    /// binStatus as object and strStatus as string, both converted before the delegate runs;
    /// lenStatus travels next to them unchecked.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventACUStatusEventHandler(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus);
    /// <summary>
    /// Same layout as the EventACUStatus delegate, for option data.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetOptionFromACUEventHandler(int ClientID, int TerminalID, int lenOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strOption);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetOptionToACUEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler(int ClientID, int TerminalID, int LockIndex);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetLockScheduleToACUEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAlarmFromACUEventHandler(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID);
    /// <summary>
    /// The byte parameter means a handler method taking int for cntSiren cannot be rebound to this
    /// type by Convertir.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetSirenFromTerminalEventHandler(int ClientID, int TerminalID, System.Byte cntSiren);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetSirenToTerminalEventHandler(int ClientID, int TerminalID);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetTerminalTimeEventHandler(int TerminalID);
    /// <summary>
    /// The same holds for the three Byte parameters here: minType, minCount and matching must stay
    /// byte in the handler's method.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler(int ClientID, int TerminalID, System.Byte minType, System.Byte minCount, System.Byte matching, int minSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binMin, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMin);
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventAntipassbackExEventHandler(int TerminalID, int UserID, int ReaderID, int WiegandID);
    /// <summary>
    /// The three strings reach the handler in the order the interface method received them.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProxyAddr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonPwd);
    /// <summary>
    /// Last delegate; each IUCSAPIEvents method has one here, and the sink helper's field for it
    /// uses the same event name.
    /// </summary>
    [ComVisible(false)]
    public delegate void IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler(int ClientID, int TerminalID);

    /// <summary>
    /// One helper per subscribed handler is advised at the connection point; it receives every
    /// IUCSAPIEvents call and forwards only the one whose delegate field the provider set.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IUCSAPIEvents_SinkHelper : IUCSAPIEvents
    {
        /// <summary>
        /// One public delegate field per interface method. A null field makes the matching method
        /// return without doing anything, which the source sees as success.
        /// </summary>
        public IUCSAPIEvents_EventTerminalConnectedEventHandler m_EventTerminalConnectedDelegate;
        public IUCSAPIEvents_EventTerminalDisconnectedEventHandler m_EventTerminalDisconnectedDelegate;
        public IUCSAPIEvents_EventRealTimeAccessLogEventHandler m_EventRealTimeAccessLogDelegate;
        public IUCSAPIEvents_EventGetAccessLogEventHandler m_EventGetAccessLogDelegate;
        public IUCSAPIEvents_EventGetAccessLogCountEventHandler m_EventGetAccessLogCountDelegate;
        public IUCSAPIEvents_EventAddUserEventHandler m_EventAddUserDelegate;
        public IUCSAPIEvents_EventDeleteUserEventHandler m_EventDeleteUserDelegate;
        public IUCSAPIEvents_EventGetUserCountEventHandler m_EventGetUserCountDelegate;
        public IUCSAPIEvents_EventGetUserInfoListEventHandler m_EventGetUserInfoListDelegate;
        public IUCSAPIEvents_EventGetUserDataEventHandler m_EventGetUserDataDelegate;
        public IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler m_EventAuthTypeWithUserIDDelegate;
        public IUCSAPIEvents_EventVerifyCardEventHandler m_EventVerifyCardDelegate;
        public IUCSAPIEvents_EventVerifyPasswordEventHandler m_EventVerifyPasswordDelegate;
        public IUCSAPIEvents_EventVerifyFinger1to1EventHandler m_EventVerifyFinger1to1Delegate;
        public IUCSAPIEvents_EventVerifyFinger1toNEventHandler m_EventVerifyFinger1toNDelegate;
        /// <summary>
        /// The upgrade progress fields hold delegates that take the CurrentIndex and TotalNumber
        /// pair.
        /// </summary>
        public IUCSAPIEvents_EventFirmwareUpgradingEventHandler m_EventFirmwareUpgradingDelegate;
        public IUCSAPIEvents_EventFirmwareUpgradedEventHandler m_EventFirmwareUpgradedDelegate;
        public IUCSAPIEvents_EventFirmwareVersionEventHandler m_EventFirmwareVersionDelegate;
        public IUCSAPIEvents_EventOpenDoorEventHandler m_EventOpenDoorDelegate;
        public IUCSAPIEvents_EventTerminalStatusEventHandler m_EventTerminalStatusDelegate;
        public IUCSAPIEvents_EventControlPeripheralDeviceEventHandler m_EventControlPeripheralDeviceDelegate;
        public IUCSAPIEvents_EventSetTAFunctionEventHandler m_EventSetTAFunctionDelegate;
        public IUCSAPIEvents_EventSetTATimeEventHandler m_EventSetTATimeDelegate;
        public IUCSAPIEvents_EventGetTAFunctionEventHandler m_EventGetTAFunctionDelegate;
        public IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler m_EventAuthTypeWithUniqueIDDelegate;
        public IUCSAPIEvents_EventDeleteAllUserEventHandler m_EventDeleteAllUserDelegate;
        public IUCSAPIEvents_EventPictureLogEventHandler m_EventPictureLogDelegate;
        public IUCSAPIEvents_EventAntipassbackEventHandler m_EventAntipassbackDelegate;
        public IUCSAPIEvents_EventSetAccessControlDataEventHandler m_EventSetAccessControlDataDelegate;
        public IUCSAPIEvents_EventFingerImageDataEventHandler m_EventFingerImageDataDelegate;
        public IUCSAPIEvents_EventUserFileUpgradingEventHandler m_EventUserFileUpgradingDelegate;
        public IUCSAPIEvents_EventUserFileUpgradedEventHandler m_EventUserFileUpgradedDelegate;
        public IUCSAPIEvents_EventPrivateMessageEventHandler m_EventPrivateMessageDelegate;
        public IUCSAPIEvents_EventPublicMessageEventHandler m_EventPublicMessageDelegate;
        public IUCSAPIEvents_EventSetSmartCardLayoutEventHandler m_EventSetSmartCardLayoutDelegate;
        public IUCSAPIEvents_EventSetWiegandFormatEventHandler m_EventSetWiegandFormatDelegate;
        public IUCSAPIEvents_EventGetTerminalOptionEventHandler m_EventGetTerminalOptionDelegate;
        public IUCSAPIEvents_EventSetTerminalOptionEventHandler m_EventSetTerminalOptionDelegate;
        /// <summary>
        /// Holds the ten-int delegate for EventTerminalStatusEx.
        /// </summary>
        public IUCSAPIEvents_EventTerminalStatusExEventHandler m_EventTerminalStatusExDelegate;
        public IUCSAPIEvents_EventEmergencyEventHandler m_EventEmergencyDelegate;
        public IUCSAPIEvents_EventSetEmergencyEventHandler m_EventSetEmergencyDelegate;
        public IUCSAPIEvents_EventTerminalControlEventHandler m_EventTerminalControlDelegate;
        public IUCSAPIEvents_EventRegistFaceEventHandler m_EventRegistFaceDelegate;
        public IUCSAPIEvents_EventACUStatusEventHandler m_EventACUStatusDelegate;
        public IUCSAPIEvents_EventGetOptionFromACUEventHandler m_EventGetOptionFromACUDelegate;
        public IUCSAPIEvents_EventSetOptionToACUEventHandler m_EventSetOptionToACUDelegate;
        public IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler m_EventGetLockScheduleFromACUDelegate;
        public IUCSAPIEvents_EventSetLockScheduleToACUEventHandler m_EventSetLockScheduleToACUDelegate;
        public IUCSAPIEvents_EventAlarmFromACUEventHandler m_EventAlarmFromACUDelegate;
        /// <summary>
        /// Holds the delegate with the byte cntSiren parameter.
        /// </summary>
        public IUCSAPIEvents_EventGetSirenFromTerminalEventHandler m_EventGetSirenFromTerminalDelegate;
        public IUCSAPIEvents_EventSetSirenToTerminalEventHandler m_EventSetSirenToTerminalDelegate;
        public IUCSAPIEvents_EventGetTerminalTimeEventHandler m_EventGetTerminalTimeDelegate;
        public IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler m_EventGetFpMinutiaeFromTerminalDelegate;
        public IUCSAPIEvents_EventAntipassbackExEventHandler m_EventAntipassbackExDelegate;
        public IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler m_EventGetVoipInfoFromTerminalDelegate;
        public IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler m_EventSetVoipInfoToTerminalDelegate;
        /// <summary>
        /// Holds the cookie for this helper's advise at the connection point; 0 means not advised,
        /// and unadvising needs the value kept here.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly can create a helper.
        /// </summary>
        internal IUCSAPIEvents_SinkHelper()
        {
            // Sets the cookie to 0, the not-advised value, before any advise.
            m_dwCookie = 0;
        }

        /// <summary>
        /// Forwards the arguments unchanged to the delegate in its field and does nothing when that
        /// field is null. Whatever the delegate throws becomes the HRESULT returned to the event
        /// source. Every method below follows this shape.
        /// </summary>
        public void EventTerminalConnected(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TerminalIP)
        {
            if (m_EventTerminalConnectedDelegate != null)
                m_EventTerminalConnectedDelegate(TerminalID, TerminalIP);
        }

        /// <summary>
        /// Only this event's field is read; the other fields play no part in this call.
        /// </summary>
        public void EventTerminalDisconnected(int TerminalID)
        {
            if (m_EventTerminalDisconnectedDelegate != null)
                m_EventTerminalDisconnectedDelegate(TerminalID);
        }

        public void EventRealTimeAccessLog(int TerminalID)
        {
            if (m_EventRealTimeAccessLogDelegate != null)
                m_EventRealTimeAccessLogDelegate(TerminalID);
        }

        /// <summary>
        /// ClientID and TerminalID are passed in the order received.
        /// </summary>
        public void EventGetAccessLog(int ClientID, int TerminalID)
        {
            if (m_EventGetAccessLogDelegate != null)
                m_EventGetAccessLogDelegate(ClientID, TerminalID);
        }

        public void EventGetAccessLogCount(int ClientID, int TerminalID, int LogCount)
        {
            if (m_EventGetAccessLogCountDelegate != null)
                m_EventGetAccessLogCountDelegate(ClientID, TerminalID, LogCount);
        }

        /// <summary>
        /// UserID follows the ClientID and TerminalID head unchanged.
        /// </summary>
        public void EventAddUser(int ClientID, int TerminalID, int UserID)
        {
            if (m_EventAddUserDelegate != null)
                m_EventAddUserDelegate(ClientID, TerminalID, UserID);
        }

        public void EventDeleteUser(int ClientID, int TerminalID, int UserID)
        {
            if (m_EventDeleteUserDelegate != null)
                m_EventDeleteUserDelegate(ClientID, TerminalID, UserID);
        }

        /// <summary>
        /// Both counts pass through as received, with no range check.
        /// </summary>
        public void EventGetUserCount(int ClientID, int TerminalID, int AdminCount, int UserCount)
        {
            if (m_EventGetUserCountDelegate != null)
                m_EventGetUserCountDelegate(ClientID, TerminalID, AdminCount, UserCount);
        }

        public void EventGetUserInfoList(int ClientID, int TerminalID)
        {
            if (m_EventGetUserInfoListDelegate != null)
                m_EventGetUserInfoListDelegate(ClientID, TerminalID);
        }

        public void EventGetUserData(int ClientID, int TerminalID)
        {
            if (m_EventGetUserDataDelegate != null)
                m_EventGetUserDataDelegate(ClientID, TerminalID);
        }

        public void EventAuthTypeWithUserID(int TerminalID, int UserID)
        {
            if (m_EventAuthTypeWithUserIDDelegate != null)
                m_EventAuthTypeWithUserIDDelegate(TerminalID, UserID);
        }

        /// <summary>
        /// TextRFID is passed on as the string the interop layer made from the BSTR.
        /// </summary>
        public void EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextRFID)
        {
            if (m_EventVerifyCardDelegate != null)
                m_EventVerifyCardDelegate(TerminalID, AuthMode, AntipassbackLevel, TextRFID);
        }

        /// <summary>
        /// Password is forwarded to the handler like any other string argument.
        /// </summary>
        public void EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password)
        {
            if (m_EventVerifyPasswordDelegate != null)
                m_EventVerifyPasswordDelegate(TerminalID, UserID, AuthMode, AntipassbackLevel, Password);
        }

        /// <summary>
        /// FingerData is passed as object without inspection; the handler decides what to do with
        /// its runtime type.
        /// </summary>
        public void EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData)
        {
            if (m_EventVerifyFinger1to1Delegate != null)
                m_EventVerifyFinger1to1Delegate(TerminalID, UserID, AuthMode, SecurityLevel, AntipassbackLevel, FingerData);
        }

        /// <summary>
        /// Same pass-through as the one-to-one method, with InputIDLength in third place.
        /// </summary>
        public void EventVerifyFinger1toN(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData)
        {
            if (m_EventVerifyFinger1toNDelegate != null)
                m_EventVerifyFinger1toNDelegate(TerminalID, AuthMode, InputIDLength, SecurityLevel, AntipassbackLevel, FingerData);
        }

        /// <summary>
        /// CurrentIndex and TotalNumber reach the handler exactly as the source sent them.
        /// </summary>
        public void EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {
            if (m_EventFirmwareUpgradingDelegate != null)
                m_EventFirmwareUpgradingDelegate(ClientID, TerminalID, CurrentIndex, TotalNumber);
        }

        public void EventFirmwareUpgraded(int ClientID, int TerminalID)
        {
            if (m_EventFirmwareUpgradedDelegate != null)
                m_EventFirmwareUpgradedDelegate(ClientID, TerminalID);
        }

        public void EventFirmwareVersion(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Version)
        {
            if (m_EventFirmwareVersionDelegate != null)
                m_EventFirmwareVersionDelegate(ClientID, TerminalID, Version);
        }

        public void EventOpenDoor(int ClientID, int TerminalID)
        {
            if (m_EventOpenDoorDelegate != null)
                m_EventOpenDoorDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// The three status ints go to the handler in the order received.
        /// </summary>
        public void EventTerminalStatus(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus)
        {
            if (m_EventTerminalStatusDelegate != null)
                m_EventTerminalStatusDelegate(ClientID, TerminalID, TerminalStatus, DoorStatus, CoverStatus);
        }

        /// <summary>
        /// Handle goes to the delegate's first parameter, where other events have ClientID.
        /// </summary>
        public void EventControlPeripheralDevice(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand)
        {
            if (m_EventControlPeripheralDeviceDelegate != null)
                m_EventControlPeripheralDeviceDelegate(Handle, TerminalID, PeripheralDeviceID, ControlCommand);
        }

        public void EventSetTAFunction(int ClientID, int TerminalID)
        {
            if (m_EventSetTAFunctionDelegate != null)
                m_EventSetTAFunctionDelegate(ClientID, TerminalID);
        }

        public void EventSetTATime(int ClientID, int TerminalID)
        {
            if (m_EventSetTATimeDelegate != null)
                m_EventSetTATimeDelegate(ClientID, TerminalID);
        }

        public void EventGetTAFunction(int ClientID, int TerminalID, int TAMode)
        {
            if (m_EventGetTAFunctionDelegate != null)
                m_EventGetTAFunctionDelegate(ClientID, TerminalID, TAMode);
        }

        /// <summary>
        /// UniqueID is forwarded as a string.
        /// </summary>
        public void EventAuthTypeWithUniqueID(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UniqueID)
        {
            if (m_EventAuthTypeWithUniqueIDDelegate != null)
                m_EventAuthTypeWithUniqueIDDelegate(TerminalID, UniqueID);
        }

        public void EventDeleteAllUser(int ClientID, int TerminalID)
        {
            if (m_EventDeleteAllUserDelegate != null)
                m_EventDeleteAllUserDelegate(ClientID, TerminalID);
        }

        public void EventPictureLog(int TerminalID)
        {
            if (m_EventPictureLogDelegate != null)
                m_EventPictureLogDelegate(TerminalID);
        }

        /// <summary>
        /// EventAntipassbackEx below carries these two values plus ReaderID and WiegandID.
        /// </summary>
        public void EventAntipassback(int TerminalID, int UserID)
        {
            if (m_EventAntipassbackDelegate != null)
                m_EventAntipassbackDelegate(TerminalID, UserID);
        }

        public void EventSetAccessControlData(int ClientID, int TerminalID, int DataType)
        {
            if (m_EventSetAccessControlDataDelegate != null)
                m_EventSetAccessControlDataDelegate(ClientID, TerminalID, DataType);
        }

        public void EventFingerImageData(int TerminalID)
        {
            if (m_EventFingerImageDataDelegate != null)
                m_EventFingerImageDataDelegate(TerminalID);
        }

        public void EventUserFileUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {
            if (m_EventUserFileUpgradingDelegate != null)
                m_EventUserFileUpgradingDelegate(ClientID, TerminalID, CurrentIndex, TotalNumber);
        }

        public void EventUserFileUpgraded(int ClientID, int TerminalID)
        {
            if (m_EventUserFileUpgradedDelegate != null)
                m_EventUserFileUpgradedDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// Reserved is forwarded without being read.
        /// </summary>
        public void EventPrivateMessage(int TerminalID, int Reserved)
        {
            if (m_EventPrivateMessageDelegate != null)
                m_EventPrivateMessageDelegate(TerminalID, Reserved);
        }

        public void EventPublicMessage(int ClientID, int TerminalID)
        {
            if (m_EventPublicMessageDelegate != null)
                m_EventPublicMessageDelegate(ClientID, TerminalID);
        }

        public void EventSetSmartCardLayout(int ClientID, int TerminalID)
        {
            if (m_EventSetSmartCardLayoutDelegate != null)
                m_EventSetSmartCardLayoutDelegate(ClientID, TerminalID);
        }

        public void EventSetWiegandFormat(int ClientID, int TerminalID)
        {
            if (m_EventSetWiegandFormatDelegate != null)
                m_EventSetWiegandFormatDelegate(ClientID, TerminalID);
        }

        public void EventGetTerminalOption(int ClientID, int TerminalID)
        {
            if (m_EventGetTerminalOptionDelegate != null)
                m_EventGetTerminalOptionDelegate(ClientID, TerminalID);
        }

        public void EventSetTerminalOption(int ClientID, int TerminalID)
        {
            if (m_EventSetTerminalOptionDelegate != null)
                m_EventSetTerminalOptionDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// All ten arguments, including the three Reserved ones, are forwarded in the order
        /// received.
        /// </summary>
        public void EventTerminalStatusEx(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3)
        {
            if (m_EventTerminalStatusExDelegate != null)
                m_EventTerminalStatusExDelegate(ClientID, TerminalID, TerminalStatus, DoorStatus, CoverStatus, LockStatus, OpenStatus, Reserved1, Reserved2, Reserved3);
        }

        /// <summary>
        /// The two Reserved ints go to the handler unread.
        /// </summary>
        public void EventEmergency(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2)
        {
            if (m_EventEmergencyDelegate != null)
                m_EventEmergencyDelegate(TerminalID, SignalType, SignalValue, Reserved1, Reserved2);
        }

        public void EventSetEmergency(int ClientID, int TerminalID)
        {
            if (m_EventSetEmergencyDelegate != null)
                m_EventSetEmergencyDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// lockType is passed in the last position, as received.
        /// </summary>
        public void EventTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType)
        {
            if (m_EventTerminalControlDelegate != null)
                m_EventTerminalControlDelegate(ClientID, TerminalID, LockStatus, lockType);
        }

        /// <summary>
        /// FaceInfo is forwarded with the index pair and is not inspected here.
        /// </summary>
        public void EventRegistFace(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FaceInfo)
        {
            if (m_EventRegistFaceDelegate != null)
                m_EventRegistFaceDelegate(ClientID, TerminalID, CurrentIndex, TotalNumber, FaceInfo);
        }

        /// <summary>
        /// lenStatus, binStatus and strStatus reach the handler untouched; no length check is made
        /// here.
        /// </summary>
        public void EventACUStatus(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus)
        {
            if (m_EventACUStatusDelegate != null)
                m_EventACUStatusDelegate(ClientID, TerminalID, lenStatus, binStatus, strStatus);
        }

        /// <summary>
        /// Same three-part pass-through as EventACUStatus.
        /// </summary>
        public void EventGetOptionFromACU(int ClientID, int TerminalID, int lenOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binOption, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strOption)
        {
            if (m_EventGetOptionFromACUDelegate != null)
                m_EventGetOptionFromACUDelegate(ClientID, TerminalID, lenOption, binOption, strOption);
        }

        public void EventSetOptionToACU(int ClientID, int TerminalID)
        {
            if (m_EventSetOptionToACUDelegate != null)
                m_EventSetOptionToACUDelegate(ClientID, TerminalID);
        }

        public void EventGetLockScheduleFromACU(int ClientID, int TerminalID, int LockIndex)
        {
            if (m_EventGetLockScheduleFromACUDelegate != null)
                m_EventGetLockScheduleFromACUDelegate(ClientID, TerminalID, LockIndex);
        }

        public void EventSetLockScheduleToACU(int ClientID, int TerminalID)
        {
            if (m_EventSetLockScheduleToACUDelegate != null)
                m_EventSetLockScheduleToACUDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// The five ints after TerminalID are forwarded in the order received.
        /// </summary>
        public void EventAlarmFromACU(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID)
        {
            if (m_EventAlarmFromACUDelegate != null)
                m_EventAlarmFromACUDelegate(TerminalID, Account, Qualifier, Event, Partition, TargetID);
        }

        /// <summary>
        /// cntSiren stays a byte all the way to the delegate.
        /// </summary>
        public void EventGetSirenFromTerminal(int ClientID, int TerminalID, System.Byte cntSiren)
        {
            if (m_EventGetSirenFromTerminalDelegate != null)
                m_EventGetSirenFromTerminalDelegate(ClientID, TerminalID, cntSiren);
        }

        public void EventSetSirenToTerminal(int ClientID, int TerminalID)
        {
            if (m_EventSetSirenToTerminalDelegate != null)
                m_EventSetSirenToTerminalDelegate(ClientID, TerminalID);
        }

        public void EventGetTerminalTime(int TerminalID)
        {
            if (m_EventGetTerminalTimeDelegate != null)
                m_EventGetTerminalTimeDelegate(TerminalID);
        }

        /// <summary>
        /// Eight arguments are forwarded in order: three bytes, the int size, the VARIANT object
        /// and the string.
        /// </summary>
        public void EventGetFpMinutiaeFromTerminal(int ClientID, int TerminalID, System.Byte minType, System.Byte minCount, System.Byte matching, int minSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binMin, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMin)
        {
            if (m_EventGetFpMinutiaeFromTerminalDelegate != null)
                m_EventGetFpMinutiaeFromTerminalDelegate(ClientID, TerminalID, minType, minCount, matching, minSize, binMin, strMin);
        }

        /// <summary>
        /// ReaderID and WiegandID follow the two values that EventAntipassback also carries.
        /// </summary>
        public void EventAntipassbackEx(int TerminalID, int UserID, int ReaderID, int WiegandID)
        {
            if (m_EventAntipassbackExDelegate != null)
                m_EventAntipassbackExDelegate(TerminalID, UserID, ReaderID, WiegandID);
        }

        /// <summary>
        /// The three strings are forwarded in the order received.
        /// </summary>
        public void EventGetVoipInfoFromTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProxyAddr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonPwd)
        {
            if (m_EventGetVoipInfoFromTerminalDelegate != null)
                m_EventGetVoipInfoFromTerminalDelegate(ClientID, TerminalID, ProxyAddr, LogonID, LogonPwd);
        }

        /// <summary>
        /// The last event method; like the rest, it just returns when no delegate is set.
        /// </summary>
        public void EventSetVoipInfoToTerminal(int ClientID, int TerminalID)
        {
            if (m_EventSetVoipInfoToTerminalDelegate != null)
                m_EventSetVoipInfoToTerminalDelegate(ClientID, TerminalID);
        }
    }

    /// <summary>
    /// The IUCSAPIEvents_Event events, forwarded to the add_/remove_ methods of the other part.
    /// </summary>
    internal sealed partial class IUCSAPIEvents_EventProvider
    {
        /// <summary>
        /// Same target and method under the IUCSAPIEvents delegate type, so the delegate made on
        /// remove equals the one made on add.
        /// </summary>
        private static T Convertir<T>(Delegate manejador) where T : class
        {
            // Builds a delegate of type T on the same target object and method as the handler, so
            // a _DIUCSAPIEvents handler becomes the IUCSAPIEvents delegate a sink helper field
            // holds. A null handler gives null. Delegate.CreateDelegate throws ArgumentException
            // when the method's parameters don't fit T. Delegates of one type with the same target
            // and method compare equal, so the one built on remove matches the one built on add.
            return manejador == null ? null : (T)(object)Delegate.CreateDelegate(typeof(T), manejador.Target, manejador.Method);
        }

        /// <summary>
        /// Each accessor converts the incoming handler with Convertir and passes the result to
        /// add_EventTerminalConnected or remove_EventTerminalConnected. Being an explicit
        /// implementation, the event is reached only through IUCSAPIEvents_Event, not as a member
        /// of the class.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalConnectedEventHandler IUCSAPIEvents_Event.EventTerminalConnected { add { add_EventTerminalConnected(Convertir<IUCSAPIEvents_EventTerminalConnectedEventHandler>(value)); } remove { remove_EventTerminalConnected(Convertir<IUCSAPIEvents_EventTerminalConnectedEventHandler>(value)); } }
        /// <summary>
        /// A null handler passes through Convertir as null and reaches add_ or remove_ as null.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler IUCSAPIEvents_Event.EventTerminalDisconnected { add { add_EventTerminalDisconnected(Convertir<IUCSAPIEvents_EventTerminalDisconnectedEventHandler>(value)); } remove { remove_EventTerminalDisconnected(Convertir<IUCSAPIEvents_EventTerminalDisconnectedEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler IUCSAPIEvents_Event.EventRealTimeAccessLog { add { add_EventRealTimeAccessLog(Convertir<IUCSAPIEvents_EventRealTimeAccessLogEventHandler>(value)); } remove { remove_EventRealTimeAccessLog(Convertir<IUCSAPIEvents_EventRealTimeAccessLogEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetAccessLogEventHandler IUCSAPIEvents_Event.EventGetAccessLog { add { add_EventGetAccessLog(Convertir<IUCSAPIEvents_EventGetAccessLogEventHandler>(value)); } remove { remove_EventGetAccessLog(Convertir<IUCSAPIEvents_EventGetAccessLogEventHandler>(value)); } }
        /// <summary>
        /// Conversion happens on every add and every remove, so each call makes a new delegate
        /// object; matching relies on delegate equality, not on identity.
        /// </summary>
        event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler IUCSAPIEvents_Event.EventGetAccessLogCount { add { add_EventGetAccessLogCount(Convertir<IUCSAPIEvents_EventGetAccessLogCountEventHandler>(value)); } remove { remove_EventGetAccessLogCount(Convertir<IUCSAPIEvents_EventGetAccessLogCountEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventAddUserEventHandler IUCSAPIEvents_Event.EventAddUser { add { add_EventAddUser(Convertir<IUCSAPIEvents_EventAddUserEventHandler>(value)); } remove { remove_EventAddUser(Convertir<IUCSAPIEvents_EventAddUserEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventDeleteUserEventHandler IUCSAPIEvents_Event.EventDeleteUser { add { add_EventDeleteUser(Convertir<IUCSAPIEvents_EventDeleteUserEventHandler>(value)); } remove { remove_EventDeleteUser(Convertir<IUCSAPIEvents_EventDeleteUserEventHandler>(value)); } }
        /// <summary>
        /// The handler's method must take four ints here, or Convertir throws before anything is
        /// added.
        /// </summary>
        event _DIUCSAPIEvents_EventGetUserCountEventHandler IUCSAPIEvents_Event.EventGetUserCount { add { add_EventGetUserCount(Convertir<IUCSAPIEvents_EventGetUserCountEventHandler>(value)); } remove { remove_EventGetUserCount(Convertir<IUCSAPIEvents_EventGetUserCountEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetUserInfoListEventHandler IUCSAPIEvents_Event.EventGetUserInfoList { add { add_EventGetUserInfoList(Convertir<IUCSAPIEvents_EventGetUserInfoListEventHandler>(value)); } remove { remove_EventGetUserInfoList(Convertir<IUCSAPIEvents_EventGetUserInfoListEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetUserDataEventHandler IUCSAPIEvents_Event.EventGetUserData { add { add_EventGetUserData(Convertir<IUCSAPIEvents_EventGetUserDataEventHandler>(value)); } remove { remove_EventGetUserData(Convertir<IUCSAPIEvents_EventGetUserDataEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler IUCSAPIEvents_Event.EventAuthTypeWithUserID { add { add_EventAuthTypeWithUserID(Convertir<IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler>(value)); } remove { remove_EventAuthTypeWithUserID(Convertir<IUCSAPIEvents_EventAuthTypeWithUserIDEventHandler>(value)); } }
        /// <summary>
        /// The handler's method must take three ints and a string, in that order.
        /// </summary>
        event _DIUCSAPIEvents_EventVerifyCardEventHandler IUCSAPIEvents_Event.EventVerifyCard { add { add_EventVerifyCard(Convertir<IUCSAPIEvents_EventVerifyCardEventHandler>(value)); } remove { remove_EventVerifyCard(Convertir<IUCSAPIEvents_EventVerifyCardEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventVerifyPasswordEventHandler IUCSAPIEvents_Event.EventVerifyPassword { add { add_EventVerifyPassword(Convertir<IUCSAPIEvents_EventVerifyPasswordEventHandler>(value)); } remove { remove_EventVerifyPassword(Convertir<IUCSAPIEvents_EventVerifyPasswordEventHandler>(value)); } }
        /// <summary>
        /// FingerData is object in both delegate types, so a handler taking object binds.
        /// </summary>
        event _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler IUCSAPIEvents_Event.EventVerifyFinger1to1 { add { add_EventVerifyFinger1to1(Convertir<IUCSAPIEvents_EventVerifyFinger1to1EventHandler>(value)); } remove { remove_EventVerifyFinger1to1(Convertir<IUCSAPIEvents_EventVerifyFinger1to1EventHandler>(value)); } }
        event _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler IUCSAPIEvents_Event.EventVerifyFinger1toN { add { add_EventVerifyFinger1toN(Convertir<IUCSAPIEvents_EventVerifyFinger1toNEventHandler>(value)); } remove { remove_EventVerifyFinger1toN(Convertir<IUCSAPIEvents_EventVerifyFinger1toNEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler IUCSAPIEvents_Event.EventFirmwareUpgrading { add { add_EventFirmwareUpgrading(Convertir<IUCSAPIEvents_EventFirmwareUpgradingEventHandler>(value)); } remove { remove_EventFirmwareUpgrading(Convertir<IUCSAPIEvents_EventFirmwareUpgradingEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler IUCSAPIEvents_Event.EventFirmwareUpgraded { add { add_EventFirmwareUpgraded(Convertir<IUCSAPIEvents_EventFirmwareUpgradedEventHandler>(value)); } remove { remove_EventFirmwareUpgraded(Convertir<IUCSAPIEvents_EventFirmwareUpgradedEventHandler>(value)); } }
        /// <summary>
        /// The rebound delegate takes (int, int, string) like the IUCSAPIEvents method.
        /// </summary>
        event _DIUCSAPIEvents_EventFirmwareVersionEventHandler IUCSAPIEvents_Event.EventFirmwareVersion { add { add_EventFirmwareVersion(Convertir<IUCSAPIEvents_EventFirmwareVersionEventHandler>(value)); } remove { remove_EventFirmwareVersion(Convertir<IUCSAPIEvents_EventFirmwareVersionEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventOpenDoorEventHandler IUCSAPIEvents_Event.EventOpenDoor { add { add_EventOpenDoor(Convertir<IUCSAPIEvents_EventOpenDoorEventHandler>(value)); } remove { remove_EventOpenDoor(Convertir<IUCSAPIEvents_EventOpenDoorEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventTerminalStatusEventHandler IUCSAPIEvents_Event.EventTerminalStatus { add { add_EventTerminalStatus(Convertir<IUCSAPIEvents_EventTerminalStatusEventHandler>(value)); } remove { remove_EventTerminalStatus(Convertir<IUCSAPIEvents_EventTerminalStatusEventHandler>(value)); } }
        /// <summary>
        /// Handle keeps its first position through the conversion.
        /// </summary>
        event _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler IUCSAPIEvents_Event.EventControlPeripheralDevice { add { add_EventControlPeripheralDevice(Convertir<IUCSAPIEvents_EventControlPeripheralDeviceEventHandler>(value)); } remove { remove_EventControlPeripheralDevice(Convertir<IUCSAPIEvents_EventControlPeripheralDeviceEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetTAFunctionEventHandler IUCSAPIEvents_Event.EventSetTAFunction { add { add_EventSetTAFunction(Convertir<IUCSAPIEvents_EventSetTAFunctionEventHandler>(value)); } remove { remove_EventSetTAFunction(Convertir<IUCSAPIEvents_EventSetTAFunctionEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetTATimeEventHandler IUCSAPIEvents_Event.EventSetTATime { add { add_EventSetTATime(Convertir<IUCSAPIEvents_EventSetTATimeEventHandler>(value)); } remove { remove_EventSetTATime(Convertir<IUCSAPIEvents_EventSetTATimeEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetTAFunctionEventHandler IUCSAPIEvents_Event.EventGetTAFunction { add { add_EventGetTAFunction(Convertir<IUCSAPIEvents_EventGetTAFunctionEventHandler>(value)); } remove { remove_EventGetTAFunction(Convertir<IUCSAPIEvents_EventGetTAFunctionEventHandler>(value)); } }
        /// <summary>
        /// The handler must take (int, string); UniqueID stays a string.
        /// </summary>
        event _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler IUCSAPIEvents_Event.EventAuthTypeWithUniqueID { add { add_EventAuthTypeWithUniqueID(Convertir<IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler>(value)); } remove { remove_EventAuthTypeWithUniqueID(Convertir<IUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventDeleteAllUserEventHandler IUCSAPIEvents_Event.EventDeleteAllUser { add { add_EventDeleteAllUser(Convertir<IUCSAPIEvents_EventDeleteAllUserEventHandler>(value)); } remove { remove_EventDeleteAllUser(Convertir<IUCSAPIEvents_EventDeleteAllUserEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventPictureLogEventHandler IUCSAPIEvents_Event.EventPictureLog { add { add_EventPictureLog(Convertir<IUCSAPIEvents_EventPictureLogEventHandler>(value)); } remove { remove_EventPictureLog(Convertir<IUCSAPIEvents_EventPictureLogEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventAntipassbackEventHandler IUCSAPIEvents_Event.EventAntipassback { add { add_EventAntipassback(Convertir<IUCSAPIEvents_EventAntipassbackEventHandler>(value)); } remove { remove_EventAntipassback(Convertir<IUCSAPIEvents_EventAntipassbackEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetAccessControlDataEventHandler IUCSAPIEvents_Event.EventSetAccessControlData { add { add_EventSetAccessControlData(Convertir<IUCSAPIEvents_EventSetAccessControlDataEventHandler>(value)); } remove { remove_EventSetAccessControlData(Convertir<IUCSAPIEvents_EventSetAccessControlDataEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventFingerImageDataEventHandler IUCSAPIEvents_Event.EventFingerImageData { add { add_EventFingerImageData(Convertir<IUCSAPIEvents_EventFingerImageDataEventHandler>(value)); } remove { remove_EventFingerImageData(Convertir<IUCSAPIEvents_EventFingerImageDataEventHandler>(value)); } }
        /// <summary>
        /// Same conversion as the firmware progress event, for the user file pair.
        /// </summary>
        event _DIUCSAPIEvents_EventUserFileUpgradingEventHandler IUCSAPIEvents_Event.EventUserFileUpgrading { add { add_EventUserFileUpgrading(Convertir<IUCSAPIEvents_EventUserFileUpgradingEventHandler>(value)); } remove { remove_EventUserFileUpgrading(Convertir<IUCSAPIEvents_EventUserFileUpgradingEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventUserFileUpgradedEventHandler IUCSAPIEvents_Event.EventUserFileUpgraded { add { add_EventUserFileUpgraded(Convertir<IUCSAPIEvents_EventUserFileUpgradedEventHandler>(value)); } remove { remove_EventUserFileUpgraded(Convertir<IUCSAPIEvents_EventUserFileUpgradedEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventPrivateMessageEventHandler IUCSAPIEvents_Event.EventPrivateMessage { add { add_EventPrivateMessage(Convertir<IUCSAPIEvents_EventPrivateMessageEventHandler>(value)); } remove { remove_EventPrivateMessage(Convertir<IUCSAPIEvents_EventPrivateMessageEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventPublicMessageEventHandler IUCSAPIEvents_Event.EventPublicMessage { add { add_EventPublicMessage(Convertir<IUCSAPIEvents_EventPublicMessageEventHandler>(value)); } remove { remove_EventPublicMessage(Convertir<IUCSAPIEvents_EventPublicMessageEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler IUCSAPIEvents_Event.EventSetSmartCardLayout { add { add_EventSetSmartCardLayout(Convertir<IUCSAPIEvents_EventSetSmartCardLayoutEventHandler>(value)); } remove { remove_EventSetSmartCardLayout(Convertir<IUCSAPIEvents_EventSetSmartCardLayoutEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetWiegandFormatEventHandler IUCSAPIEvents_Event.EventSetWiegandFormat { add { add_EventSetWiegandFormat(Convertir<IUCSAPIEvents_EventSetWiegandFormatEventHandler>(value)); } remove { remove_EventSetWiegandFormat(Convertir<IUCSAPIEvents_EventSetWiegandFormatEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetTerminalOptionEventHandler IUCSAPIEvents_Event.EventGetTerminalOption { add { add_EventGetTerminalOption(Convertir<IUCSAPIEvents_EventGetTerminalOptionEventHandler>(value)); } remove { remove_EventGetTerminalOption(Convertir<IUCSAPIEvents_EventGetTerminalOptionEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetTerminalOptionEventHandler IUCSAPIEvents_Event.EventSetTerminalOption { add { add_EventSetTerminalOption(Convertir<IUCSAPIEvents_EventSetTerminalOptionEventHandler>(value)); } remove { remove_EventSetTerminalOption(Convertir<IUCSAPIEvents_EventSetTerminalOptionEventHandler>(value)); } }
        /// <summary>
        /// The handler's method must take ten ints for the conversion to succeed.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalStatusExEventHandler IUCSAPIEvents_Event.EventTerminalStatusEx { add { add_EventTerminalStatusEx(Convertir<IUCSAPIEvents_EventTerminalStatusExEventHandler>(value)); } remove { remove_EventTerminalStatusEx(Convertir<IUCSAPIEvents_EventTerminalStatusExEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventEmergencyEventHandler IUCSAPIEvents_Event.EventEmergency { add { add_EventEmergency(Convertir<IUCSAPIEvents_EventEmergencyEventHandler>(value)); } remove { remove_EventEmergency(Convertir<IUCSAPIEvents_EventEmergencyEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetEmergencyEventHandler IUCSAPIEvents_Event.EventSetEmergency { add { add_EventSetEmergency(Convertir<IUCSAPIEvents_EventSetEmergencyEventHandler>(value)); } remove { remove_EventSetEmergency(Convertir<IUCSAPIEvents_EventSetEmergencyEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventTerminalControlEventHandler IUCSAPIEvents_Event.EventTerminalControl { add { add_EventTerminalControl(Convertir<IUCSAPIEvents_EventTerminalControlEventHandler>(value)); } remove { remove_EventTerminalControl(Convertir<IUCSAPIEvents_EventTerminalControlEventHandler>(value)); } }
        /// <summary>
        /// FaceInfo stays object through the conversion.
        /// </summary>
        event _DIUCSAPIEvents_EventRegistFaceEventHandler IUCSAPIEvents_Event.EventRegistFace { add { add_EventRegistFace(Convertir<IUCSAPIEvents_EventRegistFaceEventHandler>(value)); } remove { remove_EventRegistFace(Convertir<IUCSAPIEvents_EventRegistFaceEventHandler>(value)); } }
        /// <summary>
        /// The handler must take three ints, an object and a string, matching
        /// IUCSAPIEvents_EventACUStatusEventHandler.
        /// </summary>
        event _DIUCSAPIEvents_EventACUStatusEventHandler IUCSAPIEvents_Event.EventACUStatus { add { add_EventACUStatus(Convertir<IUCSAPIEvents_EventACUStatusEventHandler>(value)); } remove { remove_EventACUStatus(Convertir<IUCSAPIEvents_EventACUStatusEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetOptionFromACUEventHandler IUCSAPIEvents_Event.EventGetOptionFromACU { add { add_EventGetOptionFromACU(Convertir<IUCSAPIEvents_EventGetOptionFromACUEventHandler>(value)); } remove { remove_EventGetOptionFromACU(Convertir<IUCSAPIEvents_EventGetOptionFromACUEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetOptionToACUEventHandler IUCSAPIEvents_Event.EventSetOptionToACU { add { add_EventSetOptionToACU(Convertir<IUCSAPIEvents_EventSetOptionToACUEventHandler>(value)); } remove { remove_EventSetOptionToACU(Convertir<IUCSAPIEvents_EventSetOptionToACUEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler IUCSAPIEvents_Event.EventGetLockScheduleFromACU { add { add_EventGetLockScheduleFromACU(Convertir<IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler>(value)); } remove { remove_EventGetLockScheduleFromACU(Convertir<IUCSAPIEvents_EventGetLockScheduleFromACUEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler IUCSAPIEvents_Event.EventSetLockScheduleToACU { add { add_EventSetLockScheduleToACU(Convertir<IUCSAPIEvents_EventSetLockScheduleToACUEventHandler>(value)); } remove { remove_EventSetLockScheduleToACU(Convertir<IUCSAPIEvents_EventSetLockScheduleToACUEventHandler>(value)); } }
        /// <summary>
        /// Six ints in the handler, TerminalID first.
        /// </summary>
        event _DIUCSAPIEvents_EventAlarmFromACUEventHandler IUCSAPIEvents_Event.EventAlarmFromACU { add { add_EventAlarmFromACU(Convertir<IUCSAPIEvents_EventAlarmFromACUEventHandler>(value)); } remove { remove_EventAlarmFromACU(Convertir<IUCSAPIEvents_EventAlarmFromACUEventHandler>(value)); } }
        /// <summary>
        /// A handler whose third parameter is int rather than byte makes Convertir throw here.
        /// </summary>
        event _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler IUCSAPIEvents_Event.EventGetSirenFromTerminal { add { add_EventGetSirenFromTerminal(Convertir<IUCSAPIEvents_EventGetSirenFromTerminalEventHandler>(value)); } remove { remove_EventGetSirenFromTerminal(Convertir<IUCSAPIEvents_EventGetSirenFromTerminalEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler IUCSAPIEvents_Event.EventSetSirenToTerminal { add { add_EventSetSirenToTerminal(Convertir<IUCSAPIEvents_EventSetSirenToTerminalEventHandler>(value)); } remove { remove_EventSetSirenToTerminal(Convertir<IUCSAPIEvents_EventSetSirenToTerminalEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventGetTerminalTimeEventHandler IUCSAPIEvents_Event.EventGetTerminalTime { add { add_EventGetTerminalTime(Convertir<IUCSAPIEvents_EventGetTerminalTimeEventHandler>(value)); } remove { remove_EventGetTerminalTime(Convertir<IUCSAPIEvents_EventGetTerminalTimeEventHandler>(value)); } }
        /// <summary>
        /// The three byte parameters must be byte in the handler for the conversion to bind.
        /// </summary>
        event _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler IUCSAPIEvents_Event.EventGetFpMinutiaeFromTerminal { add { add_EventGetFpMinutiaeFromTerminal(Convertir<IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler>(value)); } remove { remove_EventGetFpMinutiaeFromTerminal(Convertir<IUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler>(value)); } }
        event _DIUCSAPIEvents_EventAntipassbackExEventHandler IUCSAPIEvents_Event.EventAntipassbackEx { add { add_EventAntipassbackEx(Convertir<IUCSAPIEvents_EventAntipassbackExEventHandler>(value)); } remove { remove_EventAntipassbackEx(Convertir<IUCSAPIEvents_EventAntipassbackExEventHandler>(value)); } }
        /// <summary>
        /// The handler must take two ints and three strings.
        /// </summary>
        event _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler IUCSAPIEvents_Event.EventGetVoipInfoFromTerminal { add { add_EventGetVoipInfoFromTerminal(Convertir<IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler>(value)); } remove { remove_EventGetVoipInfoFromTerminal(Convertir<IUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler>(value)); } }
        /// <summary>
        /// The last accessor pair, converting and forwarding like every one above.
        /// </summary>
        event _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler IUCSAPIEvents_Event.EventSetVoipInfoToTerminal { add { add_EventSetVoipInfoToTerminal(Convertir<IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler>(value)); } remove { remove_EventSetVoipInfoToTerminal(Convertir<IUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler>(value)); } }
    }
}
