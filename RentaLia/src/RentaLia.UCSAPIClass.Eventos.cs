/*
 * Makes the COM server's outgoing notifications available as ordinary .NET events on the partial
 * class, one event per notification, each with its own handler delegate type. None of the events
 * has a C# body: each add and remove accessor is supplied at run time and goes through the
 * interface's event provider, so a handler only starts receiving calls once that subscription has
 * reached the server. Callers attach handlers to the events they need, and only the server decides
 * when each one fires.
 */
namespace RentaLia
{
    public partial class UCSAPIClass
    {
        /// <summary>
        /// Events of both source interfaces; subscribing goes through the event provider of the
        /// interface, which advises a sink at the server's connection point.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventTerminalConnectedEventHandler EventTerminalConnected;
        /// <summary>
        /// Because it is extern, this event and every one below it has no backing delegate field,
        /// so code inside the class cannot raise it; a handler runs only when the server makes the
        /// callback. Declaring it virtual lets a derived class override the add and remove
        /// accessors.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventTerminalDisconnectedEventHandler EventTerminalDisconnected;
        public virtual extern event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler EventRealTimeAccessLog;
        public virtual extern event _DIUCSAPIEvents_EventGetAccessLogEventHandler EventGetAccessLog;
        public virtual extern event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler EventGetAccessLogCount;
        public virtual extern event _DIUCSAPIEvents_EventAddUserEventHandler EventAddUser;
        public virtual extern event _DIUCSAPIEvents_EventDeleteUserEventHandler EventDeleteUser;
        public virtual extern event _DIUCSAPIEvents_EventGetUserCountEventHandler EventGetUserCount;
        public virtual extern event _DIUCSAPIEvents_EventGetUserInfoListEventHandler EventGetUserInfoList;
        public virtual extern event _DIUCSAPIEvents_EventGetUserDataEventHandler EventGetUserData;
        /// <summary>
        /// EventAuthTypeWithUserID and EventAuthTypeWithUniqueID further down are separate events
        /// with separate delegate types. A handler attached to one receives nothing from the other,
        /// so code that must see both has to subscribe to each.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventAuthTypeWithUserIDEventHandler EventAuthTypeWithUserID;
        public virtual extern event _DIUCSAPIEvents_EventVerifyCardEventHandler EventVerifyCard;
        public virtual extern event _DIUCSAPIEvents_EventVerifyPasswordEventHandler EventVerifyPassword;
        public virtual extern event _DIUCSAPIEvents_EventVerifyFinger1to1EventHandler EventVerifyFinger1to1;
        public virtual extern event _DIUCSAPIEvents_EventVerifyFinger1toNEventHandler EventVerifyFinger1toN;
        public virtual extern event _DIUCSAPIEvents_EventFirmwareUpgradingEventHandler EventFirmwareUpgrading;
        public virtual extern event _DIUCSAPIEvents_EventFirmwareUpgradedEventHandler EventFirmwareUpgraded;
        public virtual extern event _DIUCSAPIEvents_EventFirmwareVersionEventHandler EventFirmwareVersion;
        public virtual extern event _DIUCSAPIEvents_EventOpenDoorEventHandler EventOpenDoor;
        public virtual extern event _DIUCSAPIEvents_EventTerminalStatusEventHandler EventTerminalStatus;
        public virtual extern event _DIUCSAPIEvents_EventControlPeripheralDeviceEventHandler EventControlPeripheralDevice;
        public virtual extern event _DIUCSAPIEvents_EventSetTAFunctionEventHandler EventSetTAFunction;
        public virtual extern event _DIUCSAPIEvents_EventSetTATimeEventHandler EventSetTATime;
        public virtual extern event _DIUCSAPIEvents_EventGetTAFunctionEventHandler EventGetTAFunction;
        public virtual extern event _DIUCSAPIEvents_EventAuthTypeWithUniqueIDEventHandler EventAuthTypeWithUniqueID;
        public virtual extern event _DIUCSAPIEvents_EventDeleteAllUserEventHandler EventDeleteAllUser;
        public virtual extern event _DIUCSAPIEvents_EventPictureLogEventHandler EventPictureLog;
        public virtual extern event _DIUCSAPIEvents_EventAntipassbackEventHandler EventAntipassback;
        public virtual extern event _DIUCSAPIEvents_EventSetAccessControlDataEventHandler EventSetAccessControlData;
        public virtual extern event _DIUCSAPIEvents_EventFingerImageDataEventHandler EventFingerImageData;
        public virtual extern event _DIUCSAPIEvents_EventUserFileUpgradingEventHandler EventUserFileUpgrading;
        public virtual extern event _DIUCSAPIEvents_EventUserFileUpgradedEventHandler EventUserFileUpgraded;
        public virtual extern event _DIUCSAPIEvents_EventPrivateMessageEventHandler EventPrivateMessage;
        public virtual extern event _DIUCSAPIEvents_EventPublicMessageEventHandler EventPublicMessage;
        public virtual extern event _DIUCSAPIEvents_EventSetSmartCardLayoutEventHandler EventSetSmartCardLayout;
        public virtual extern event _DIUCSAPIEvents_EventSetWiegandFormatEventHandler EventSetWiegandFormat;
        public virtual extern event _DIUCSAPIEvents_EventGetTerminalOptionEventHandler EventGetTerminalOption;
        public virtual extern event _DIUCSAPIEvents_EventSetTerminalOptionEventHandler EventSetTerminalOption;
        /// <summary>
        /// The same holds for the Ex variants. EventTerminalStatusEx here and EventAntipassbackEx
        /// below are separate from EventTerminalStatus and EventAntipassback, and each needs its
        /// own subscription.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventTerminalStatusExEventHandler EventTerminalStatusEx;
        public virtual extern event _DIUCSAPIEvents_EventEmergencyEventHandler EventEmergency;
        public virtual extern event _DIUCSAPIEvents_EventSetEmergencyEventHandler EventSetEmergency;
        public virtual extern event _DIUCSAPIEvents_EventTerminalControlEventHandler EventTerminalControl;
        public virtual extern event _DIUCSAPIEvents_EventRegistFaceEventHandler EventRegistFace;
        /// <summary>
        /// Every handler type in the list has the same _DIUCSAPIEvents_ prefix, so a type name does
        /// not show which of the two source interfaces an event belongs to.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventACUStatusEventHandler EventACUStatus;
        public virtual extern event _DIUCSAPIEvents_EventGetOptionFromACUEventHandler EventGetOptionFromACU;
        public virtual extern event _DIUCSAPIEvents_EventSetOptionToACUEventHandler EventSetOptionToACU;
        public virtual extern event _DIUCSAPIEvents_EventGetLockScheduleFromACUEventHandler EventGetLockScheduleFromACU;
        public virtual extern event _DIUCSAPIEvents_EventSetLockScheduleToACUEventHandler EventSetLockScheduleToACU;
        public virtual extern event _DIUCSAPIEvents_EventAlarmFromACUEventHandler EventAlarmFromACU;
        public virtual extern event _DIUCSAPIEvents_EventGetSirenFromTerminalEventHandler EventGetSirenFromTerminal;
        public virtual extern event _DIUCSAPIEvents_EventSetSirenToTerminalEventHandler EventSetSirenToTerminal;
        public virtual extern event _DIUCSAPIEvents_EventGetTerminalTimeEventHandler EventGetTerminalTime;
        public virtual extern event _DIUCSAPIEvents_EventGetFpMinutiaeFromTerminalEventHandler EventGetFpMinutiaeFromTerminal;
        public virtual extern event _DIUCSAPIEvents_EventAntipassbackExEventHandler EventAntipassbackEx;
        public virtual extern event _DIUCSAPIEvents_EventGetVoipInfoFromTerminalEventHandler EventGetVoipInfoFromTerminal;
        /// <summary>
        /// The parameters a handler receives are fixed by its delegate type, so changing what a
        /// handler gets means changing that delegate; the declaration here names only the type.
        /// </summary>
        public virtual extern event _DIUCSAPIEvents_EventSetVoipInfoToTerminalEventHandler EventSetVoipInfoToTerminal;
    }
}
