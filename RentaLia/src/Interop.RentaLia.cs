/*
 * Declares three COM interfaces so managed code can call into a registered COM component that
 * manages networked terminals. ITerminalUserData reads one user's data (flags, card, RFID,
 * password, fingerprint samples) and issues user commands to a terminal. ITerminalOption edits
 * terminal, siren, VoIP and ACU options through setters and getters. IUCSAPI starts and stops a
 * server and sends terminal commands. Most methods return void and take only a client and terminal
 * ID, so no result comes back from the call itself. Each interface is dual, so the CLR calls it
 * through the vtable in declaration order, and DispIds serve only late-bound IDispatch calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace RentaLia
{
    /// <summary>
    /// ComImport with this Guid binds the interface to the component's IID, so the Guid must match
    /// the registered type library. Because calls go through the vtable by position, inserting,
    /// removing or reordering members shifts every later slot.
    /// </summary>
    [Guid("859B6C25-EAB1-4623-8F08-A3B29DC0FE9A")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ITerminalUserData
    {
        // The members below come before DispId 29; their DispIds are not known here.
        int ErrorCode { get; }

        int UserID { get; }

        /// <summary>
        /// These flags are typed int rather than bool, so callers compare them with the numbers the
        /// component returns and do not treat them as C# booleans.
        /// </summary>
        int IsAdmin { get; }

        int IsAndOperation { get; }

        int IsFinger { get; }

        int IsCard { get; }

        int IsPassword { get; }

        int CardNumber { get; }

        /// <summary>
        /// The get_ prefix exposes a COM indexed property as a plain method. The marshaler turns
        /// the returned BSTR into a managed string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_RFID(int nIndex);

        /// <summary>
        /// The MarshalAs attribute sits on the getter, because the accessor is what returns the
        /// BSTR across the COM boundary.
        /// </summary>
        string Password { [return: MarshalAs(UnmanagedType.BStr)] get; }

        int TotalFingerCount { get; }

        int SampleNumber { get; }

        int CurrentIndex { get; }

        int TotalNumber { get; }

        /// <summary>
        /// From here on, DispIds are given explicitly, so late-bound callers reach these members by
        /// number whatever their position.
        /// </summary>
        [DispId(29)]
        int get_FingerID(int nIndex);

        /// <summary>
        /// Takes the same finger and sample pair as get_FPSampleData below, so a length and its
        /// data can be fetched with identical arguments.
        /// </summary>
        [DispId(30)]
        int get_FPSampleDataLength(int nFingerID, int nSampleNum);

        /// <summary>
        /// UnmanagedType.Struct marshals the return as a VARIANT, so the caller gets an object and
        /// must check its runtime type before casting.
        /// </summary>
        [DispId(32)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_FPSampleData(int nFingerID, int nSampleNum);

        /// <summary>
        /// Delete and get requests return void, so nothing about their outcome comes back in the
        /// call.
        /// </summary>
        [DispId(33)]
        void DeleteUserFromTerminal(int ClientID, int TerminalID, int UserID);

        [DispId(34)]
        void DeleteAllUserFromTerminal(int ClientID, int TerminalID);

        [DispId(35)]
        void GetUserInfoListFromTerminal(int ClientID, int TerminalID);

        [DispId(36)]
        void GetUserDataFromTerminal(int ClientID, int TerminalID, int UserID);

        [DispId(37)]
        void GetUserCountFromTerminal(int ClientID, int TerminalID);

        [DispId(38)]
        void RegistFaceFromTerminal(int ClientID, int TerminalID, int opt);
    }

    /// <summary>
    /// This second dual interface has its own IID. Its DispIds restart independently of
    /// ITerminalUserData's, so equal numbers on the two interfaces don't clash.
    /// </summary>
    [Guid("BA32AAD4-185C-4495-A545-219B5966E74A")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ITerminalOption
    {
        /// <summary>
        /// Get and set come in pairs keyed by ClientID and TerminalID, and neither returns data
        /// directly.
        /// </summary>
        [DispId(31)]
        void GetOptionFromTerminal(int ClientID, int TerminalID);

        [DispId(32)]
        void SetOptionToTerminal(int ClientID, int TerminalID);

        [DispId(33)]
        void Clear();

        /// <summary>
        /// Schedules are addressed by day, schedule type and slot index. The Initialize argument is
        /// passed as an int alongside the time fields.
        /// </summary>
        [DispId(41)]
        void SetDaySchedule(int Initialize, int DayOfWeek, int ScheduleType, int Index, int StartHour, int StartMinute, int EndHour, int EndMinute);

        [DispId(42)]
        void GetDaySchedule(int DayOfWeek, int ScheduleType, int Index);

        [DispId(46)]
        void SetHoliday(int Initialize, int HolidayType, int Month, int Day);

        [DispId(47)]
        void GetHoliday(int Index);

        /// <summary>
        /// The ACU has its own get and set pair, separate from GetOptionFromTerminal and
        /// SetOptionToTerminal.
        /// </summary>
        [DispId(48)]
        void GetOptionFromACU(int ClientID, int TerminalID);

        [DispId(49)]
        void SetOptionToACU(int ClientID, int TerminalID);

        /// <summary>
        /// A flag is set by index and value. ClearACUOptionFlag and ClearACUOptionData below reset
        /// these separately.
        /// </summary>
        [DispId(50)]
        void SetACUOptionFlag(int FlagIndex, int FlagValue);

        [DispId(51)]
        void ClearACUOptionFlag();

        [DispId(52)]
        void ClearACUOptionData();

        /// <summary>
        /// An address is passed as four separate ints, one per part, and must be read back through
        /// ACUGetNetAddress.
        /// </summary>
        [DispId(56)]
        void ACUSetNetAddress(int Index, int Addr1, int Addr2, int Addr3, int Addr4);

        /// <summary>
        /// The ref parameters carry the values out. C# requires each variable to be definitely
        /// assigned before the call, so callers initialize them first, often to zero.
        /// </summary>
        [DispId(57)]
        void ACUGetNetAddress(int Index, ref int pAddr1, ref int pAddr2, ref int pAddr3, ref int pAddr4);

        /// <summary>
        /// The getter and setter share DispId 59. COM allows this because a property get and put
        /// differ by invoke kind, not by DISPID.
        /// </summary>
        [DispId(59)]
        int get_ACUReaderOpenTime(int Index);
        /// <summary>
        /// This is the property-put half of ACUReaderOpenTime, indexed the same way as the getter
        /// above.
        /// </summary>
        [DispId(59)]
        void set_ACUReaderOpenTime(int Index, int pVal);

        [DispId(60)]
        int get_ACUReaderMode(int Index);
        [DispId(60)]
        void set_ACUReaderMode(int Index, int pVal);

        /// <summary>
        /// Four lock values come first, then four part values. The setter below takes them in the
        /// same order, so positional mistakes swap lock and part.
        /// </summary>
        [DispId(61)]
        void ACUGetPartLock(int Index, ref int pLock1, ref int pLock2, ref int pLock3, ref int pLock4, ref int pPart1, ref int pPart2, ref int pPart3, ref int pPart4);

        [DispId(62)]
        void ACUSetPartLock(int Index, int Lock1, int Lock2, int Lock3, int Lock4, int Part1, int Part2, int Part3, int Part4);

        [DispId(63)]
        void ACUSetReaderPassback(int Index, int Type, int Hour, int Minute, int Second, [MarshalAs(UnmanagedType.BStr)] string Entry, [MarshalAs(UnmanagedType.BStr)] string Exit);

        /// <summary>
        /// With ref string and BStr marshaling, the callee may replace the caller's string. The
        /// caller's variable holds the new managed string after the call.
        /// </summary>
        [DispId(64)]
        void ACUGetReaderPassback(int Index, ref int pType, ref int pHour, ref int pMinute, ref int pSecond, [MarshalAs(UnmanagedType.BStr)] ref string pEntry, [MarshalAs(UnmanagedType.BStr)] ref string pExit);

        [DispId(65)]
        void ACUSetPartition(int Index, int Enable, [MarshalAs(UnmanagedType.BStr)] string Name, [MarshalAs(UnmanagedType.BStr)] string Account, int EntryDelay1, int EntryDelay2, int ExitDelay1, int ExitDelay2, int SirenTime, int AlarmCount, int Option);

        /// <summary>
        /// Mirrors ACUSetPartition with the same argument order. Every value after Index comes back
        /// by reference, including the two BSTR strings.
        /// </summary>
        [DispId(66)]
        void ACUGetPartition(int Index, ref int pEnable, [MarshalAs(UnmanagedType.BStr)] ref string pName, [MarshalAs(UnmanagedType.BStr)] ref string pAccount, ref int pEntryDelay1, ref int pEntryDelay2, ref int pExitDelay1, ref int pExitDelay2, ref int pSirenTime, ref int pAlarmCount, ref int pOption);

        [DispId(67)]
        void ACUSetZone(int Index, int Num, [MarshalAs(UnmanagedType.BStr)] string Name, int Resp, int Dble, int Partition, int Type);

        [DispId(68)]
        void ACUGetZone(int Index, ref int pNum, [MarshalAs(UnmanagedType.BStr)] ref string pName, ref int pResp, ref int pDble, ref int pPartition, ref int pType);

        [DispId(69)]
        void ACUSetProgramOption(int Index, int Time, int Param1, int Param2, int Type);

        [DispId(70)]
        void ACUGetProgramOption(int Index, ref int pTime, ref int pParam1, ref int pParam2, ref int pType);

        [DispId(71)]
        void ACUSetDoorOption(int Index, int Zone, int Option, int Otlwarn);

        [DispId(72)]
        void ACUGetDoorOption(int Index, ref int pZone, ref int pOption, ref int pOtlwarn);
        [DispId(73)]
        void ACUSetInputOption(int Index, int Type, int Time, int Option);

        [DispId(74)]
        void ACUGetInputOption(int Index, ref int pType, ref int pTime, ref int pOption);

        /// <summary>
        /// All ten system options are set in one call, so changing one field means reading all ten
        /// with ACUGetSystemOption and writing them all back.
        /// </summary>
        [DispId(75)]
        void ACUSetSystemOption(int Force, int CardFmt1, int CardFmt2, int LineTT, int TermID, int TimeSynch, int ZoneEOL, int Inlog, int ConnMode, int PbMode);

        [DispId(76)]
        void ACUGetSystemOption(ref int pForce, ref int pCardFmt1, ref int pCardFmt2, ref int pLineTT, ref int pTermID, ref int pTimeSynch, ref int pZoneEOL, ref int pInlog, ref int pConnMode, ref int pPbMode);
        [DispId(78)]
        void SetLockScheduleToACU(int ClientID, int TerminalID, int LockIndex);

        [DispId(79)]
        void GetLockScheduleFromACU(int ClientID, int TerminalID, int LockIndex);

        /// <summary>
        /// Status values are read from a two-level index, a status group and a position within it.
        /// </summary>
        [DispId(80)]
        int get_ACUStatusValue(int StatusIndex, int ValueIndex);

        [DispId(81)]
        void ACUGetReaderVersion(int Index, ref int pID, ref int pType, ref int pHW, ref int pMajor, ref int pMinor, ref int pCustom1, ref int pCustom2, ref int pOrder);

        [DispId(82)]
        void GetSirenFromTerminal(int ClientID, int TerminalID);

        [DispId(83)]
        void SetSirenToTerminal(int ClientID, int TerminalID);

        [DispId(84)]
        void ClearSirenConfig();
        /// <summary>
        /// Every parameter is a byte, so callers must cast, and each value must fit in 0 to 255.
        /// The seven weekday arguments run Sunday through Saturday.
        /// </summary>
        [DispId(85)]
        void SetSirenConfig(byte Hour, byte Minute, byte Duration, byte Sun, byte Mon, byte Tue, byte Wed, byte Thu, byte Fri, byte Sat, byte OffHoliday);

        /// <summary>
        /// The entry is chosen by a byte Index, unlike the int indexes elsewhere in this interface.
        /// The remaining eleven values return by reference in the same order SetSirenConfig takes
        /// them.
        /// </summary>
        [DispId(86)]
        void GetSirenConfig(byte Index, ref byte pHour, ref byte pMinute, ref byte pDuration, ref byte pSun, ref byte pMon, ref byte pTue, ref byte pWed, ref byte pThu, ref byte pFri, ref byte pSat, ref byte pOffHoliday);

        /// <summary>
        /// DispId 87 is shared by this getter and the setter below, like the other indexed reader
        /// properties.
        /// </summary>
        [DispId(87)]
        int get_ACUReaderAccessMode(int Index);
        [DispId(87)]
        void set_ACUReaderAccessMode(int Index, int pVal);

        [DispId(88)]
        void GetVoipInfoFromTerminal(int ClientID, int TerminalID);

        /// <summary>
        /// The proxy address and logon credentials go as BSTRs in a single call, while the matching
        /// get method takes only the client and terminal IDs.
        /// </summary>
        [DispId(89)]
        void SetVoipInfoToTerminal(int ClientID, int TerminalID, [MarshalAs(UnmanagedType.BStr)] string ProxyAddr, [MarshalAs(UnmanagedType.BStr)] string LogonID, [MarshalAs(UnmanagedType.BStr)] string LogonPwd);
    }

    //
    // Summary:
    //     UCSAPI 클래스 인터페이스
    [Guid("5E7EBFE8-AB6B-4D16-BDDC-DEC628F508AF")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IUCSAPI
    {
        // 서버 실행.
        [DispId(1)]
        void ServerStart(int MaxClient, int Port);

        // 서버 중지.
        [DispId(2)]
        void ServerStop();

        // 연결된 단말기 수 확인.
        [DispId(11)]
        void GetTerminalCount();

        // 단말기 펌웨어 업그레이드.
        [DispId(12)]
        void UpgradeFirmwareToTerminal(int ClientID, int TerminalID, [MarshalAs(UnmanagedType.BStr)] string TextFWPath);

        // 단말기 펌웨어 버전 확인.
        [DispId(13)]
        void GetFirmwareVersionFromTerminal(int ClientID, int TerminalID);

        // 단말기 도어를 연다.
        [DispId(18)]
        void OpenDoorToTerminal(int ClientID, int TerminalID);

        // 단말기에서 가지고 있는 인증 모드를 가져온다.
        [DispId(19)]
        void GetTAFunctionFromTerminal(int ClientID, int TerminalID);

        // 단말기에 인증 모드를 설정한다.
        [DispId(20)]
        void SetTAFunctionToTerminal(int ClientID, int TerminalID, int TAMode);
        /// <summary>
        /// DispId 21 still applies to this method, even though the comment sits between it and the
        /// method. Start and end times are passed as four BSTR pairs, and the signature leaves
        /// their text format open.
        /// </summary>
        [DispId(21)]
        // 단말기에 출퇴근 시작/종료 시간을 설정한다.
        void SetTATimeToTerminal(int ClientID, int TerminalID, [MarshalAs(UnmanagedType.BStr)] string StartTime1, [MarshalAs(UnmanagedType.BStr)] string StartTime2, [MarshalAs(UnmanagedType.BStr)] string StartTime3, [MarshalAs(UnmanagedType.BStr)] string StartTime4, [MarshalAs(UnmanagedType.BStr)] string EndTime1, [MarshalAs(UnmanagedType.BStr)] string EndTime2, [MarshalAs(UnmanagedType.BStr)] string EndTime3, [MarshalAs(UnmanagedType.BStr)] string EndTime4);

        // 단말기에 거리제어 주변장치 설정을 하며 명령을 제어 명령을 전송한다.
        [DispId(22)]
        void ControlPeripheralDevice(int ClientID, int TerminalID, int PeripheralDeviceID, int ControlCommand);

        // 스킨 리소스를 초기화 하는 메서드
        [DispId(38)]
        void SetSkinResource([MarshalAs(UnmanagedType.BStr)] string SkinPath);

        // 단말기 옵션 다이어로그를 출력합니다 해당 다이어로그를 이용하면 ACU 서브보드에서 출입 제어에 필요한 옵션, 프로그램 옵션, 출입시간 옵션등을 설정 할 수 있습니다
        [DispId(39)]
        void TerminalOptionDialog(int ClientID, int TerminalID);

        // 사용자의 지문 등록을 위한 메서드. 지문 등록 후에는 반드시 SetUserData를 호출하여야 합니다. (International Only)
        [DispId(40)]
        void EnrollFromTerminal(int ClientID, int TerminalID);

        // 사용자 데이터에 포함되어 있는 지문 ID 
        [DispId(43)]
        int get_FingerID(int nIndex);

        // 사용자 데이터에 포함되어 있는 지문 샘플 데이터 길이 
        [DispId(45)]
        int get_FPSampleDataLength(int nFingerID, int nSampleNum);

        // 단말기에 Door Open 신호 또는 Door Close 신호 전송
        [DispId(46)]
        void SetDoorStatusToTerminal(int ClientID, int TerminalID, int Status);

        // 단말기에 사용자 명부/썸네일 이미지 파일을 업로드한다.
        [DispId(47)]
        void SendUserFileToTerminal(int ClientID, int TerminalID, int FileType, [MarshalAs(UnmanagedType.BStr)] string TextFilePath);

        // 단말기 LCD에 사용자가 입력한 문자열을 지정된 시간 동안 표시한다.
        [DispId(48)]
        void SendPrivateMessageToTerminal(int ClientID, int TerminalID, int Reserved, [MarshalAs(UnmanagedType.BStr)] string TextMessage, short displayTime);

        // 기준 단말기 LCD에 날자/시간 별로 사용자가 입력한 문자열을 설정된 시간 길이 동안 표시한다
        [DispId(49)]
        void SendPublicMessageToTerminal(int ClientID, int TerminalID, int Show, [MarshalAs(UnmanagedType.BStr)] string StartDate, [MarshalAs(UnmanagedType.BStr)] string EndDate, [MarshalAs(UnmanagedType.BStr)] string StartTime, [MarshalAs(UnmanagedType.BStr)] string EndTime, [MarshalAs(UnmanagedType.BStr)] string TextMessage);

        // Anti-Pass Back 인증결과 설정.
        [DispId(50)]
        void SendAntipassbackResultToTerminal(int TerminalID, int UserID, int Result);

        // 단말기 MAC 어드레스 확인.
        [DispId(51)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_TerminalMacAddr(int TerminalID);

        // 단말기에 기준시를 설정한다.
        [DispId(52)]
        void SetTerminalTimezone(int TerminalID, [MarshalAs(UnmanagedType.BStr)] string TimezoneName);

        // DTSERVER에 Error LOG 남기는 메서드
        [DispId(53)]
        void SetError(int TerminalID, int ErrorType);

        // 주변 카드 리더/라이터에 Wiegand 포맷을 설정한다.
        [DispId(54)]
        void SetWiegandFormatToTerminal(int ClientID, int TerminalID, int wgdType, [MarshalAs(UnmanagedType.BStr)] string FilePath);

        // 해당 단말기에게 긴급신호를 설정하는 메서드
        [DispId(57)]
        void SetEmergencyToTerminal(int ClientID, int TerminalID, int SignalType, int SignalValue, int DoorControl, int AlarmControl, int Reserved1, int Reserved2);

        // 해당 단말기에서 Open/Close 명령을 수행할 수 있는 메서드
        [DispId(58)]
        void SendTerminalControl(int ClientID, int TerminalID, int LockStatus, int lockType);

        // ACU 보드에 Door Open 신호 또는 Door Close 신호 전송 (0: Door Close, 1: Door Open, 2: Door Alarm Off, 3: Door Locked(All), 4: Reset Alarm, 5: Zone Unlock(A Zone), 6: Zone Locked)
        [DispId(59)]
        void SetDoorStatusToACU(int ClientID, int TerminalID, int Status, int DoorID);

        // 단말기의 시간을 설정
        [DispId(60)]
        void SetTerminalTime(short year, byte Mon, byte Day, byte Hour, byte min, byte sec);

        //지문 Minutiae를 가져오는 메서드 ( minType : 0-legacy 1-b&w 2-gray 3~-undefined 4-ISO_FV 5-ANSI_FV  minCount : 0-single 1-different )
        [DispId(61)]
        void GetFpMinutiaeFromTerminal(int ClientID, int TerminalID, byte minType, byte minCount);
    }
}
