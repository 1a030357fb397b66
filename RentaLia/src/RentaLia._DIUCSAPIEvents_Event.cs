/*
 * Routes callbacks from the COM source interface _DIUCSAPIEvents to managed delegates. A caller
 * subscribes through the _DIUCSAPIEvents_Event interface, whose ComEventInterface attribute ties
 * it to _DIUCSAPIEvents_EventProvider. That provider's explicit event accessors hand each handler
 * to its add_ or remove_ method. A _DIUCSAPIEvents_SinkHelper implements every _DIUCSAPIEvents
 * callback, and each callback invokes its one matching delegate field when that field is non-null
 * and otherwise returns. The helper's public delegate fields and its m_dwCookie are left for other
 * code to fill in, so a callback that arrives while its field is still null is dropped.
 */
namespace RentaLia
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Managed view of the _DIUCSAPIEvents connection point: subscribing to an event here goes to
    /// _DIUCSAPIEvents_EventProvider, which advises a sink helper for the handler.
    /// </summary>
    [ComEventInterface(typeof(_DIUCSAPIEvents), typeof(_DIUCSAPIEvents_EventProvider))]
    [ComVisible(false)]
    public interface _DIUCSAPIEvents_Event
    {
        /// <summary>
        /// Each event here is declared separately in four places: this interface, the sink callback
        /// of the same name, the sink's m_…Delegate field and the provider's explicit accessor, all
        /// using the same delegate type. Nothing checks that they agree, so adding, renaming or
        /// retyping an event means changing all four together. ComVisible(false) keeps this
        /// managed-side interface out of COM's view; COM clients see only the _DIUCSAPIEvents
        /// interface that the sink implements.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalConnectedEventHandler EventTerminalConnected;
        event _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler EventTerminalDisconnected;
        /// <summary>
        /// The sink passes only a terminal ID for this event, so a handler learns which terminal
        /// raised it and nothing more from the call itself.
        /// </summary>
        event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler EventRealTimeAccessLog;
        event _DIUCSAPIEvents_EventGetAccessLogEventHandler EventGetAccessLog;
        event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler EventGetAccessLogCount;
        /// <summary>
        /// From here on, events whose sink callbacks begin with ClientID pass that value first and
        /// TerminalID second. Events with no ClientID, such as EventAuthTypeWithUserID or
        /// EventVerifyCard, start with TerminalID instead.
        /// </summary>
        event _DIUCSAPIEvents_EventAddUserEventHandler EventAddUser;
        event _DIUCSAPIEvents_EventDeleteUserEventHandler EventDeleteUser;
        event _DIUCSAPIEvents_EventGetUserCountEventHandler EventGetUserCount;
        event _DIUCSAPIEvents_EventGetUserInfoListEventHandler EventGetUserInfoList;
        event _DIUCSAPIEvents_EventGetUserDataEventHandler EventGetUserData;
        event _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler EventAuthTypeWithUserID;
        event _DIUCSAPIEvents_EventVerifyCardEventHandler EventVerifyCard;
        event _DIUCSAPIEvents_EventVerifyPasswordEventHandler EventVerifyPassword;
        event _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler EventVerifyFinger1to1;
        event _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler EventVerifyFinger1toN;
        event _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler EventFirmwareUpgrading;
        event _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler EventFirmwareUpgraded;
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
        /// <summary>
        /// The sink forwards EventPrivateMessage with a TerminalID and a Reserved int, while
        /// EventPublicMessage gets ClientID and TerminalID. The two events do not share an argument
        /// shape despite the similar names.
        /// </summary>
        event _DIUCSAPIEvents_EventPrivateMessageEventHandler EventPrivateMessage;
        event _DIUCSAPIEvents_EventPublicMessageEventHandler EventPublicMessage;
        event _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler EventSetSmartCardLayout;
        event _DIUCSAPIEvents_EventSetWiegandFormatEventHandler EventSetWiegandFormat;
        event _DIUCSAPIEvents_EventGetTerminalOptionEventHandler EventGetTerminalOption;
        event _DIUCSAPIEvents_EventSetTerminalOptionEventHandler EventSetTerminalOption;
        event _DIUCSAPIEvents_EventTerminalStatusExEventHandler EventTerminalStatusEx;
        event _DIUCSAPIEvents_EventEmergencyEventHandler EventEmergency;
        event _DIUCSAPIEvents_EventSetEmergencyEventHandler EventSetEmergency;
        event _DIUCSAPIEvents_EventTerminalControlEventHandler EventTerminalControl;
        event _DIUCSAPIEvents_EventRegistFaceEventHandler EventRegistFace;
        event _DIUCSAPIEvents_EventACUStatusEventHandler EventACUStatus;
        event _DIUCSAPIEvents_EventGetOptionFromACUEventHandler EventGetOptionFromACU;
        event _DIUCSAPIEvents_EventSetOptionToACUEventHandler EventSetOptionToACU;
        event _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler EventGetLockScheduleFromACU;
        event _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler EventSetLockScheduleToACU;
        event _DIUCSAPIEvents_EventAlarmFromACUEventHandler EventAlarmFromACU;
        event _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler EventGetSirenFromTerminal;
        event _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler EventSetSirenToTerminal;
        event _DIUCSAPIEvents_EventGetTerminalTimeEventHandler EventGetTerminalTime;
        event _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler EventGetFpMinutiaeFromTerminal;
        event _DIUCSAPIEvents_EventAntipassbackExEventHandler EventAntipassbackEx;
        event _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler EventGetVoipInfoFromTerminal;
        event _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler EventSetVoipInfoToTerminal;
    }

    /// <summary>
    /// One helper per subscribed handler is advised at the connection point; it receives every
    /// _DIUCSAPIEvents call and forwards only the one whose delegate field the provider set.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DIUCSAPIEvents_SinkHelper : _DIUCSAPIEvents
    {
        /// <summary>
        /// One public field per event, each holding the single handler that the matching callback
        /// below forwards to. A new helper starts with every field null, so it forwards nothing
        /// until a field is assigned. Because the fields are public, code outside this class can
        /// set them directly; replacing a field's value swaps the handler for every later callback
        /// on this helper.
        /// </summary>
        public _DIUCSAPIEvents_EventTerminalConnectedEventHandler m_EventTerminalConnectedDelegate;
        public _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler m_EventTerminalDisconnectedDelegate;
        public _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler m_EventRealTimeAccessLogDelegate;
        public _DIUCSAPIEvents_EventGetAccessLogEventHandler m_EventGetAccessLogDelegate;
        public _DIUCSAPIEvents_EventGetAccessLogCountEventHandler m_EventGetAccessLogCountDelegate;
        public _DIUCSAPIEvents_EventAddUserEventHandler m_EventAddUserDelegate;
        public _DIUCSAPIEvents_EventDeleteUserEventHandler m_EventDeleteUserDelegate;
        public _DIUCSAPIEvents_EventGetUserCountEventHandler m_EventGetUserCountDelegate;
        public _DIUCSAPIEvents_EventGetUserInfoListEventHandler m_EventGetUserInfoListDelegate;
        public _DIUCSAPIEvents_EventGetUserDataEventHandler m_EventGetUserDataDelegate;
        public _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler m_EventAuthTypeWithUserIDDelegate;
        public _DIUCSAPIEvents_EventVerifyCardEventHandler m_EventVerifyCardDelegate;
        public _DIUCSAPIEvents_EventVerifyPasswordEventHandler m_EventVerifyPasswordDelegate;
        public _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler m_EventVerifyFinger1to1Delegate;
        public _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler m_EventVerifyFinger1toNDelegate;
        public _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler m_EventFirmwareUpgradingDelegate;
        public _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler m_EventFirmwareUpgradedDelegate;
        public _DIUCSAPIEvents_EventFirmwareVersionEventHandler m_EventFirmwareVersionDelegate;
        public _DIUCSAPIEvents_EventOpenDoorEventHandler m_EventOpenDoorDelegate;
        public _DIUCSAPIEvents_EventTerminalStatusEventHandler m_EventTerminalStatusDelegate;
        public _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler m_EventControlPeripheralDeviceDelegate;
        public _DIUCSAPIEvents_EventSetTAFunctionEventHandler m_EventSetTAFunctionDelegate;
        public _DIUCSAPIEvents_EventSetTATimeEventHandler m_EventSetTATimeDelegate;
        public _DIUCSAPIEvents_EventGetTAFunctionEventHandler m_EventGetTAFunctionDelegate;
        public _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler m_EventAuthTypeWithUniqueIDDelegate;
        public _DIUCSAPIEvents_EventDeleteAllUserEventHandler m_EventDeleteAllUserDelegate;
        public _DIUCSAPIEvents_EventPictureLogEventHandler m_EventPictureLogDelegate;
        public _DIUCSAPIEvents_EventAntipassbackEventHandler m_EventAntipassbackDelegate;
        public _DIUCSAPIEvents_EventSetAccessControlDataEventHandler m_EventSetAccessControlDataDelegate;
        public _DIUCSAPIEvents_EventFingerImageDataEventHandler m_EventFingerImageDataDelegate;
        public _DIUCSAPIEvents_EventUserFileUpgradingEventHandler m_EventUserFileUpgradingDelegate;
        public _DIUCSAPIEvents_EventUserFileUpgradedEventHandler m_EventUserFileUpgradedDelegate;
        public _DIUCSAPIEvents_EventPrivateMessageEventHandler m_EventPrivateMessageDelegate;
        public _DIUCSAPIEvents_EventPublicMessageEventHandler m_EventPublicMessageDelegate;
        public _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler m_EventSetSmartCardLayoutDelegate;
        public _DIUCSAPIEvents_EventSetWiegandFormatEventHandler m_EventSetWiegandFormatDelegate;
        public _DIUCSAPIEvents_EventGetTerminalOptionEventHandler m_EventGetTerminalOptionDelegate;
        public _DIUCSAPIEvents_EventSetTerminalOptionEventHandler m_EventSetTerminalOptionDelegate;
        public _DIUCSAPIEvents_EventTerminalStatusExEventHandler m_EventTerminalStatusExDelegate;
        public _DIUCSAPIEvents_EventEmergencyEventHandler m_EventEmergencyDelegate;
        public _DIUCSAPIEvents_EventSetEmergencyEventHandler m_EventSetEmergencyDelegate;
        public _DIUCSAPIEvents_EventTerminalControlEventHandler m_EventTerminalControlDelegate;
        public _DIUCSAPIEvents_EventRegistFaceEventHandler m_EventRegistFaceDelegate;
        public _DIUCSAPIEvents_EventACUStatusEventHandler m_EventACUStatusDelegate;
        public _DIUCSAPIEvents_EventGetOptionFromACUEventHandler m_EventGetOptionFromACUDelegate;
        public _DIUCSAPIEvents_EventSetOptionToACUEventHandler m_EventSetOptionToACUDelegate;
        public _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler m_EventGetLockScheduleFromACUDelegate;
        public _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler m_EventSetLockScheduleToACUDelegate;
        public _DIUCSAPIEvents_EventAlarmFromACUEventHandler m_EventAlarmFromACUDelegate;
        public _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler m_EventGetSirenFromTerminalDelegate;
        public _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler m_EventSetSirenToTerminalDelegate;
        public _DIUCSAPIEvents_EventGetTerminalTimeEventHandler m_EventGetTerminalTimeDelegate;
        public _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler m_EventGetFpMinutiaeFromTerminalDelegate;
        public _DIUCSAPIEvents_EventAntipassbackExEventHandler m_EventAntipassbackExDelegate;
        public _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler m_EventGetVoipInfoFromTerminalDelegate;
        public _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler m_EventSetVoipInfoToTerminalDelegate;
        /// <summary>
        /// An int kept beside the delegates. The constructor sets it to 0, and no method in this
        /// class reads or changes it afterwards, so any other value comes from outside the class.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly can create a helper. Every new instance starts
        /// with all delegate fields null and m_dwCookie at 0.
        /// </summary>
        internal _DIUCSAPIEvents_SinkHelper()
        {
            // A fresh int field would already be 0; the explicit assignment only makes the
            // starting value visible.
            m_dwCookie = 0;
        }

        /// <summary>
        /// TerminalIP arrives as a COM BSTR that the interop marshaler turns into a .NET string,
        /// and both arguments go to the handler unchanged. Example: a call with TerminalID 12 and a
        /// handler assigned gives that handler 12 and the same string. With the field null, the
        /// call returns at once and leaves no trace.
        /// </summary>
        public void EventTerminalConnected(int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TerminalIP)
        {
            // The null test keeps an unsubscribed event harmless. Without it, a callback for an
            // event with no handler would throw NullReferenceException, and the runtime would
            // report that failure back to the COM caller as an error HRESULT. Every callback below
            // repeats this same test on its own field.
            if (m_EventTerminalConnectedDelegate != null)
                m_EventTerminalConnectedDelegate(TerminalID, TerminalIP);
        }

        /// <summary>
        /// Only the terminal ID is passed. A handler that needs the IP given earlier by
        /// EventTerminalConnected has to have kept it, because this helper stores no argument
        /// between calls.
        /// </summary>
        public void EventTerminalDisconnected(int TerminalID)
        {
            if (m_EventTerminalDisconnectedDelegate != null)
                m_EventTerminalDisconnectedDelegate(TerminalID);
        }

        /// <summary>
        /// Only the ID crosses here, so the handler gets no log record from this call's arguments.
        /// </summary>
        public void EventRealTimeAccessLog(int TerminalID)
        {
            if (m_EventRealTimeAccessLogDelegate != null)
                m_EventRealTimeAccessLogDelegate(TerminalID);
        }

        /// <summary>
        /// Argument order is kept exactly as the COM caller sent it: ClientID first, then
        /// TerminalID. Because both are ints, a delegate type that swapped them would still compile
        /// and silently mislabel the values.
        /// </summary>
        public void EventGetAccessLog(int ClientID, int TerminalID)
        {
            if (m_EventGetAccessLogDelegate != null)
                m_EventGetAccessLogDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// LogCount is forwarded without a range check, so zero or a negative count reaches the
        /// handler as sent.
        /// </summary>
        public void EventGetAccessLogCount(int ClientID, int TerminalID, int LogCount)
        {
            if (m_EventGetAccessLogCountDelegate != null)
                m_EventGetAccessLogCountDelegate(ClientID, TerminalID, LogCount);
        }

        /// <summary>
        /// UserID is passed as a plain int. Adding a user and deleting one use the same three-int
        /// shape, so only the field that holds the handler tells the two apart.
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
        /// AdminCount and UserCount arrive as two ints and stay separate; the sink does not add
        /// them. Example: AdminCount 2 and UserCount 40 reach the handler as 2 and 40, so any total
        /// is the handler's to compute.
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

        /// <summary>
        /// Carries no ClientID, so the handler cannot tell from the arguments which client request,
        /// if any, this answers.
        /// </summary>
        public void EventAuthTypeWithUserID(int TerminalID, int UserID)
        {
            if (m_EventAuthTypeWithUserIDDelegate != null)
                m_EventAuthTypeWithUserIDDelegate(TerminalID, UserID);
        }

        /// <summary>
        /// TextRFID is marshaled from a BSTR and passed on as text without parsing. AuthMode and
        /// AntipassbackLevel are raw ints that this class never interprets, so any meaning of their
        /// values rests with the handler.
        /// </summary>
        public void EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string TextRFID)
        {
            if (m_EventVerifyCardDelegate != null)
                m_EventVerifyCardDelegate(TerminalID, AuthMode, AntipassbackLevel, TextRFID);
        }

        /// <summary>
        /// The password string is forwarded as received. The sink neither checks it nor keeps it in
        /// any field after the call.
        /// </summary>
        public void EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password)
        {
            if (m_EventVerifyPasswordDelegate != null)
                m_EventVerifyPasswordDelegate(TerminalID, UserID, AuthMode, AntipassbackLevel, Password);
        }

        /// <summary>
        /// UnmanagedType.Struct on an object parameter means FingerData arrives as a VARIANT. The
        /// runtime converts it to a managed object; a VARIANT holding a SAFEARRAY of bytes becomes
        /// a byte[]. The sink passes that object reference on without casting it, so the handler
        /// must check its runtime type before use.
        /// </summary>
        public void EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData)
        {
            if (m_EventVerifyFinger1to1Delegate != null)
                m_EventVerifyFinger1to1Delegate(TerminalID, UserID, AuthMode, SecurityLevel, AntipassbackLevel, FingerData);
        }

        /// <summary>
        /// Differs from the 1:1 callback by having InputIDLength in place of UserID and a different
        /// argument order: SecurityLevel comes after InputIDLength. The delegate type must follow
        /// this order, not the 1:1 one.
        /// </summary>
        public void EventVerifyFinger1toN(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FingerData)
        {
            if (m_EventVerifyFinger1toNDelegate != null)
                m_EventVerifyFinger1toNDelegate(TerminalID, AuthMode, InputIDLength, SecurityLevel, AntipassbackLevel, FingerData);
        }

        /// <summary>
        /// Progress values pass through raw; the sink computes no percentage. Example: CurrentIndex
        /// 3 and TotalNumber 10 reach the handler as 3 and 10, and 3 * 100 / 10 gives 30 there. A
        /// TotalNumber of 0 is forwarded too, so a handler that divides by it must test for 0
        /// itself.
        /// </summary>
        public void EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {
            if (m_EventFirmwareUpgradingDelegate != null)
                m_EventFirmwareUpgradingDelegate(ClientID, TerminalID, CurrentIndex, TotalNumber);
        }

        /// <summary>
        /// Has no progress arguments. A handler tracking an upgrade from EventFirmwareUpgrading can
        /// use this call, keyed by ClientID and TerminalID, as the end of that sequence.
        /// </summary>
        public void EventFirmwareUpgraded(int ClientID, int TerminalID)
        {
            if (m_EventFirmwareUpgradedDelegate != null)
                m_EventFirmwareUpgradedDelegate(ClientID, TerminalID);
        }

        /// <summary>
        /// Version is marshaled from a BSTR and forwarded unparsed.
        /// </summary>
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
        /// The three status ints are passed positionally. EventTerminalStatusEx below starts with
        /// the same five arguments and adds more, but it goes through a separate field, so a
        /// handler on one never sees calls made to the other.
        /// </summary>
        public void EventTerminalStatus(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus)
        {
            if (m_EventTerminalStatusDelegate != null)
                m_EventTerminalStatusDelegate(ClientID, TerminalID, TerminalStatus, DoorStatus, CoverStatus);
        }

        /// <summary>
        /// The first argument here is named Handle rather than ClientID. It still goes first and
        /// unchanged, so a handler written for the ClientID-first pattern will receive it in that
        /// slot.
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

        /// <summary>
        /// TAMode is forwarded as an int with no check of its value.
        /// </summary>
        public void EventGetTAFunction(int ClientID, int TerminalID, int TAMode)
        {
            if (m_EventGetTAFunctionDelegate != null)
                m_EventGetTAFunctionDelegate(ClientID, TerminalID, TAMode);
        }

        /// <summary>
        /// UniqueID is a BSTR turned into a string and forwarded unchanged; nothing here converts
        /// it to a number.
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

        /// <summary>
        /// Only the terminal ID is passed, as with EventRealTimeAccessLog.
        /// </summary>
        public void EventPictureLog(int TerminalID)
        {
            if (m_EventPictureLogDelegate != null)
                m_EventPictureLogDelegate(TerminalID);
        }

        public void EventAntipassback(int TerminalID, int UserID)
        {
            if (m_EventAntipassbackDelegate != null)
                m_EventAntipassbackDelegate(TerminalID, UserID);
        }

        /// <summary>
        /// DataType is passed through unchecked, so one handler can receive every data type this
        /// callback reports and must branch on the value itself.
        /// </summary>
        public void EventSetAccessControlData(int ClientID, int TerminalID, int DataType)
        {
            if (m_EventSetAccessControlDataDelegate != null)
                m_EventSetAccessControlDataDelegate(ClientID, TerminalID, DataType);
        }

        /// <summary>
        /// A terminal ID alone; the callback carries no image bytes in its arguments.
        /// </summary>
        public void EventFingerImageData(int TerminalID)
        {
            if (m_EventFingerImageDataDelegate != null)
                m_EventFingerImageDataDelegate(TerminalID);
        }

        /// <summary>
        /// Same progress shape as the firmware callbacks but routed to its own field, so a firmware
        /// handler never sees these calls. Example: CurrentIndex 5 and TotalNumber 5 arrive as 5
        /// and 5, with no end flag added.
        /// </summary>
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
        /// Reserved is forwarded like any other int; the sink gives it no special treatment.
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
        /// Ten ints forwarded positionally, including the three Reserved values. Since every
        /// argument is an int, a delegate type that reordered any two would still compile and
        /// mislabel the values without warning, so the parameter order must match this method
        /// exactly.
        /// </summary>
        public void EventTerminalStatusEx(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus, int LockStatus, int OpenStatus, int Reserved1, int Reserved2, int Reserved3)
        {
            if (m_EventTerminalStatusExDelegate != null)
                m_EventTerminalStatusExDelegate(ClientID, TerminalID, TerminalStatus, DoorStatus, CoverStatus, LockStatus, OpenStatus, Reserved1, Reserved2, Reserved3);
        }

        /// <summary>
        /// SignalType and SignalValue are raw ints, passed with both Reserved values in the order
        /// received.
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
        /// LockStatus and lockType keep their names as written and are passed in that order.
        /// </summary>
        public void EventTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType)
        {
            if (m_EventTerminalControlDelegate != null)
                m_EventTerminalControlDelegate(ClientID, TerminalID, LockStatus, lockType);
        }

        /// <summary>
        /// Combines progress counters with a FaceInfo VARIANT. Each call's FaceInfo object is
        /// handed to the handler as marshaled, with no cast.
        /// </summary>
        public void EventRegistFace(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object FaceInfo)
        {
            if (m_EventRegistFaceDelegate != null)
                m_EventRegistFaceDelegate(ClientID, TerminalID, CurrentIndex, TotalNumber, FaceInfo);
        }

        /// <summary>
        /// The status comes in three forms: a length, a VARIANT-marshaled binStatus and a BSTR
        /// strStatus. All three are forwarded together without checking lenStatus against the real
        /// size of binStatus, so the handler sees exactly what the caller supplied.
        /// </summary>
        public void EventACUStatus(int ClientID, int TerminalID, int lenStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binStatus, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strStatus)
        {
            if (m_EventACUStatusDelegate != null)
                m_EventACUStatusDelegate(ClientID, TerminalID, lenStatus, binStatus, strStatus);
        }

        /// <summary>
        /// Mirrors EventACUStatus for options: a length, a VARIANT and a string, passed on
        /// unchecked and in that order.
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

        /// <summary>
        /// LockIndex is forwarded as an int with no bounds test.
        /// </summary>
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
        /// Six ints and no ClientID. Account, Qualifier, Event, Partition and TargetID keep their
        /// names and order here, and each is handed on unchanged.
        /// </summary>
        public void EventAlarmFromACU(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID)
        {
            if (m_EventAlarmFromACUDelegate != null)
                m_EventAlarmFromACUDelegate(TerminalID, Account, Qualifier, Event, Partition, TargetID);
        }

        /// <summary>
        /// cntSiren is a System.Byte, so it ranges from 0 to 255 and stays a byte in the delegate
        /// call rather than being widened to int.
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
        /// Eight arguments: three bytes (minType, minCount, matching), then minSize as an int, then
        /// the VARIANT and BSTR forms. The three adjacent bytes mean a delegate type that reordered
        /// them would still compile, so the order shown here must be kept.
        /// </summary>
        public void EventGetFpMinutiaeFromTerminal(int ClientID, int TerminalID, System.Byte minType, System.Byte minCount, System.Byte matching, int minSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object binMin, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string strMin)
        {
            if (m_EventGetFpMinutiaeFromTerminalDelegate != null)
                m_EventGetFpMinutiaeFromTerminalDelegate(ClientID, TerminalID, minType, minCount, matching, minSize, binMin, strMin);
        }

        /// <summary>
        /// ReaderID and WiegandID extend the two arguments of EventAntipassback. The two events use
        /// separate fields, so a handler on one does not receive the other.
        /// </summary>
        public void EventAntipassbackEx(int TerminalID, int UserID, int ReaderID, int WiegandID)
        {
            if (m_EventAntipassbackExDelegate != null)
                m_EventAntipassbackExDelegate(TerminalID, UserID, ReaderID, WiegandID);
        }

        /// <summary>
        /// ProxyAddr, LogonID and LogonPwd are each marshaled from a BSTR and forwarded as strings
        /// in that order. The sink stores none of them once the call returns.
        /// </summary>
        public void EventGetVoipInfoFromTerminal(int ClientID, int TerminalID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProxyAddr, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string LogonPwd)
        {
            if (m_EventGetVoipInfoFromTerminalDelegate != null)
                m_EventGetVoipInfoFromTerminalDelegate(ClientID, TerminalID, ProxyAddr, LogonID, LogonPwd);
        }

        /// <summary>
        /// The last callback follows the same null-tested forwarding as the rest. Any new
        /// _DIUCSAPIEvents member needs its own method here, or the class no longer implements the
        /// interface and will not compile.
        /// </summary>
        public void EventSetVoipInfoToTerminal(int ClientID, int TerminalID)
        {
            if (m_EventSetVoipInfoToTerminalDelegate != null)
                m_EventSetVoipInfoToTerminalDelegate(ClientID, TerminalID);
        }
    }

    /// <summary>
    /// The _DIUCSAPIEvents_Event events, forwarded to the add_/remove_ methods of the other part.
    /// </summary>
    internal sealed partial class _DIUCSAPIEvents_EventProvider
    {
        /// <summary>
        /// Each accessor explicitly implements _DIUCSAPIEvents_Event, so these events are reachable
        /// only through a reference typed as that interface. Code holding a _DIUCSAPIEvents_Event
        /// reference uses += to call add_EventX(value) and -= to call remove_EventX(value), passing
        /// the same delegate instance.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalConnectedEventHandler _DIUCSAPIEvents_Event.EventTerminalConnected { add { add_EventTerminalConnected(value); } remove { remove_EventTerminalConnected(value); } }
        event _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler _DIUCSAPIEvents_Event.EventTerminalDisconnected { add { add_EventTerminalDisconnected(value); } remove { remove_EventTerminalDisconnected(value); } }
        event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler _DIUCSAPIEvents_Event.EventRealTimeAccessLog { add { add_EventRealTimeAccessLog(value); } remove { remove_EventRealTimeAccessLog(value); } }
        event _DIUCSAPIEvents_EventGetAccessLogEventHandler _DIUCSAPIEvents_Event.EventGetAccessLog { add { add_EventGetAccessLog(value); } remove { remove_EventGetAccessLog(value); } }
        event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler _DIUCSAPIEvents_Event.EventGetAccessLogCount { add { add_EventGetAccessLogCount(value); } remove { remove_EventGetAccessLogCount(value); } }
        event _DIUCSAPIEvents_EventAddUserEventHandler _DIUCSAPIEvents_Event.EventAddUser { add { add_EventAddUser(value); } remove { remove_EventAddUser(value); } }
        event _DIUCSAPIEvents_EventDeleteUserEventHandler _DIUCSAPIEvents_Event.EventDeleteUser { add { add_EventDeleteUser(value); } remove { remove_EventDeleteUser(value); } }
        event _DIUCSAPIEvents_EventGetUserCountEventHandler _DIUCSAPIEvents_Event.EventGetUserCount { add { add_EventGetUserCount(value); } remove { remove_EventGetUserCount(value); } }
        event _DIUCSAPIEvents_EventGetUserInfoListEventHandler _DIUCSAPIEvents_Event.EventGetUserInfoList { add { add_EventGetUserInfoList(value); } remove { remove_EventGetUserInfoList(value); } }
        event _DIUCSAPIEvents_EventGetUserDataEventHandler _DIUCSAPIEvents_Event.EventGetUserData { add { add_EventGetUserData(value); } remove { remove_EventGetUserData(value); } }
        event _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler _DIUCSAPIEvents_Event.EventAuthTypeWithUserID { add { add_EventAuthTypeWithUserID(value); } remove { remove_EventAuthTypeWithUserID(value); } }
        event _DIUCSAPIEvents_EventVerifyCardEventHandler _DIUCSAPIEvents_Event.EventVerifyCard { add { add_EventVerifyCard(value); } remove { remove_EventVerifyCard(value); } }
        event _DIUCSAPIEvents_EventVerifyPasswordEventHandler _DIUCSAPIEvents_Event.EventVerifyPassword { add { add_EventVerifyPassword(value); } remove { remove_EventVerifyPassword(value); } }
        event _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler _DIUCSAPIEvents_Event.EventVerifyFinger1to1 { add { add_EventVerifyFinger1to1(value); } remove { remove_EventVerifyFinger1to1(value); } }
        event _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler _DIUCSAPIEvents_Event.EventVerifyFinger1toN { add { add_EventVerifyFinger1toN(value); } remove { remove_EventVerifyFinger1toN(value); } }
        event _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler _DIUCSAPIEvents_Event.EventFirmwareUpgrading { add { add_EventFirmwareUpgrading(value); } remove { remove_EventFirmwareUpgrading(value); } }
        event _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler _DIUCSAPIEvents_Event.EventFirmwareUpgraded { add { add_EventFirmwareUpgraded(value); } remove { remove_EventFirmwareUpgraded(value); } }
        event _DIUCSAPIEvents_EventFirmwareVersionEventHandler _DIUCSAPIEvents_Event.EventFirmwareVersion { add { add_EventFirmwareVersion(value); } remove { remove_EventFirmwareVersion(value); } }
        event _DIUCSAPIEvents_EventOpenDoorEventHandler _DIUCSAPIEvents_Event.EventOpenDoor { add { add_EventOpenDoor(value); } remove { remove_EventOpenDoor(value); } }
        /// <summary>
        /// The accessors test nothing: a null value, or a removal of a handler that was never
        /// added, still reaches the add_ or remove_ method exactly as given.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalStatusEventHandler _DIUCSAPIEvents_Event.EventTerminalStatus { add { add_EventTerminalStatus(value); } remove { remove_EventTerminalStatus(value); } }
        event _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler _DIUCSAPIEvents_Event.EventControlPeripheralDevice { add { add_EventControlPeripheralDevice(value); } remove { remove_EventControlPeripheralDevice(value); } }
        event _DIUCSAPIEvents_EventSetTAFunctionEventHandler _DIUCSAPIEvents_Event.EventSetTAFunction { add { add_EventSetTAFunction(value); } remove { remove_EventSetTAFunction(value); } }
        event _DIUCSAPIEvents_EventSetTATimeEventHandler _DIUCSAPIEvents_Event.EventSetTATime { add { add_EventSetTATime(value); } remove { remove_EventSetTATime(value); } }
        event _DIUCSAPIEvents_EventGetTAFunctionEventHandler _DIUCSAPIEvents_Event.EventGetTAFunction { add { add_EventGetTAFunction(value); } remove { remove_EventGetTAFunction(value); } }
        event _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler _DIUCSAPIEvents_Event.EventAuthTypeWithUniqueID { add { add_EventAuthTypeWithUniqueID(value); } remove { remove_EventAuthTypeWithUniqueID(value); } }
        event _DIUCSAPIEvents_EventDeleteAllUserEventHandler _DIUCSAPIEvents_Event.EventDeleteAllUser { add { add_EventDeleteAllUser(value); } remove { remove_EventDeleteAllUser(value); } }
        event _DIUCSAPIEvents_EventPictureLogEventHandler _DIUCSAPIEvents_Event.EventPictureLog { add { add_EventPictureLog(value); } remove { remove_EventPictureLog(value); } }
        event _DIUCSAPIEvents_EventAntipassbackEventHandler _DIUCSAPIEvents_Event.EventAntipassback { add { add_EventAntipassback(value); } remove { remove_EventAntipassback(value); } }
        event _DIUCSAPIEvents_EventSetAccessControlDataEventHandler _DIUCSAPIEvents_Event.EventSetAccessControlData { add { add_EventSetAccessControlData(value); } remove { remove_EventSetAccessControlData(value); } }
        event _DIUCSAPIEvents_EventFingerImageDataEventHandler _DIUCSAPIEvents_Event.EventFingerImageData { add { add_EventFingerImageData(value); } remove { remove_EventFingerImageData(value); } }
        event _DIUCSAPIEvents_EventUserFileUpgradingEventHandler _DIUCSAPIEvents_Event.EventUserFileUpgrading { add { add_EventUserFileUpgrading(value); } remove { remove_EventUserFileUpgrading(value); } }
        event _DIUCSAPIEvents_EventUserFileUpgradedEventHandler _DIUCSAPIEvents_Event.EventUserFileUpgraded { add { add_EventUserFileUpgraded(value); } remove { remove_EventUserFileUpgraded(value); } }
        event _DIUCSAPIEvents_EventPrivateMessageEventHandler _DIUCSAPIEvents_Event.EventPrivateMessage { add { add_EventPrivateMessage(value); } remove { remove_EventPrivateMessage(value); } }
        event _DIUCSAPIEvents_EventPublicMessageEventHandler _DIUCSAPIEvents_Event.EventPublicMessage { add { add_EventPublicMessage(value); } remove { remove_EventPublicMessage(value); } }
        event _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler _DIUCSAPIEvents_Event.EventSetSmartCardLayout { add { add_EventSetSmartCardLayout(value); } remove { remove_EventSetSmartCardLayout(value); } }
        event _DIUCSAPIEvents_EventSetWiegandFormatEventHandler _DIUCSAPIEvents_Event.EventSetWiegandFormat { add { add_EventSetWiegandFormat(value); } remove { remove_EventSetWiegandFormat(value); } }
        event _DIUCSAPIEvents_EventGetTerminalOptionEventHandler _DIUCSAPIEvents_Event.EventGetTerminalOption { add { add_EventGetTerminalOption(value); } remove { remove_EventGetTerminalOption(value); } }
        event _DIUCSAPIEvents_EventSetTerminalOptionEventHandler _DIUCSAPIEvents_Event.EventSetTerminalOption { add { add_EventSetTerminalOption(value); } remove { remove_EventSetTerminalOption(value); } }
        /// <summary>
        /// Every line here has the same shape, and each name must match its interface event
        /// exactly, or explicit implementation fails to compile.
        /// </summary>
        event _DIUCSAPIEvents_EventTerminalStatusExEventHandler _DIUCSAPIEvents_Event.EventTerminalStatusEx { add { add_EventTerminalStatusEx(value); } remove { remove_EventTerminalStatusEx(value); } }
        event _DIUCSAPIEvents_EventEmergencyEventHandler _DIUCSAPIEvents_Event.EventEmergency { add { add_EventEmergency(value); } remove { remove_EventEmergency(value); } }
        event _DIUCSAPIEvents_EventSetEmergencyEventHandler _DIUCSAPIEvents_Event.EventSetEmergency { add { add_EventSetEmergency(value); } remove { remove_EventSetEmergency(value); } }
        event _DIUCSAPIEvents_EventTerminalControlEventHandler _DIUCSAPIEvents_Event.EventTerminalControl { add { add_EventTerminalControl(value); } remove { remove_EventTerminalControl(value); } }
        event _DIUCSAPIEvents_EventRegistFaceEventHandler _DIUCSAPIEvents_Event.EventRegistFace { add { add_EventRegistFace(value); } remove { remove_EventRegistFace(value); } }
        event _DIUCSAPIEvents_EventACUStatusEventHandler _DIUCSAPIEvents_Event.EventACUStatus { add { add_EventACUStatus(value); } remove { remove_EventACUStatus(value); } }
        event _DIUCSAPIEvents_EventGetOptionFromACUEventHandler _DIUCSAPIEvents_Event.EventGetOptionFromACU { add { add_EventGetOptionFromACU(value); } remove { remove_EventGetOptionFromACU(value); } }
        event _DIUCSAPIEvents_EventSetOptionToACUEventHandler _DIUCSAPIEvents_Event.EventSetOptionToACU { add { add_EventSetOptionToACU(value); } remove { remove_EventSetOptionToACU(value); } }
        event _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler _DIUCSAPIEvents_Event.EventGetLockScheduleFromACU { add { add_EventGetLockScheduleFromACU(value); } remove { remove_EventGetLockScheduleFromACU(value); } }
        event _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler _DIUCSAPIEvents_Event.EventSetLockScheduleToACU { add { add_EventSetLockScheduleToACU(value); } remove { remove_EventSetLockScheduleToACU(value); } }
        event _DIUCSAPIEvents_EventAlarmFromACUEventHandler _DIUCSAPIEvents_Event.EventAlarmFromACU { add { add_EventAlarmFromACU(value); } remove { remove_EventAlarmFromACU(value); } }
        event _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler _DIUCSAPIEvents_Event.EventGetSirenFromTerminal { add { add_EventGetSirenFromTerminal(value); } remove { remove_EventGetSirenFromTerminal(value); } }
        event _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler _DIUCSAPIEvents_Event.EventSetSirenToTerminal { add { add_EventSetSirenToTerminal(value); } remove { remove_EventSetSirenToTerminal(value); } }
        event _DIUCSAPIEvents_EventGetTerminalTimeEventHandler _DIUCSAPIEvents_Event.EventGetTerminalTime { add { add_EventGetTerminalTime(value); } remove { remove_EventGetTerminalTime(value); } }
        event _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler _DIUCSAPIEvents_Event.EventGetFpMinutiaeFromTerminal { add { add_EventGetFpMinutiaeFromTerminal(value); } remove { remove_EventGetFpMinutiaeFromTerminal(value); } }
        event _DIUCSAPIEvents_EventAntipassbackExEventHandler _DIUCSAPIEvents_Event.EventAntipassbackEx { add { add_EventAntipassbackEx(value); } remove { remove_EventAntipassbackEx(value); } }
        event _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler _DIUCSAPIEvents_Event.EventGetVoipInfoFromTerminal { add { add_EventGetVoipInfoFromTerminal(value); } remove { remove_EventGetVoipInfoFromTerminal(value); } }
        /// <summary>
        /// The last accessor closes the set. With 56 events on the interface, this class needs 56
        /// accessors, and leaving any out leaves that interface member unimplemented.
        /// </summary>
        event _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler _DIUCSAPIEvents_Event.EventSetVoipInfoToTerminal { add { add_EventSetVoipInfoToTerminal(value); } remove { remove_EventSetVoipInfoToTerminal(value); } }
    }
}
