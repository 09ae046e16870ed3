/*
 * Defines the numeric codes that terminal settings, users, punches and options are exchanged as,
 * plus one table name constant. Every member has a fixed integer value, set explicitly or by
 * counting up from the previous member, so the cast between enum and integer is exact. None of
 * these enums carries the Flags attribute, including those whose values are single bits.
 */
using System;

namespace Galderex.Devices.ZK
{
    /// <summary>
    /// Members count up from AUTO = 0, so S100_F is 4.
    /// </summary>
    public enum NetSpeed
    {
        AUTO,
        S10_H,
        S100_H,
        S10_F,
        S100_F
    }

    /// <summary>
    /// Implicit values continue from the explicit ones: Enrollment is 4 and Security is 5.
    /// </summary>
    public enum RSIPrivilegeTypes
    {
        None = 0,
        Service,
        [Obsolete]
        Setup = 2,
        [Obsolete]
        Management = 3,
        Enrollment,
        [Obsolete]
        Security,

        Unknown = 99
    }

    public enum RegistrationTypes
    {
        /// <summary>
        /// IN through BREAK_IN are 0 to 3; UNDEFINED and FAILED sit far outside that range.
        /// </summary>
        IN, OUT, BREAK_OUT, BREAK_IN, UNDEFINED = 99, FAILED = 201
    }

    /// <summary>
    /// Values other than Undefined are single bits, so they can be OR-ed: Fingerprint | Card gives
    /// 12, which has no named member and prints as "12".
    /// </summary>
    public enum VerificationTypes
    {
        Undefined,
        Pin = 1,
        Password = 2,
        Fingerprint = 4,
        Card = 8,
        Face = 16,
        Palm = 32
    }

    public enum WebServerMode
    {
        Unknow = 0,
        Ip,
        Url,
    }

    /// <summary>
    /// Each member is a distinct single bit. Combinations such as Fingerprint | Face give 6 and
    /// have no name.
    /// </summary>
    public enum ZKAuthenticationType
    {
        None = 0,
        General = 1,
        Fingerprint = 2,
        Face = 4,
        Voice = 16,
        Iris = 32,
        Retina = 64,
        PalmPrint = 128,
        FingerVein = 256,
        PalmVein = 512,
        Password = 1024,
        Card = 2048,
    }

    public enum ZKBellType
    {
        Internal = 0,
        External,
        InternalAndExternal,
    }

    /// <summary>
    /// Unknown is the default value (0) and is distinct from None (1).
    /// </summary>
    public enum ZKCardReaderType
    {
        Unknown = 0,
        None,
        RFID,
        HID,
        MIFARE
    }

    /// <summary>
    /// No member is zero, so a default-initialised value matches neither style.
    /// </summary>
    public enum ZKDesktopStyle
    {
        DigitalDateAndTime = 2,
        StateButtonDisplayed = 4
    }

    /// <summary>
    /// Value 3 is unnamed, and Galderex and GalderexCustom are 4 and 5.
    /// </summary>
    public enum ZKDeviceGeneration
    {
        Unknown = 0,
        ZKTechnologyOld = 1,
        ZKTechnologyNew = 2,
        Galderex = 4,
        GalderexCustom = 5
    }

    /// <summary>
    /// Codes start at 1, so default(ZKDeviceInfoCode) is 0 and has no name.
    /// </summary>
    public enum ZKDeviceInfoCode
    {
        AdminMax = 1,
        MachineID = 2,
        Language = 3,

        IdleDuration = 4,
        LockControlDuration = 5,
        AttRecordQtyAlarm = 6,

        OpRecordQtyAlarm = 7,
        DuplicateRecordTime = 8,

        BaudReate = 9,
        ParityCheckBit = 10,
        StopBit = 11,

        DateSeparator = 12,
        NetworkEnable = 13,
        RS232Enable = 14,
        RS485Enabled = 15,
        AnnouncementEnabled = 16,
        HighSpeedComparison = 17,
        IdleMode = 18,
        AutoShutDownTime = 19,
        AutoStartupTime = 20,
        AutoHibernationTime = 21,
        AutoRingingTime = 22,
        Threshold1toN = 23,
        ThresholdRegistration = 24,
        Threshold1to1 = 25,
        DisplayMatchScore = 26,
        ConrurrentDoorUnlocks = 27,
        VerifyCardOnly = 28,
        NetworkSpeed = 29,
        CardMustBeRegistered = 30,
        OperationTimeout = 31,
        PinEntryTimeout = 32,
        MenuTimeout = 33,
        TimeFormat = 34,
        MustInputUserId = 35,
        WiegandFailureId = 36,
        WiegandDuressId = 37,
        WiegandZoneBit = 38,
        WiegandPulseWidth = 39,
        WiegandPulseInterval = 40,
        MifareStartSectorId = 41,
        MifareTotalSecotors = 42,
        MifareFingerprintQty = 43,
        DisplayAttendanceStatus = 44,
        TcpPort = 45,
        UdpPort = 46,
        FingerprintAlgVersion = 47,
        FaceAlgVersion = 48,
        FingerVeinVersion = 49,
        FaceEnabled = 50,
        PIN2Width = 51,
        PinAlphanumericEnabled = 52,
        IMEFunOn = 53,
        IsSupportAlarmExt = 54,
        DCTZ = 55,
        DOTZ = 56,
    }

    public enum ZKDeviceModel
    {
        ZKDevice = 0,
        US10C = 1,
        US10CR = 2,
        US10MAG = 3,
        US10CB = 4,
        US15C = 5,
        US15CR = 6,
        US15MAG = 7,
        US15CB = 8,
        US100 = 9,
        iFace800 = 10,
        uFace800 = 11,
        u300C = 12,
        F300 = 13,
        S922 = 14,
        mCard500 = 15,
        mFP900 = 16,
        mPalm500 = 17,
        mFace800 = 18,
        mFace900 = 19,
        mFacePro1000 = 20,
        mFacePro2000 = 21,
    }

    public enum ZKDeviceOption
    {
        DateFormat = 0,
        VoiceActive = 1,
        ButtonBeep = 2,
        DeviceVolume = 3,
        IDMustInput = 4,
        ShowScore = 5,
        Threshold = 6,
        BoudRate = 7,
        NetSpeed = 8,
        RSConnectionType = 9
    }

    /// <summary>
    /// Error (-1) and Unsupported (999) lie outside the 0 to 3 range of real functions.
    /// </summary>
    public enum ZKFKeyFunction
    {
        Disabled = 0,
        StatusKey = 1,
        WorkCode = 2,
        ShortMessage = 3,

        Unsupported = 999,
        Error = -1
    }

    /// <summary>
    /// The declared order gives Low &lt; Medium &lt; High as 0, 1, 2.
    /// </summary>
    public enum ZKFingerprintSensorSensitivity
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Each named value equals its version number, so (int)VER10 is 10.
    /// </summary>
    public enum ZKFingerprintVersion
    {
        NONE = 0,
        VER9 = 9,
        VER10 = 10
    }

    /// <summary>
    /// No member is zero, so an unset value matches no language.
    /// </summary>
    public enum ZKLanguage
    {
        Spanish = 67,

        English = 69,

        French = 70
    }

    /// <summary>
    /// Values are not contiguous: 5 to 13 are unnamed between UserDefined4 and Admin.
    /// </summary>
    public enum ZKPrivilegeType
    {
        User = 0,
        UserDefined1 = 1,
        UserDefined2 = 2,
        SuperAdmin = 3,
        UserDefined4 = 4,
        Admin = 14,
        Unknown = 99
    }

    public enum ZKPunchStateMode
    {
        Off,
        Manual,
        Auto,
        ManualAuto,
        ManualFixed,
        Fixed,

        /// <summary>
        /// Kept apart from the real modes 0 to 5 so it cannot collide with them.
        /// </summary>
        Unknown = 999,
    }

    public static class ZKTableNameDictionary
    {
        /// <summary>
        /// Table name string used when biometric templates are read or written by table.
        /// </summary>
        public const string BioData = "Pers_Biotemplate";
    }

    // Codes the ZK SDK takes or returns: counter codes for GetDeviceStatus, the enroll-data code that
    // deletes a whole user, template flags, biometric table types, data file kinds and message tags.
    public enum ZKCounterType
    {
        AdminCount = 1,
        UserCount = 2,
        FingerprintCount = 3,
        ManipulationLog = 5,
        AttenceLog = 6,
        MaximumFingerprint = 7,
        MaximumUser = 8,
        FaceCount = 21,
        MaximumFaceCount = 22
    }

    public enum ZKEnrollDataType
    {
        EnrollAll = 12
    }

    public enum FlagType
    {
        Legal = 1,
        Duress = 3
    }

    /// <summary>
    /// The Type column of the Pers_Biotemplate table.
    /// </summary>
    public enum BioType
    {
        Fingerprint = 1,
        Face = 2,
        PalmVein = 8
    }

    public enum DataFileType
    {
        User,
        OperationLog,
        FingerprintTemplates,
        Sms,
        UserExtended,
        WorkCode
    }

    /// <summary>
    /// The tag byte of a terminal message record.
    /// </summary>
    public enum MessageType
    {
        Public = 0xFD,
        Private = 0xFE
    }
}
