/*
 * Drives one attendance terminal through the zkemkeeper client held in Device. Each wrapper checks
 * that a connection object is set, calls the SDK with DeviceNumber, and turns a false result into
 * a DeviceException or DeviceConnectionException. ConnectAndInitialize must run first: it
 * connects, then caches the serial number, generation, model, firmware, biometric capabilities and
 * fingerprint algorithm version, and later methods branch on those cached values. Bulk reads of
 * users and logs disable the terminal, load the SDK's buffer with a Read call, drain it with a Get
 * loop, then enable the terminal again. Most settings go through GetSysOption and SetSysOption,
 * which read and write named option strings; data files and device tables are parsed from
 * fixed-size binary records or comma-separated text.
 */
using Galderex.Common.BusinessObjects;

using Galderex.Devices.ZK.CardFormat;

using Galderex.Extensions.Extensions;

using NLog;


using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Galderex.Devices.ZK
{
    public partial class ZKDevice : BusinessObject, IDevice
    {
        /// <summary>
        /// Reset to false whenever Reboot is called.
        /// </summary>
        private bool _FPRegistration;
        /// <summary>
        /// Last action result stored by the enrollment event handlers. It starts at -1 and is
        /// public, so every enrollment shares and overwrites the same value.
        /// </summary>
        public int _EnrollingResult = -1;
        private const int FP_ENROLLMENT_TIMEOUT = 30;
        /// <summary>
        /// Slot used for every face read, write and delete (SetUserFaceStr, GetUserFaceStr,
        /// DelUserFace). It is distinct from the index passed to Enroll when a face is captured.
        /// </summary>
        private const int FACE_INDEX = 50;
        /// <summary>
        /// This value and the next are passed to Enroll in place of a finger index when a face or
        /// palm is enrolled, so they lie outside the 0–9 finger slots used elsewhere.
        /// </summary>
        private const int FACE_ENROLL_INDEX = 111;
        private const int PALM_ENROLL_INDEX = 112;
        private readonly NLog.ILogger _Logger;

        /// <summary>
        /// Filled by Initialize from GetMaxUserAllowed and compared in AddUser against the length
        /// of the user ID string. It stays 0 until then, so before Initialize any non-empty ID,
        /// such as "7" with length 1, is rejected.
        /// </summary>
        private int _MaxUserIdLength = 0;

        /// <summary>
        /// SDK client shared by every call. Disconnect sets it to null and the private Connect
        /// creates a new one, so methods called between those two throw a NullReferenceException.
        /// </summary>
        private zkemkeeper.CZKEMClass Device;

        /// <summary>
        /// Progress counters for GetAllUsers, read by GetAllUsersProgress while a download runs.
        /// The done counter is reset to 0 when the download ends or fails.
        /// </summary>
        private int _DownloadedUsersCounter;
        private int _TotalUsers;
        /// <summary>
        /// Backing field of FingerprintVersion, chosen by LoadFingerprintVersion during Initialize.
        /// </summary>
        private ZKFingerprintVersion _FingerprintVer;
        /// <summary>
        /// Creates the SDK client up front but does not connect; a connection object must still be
        /// supplied through ConnectAndInitialize.
        /// </summary>
        public ZKDevice(ILogger logger)
        {
            _Logger = logger;
            Device = new zkemkeeper.CZKEMClass();


            TemplateLimits = new TemplateLimits();
        }

        public IList<string> SearchDevice()
        {
            string devices;
            zkemkeeper.CZKEMClass client = new zkemkeeper.CZKEMClass();
            string type = "UDP";
            string address = "255.255.255.255";
            int size = 4 * 1024;
            if (!client.SearchDevice(type, address, out devices, size))
                return new List<string>();
            string[] splitLines = devices.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            List<string> deviceIps = new List<string>();
            foreach (string line in splitLines)
            {
                try
                {
                    string[] lineParts = line.Split("\t");
                    deviceIps.Add(lineParts[8].Substring(lineParts[8].IndexOf("=") + 1));
                }
                catch
                {

                }
            }
            return deviceIps;
        }

        /// <summary>
        /// Copied from the connection's DeviceNumber at the end of Connect and passed as the
        /// machine number to almost every SDK call.
        /// </summary>
        public int DeviceNumber { get; private set; }

        public IConnection DeviceConnection { get; set; }

        /// <summary>
        /// Reads through DeviceConnection, so it throws if no connection has been assigned yet.
        /// </summary>
        public ConnectionType TypeOfConnection { get { return DeviceConnection.TypeOfConnection; } }


        /// <summary>
        /// Set to true at the end of Connect and to false by Disconnect; checkConnection does not
        /// consult it.
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// Cached by Initialize. When true, user, fingerprint and log handling use the SSR_* calls
        /// that take string IDs; when false, they use the calls that take integer IDs.
        /// </summary>
        public bool IsTFTMachine { get; private set; }

        /// <summary>
        /// Cached by Initialize and compared by the public Connect overload to confirm that a
        /// reconnect reached the same terminal.
        /// </summary>
        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string SDKVersion { get; private set; }
        /// <summary>
        /// True when the firmware string contains either marker checked in SetFirmwareVersion. The
        /// Wi-Fi password methods then use the WirelessKeyEx option instead of WirelessKey.
        /// </summary>
        public bool FirmwareCustom { get; private set; }
        public string PlatformVersion { get; private set; }

        /// <summary>
        /// Read from ~UserExtFmt during Initialize, with false if the option can't be read. It is
        /// passed to AsVerificationType when attendance logs are converted.
        /// </summary>
        public bool MultiVerificationMode { get; private set; }
        /// <summary>
        /// Read from IRTempDetectionFunOn during Initialize. When true, GetAllAttendanceLogs uses
        /// the log call that also returns a mask value.
        /// </summary>
        public bool TemperatureSupport { get; private set; }
        public ZKDeviceGeneration DeviceGeneration { get; private set; }
        public ZKDeviceModel ZKDeviceModel { get; private set; }
        public string DeviceName { get; private set; }
        public string FingerprintAlgVersion { get; private set; }

        public string FaceAlgVersion { get; private set; }
        public string PalmAlgVersion { get; private set; }
        /// <summary>
        /// Flag set built by LoadSupportedAuthenticationsAndVersions. The Has*Reader properties
        /// each test one bit of it, and many methods refuse or skip work when the bit is missing.
        /// </summary>
        public ZKAuthenticationType AuthenticationTypes { get; private set; }
        public bool AlphanumbericId { get; private set; }
        public bool WiFiInstalled { get; private set; }

        /// <summary>
        /// Created in the constructor, then reset and refilled by LoadTemplateCapacity during
        /// Initialize.
        /// </summary>
        public TemplateLimits TemplateLimits { get; private set; }

        /// <summary>
        /// Raised by settings that need a restart: card reader type, biometric on/off, SSL and
        /// proxy settings, and UpdateFirmware. Callers read it to decide whether to call Reboot.
        /// </summary>
        public bool IsRebootRequired { get; private set; }

        /// <summary>
        /// Entry point for a new terminal: it stores the connection, connects, then reads and
        /// caches the device's identity and capabilities. It must run before the public Connect
        /// overload, which compares against the cached serial number, and before user methods,
        /// which depend on the cached flags.
        /// </summary>
        public void ConnectAndInitialize(IConnection connection)
        {
            DeviceConnection = connection;
            Connect();
            Initialize();
        }

        #region Initialization

        /// <summary>
        /// Order matters here. DeviceGeneration is set before SetFirmwareVersion, which branches on
        /// it, and AuthenticationTypes is filled before LoadFingerprintVersion, which checks
        /// HasFingerprintReader. A failed read of the SDK version, serial number or platform throws
        /// and leaves the later values at their defaults.
        /// </summary>
        private void Initialize()
        {
            SetSDKVersion();
            IsTFTMachine = Device.IsTFTMachine(DeviceNumber);
            SerialNumber = GetSerialNumber();
            SetDeviceModelAndGeneration(SerialNumber);
            SetFirmwareVersion();
            SetPlatformVersion();

            LoadSupportedAuthenticationsAndVersions();
            LoadTemplateCapacity();
            LoadFingerprintVersion();
            // Stores the terminal's maximum-user counter, which AddUser later compares with the
            // character count of each new ID.
            _MaxUserIdLength = GetMaxUserAllowed();
            AlphanumbericId = GetAlphanumericIdEnabled();
            WiFiInstalled = GetWiFiInstalled();
            // The defaulted GetSysOption overload returns false when the option can't be read, so
            // terminals lacking these options still initialize.
            MultiVerificationMode = GetSysOption("~UserExtFmt", false);
            TemperatureSupport = GetSysOption("IRTempDetectionFunOn", false);

        }

        /// <summary>
        /// Model and generation come from a lookup keyed by serial number. The display name comes
        /// from the ~DeviceName option and falls back to "Unknown Model" when that option can't be
        /// read.
        /// </summary>
        private void SetDeviceModelAndGeneration(string serialNumber)
        {
             var model = ZKDeviceModelDictionary.GetDeviceModel(serialNumber);
            ZKDeviceModel = model.DeviceModel;
            DeviceName = GetSysOption("~DeviceName", "Unknown Model");
            DeviceGeneration = model.DeviceGeneration;
        }

        /// <summary>
        /// A failed read throws, which aborts Initialize or the serial check in the public Connect
        /// overload.
        /// </summary>
        private string GetSerialNumber()
        {
            string serialNumber;
            bool success = Device.GetSerialNumber(DeviceNumber, out serialNumber);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceBaseInfoError, "Unable to retrieve serial number.");
            return serialNumber;
        }

        /// <summary>
        /// Older-generation terminals use GetFirmwareVersion and others use
        /// GetDeviceFirmwareVersion. A failed read stores a placeholder text instead of throwing,
        /// and only the newer path checks the custom-firmware markers.
        /// </summary>
        private void SetFirmwareVersion()
        {
            string firmware = "";
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
            {
                if (!Device.GetFirmwareVersion(DeviceNumber, ref firmware))
                    firmware = "Unknown 1";
            }
            else
            {
                if (!Device.GetDeviceFirmwareVersion(DeviceNumber, ref firmware))
                    firmware = "Unknown 2";
                if (firmware.Contains("-7242-") || firmware.Contains("-7413-"))
                    FirmwareCustom = true;
            }
            FirmwareVersion = firmware;
        }

        /// <summary>
        /// Reads the SDK's own version without a device number; as the first step of Initialize, a
        /// failure stops initialization.
        /// </summary>
        private void SetSDKVersion()
        {
            string version = "";
            if (!Device.GetSDKVersion(ref version))
                throw new DeviceConnectionException((int)ZKErrorCode.GetSDKVersionError, "Unable to retrieve SDK version.");
            SDKVersion = version;
        }

        /// <summary>
        /// Same SDK call as SetSDKVersion, but it returns the value without caching it.
        /// </summary>
        public string GetSdkVersion()
        {
            string version = "";
            if (!Device.GetSDKVersion(ref version))
                throw new DeviceConnectionException((int)ZKErrorCode.GetSDKVersionError, "Unable to retrieve SDK version.");
            return version;
        }


        /// <summary>
        /// A failure throws with the firmware-version error code.
        /// </summary>
        private void SetPlatformVersion()
        {
            string platformVersion = "";
            if (!Device.GetPlatform(DeviceNumber, ref platformVersion))
                throw new DeviceConnectionException((int)ZKErrorCode.GetFirmwareVersionError, "Unable to retrieve Platform version.");
            PlatformVersion = platformVersion;
        }
        #endregion

        #region Connection
        /// <summary>
        /// Reconnects with a new connection object and rejects it if the terminal's serial number
        /// differs from the one cached by Initialize. When the check fails, the link is already
        /// open and Connected is already true. If Initialize never ran, SerialNumber is null, so
        /// any real serial number fails the comparison.
        /// </summary>
        public void Connect(IConnection connection)
        {
            DeviceConnection = connection;
            Connect();

            string serialNumber = GetSerialNumber();
            if (serialNumber != SerialNumber)
                throw new DeviceException((int)ZKErrorCode.DifferentDeviceSerialNumberWhenConnected,
                    "Serial number is not the same one you used to initialize this device. Please re-initialize connection.");
        }
        /// <summary>
        /// Opens the link for the current DeviceConnection. A serial 232 connection uses the port,
        /// device number and baud rate; serial 485 is refused; a network connection sets the
        /// communication password before connecting. Each failed SDK step throws before
        /// DeviceNumber and Connected are set.
        /// </summary>
        private void Connect()
        {
            checkConnection();
            // Disconnect leaves Device null, so a fresh SDK client is created for the reconnect.
            if (Device == null)
                Device = new zkemkeeper.CZKEMClass();
            if (DeviceConnection.TypeOfConnection == ConnectionType.SERIAL232)
            {
                Serial232Connection con = DeviceConnection as Serial232Connection;
                var baudRate = con.BoudRate.AsInt();
                if (!Device.Connect_Com(con.SerialPort, con.DeviceNumber,baudRate))
                    throw new DeviceConnectionException((int)ZKErrorCode.ZKConnectError, "Unable to connect to the device.");
            }
            if (DeviceConnection.TypeOfConnection == ConnectionType.SERIAL485)
            {
                throw new DeviceConnectionException((int)ConnectionErrorCode.Serial485NotSupported, "Serial 485 connection is not supported");
            }
            if (DeviceConnection.TypeOfConnection == ConnectionType.NETWORK)
            {
                NetworkConnection con = DeviceConnection as NetworkConnection;
                string ip = con.Host;
                // A host that isn't a dotted IPv4 literal is resolved through DNS, and the first
                // returned address is used; a name that doesn't resolve throws from GetHostEntry.
                if (!IsLocalIPValid(ip))
                {
                    var ipHost = System.Net.Dns.GetHostEntry(ip);
                    ip = ipHost.AddressList[0].ToString();
                }
                // The password is set before Connect_Net so the SDK already holds it when the
                // connection is opened; a rejected password is reported as IncorrectPassword.
                if (!Device.SetCommPassword(con.Password))
                    throw new DeviceConnectionException((int)ZKErrorCode.IncorrectPassword, "Unable to connect to the device.");
                if (!Device.Connect_Net(ip, con.Port))
                    throw new DeviceConnectionException((int)ZKErrorCode.NetWorkError, "Unable to connect to the device.");
            }
            DeviceNumber = DeviceConnection.DeviceNumber;
            Connected = true;
        }

        bool IsLocalIPValid(string ip)
        {
            var r = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            return r.IsMatch(ip);
        }

        /// <summary>
        /// Calls Disconnect on Device without a null check, so two Disconnect calls in a row throw
        /// a NullReferenceException.
        /// </summary>
        public void Disconnect()
        {
            Device.Disconnect();
            Device = null;
            Connected = false;
        }

        /// <summary>
        /// Bulk reads and writes disable the terminal while they run. Each caller that disables it
        /// is responsible for enabling it again, including on its error paths.
        /// </summary>
        public void Disable()
        {
            checkConnection();
            bool success = Device.EnableDevice(DeviceNumber, false);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.DisableDeviceError, "Unable to disable the device");

        }
        public void Enable()
        {
            checkConnection();
            bool success = Device.EnableDevice(DeviceNumber, true);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.EnableDeviceError, "Unable to enable the device");
        }

        public void PowerOff()
        {
            checkConnection();
            bool success = Device.PowerOffDevice(DeviceNumber);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.PoserOffDeviceError, "Unable to power off the device");
        }

        public void Reboot()
        {
            checkConnection();
            bool success = Device.RestartDevice(DeviceNumber);
            _FPRegistration = false;
            if (!success)
                throw new Exception("Unable to restart the device");
        }

        /// <summary>
        /// The refresh result is discarded, so this never throws. That lets UpdatePalmTemplates
        /// call it from a finally block without replacing an exception already in flight.
        /// </summary>
        private void RefreshData()
        {
            Device.RefreshData(DeviceNumber);
        }

        public string GetCommunicationAdaptorType()
        {
            checkConnection();
            return "Unknown";
        }
        #endregion

        #region Date/Time
        /// <summary>
        /// Every field starts at -1, so a field the SDK leaves unwritten is caught even when the
        /// call reports success, instead of producing a wrong DateTime. Values out of range still
        /// throw from the DateTime constructor.
        /// </summary>
        public DateTime GetDateTime()
        {
            checkConnection();
            int second = -1;
            int minute = -1;
            int day = -1;
            int hour = -1;
            int month = -1;
            int year = -1;
            bool success = Device.GetDeviceTime(DeviceNumber, ref year, ref month, ref day, ref hour, ref minute, ref second);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDateTimeError, "Unable retrieve the date and time value.");
            if (year == -1 || month == -1 || day == -1 || hour == -1 || minute == -1 || second == -1)
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDateTimeValue, "Some date values were not retrieved.");
            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Writes all six fields at once, then calls RefreshData so the terminal applies the new
        /// time; the refresh result is not checked.
        /// </summary>
        public void SetDateTime(DateTime date)
        {
            checkConnection();
            bool success = Device.SetDeviceTime2(DeviceNumber, date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetDateTimeError, "Unable update date format.");
            Device.RefreshData(DeviceNumber);
        }

        /// <summary>
        /// The raw date-format code is wrapped in ZKDateFormat, and SetDateFormat writes back its
        /// DeviceValue, so both methods round-trip the same code.
        /// </summary>
        public ZKDateFormat GetDateFormat()
        {
            checkConnection();
            int i = -1;
            bool success = Device.GetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.TimeFormat, ref i);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDateFormatError, "Unable to get date format value.");
            return new ZKDateFormat(i);

        }
        public void SetDateFormat(ZKDateFormat format)
        {
            checkConnection();
            bool success = Device.SetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.TimeFormat, format.DeviceValue);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetDateFormatError, "Unable update date format");
        }

        /// <summary>
        /// EnableClock takes 0 to stop and 1 to start, and no device number is passed.
        /// </summary>
        public void StopClock()
        {
            checkConnection();
            bool success = Device.EnableClock(0);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.StopClockError, "Unable to disable clock");
        }

        public void StartClock()
        {
            checkConnection();
            bool success = Device.EnableClock(1);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.StartClockError, "Unable to enable clock");
        }

        /// <summary>
        /// The option key depends on the hardware: the model checked first uses MainWinStyle, older
        /// generations use AmPmFormatFunOn, and the rest use timeFormat. The stored flag is
        /// inverted, so an option value of "1" yields false and "0" yields true. SetAMPMSetting
        /// writes the inverse the same way, so ampm true writes "0".
        /// </summary>
        public bool GetAMPMSetting()
        {
            if (ZKDeviceModel == ZKDeviceModel.F300)
            {
                return !GetSysOption<bool>("MainWinStyle");
            }
            else
            {
                if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                    return !GetSysOption<bool>("AmPmFormatFunOn");
                else
                    return !GetSysOption<bool>("timeFormat");
            }

        }

        public void SetAMPMSetting(bool ampm)
        {
            checkConnection();
            if (ZKDeviceModel == ZKDeviceModel.F300)
            {
                SetSysOption("MainWinStyle", !ampm);
            }
            else
            {
                if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                    SetSysOption("AmPmFormatFunOn", !ampm);
                else
                    SetSysOption("timeFormat", !ampm);
            }
        }

        /// <summary>
        /// Always throws NotImplementedException once a connection is set.
        /// </summary>
        public DateTimePair GetDaylightSaving()
        {
            checkConnection();
            throw new NotImplementedException("This function is not implemented for ZK Reader");
        }
        public void SetDaylightSaving(DateTimePair dates)
        {
            checkConnection();
            throw new NotImplementedException("This function is not implemented for ZK Reader");
        }
        #endregion

        #region User
        /// <summary>
        /// The -1 start value is returned only if the SDK reports success without writing the
        /// counter.
        /// </summary>
        public int GetUserCount()
        {
            int UserCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.UserCount, ref UserCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve user count.");
            return UserCount;
        }

        public int GetFingerprintsCount()
        {
            int fingerprintCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.FingerprintCount, ref fingerprintCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve user count.");
            return fingerprintCount;
        }

        /// <summary>
        /// Returns the terminal's maximum-user counter. Initialize stores it in _MaxUserIdLength,
        /// and AddUser compares it with the length of each ID.
        /// </summary>
        public int GetMaxUserAllowed()
        {
            int count = 0;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.MaximumUser, ref count);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve fingerprint count.");
            return count;
        }

        public int GetMaxFingerprintsAllowed()
        {
            int count = 0;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.MaximumFingerprint, ref count);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve fingerprint template capacity.");
            return count;
        }
        /// <summary>
        /// ~PIN2Width is read through the throwing generic overload, so a terminal without the
        /// option raises a DeviceException.
        /// </summary>
        public long GetMaxUserIdLength()
        {
            return GetSysOption<long>("~PIN2Width");
        }
        public void SetMaxUserIdLength(long length)
        {
            SetSysOption("~PIN2Width", length);
        }
        /// <summary>
        /// Defaults to false if the option can't be read; Initialize caches the result in
        /// AlphanumbericId.
        /// </summary>
        public bool GetAlphanumericIdEnabled()
        {
            return GetSysOption("IsSupportABCPin", false);
        }
        public void SetAlphanumericIdEnabled(bool enable)
        {
            SetSysOption("IsSupportABCPin", enable);
        }

        /// <summary>
        /// LockPowerKey is stored as a lock flag, so "enabled" is its negation: an option value of
        /// "1" means the button is locked.
        /// </summary>
        public bool GetPowerButtonEnabled()
        {
            return !GetSysOption("LockPowerKey", false);
        }
        public void SetPowerButtonEnabled(bool enable)
        {
            SetSysOption("LockPowerKey", !enable);
        }


        public int GetAdminCount()
        {
            int adminCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.AdminCount, ref adminCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve admin count.");
            return adminCount;
        }


        /// <summary>
        /// Only TFT terminals are handled here. It reads the user's basic record by string ID, then
        /// fills fingerprints, card number and face with separate SDK calls. Each of those reads
        /// does nothing when the terminal lacks that reader. An unknown ID throws InvalidUserId.
        /// </summary>
        public ZKUser GetUser(string userId)
        {
            if (!IsTFTMachine)
                throw new DeviceException((int)ZKErrorCode.InvalidUserId, "This device is not supported");
            string name;
            string password;
            int privilege;
            bool enabled;

            bool success = Device.SSR_GetUserInfo(DeviceNumber, userId, out name, out password, out privilege, out enabled);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.InvalidUserId, "Unable to retrieve user with id " + userId);
            // ReadProximityCardNumber below fills CardNumber when a card reader exists.
            ZKUser user = new ZKUser(userId, name, true, enabled, new ZKPrivilege(privilege), null, VerificationTypes.Fingerprint, password);
            ReadFingerprints(user);
            ReadProximityCardNumber(user);
            ReadUserFace(user);
            return user;
        }

        /// <summary>
        /// Formats the counters as "done / total", for example "120 / 450". After GetAllUsers
        /// finishes, the done count is back to 0, so the result reads "0 / 450".
        /// </summary>
        public string GetAllUsersProgress()
        {
            return $"{_DownloadedUsersCounter} / {_TotalUsers}";
        }
        /// <summary>
        /// Downloads every user with their biometric and card data. The terminal is disabled for
        /// the whole download and enabled again on every exit path, including the rethrowing catch.
        /// The SDK first loads all user records, plus fingerprint and palm data where present, into
        /// its buffer; the loop then pulls one user at a time and reads that user's templates. TFT
        /// terminals use string IDs and also read faces and palms; other terminals use integer IDs.
        /// </summary>
        public virtual List<ZKUser> GetAllUsers()
        {
            checkConnection();
            List<ZKUser> users = new List<ZKUser>();
            Disable();
            try
            {
                // When both counters are zero there is nothing to download, so the terminal is
                // enabled and an empty list is returned before any buffer is loaded.
                if (GetAdminCount() == 0 && GetUserCount() == 0)
                {
                    Enable();
                    return users;
                }

                int userIdInt = 0;
                string userIdStr = string.Empty;
                string name = "";
                string pass = "";
                int privilege = 0;
                bool enabled = false;

                ZKUser user = null;
                _DownloadedUsersCounter = 0;
                // The total is read before the loop so GetAllUsersProgress can report it while
                // users download.
                _TotalUsers = GetUserCount();
                _Logger.Debug($"Total Users: {_TotalUsers}");
                if (IsTFTMachine)
                {
                    Device.ReadAllUserID(DeviceNumber);
                    // Runs after the user IDs are loaded and rewrites the TCPPort option when it
                    // holds anything other than 4370.
                    CheckAndCorrectTCPPort();
                    // Loading all templates once here lets ReadFingerprints read each user's
                    // fingers from the SDK buffer inside the loop.
                    if (HasFingerprintReader)
                        Device.ReadAllTemplate(DeviceNumber);
                    if (HasPalmReader)
                    {
                        // Fills _PalmTemplates with one table read, and ReadPalmTemplates then
                        // matches rows to each user. If this read fails it returns false and no
                        // palms are assigned.
                        ReadAllPalmTemplates();
                    }
                    // Each successful call yields the next user from the buffer, and false ends
                    // the loop; the counter feeds GetAllUsersProgress.
                    while (Device.SSR_GetAllUserInfo(DeviceNumber, out userIdStr, out name, out pass, out privilege, out enabled))
                    {
                        _Logger.Debug("Downloading User " + userIdStr);
                        _DownloadedUsersCounter++;
                        user = new ZKUser(userIdStr, name, true, enabled, new ZKPrivilege(privilege), null, VerificationTypes.Fingerprint, pass);
                        ReadFingerprints(user);
                        ReadProximityCardNumber(user);
                        ReadUserFace(user);
                        ReadPalmTemplates(user);
                        users.Add(user);
                    }

                }
                else
                {
                    // For integer-ID terminals a failed load is treated as having no users: the
                    // terminal is enabled and an empty list is returned.
                    if (!Device.ReadAllUserID(DeviceNumber))
                    {
                        Enable();
                        return users;
                    }
                    // Older-generation terminals skip the bulk template load.
                    if (DeviceGeneration != ZKDeviceGeneration.ZKTechnologyOld)
                        Device.ReadAllTemplate(DeviceNumber);
                    while (Device.GetAllUserInfo(DeviceNumber, ref userIdInt, ref name, ref pass, ref privilege, ref enabled))
                    {
                        user = new ZKUser(userIdInt.ToString(), name, true, enabled, new ZKPrivilege(privilege), null, VerificationTypes.Fingerprint, pass);
                        if (user != null)
                        {
                            _DownloadedUsersCounter++;
                            ReadFingerprints(user);
                            ReadProximityCardNumber(user);
                            users.Add(user);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Enables the terminal and resets progress before rethrowing, so a failed download
                // doesn't leave the terminal disabled.
                Enable();
                _DownloadedUsersCounter = 0;
                _Logger.Error(ex, "Error occurred while downloading users");
                throw;
            }
            Enable();
            _DownloadedUsersCounter = 0;
            return users;
        }

        /// <summary>
        /// An empty value or "4370" is left alone, while any other value, such as "5005", is
        /// overwritten with 4370. A failed read throws from GetSysOption and aborts GetAllUsers.
        /// </summary>
        private void CheckAndCorrectTCPPort()
        {
            string tcpPort = GetSysOption("TCPPort");
            if (tcpPort == "" || tcpPort == "4370")
                return;
            SetSysOption("TCPPort", 4370);
        }

       

        /// <summary>
        /// Splits the user data file into fixed 72-byte records, so 144 bytes give two records. A
        /// length that is not a multiple of 72 throws TemplateFileCorrupted. Records whose parsed
        /// InternalId is not above zero are dropped.
        /// </summary>
        private List<ZKUser> ParseUsers(byte[] usersByteArr)
        {
            List<ZKUser> users = new List<ZKUser>();
            int userLength = 72;
            if (usersByteArr.Length % userLength != 0)
                throw new DeviceException((int)ZKErrorCode.TemplateFileCorrupted, "The user file is corrupted");
            int userCount = usersByteArr.Length / userLength;
            for (int i = 0; i < userCount; i++)
            {
                byte[] userByte = new byte[userLength];
                Array.Copy(usersByteArr, i * userLength, userByte, 0, userLength);
                ZKUser user = ParseUser(userByte);
                if (user.InternalId > 0)
                    users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// Each record is read twice. RawDeserialize maps it onto SSR_User for the PIN and
        /// privilege, while fixed offsets copy the text fields: password from bytes 3–10, name from
        /// 11–34, and bytes 48–71 as the card-number string. Text fields end at their first NUL.
        /// </summary>
        private ZKUser ParseUser(byte[] userByte)
        {
            byte[] pwd = new byte[8];
            byte[] name = new byte[24];
            byte[] reserved = new byte[24];
            SSR_User userStruct = (SSR_User)Raw.RawDeserialize(userByte, typeof(SSR_User));
            Array.Copy(userByte, 3, pwd, 0, 8);
            Array.Copy(userByte, 11, name, 0, 24);
            Array.Copy(userByte, 48, reserved, 0, 24);
            string password = ByteArrayToString(pwd);
            string strName = ByteArrayToString(name);

            string strCardNumber = ByteArrayToString(reserved);
            byte privVal = userStruct.Privilege;
            long? card = 0;
            // Bytes 35–38 form a little-endian 32-bit card value, where byte i is weighted
            // 256^(i−35), written here as 16^(2(i−35)). Bytes 10 27 00 00 give 16 + 39·256 =
            // 10000. A zero value becomes null.
            for (int i = 35; i <= 38; i++)
            {
                card += Convert.ToInt64(userByte[i] * Math.Pow(16, 2 * (i - 35)));
            }
            if (card == 0)
                card = null;


            ZKUser user = new ZKUser(userStruct.PIN, strCardNumber, strName, true, true, new ZKPrivilege(privVal), null, VerificationTypes.Fingerprint,
                password, card);
            return user;
        }

        /// <summary>
        /// Valid only when the terminal uses the version 9 algorithm. The file is a run of fixed
        /// 608-byte records, and each one is repackaged as RawFpTemplate10 so both versions share
        /// one type. Template bytes become uppercase hex without separators, so bytes 0A FF give
        /// "0AFF".
        /// </summary>
        private IList<RawFpTemplate10> ParseFingerprintTemplates9(byte[] temlByteArr)
        {
            if (FingerprintVersion != ZKFingerprintVersion.VER9)
                throw new Exception("Wrong fingerprint algorithm version");
            if (temlByteArr.Length % 608 != 0)
                throw new Exception("Template file is corrupted");
            int templateCount = temlByteArr.Length / 608;
            IList<RawFpTemplate10> templates = new List<RawFpTemplate10>();
            int temBeginIndex = 0;
            for (int i = 0; i < templateCount; i++)
            {
                byte[] temlByte = new byte[608];
                Array.Copy(temlByteArr, temBeginIndex, temlByte, 0, 608);
                temBeginIndex += 608;
                RawFpTemplate9 template = ParseFingerprintTemplate9(temlByte);
                RawFpTemplate10 t = new RawFpTemplate10()
                {
                    InternalId = template.PIN,
                    Index = template.FingerID,
                    Valid = template.Size,
                    Template = BitConverter.ToString(template.Template).Replace("-", "")
                };
                templates.Add(t);
            }
            return templates;
        }

        /// <summary>
        /// Maps one 608-byte record onto RawFpTemplate9 with RawDeserialize; the caller then reads
        /// PIN, FingerID, Size and Template from the struct.
        /// </summary>
        private RawFpTemplate9 ParseFingerprintTemplate9(byte[] templBuf)
        {
            if (FingerprintVersion != ZKFingerprintVersion.VER9)
                throw new Exception("Wrong fingerprint algorithm version");
            return (RawFpTemplate9)Raw.RawDeserialize(templBuf, typeof(RawFpTemplate9));
        }

        /// <summary>
        /// Walks variable-length records. Each starts with a 2-byte little-endian total size, a
        /// 2-byte little-endian user id, a finger index byte and a valid byte, followed by size − 6
        /// template bytes stored as Base64 (version 9 uses hex). For a header 2A 01 05 00 03 01 the
        /// size is 42 + 256 = 298, so 292 template bytes follow and the next record starts 298
        /// bytes later. The do-while reads at least one record, so an empty array throws.
        /// </summary>
        private List<RawFpTemplate10> ParseFingerprintTemplates10(byte[] temlByteArr)
        {
            if (FingerprintVersion != ZKFingerprintVersion.VER10)
                throw new Exception("Wrong fingerprint algorithm version");
            List<RawFpTemplate10> templates = new List<RawFpTemplate10>();
            int index = 0;
            do
            {
                int size = temlByteArr[index] + temlByteArr[index + 1] * 256;
                int templSize = size - 6;
                RawFpTemplate10 template = new RawFpTemplate10();
                template.InternalId = temlByteArr[index + 2] + temlByteArr[index + 3] * 256;
                template.Index = temlByteArr[index + 4];
                template.Valid = temlByteArr[index + 5];
                byte[] templ = new byte[templSize];
                Array.Copy(temlByteArr, index + 6, templ, 0, templSize);
                template.Template = Convert.ToBase64String(templ);
                templates.Add(template);
                index += size;
            } while (index < temlByteArr.Length);
            return templates;
        }
        #endregion

        #region Adding/Editing Users
        /// <summary>
        /// Creates a user that must not exist yet. The card number is staged first because
        /// SetStrCardNumber takes no user id and goes with the user-info write in UploadUser.
        /// Fingerprints and face are added only after the user record exists.
        /// </summary>
        public void AddUser(ZKUser user)
        {
            checkConnection();
            if (user == null)
                throw new DeviceConnectionException((int)ZKErrorCode.NullUser, "User object is null.");
            if (!(user is ZKUser))
                throw new Exception("User is not a ZKUser");


            // Compares the ID's character count with _MaxUserIdLength: ID "12345" has length 5 and
            // passes only if the cached value is at least 5.
            if (user.ID.ToString().Length > _MaxUserIdLength)
                throw new Exception("User id longer than allowed.  Maximum user id can be " + _MaxUserIdLength + "digits long");

            if (!user.Validate())
                throw new Exception("Some User parameters are invalid");

            string sIdName = "";
            string sIdPassword = "";
            int iIdPrivilege = 0;
            bool bIdEnabled = false;
            // TFT terminals look the user up by string ID and others by integer ID. A successful
            // lookup means the ID is already taken, so the add is refused.
            if (IsTFTMachine)
            {
                if (Device.SSR_GetUserInfo(DeviceNumber, user.ID.ToString(), out sIdName, out sIdPassword, out iIdPrivilege, out bIdEnabled))
                    throw new Exception("User already exists in the device");
            }
            else
            {
                if (Device.GetUserInfo(DeviceNumber, user.ID.AsInt(), ref sIdName, ref sIdPassword, ref iIdPrivilege, ref bIdEnabled))
                    throw new Exception("User already exists in the device");
            }
            if (HasCardReader)
                AddProximityCardNumber(user);
            UploadUser(user);
            if (HasFingerprintReader)
                AddFingerprints(user);

            // The face is uploaded at FACE_INDEX only when one is set. A rejected upload reads the
            // SDK error code but does not throw, so AddUser still returns normally.
            string face = user.Face;
            if (!string.IsNullOrEmpty(face))
            {
                if (!Device.SetUserFaceStr(DeviceNumber, user.ID.ToString(), FACE_INDEX, face, face.Length))
                {
                    int lErrCode = -1;
                    Device.GetLastError(ref lErrCode);

                }
            }

        }


        /// <summary>
        /// Rewrites an existing user: the record must already exist, then card, basic info,
        /// fingerprints and face are written in that order. Entries with a template are uploaded,
        /// and entries with an empty template delete that slot. Because ReadFingerprints lists
        /// every index 0–9, a user read that way sends a delete for each empty finger. On TFT
        /// terminals failures are swallowed after the error code is read; on integer-ID terminals
        /// they throw.
        /// </summary>
        public void UpdateUser(ZKUser user)
        {
            checkConnection();
            if (!(user is ZKUser))
                throw new Exception("User is not a ZKUser");
            bool success;
            string sIdName = "";
            string sIdPassword = "";
            int iIdPrivilege = 0;
            bool bIdEnabled = false;
            if (IsTFTMachine)
            {

                if (!Device.SSR_GetUserInfo(DeviceNumber, user.ID.ToString(),
                        out string sTmpName, out string sTmpPassword, out int privilege, out bool enabled))
                    throw new Exception("User does exists in the device");
            }
            else
            {
                if (!Device.GetUserInfo(DeviceNumber, user.ID.AsInt(), ref sIdName, ref sIdPassword, ref iIdPrivilege, ref bIdEnabled))
                    throw new Exception("User does exists in the device");
            }

            if (HasCardReader)
                AddProximityCardNumber(user);
            UploadUser(user);

            if (HasFingerprintReader)
            {
                foreach (ZKFingerprint item in user.Fingerprints)
                {
                    var template = item.Template;
                    if (!string.IsNullOrEmpty(template))
                    {
                        // VER10 templates are written with SetUserTmpExStr and the Legal flag.
                        // Version 9 templates replace the slot by deleting it and then writing,
                        // and only the write's result decides success.
                        if (IsTFTMachine)
                        {
                            if (FingerprintVersion == ZKFingerprintVersion.VER10)
                            {
                                success = Device.SetUserTmpExStr(DeviceNumber, user.ID.ToString(), item.Index, (int)FlagType.Legal, template);
                            }
                            else
                            {
                                success = Device.SSR_DelUserTmp(DeviceNumber, user.ID.ToString(), item.Index);
                                success = Device.SSR_SetUserTmpStr(DeviceNumber, user.ID.ToString(), item.Index, template);
                            }
                            if (!success)
                            {
                                int lErrCode = -1;
                                Device.GetLastError(ref lErrCode);
                            }
                        }
                        else
                        {
                            if (!Device.SetUserTmpStr(DeviceNumber, user.ID.AsInt(), item.Index, template))
                                throw new DeviceConnectionException((int)ZKErrorCode.UnableToUploadFingerprintTemplate,
                                    "Device error:  Unable to upload fingerprint template: " + item.Index);
                        }
                    }
                    else
                    {
                        if (IsTFTMachine)
                        {
                            if (!Device.SSR_DelUserTmp(DeviceNumber, user.ID.ToString(), item.Index))
                            {
                                int lErrCode = -1;
                                Device.GetLastError(ref lErrCode);
                            }
                        }
                        else
                        {
                            if (!Device.DelUserTmp(DeviceNumber, user.ID.AsInt(), item.Index))
                            {
                                int lErrCode = -1;
                                Device.GetLastError(ref lErrCode);
                                throw new DeviceConnectionException((int)ZKErrorCode.UnableToDeleteFingerprintTemplate,
                                    "Device error:  Unable to delete fingerprint template: " + item.Index + " ; Error Code: " + lErrCode);
                            }
                        }


                    }
                }
            }
            // With a face reader present, an empty Face deletes the stored face at FACE_INDEX, and
            // a non-empty one replaces it.
            if (HasFaceReader)
            {
                if (string.IsNullOrEmpty(user.Face))
                {
                    if (!Device.DelUserFace(DeviceNumber, user.ID.ToString(), FACE_INDEX))
                    {
                        int lErrCode = -1;
                        Device.GetLastError(ref lErrCode);
                        return;
                    }
                }
                else if (!Device.SetUserFaceStr(DeviceNumber, user.ID.ToString(), FACE_INDEX, user.Face, user.Face.Length))
                {
                    int lErrCode = -1;
                    Device.GetLastError(ref lErrCode);
                }

            }
        }
        /// <summary>
        /// Writes ID, name, password, privilege and enabled state, and a null password is sent as
        /// an empty string. TFT terminals take the ID as text; others need it to convert to an
        /// integer through AsInt. A card number staged just before this call goes with the record.
        /// </summary>
        protected void UploadUser(ZKUser user)
        {
            string password = user.Password ?? "";
            if (IsTFTMachine)
            {
                if (!Device.SSR_SetUserInfo(DeviceNumber, user.ID.ToString(), user.Name, password, user.Privilege.PrivilegeType.AsInt(), user.Enabled))
                    throw new DeviceConnectionException((int)ZKErrorCode.UnableToAddUser, "Unable to add a user.");
            }
            else
            {
                if (!Device.SetUserInfo(DeviceNumber, user.ID.AsInt(), user.Name, password, user.Privilege.PrivilegeType.AsInt(), user.Enabled))
                    throw new DeviceConnectionException((int)ZKErrorCode.UnableToAddUser, "Unable to add a user.");
            }
        }

        /// <summary>
        /// Delegates to the string overload with the user's ID.
        /// </summary>
        public void DeleteUser(ZKUser user)
        {
            DeleteUser(user.ID);
        }

        /// <summary>
        /// Confirms the user exists before deleting, so an unknown ID throws instead of silently
        /// succeeding. TFT terminals delete by string ID; others need an integer ID and throw
        /// CanNotParseId for text such as "A12". RefreshData afterwards makes the terminal reload
        /// its data.
        /// </summary>
        public void DeleteUser(string id)
        {
            checkConnection();
            string sIdName = "";
            string sIdPassword = "";
            int iIdPrivilege = 0;
            bool bIdEnabled = false;
            if (IsTFTMachine)
            {
                if (!Device.SSR_GetUserInfo(DeviceNumber, id, out sIdName, out sIdPassword, out iIdPrivilege, out bIdEnabled))
                    throw new Exception("User " + id + " does not exists in the device.");
                if (!Device.SSR_DeleteEnrollData(DeviceNumber, id, (int)ZKEnrollDataType.EnrollAll))
                    throw new DeviceConnectionException((int)ZKErrorCode.CanNotDeleteUserData, "Unable to delete user.");

            }
            else
            {
                int idInt;
                if (!int.TryParse(id, out idInt))
                    throw new DeviceException((int)ZKErrorCode.CanNotParseId, "Unable to convert user id to integer");
                if (!Device.GetUserInfo(DeviceNumber, idInt, ref sIdName, ref sIdPassword, ref iIdPrivilege, ref bIdEnabled))
                    throw new Exception("User does exists in the device.");
                if (!Device.DeleteEnrollData(DeviceNumber, idInt, DeviceNumber, (int)ZKEnrollDataType.EnrollAll))
                    throw new DeviceConnectionException((int)ZKErrorCode.CanNotDeleteUserData, "Unable to delete user.");
            }
            Device.RefreshData(DeviceNumber);

        }

        public void ClearAdminPrivileges()
        {
            checkConnection();
            bool success = Device.ClearAdministrators(DeviceNumber);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.UnableToClearAdministrators, "Unable to clear administrative privileges.");
        }
        #endregion

        #region Fingerprinting
        /// <summary>
        /// TFT terminals skip entries without a template and ignore upload failures. Integer-ID
        /// terminals send every entry, even empty ones, and throw on the first failed upload,
        /// leaving earlier fingers already written.
        /// </summary>
        private void AddFingerprints(ZKUser user)
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            if (user.Fingerprints.Count == 0)
                return;
            foreach (var item in user.Fingerprints)
            {
                if (IsTFTMachine)
                {
                    if (!string.IsNullOrEmpty(item.Template))
                    {
                        if (!Device.SetUserTmpExStr(DeviceNumber, user.ID.ToString(), item.Index, (int)FlagType.Legal, item.Template))
                        {
                            int lErrCode = -1;
                            Device.GetLastError(ref lErrCode);
                        }
                    }
                }
                else
                {
                    if (!Device.SetUserTmpStr(DeviceNumber, user.ID.AsInt(), item.Index, item.Template))
                        throw new DeviceConnectionException((int)ZKErrorCode.UnableToUploadFingerprintTemplate,
                            "Device error:  Unable to upload fingerprint template: " + item.Index);
                }
            }
        }

        /// <summary>
        /// Reads finger slots 0–9 for one user from the SDK buffer loaded by ReadAllTemplate. Every
        /// slot read produces an entry, with a null or empty template when no finger is enrolled. A
        /// slot whose TFT read exceeds the time limit is left out entirely.
        /// </summary>
        private void ReadFingerprints(ZKUser user)
        {
            if (!HasFingerprintReader)
                return;
            int fLength = 0;
            int flag = 0;
            for (int index = 0; index < 10; index++)
            {
                _Logger.Debug($"Download user {user.ID} fingerprint {index}");
                string template = null;
                if (IsTFTMachine)
                {
                    {
                        // The TFT read runs on its own thread, joined for up to 2000 ms, so a
                        // stuck SDK call can't block the whole download. On timeout the slot is
                        // logged and skipped while the thread itself keeps running.
                        Thread thread = new Thread(() =>
                        {
                            Device.GetUserTmpExStr(DeviceNumber, user.ID.ToString(), index, out flag, out template, out fLength);
                        });
                        thread.Start();
                        if (!thread.Join(2000))
                        {
                            _Logger.Error($"Unable to read fingerprint # {index} for user {user.ID}");
                            continue;
                        }
                    }
                }
                else
                {
                    Device.GetUserTmpStr(DeviceNumber, user.ID.AsInt(), index, ref template, ref fLength);
                }

                user.Fingerprints.Add(new ZKFingerprint
                {
                    Index = index,
                    Template = template,
                    Version = FingerprintVersion
                });
            }
        }

        /// <summary>
        /// Reads the maximum-fingerprint counter. When BiometricType can't be read,
        /// LoadSupportedAuthenticationsAndVersions treats a value above zero as proof of a
        /// fingerprint reader.
        /// </summary>
        public int GetFingerprintCapacity()
        {
            checkConnection();
            int fingerprintCount = -1;
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.MaximumFingerprint, ref fingerprintCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceFreeStatusError, "Unable to retrieve face capacity.");
            return fingerprintCount;
        }

        public int GetFingerprintCount()
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            int fingerprintCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.FingerprintCount, ref fingerprintCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve fingerprint count.");
            return fingerprintCount;
        }

        /// <summary>
        /// Both handlers keep only the action result; the enroll number, finger index and template
        /// length are discarded.
        /// </summary>
        private void Device_OnEnrollFingerEx(string enrollNumber, int fingerIndex, int actionResult, int templateLength)
        {
            _EnrollingResult = actionResult;
        }

        private void Device_OnEnrollFinger(int enrollNumber, int fingerIndex, int actionResult, int templateLength)
        {
            _EnrollingResult = actionResult;
        }

        /// <summary>
        /// Starts one capture on the terminal and waits until an enroll event sets the result: 0 is
        /// success, any other result throws. The token cancels the capture, and so does
        /// FP_ENROLLMENT_TIMEOUT, which then throws.
        /// </summary>
        private void Enroll(ZKUser user, int index, bool duress, CancellationToken cancellationToken)
        {
            checkConnection();
            Device.OnEnrollFingerEx += Device_OnEnrollFingerEx;
            Device.OnEnrollFinger += Device_OnEnrollFinger;
            try
            {
                Device.RegEvent(DeviceNumber, 65535);
                _FPRegistration = true;
                _EnrollingResult = -1;
                Device.CancelOperation();
                bool success;
                if (IsTFTMachine)
                    success = Device.StartEnrollEx(user.ID, index, (int)(duress ? FlagType.Duress : FlagType.Legal));
                else
                    success = Device.StartEnroll(user.ID.AsInt(), index);
                if (!success)
                    throw new DeviceException((int)ZKErrorCode.EnrollError, GetZkError(), "Unable to start enrollment");
                Device.StartIdentify();
                DateTime timeout = DateTime.Now.AddSeconds(FP_ENROLLMENT_TIMEOUT);
                while (_EnrollingResult == -1)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Device.CancelOperation();
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    if (DateTime.Now > timeout)
                    {
                        Device.CancelOperation();
                        throw new DeviceException((int)ZKErrorCode.EnrollTimeout, "Enrollment timed out");
                    }
                    cancellationToken.WaitHandle.WaitOne(100);
                }
                if (_EnrollingResult != 0)
                    throw new DeviceException((int)ZKErrorCode.EnrollError, _EnrollingResult, "Enrollment failed");
            }
            finally
            {
                _FPRegistration = false;
                Device.OnEnrollFingerEx -= Device_OnEnrollFingerEx;
                Device.OnEnrollFinger -= Device_OnEnrollFinger;
            }
        }

        /// <summary>
        /// Takes a 1-based finger number from 1 to 10 and uses slot fpIndex − 1 on the terminal, so
        /// finger 1 is slot 0. Any template already in the slot is deleted first, then Enroll runs
        /// the capture. If Enroll returns, the slot is read back and an entry is appended to
        /// user.Fingerprints even when the template is empty.
        /// </summary>
        public void EnrollFingerprint(ZKUser user, int fpIndex, bool duress, CancellationToken cancellationToken)
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            if (fpIndex < 1 || fpIndex > 10)
                throw new Exception("Invalid fingerprint index");
            if (IsTFTMachine)
            {
                Device.SSR_DelUserTmpExt(DeviceNumber, user.ID.ToString(), fpIndex - 1);
            }
            else
                Device.DelUserTmp(DeviceNumber, user.ID.AsInt(), fpIndex - 1);
            Enroll(user, fpIndex - 1, duress, cancellationToken);

            string template = "";
            int fLength = 0;
            int flag = 0;
            if (IsTFTMachine)
            {
                Device.GetUserTmpExStr(DeviceNumber, user.ID.ToString(), fpIndex - 1, out flag, out template, out fLength);
            }
            else
            {
                Device.GetUserTmpStr(DeviceNumber, user.ID.AsInt(), fpIndex - 1, ref template, ref fLength);
            }
            user.Fingerprints.Add(new ZKFingerprint()
            {
                Index = fpIndex - 1,
                Template = template,
                Version = FingerprintVersion
            });
        }

        /// <summary>
        /// Enrolls at PALM_ENROLL_INDEX, then loads this user's palm rows into user.Palm through
        /// ReadPalmTemplate.
        /// </summary>
        public void EnrollPalm(ZKUser user, CancellationToken cancellationToken)
        {
            if (!HasPalmReader)
                throw new Exception("This devices does not have Palm reader.");
            Enroll(user, PALM_ENROLL_INDEX, false, cancellationToken);

            ReadPalmTemplate(user);
        }

        /// <summary>
        /// Unlike palm enrollment, nothing is read back here, so user.Face is left unchanged.
        /// </summary>
        public void EnrollFace(ZKUser user, CancellationToken cancellationToken)
        {
            if (!HasFaceReader)
                throw new Exception("This devices does not have Face reader.");

            Enroll(user, FACE_ENROLL_INDEX, false, cancellationToken);
        }

        /// <summary>
        /// Takes a 1-based finger number. ReadAllTemplate reloads the SDK buffer first, so the
        /// answer reflects the terminal rather than an earlier bulk read. Null or empty template
        /// text counts as absent.
        /// </summary>
        private bool IsFingerprintExists(ZKUser user, int fpIndex)
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            string templateString = "";
            int length = 0;
            Device.ReadAllTemplate(DeviceNumber);
            if (IsTFTMachine)
            {
                Device.SSR_GetUserTmpStr(DeviceNumber, user.ID.ToString(), fpIndex - 1, out templateString, out length);
            }
            else
            {
                Device.GetUserTmpStr(DeviceNumber, user.ID.AsInt(), fpIndex - 1, ref templateString, ref length);
            }
            if (templateString == null) return false;
            return templateString != string.Empty;
        }

        /// <summary>
        /// Uses a 1-based finger number like EnrollFingerprint, so finger 10 deletes slot 9. All
        /// validation runs before any SDK call, and a failed delete throws.
        /// </summary>
        public void DeleteFingerprint(ZKUser user, int fpIndex)
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            checkConnection();
            if (user == null)
                throw new Exception("User is null.");
            if (string.IsNullOrWhiteSpace(user.ID))
                throw new Exception("User ID is not set");
            if (fpIndex < 1 || fpIndex > 10)
                throw new Exception("Invalid fingerprint index");
            if (IsTFTMachine)
            {
                if (!Device.SSR_DelUserTmp(DeviceNumber, user.ID.ToString(), fpIndex - 1))
                    throw new Exception("Device error: Error deleting fingerprint template");
            }
            else
            {
                if (!Device.DelUserTmp(DeviceNumber, user.ID.AsInt(), fpIndex - 1))
                    throw new Exception("Device error: Error deleting fingerprint template");
            }
        }
        #endregion

        #region Face
        public int GetMaxFacesAllowed()
        {
            checkConnection();
            int faceMaxCount = -1;
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.MaximumFaceCount, ref faceMaxCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceFreeStatusError, "Unable to retrieve face capacity.");
            return faceMaxCount;
        }

        public int GetFacesCount()
        {
            checkConnection();
            int face = -1;
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.FaceCount, ref face);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve face count.");
            return face;
        }

        /// <summary>
        /// Only TFT terminals are read. On other terminals, or when no face is stored at
        /// FACE_INDEX, user.Face keeps whatever it already held.
        /// </summary>
        private void ReadUserFace(ZKUser user)
        {
            if (!HasFaceReader)
                return;
            if (IsTFTMachine)
            {
                int length = 0;
                string faceString = "";
                if (Device.GetUserFaceStr(DeviceNumber, user.ID.ToString(), FACE_INDEX, ref faceString, ref length))
                    user.Face = faceString;
            }
        }
        #endregion

        #region Palm

        /// <summary>
        /// Reads one user's palm rows from the Pers_Biotemplate table, filtered by palm type and
        /// PIN with tab-separated conditions. The buffer per row batch is 6 × 3500 = 21000, which
        /// GetRawTableData multiplies again by the row count. The result must contain at least six
        /// rows: the first six templates are copied, and fewer rows make the indexer throw.
        /// </summary>
        public void ReadPalmTemplate(ZKUser user)
        {
            int type = GetZKBioTypeValue(VerificationTypes.Palm);
            string filter = $"Type={type}" + "\t" + $"Pin={user.ID}";
            int recordsPerUser = GetZKRecordsPerBioTemplates(VerificationTypes.Palm);
            int recordSize = GetZKTableRecordBufferSize(ZKTableNameDictionary.BioData);
            int bufferSize = recordsPerUser * recordSize;
            IList<RawBioTemplate> bioTemplates = GetRawTableData<RawBioTemplate>(ZKTableNameDictionary.BioData, filter, bufferSize);
            user.Palm = new string[6];
            for (int i = 0; i < 6; i++)
            {
                user.Palm[i] = bioTemplates[i].Template;
            }
        }
        /// <summary>
        /// Palm rows for all users, filled by ReadAllPalmTemplates and consumed per user by
        /// ReadPalmTemplates. It is null before the first bulk read and after a failed one.
        /// </summary>
        private IList<RawBioTemplate> _PalmTemplates;
        /// <summary>
        /// Any exception from the table read is swallowed and reported as false, and the list from an
        /// earlier read is dropped.
        /// </summary>
        public bool ReadAllPalmTemplates()
        {
            if (!HasPalmReader)
                return false;

            int type = GetZKBioTypeValue(VerificationTypes.Palm);
            string filter = $"Type={type}";
            int recordsPerUser = GetZKRecordsPerBioTemplates(VerificationTypes.Palm);
            int recordSize = GetZKTableRecordBufferSize(ZKTableNameDictionary.BioData);
            int bufferSize = recordsPerUser * recordSize;
            try
            {
                _PalmTemplates = GetRawTableData<RawBioTemplate>(ZKTableNameDictionary.BioData, filter, bufferSize);
                return true;
            }
            catch
            {
                _PalmTemplates = null;
                return false;
            }
        }
        /// <summary>
        /// Matches rows by exact string equality of UserId with user.ID and sizes user.Palm to the
        /// number of matches, so three rows for ID "15" give a three-element array. When there was
        /// no bulk read or no match, it returns false and leaves user.Palm unchanged.
        /// </summary>
        public bool ReadPalmTemplates(ZKUser user)
        {
            if (_PalmTemplates == null)
                return false;

            var palmsPerUser = _PalmTemplates.Where(t => t.UserId == user.ID).ToArray();
            var palmCount = palmsPerUser.Count();
            if (palmsPerUser == null || palmCount == 0)
                return false;
            user.Palm = new string[palmCount];
            for (int i = 0; i < palmCount; i++)
            {
                user.Palm[i] = palmsPerUser[i].Template;
            }
            return true;
        }

        /// <summary>
        /// Writes palm rows back to Pers_Biotemplate as the tab-separated key=value lines built by
        /// GetPalmDataTableData. The terminal is disabled for the write, and the finally block
        /// always refreshes and enables it, even when the write throws. Every failure, including an
        /// SDK rejection, surfaces as a single UnableToUpdateTemplate DeviceException.
        /// </summary>
        private void UpdatePalmTemplates(List<RawBioTemplate> palmTemplates)
        {
            if (palmTemplates == null || palmTemplates.Count() == 0)
                return;
            string data = GetPalmDataTableData(palmTemplates);
            try
            {
                Disable();
                if (!Device.SSR_SetDeviceData(DeviceNumber, ZKTableNameDictionary.BioData, data, string.Empty))
                    throw new DeviceException((int)ZKErrorCode.UnableToUpdateTemplate, $"Error occurred while updating Palm templates. {GetZkError()}");
            }
            catch (Exception)
            {
                throw new DeviceException((int)ZKErrorCode.UnableToUpdateTemplate, "Error occurred while updating Palm templates.");
            }
            finally
            {
                RefreshData();
                Enable();
            }
        }


        #endregion

        #region Proximity Card
        /// <summary>
        /// Stages the card for the next user-info write; a null CardNumber stages an empty string.
        /// </summary>
        private void AddProximityCardNumber(ZKUser user)
        {
            if (!HasCardReader)
                throw new Exception("This device does not contain a card reader");

            string card = "";
            if (user.CardNumber != null)
                card = user.CardNumber.ToString();
            Device.SetStrCardNumber(card);

        }

        /// <summary>
        /// Reads the card number the SDK holds for the user fetched most recently, so it must
        /// follow that user's info call with no other user read in between.
        /// </summary>
        private void ReadProximityCardNumber(ZKUser user)
        {
            if (!HasCardReader)
                return;
            string card;
            Device.GetStrCardNumber(out card);
            // Text that AsLongNullable converts to 0 becomes null, the same way ParseUser treats a
            // zero card.
            user.CardNumber = card.AsLongNullable();
            if (user.CardNumber == 0)
                user.CardNumber = null;

        }
        #endregion

        #region Fingerprinting Settings
        /// <summary>
        /// The raw value must be 0 or 1; IntToBool throws on any other value.
        /// </summary>
        public bool GetDisplayRecognitionScore()
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            int dec = 0;
            checkConnection();
            bool success = Device.GetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.DisplayMatchScore, ref dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.CanNotGetRecognitionScore, "Unable to get recognition score display option");
            return IntToBool(dec);
        }



        public void SetDisplayRecognitionScore(bool display)
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            checkConnection();
            int dec = BoolToInt(display);
            bool success = Device.SetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.DisplayMatchScore, dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.CanNotSetRecognitionScore, "Unable to set recognition score display option");
        }

        /// <summary>
        /// A failed read throws a DeviceException carrying the SDK error code from GetZkError.
        /// </summary>
        private int GetDeviceInfo(ZKDeviceInfoCode deviceInfoCode)
        {
            checkConnection();
            int returnValue = -1;
            bool success = Device.GetDeviceInfo(DeviceNumber, (int)deviceInfoCode, ref returnValue);
            if (!success)
            {
                int errorCode = -1;
                Device.GetLastError(ref errorCode);
                throw new DeviceException((int)ZKErrorCode.GetDeviceInfoError, GetZkError(), $"Unable to retrieve deviceInfoCode value");
            }
            return returnValue;
        }

        /// <summary>
        /// Any value other than 0 or 1 throws instead of being mapped to a guess.
        /// </summary>
        public bool GetUserMustInputEnrollID()
        {
            if (!HasFingerprintReader)
                throw new Exception("This devices does not have Fingerprint reader.");
            int result = GetDeviceInfo(ZKDeviceInfoCode.MustInputUserId);
            if (result == 0)
                return false;
            if (result == 1)
                return true;
            throw new DeviceConnectionException((int)ZKErrorCode.MustInputUserIdError, "Unable to retrieve if user must input user id");
        }

        public void SetUserMustInputEnrollID(bool must)
        {
            checkConnection();
            int dec = BoolToInt(must);
            bool success = Device.SetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.MustInputUserId, dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.MustInputUserIdError, "Unable to retrieve if user must input user id");
        }

        public int GetFingerprintThreshold1to1()
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            return GetSysOption("VThreshold").AsInt();
        }

        /// <summary>
        /// Accepts 10 through 35 inclusive, so 9 or 36 is rejected before anything is written.
        /// </summary>
        public void SetFingerprintThreshold1to1(int value)
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            if (value < 10 || value > 35)
                throw new DeviceException((int)ZKErrorCode.InvalidFingerprint1to1threshold, "Fingerprint 1:1 Threshold value must be between 10 and 35");
            SetSysOption("VThreshold", value.ToString());
        }

        public int GetFingerprintThreshold1toN()
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            return GetSysOption("MThreshold").AsInt();
        }

        /// <summary>
        /// Accepts 25 through 50 inclusive, checked before anything is written.
        /// </summary>
        public void SetFingerprintThreshold1toN(int value)
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            if (value < 25 || value > 50)
                throw new DeviceException((int)ZKErrorCode.InvalidFingerprintNto1threshold, "Fingerprint 1:N Threshold value must be between 25 and 50");
            SetSysOption("MThreshold", value.ToString());
        }

        public ZKFingerprintSensorSensitivity GetFingerprintSensorSensitivity()
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            // AsEnumeratorType is given Low as its fallback value.
            return GetSysOption("FingerSensitivity").AsInt().AsEnumeratorType(ZKFingerprintSensorSensitivity.Low);
        }

        public void SetFingerprintSensorSensitivity(ZKFingerprintSensorSensitivity sensitivity)
        {
            if (!HasFingerprintReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Fingerprint reader.");
            SetSysOption("FingerSensitivity", sensitivity.AsInt());
        }

        public int GetPalmThreshold1to1()
        {
            if (!HasPalmReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Palm reader.");
            return GetSysOption("PvVThreshold").AsInt();
        }

        /// <summary>
        /// Palm 1:1 and 1:N thresholds both accept 65 through 120 inclusive.
        /// </summary>
        public void SetPalmThreshold1to1(int value)
        {
            if (!HasPalmReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Palm reader.");
            if (value < 65 || value > 120)
                throw new DeviceException((int)ZKErrorCode.InvalidPalm1to1threshold, "Palm 1:1 Threshold value must be between 65 and 120");
            SetSysOption("PvVThreshold", value.ToString());
        }

        public int GetPalmThreshold1toN()
        {
            if (!HasPalmReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Palm reader.");
            return GetSysOption("PvMThreshold").AsInt();
        }

        public void SetPalmThreshold1toN(int value)
        {
            if (!HasPalmReader)
                throw new DeviceException((int)ZKErrorCode.NoFingerprintReader, "This devices does not have Palm reader.");
            if (value < 65 || value > 120)
                throw new DeviceException((int)ZKErrorCode.InvalidPalm1toNthreshold, "Palm 1:N Threshold value must be between 65 and 120");
            SetSysOption("PvMThreshold", value.ToString());
        }

        #endregion

        #region Voice
        public bool GetVoiceActive()
        {
            int voice = -1;
            checkConnection();
            bool success = Device.GetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.AnnouncementEnabled, ref voice);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetVoiceActiveError, "Unable to retrieve if Voice Enabled setting");
            return IntToBool(voice);
        }

        public void SetVoiceActive(bool active)
        {
            int voice = BoolToInt(active);
            checkConnection();
            bool success = Device.SetDeviceInfo(DeviceNumber, (int)ZKDeviceInfoCode.AnnouncementEnabled, voice);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetVoiceActiveError, "Unable to set Voice Enabled property.");
        }

        /// <summary>
        /// An empty option value is taken to mean the terminal doesn't support the option and
        /// throws. Any value other than "0" or "1" throws from StringToBool.
        /// </summary>
        public bool GetButtonBeep()
        {
            string beep = "";
            checkConnection();
            bool success = Device.GetSysOption(DeviceNumber, "KeyPadBeep", out beep);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetAudioBeepError, "Unable to get Button Beep value.");
            if (beep == string.Empty)
                throw new Exception("Device does not support 'Button Beep' option");
            return StringToBool(beep);
        }

        public void SetButtonBeep(bool beep)
        {
            checkConnection();
            string dec = BoolToString(beep);
            bool success = Device.SetSysOption(DeviceNumber, "KeyPadBeep", dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetAudioBeepError, "Unable to set Button Beep value.");
        }

        /// <summary>
        /// int.Parse throws if VOLUME is empty or not numeric.
        /// </summary>
        public int GetVolume()
        {
            return int.Parse(GetSysOption("VOLUME"));
        }

        /// <summary>
        /// Rejects values below 0 or above 100 before writing.
        /// </summary>
        public void SetVolume(int volume)
        {
            if (volume < 0 || volume > 100)
                throw new Exception("Volume value must be between 0 and 99");
            SetSysOption("VOLUME", volume.ToString());
        }
        #endregion

        #region General
        public string GetMemorySize()
        {
            checkConnection();
            return "Unknown";
        }


        /// <summary>
        /// Sets IsRebootRequired only after the file update succeeds; the restart itself is left to
        /// the caller.
        /// </summary>
        public void UpdateFirmware(string filePath)
        {
            checkConnection();
            bool success = Device.UpdateFile(filePath);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.UpdateFirmwareError, GetZkError(), "Unable to update firmware");
            IsRebootRequired = true;
        }

        /// <summary>
        /// Goes through the ZKLanguage branch of ConvertSysOptionResult.
        /// </summary>
        public ZKLanguage GetLanguage()
        {
            checkConnection();
            return GetSysOption<ZKLanguage>("Language");
        }

        public void SetLanguage(ZKLanguage lang)
        {
            checkConnection();
            SetSysOption("Language", lang.AsInt());
        }

        public FKey GetF1KeyMapping()
        {
            return GetFKeyMapping(1);
        }
        public FKey GetF2KeyMapping()
        {
            return GetFKeyMapping(2);
        }
        public FKey GetF3KeyMapping()
        {
            return GetFKeyMapping(3);
        }
        public FKey GetF4KeyMapping()
        {


            return GetFKeyMapping(4);
        }
        public FKey GetF5KeyMapping()
        {
            return GetFKeyMapping(5);
        }
        public FKey GetF6KeyMapping()
        {
            return GetFKeyMapping(6);
        }
        /// <summary>
        /// Reads shortcut key index (1–6 through the wrappers) and maps its function code. -1, the
        /// start value left when the SDK writes nothing, becomes Error; 0 and 0xFF become Disabled;
        /// 1 becomes StatusKey; any other code, such as 2, becomes Unsupported.
        /// </summary>
        public FKey GetFKeyMapping(int index)
        {
            int keyFunction = -1;
            int stateCode = -1;
            string stateName = string.Empty;
            int autoChange = -1;
            string autoChangeTime = string.Empty;
            Device.SSR_GetShortkey(index, ref keyFunction, ref stateCode, ref stateName, ref autoChange, ref autoChangeTime);
            return new FKey()
            {
                KeyIndex = index,
                KeyFunction = keyFunction == -1 ? ZKFKeyFunction.Error :
                keyFunction == 0 ? ZKFKeyFunction.Disabled :
                keyFunction == 0xFF ? ZKFKeyFunction.Disabled :
                keyFunction == 1 ? ZKFKeyFunction.StatusKey :
                ZKFKeyFunction.Unsupported,
                StateCode = stateCode,
                StateName = stateName,
                AutoChange = autoChange,
                AutoChangeTime = autoChangeTime,
            };
        }

        /// <summary>
        /// Each Fn setter accepts only an FKey whose KeyIndex matches its own key number, so an F2
        /// mapping passed to SetF1KeyMapping is rejected.
        /// </summary>
        public void SetF1KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 1)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }
        public void SetF2KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 2)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }
        public void SetF3KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 3)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }
        public void SetF4KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 4)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }
        public void SetF5KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 5)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }
        public void SetF6KeyMapping(FKey fKey)
        {
            if (fKey.KeyIndex != 6)
                throw new DeviceException((int)ZKErrorCode.InvalidKeyLayoutIndex, "Invalid Key Index");
            SetFKeyMapping(fKey);
        }

        /// <summary>
        /// Sends KeyFunction as the enum's numeric value, together with the state code, name and
        /// auto-change fields.
        /// </summary>
        private void SetFKeyMapping(FKey fKey)
        {
            Device.SSR_SetShortkey(fKey.KeyIndex, (int)fKey.KeyFunction,
                fKey.StateCode, fKey.StateName, fKey.AutoChange,
                fKey.AutoChangeTime);

        }


        /// <summary>
        /// Reads the UDPPort option, not the TCPPort option that CheckAndCorrectTCPPort maintains.
        /// </summary>
        public int GetPort()
        {
            return GetSysOption("UDPPort").AsInt();
        }

        public void SetPort(int port)
        {
            SetSysOption("UDPPort", port);
        }

        /// <summary>
        /// Older-generation terminals keep the primary DNS under DNS1 and newer ones under DNS.
        /// </summary>
        public string GetDns1()
        {
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                return GetSysOption("DNS1");
            else
                return GetSysOption("DNS");

        }

        public void SetDns1(string dns)
        {
            if (!IsLocalIPValid(dns))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDns, "Dns1 is not in a valid format");
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                SetSysOption("DNS1", dns);
            else
                SetSysOption("DNS", dns);
        }

        public string GetDns2()
        {
            return GetSysOption("DNS2");
        }

        /// <summary>
        /// Only older-generation terminals accept a secondary DNS; others throw before the address
        /// is checked.
        /// </summary>
        public void SetDns2(string dns)
        {
            if (DeviceGeneration != ZKDeviceGeneration.ZKTechnologyOld)
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDns, "Inly old generation devices which support secondary DNS");
            if (!IsLocalIPValid(dns))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDns, "Dns2 is not in a valid format");
            SetSysOption("DNS2", dns);
        }

        /// <summary>
        /// DHCP "1" means Dynamic and "0" means Static; anything else, including an empty value,
        /// gives Unknow.
        /// </summary>
        public IpType GetEthernetIpType()
        {
            string dhcp = GetSysOption("DHCP");
            if (dhcp == "1")
                return IpType.Dynamic;
            else if (dhcp == "0")
                return IpType.Static;
            else
                return IpType.Unknow;
        }

        /// <summary>
        /// Unknow can't be written and throws before any option changes.
        /// </summary>
        public void SetEthernetIpType(IpType ipType)
        {
            string dhcp;
            if (ipType == IpType.Dynamic)
                dhcp = "1";
            else if (ipType == IpType.Static)
                dhcp = "0";
            else
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidIpType, "Invalid IP mode");
            SetSysOption("DHCP", dhcp);
        }

        public string GetEthernetIPAddress()
        {
            return GetSysOption("IPAddress");
        }

        public void SetEthernetIPAddress(string ipAddress)
        {
            if (!IsLocalIPValid(ipAddress))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDns, "IP Address is not in a valid format");
            SetSysOption("IPAddress", ipAddress);
        }

        public string GetEthernetNetMask()
        {
            return GetSysOption("NetMask");
        }

        public void SetEthernetNetMask(string netMask)
        {
            if (!IsLocalIPValid(netMask))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidNetMask, "netMask is not in a valid format");
            SetSysOption("NetMask", netMask);
        }

        public string GetEthernetGateway()
        {
            return GetSysOption("GATEIPAddress");
        }

        public void SetEthernetGateway(string gateway)
        {
            if (!IsLocalIPValid(gateway))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidGateway, "Gateway is not in a valid format");
            SetSysOption("GATEIPAddress", gateway);
        }

        /// <summary>
        /// GetSysOption&lt;bool&gt; throws when the option can't be read, and that failure is
        /// reported as no Wi-Fi.
        /// </summary>
        public bool GetWiFiInstalled()
        {
            try
            {
                return GetSysOption<bool>("WIFI");
            }
            catch
            {
                return false;
            }
        }

        public bool GetWiFiEnabled()
        {
            return GetSysOption<bool>("WifiOn");
        }

        public void SetWiFiEnabled(bool enable)
        {
            SetSysOption("WifiOn", enable);
        }

        public IpType GetWiFiIpType()
        {
            string dhcp = GetSysOption("WirelessDHCP");
            if (dhcp == "1")
                return IpType.Dynamic;
            else if (dhcp == "0")
                return IpType.Static;
            else
                return IpType.Unknow;
        }

        public void SetWiFiIpType(IpType ipType)
        {
            string dhcp;
            if (ipType == IpType.Dynamic)
                dhcp = "1";
            else if (ipType == IpType.Static)
                dhcp = "0";
            else
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidIpType, "Invalid IP mode");
            SetSysOption("WirelessDHCP", dhcp);
        }

        public string GetWiFiIPAddress()
        {
            return GetSysOption("WirelessAddr");
        }

        public void SetWiFiIPAddress(string ipAddress)
        {
            if (!IsLocalIPValid(ipAddress))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidDns, "IP Address is not in a valid format");
            SetSysOption("WirelessAddr", ipAddress);
        }

        public string GetWiFiNetMask()
        {
            return GetSysOption("WirelessMask");
        }

        public void SetWiFiNetMask(string netMask)
        {
            if (!IsLocalIPValid(netMask))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidNetMask, "netMask is not in a valid format");
            SetSysOption("WirelessMask", netMask);
        }

        public string GetWiFiGateway()
        {
            return GetSysOption("WirelessGateWay");
        }

        public void SetWiFiGateway(string gateway)
        {
            if (!IsLocalIPValid(gateway))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidGateway, "Gateway is not in a valid format");
            SetSysOption("WirelessGateWay", gateway);
        }

        public string GetWiFiSSID()
        {
            return GetSysOption("WirelessSSID");
        }

        public void SetWiFiSSID(string ssid)
        {
            SetSysOption("WirelessSSID", ssid);
        }

        /// <summary>
        /// The option holds Base64 text. FirmwareCustom selects WirelessKeyEx over WirelessKey, the
        /// same choice SetWiFiPassword makes, so both methods use the same key.
        /// </summary>
        public string GetWiFiPassword()
        {
            if (FirmwareCustom)
                return GetSysOption("WirelessKeyEx").AsBase64Decoded();
            return GetSysOption("WirelessKey").AsBase64Decoded();
        }

        public void SetWiFiPassword(string password)
        {
            if (FirmwareCustom)
                SetSysOption("WirelessKeyEx", password.AsBase64Encoded());
            else
                SetSysOption("WirelessKey", password.AsBase64Encoded());
        }



        /// <summary>
        /// Only the generation named in the check stores this setting, as DisablePushFunOn, an
        /// inverted flag. Every other generation reports true without reading the terminal.
        /// </summary>
        public bool GetWebServerEnabled()
        {
            return DeviceGeneration != ZKDeviceGeneration.Galderex || !GetSysOption<bool>("DisablePushFunOn");
        }

        /// <summary>
        /// Writes only for that generation; for others the call returns without writing anything.
        /// </summary>
        public void SetWebServerEnabled(bool enable)
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                SetSysOption("DisablePushFunOn", !enable);
            IsRebootRequired = true;
        }

        /// <summary>
        /// Same pattern as the web server flag: other generations report true. The SSL and proxy
        /// setters write only for that generation but raise IsRebootRequired for all of them.
        /// </summary>
        public bool GetSslEnabled()
        {
            return DeviceGeneration != ZKDeviceGeneration.Galderex || GetSysOption<bool>("IsSupportSSL");
        }

        public void SetSslEnabled(bool enable)
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                SetSysOption("IsSupportSSL", enable);
            IsRebootRequired = true;
        }

        public bool GetProxyServerEnabled()
        {
            return DeviceGeneration != ZKDeviceGeneration.Galderex || GetSysOption<bool>("EnableProxyServer");
        }

        public void SetProxyServerEnabled(bool enable)
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                SetSysOption("EnableProxyServer", enable);
            IsRebootRequired = true;
        }

        /// <summary>
        /// Other generations get an empty address here, and port 0 from GetProxyServerPort, without
        /// a read.
        /// </summary>
        public string GetProxyServerIp()
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                return GetSysOption<string>("ProxyServerIP");
            return "";
        }

        public void SetProxyServerIp(string ip)
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                SetSysOption("ProxyServerIP", ip);
            IsRebootRequired = true;
        }

        public int GetProxyServerPort()
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                return GetSysOption<int>("ProxyServerPort");
            return 0;
        }

        public void SetProxyServerPort(int port)
        {
            if (DeviceGeneration == ZKDeviceGeneration.Galderex)
                SetSysOption("ProxyServerPort", port);
            IsRebootRequired = true;
        }

        /// <summary>
        /// WebServerURLModel "0" means address mode and "1" means URL mode; other values give
        /// Unknow.
        /// </summary>
        public WebServerMode GetWebServerMode()
        {
            string mode = GetSysOption("WebServerURLModel");
            if (mode == "0")
                return WebServerMode.Ip;
            if (mode == "1")
                return WebServerMode.Url;
            return WebServerMode.Unknow;
        }

        /// <summary>
        /// Older generations store the server address in WebServerIP. Newer ones share ICLOCKSVRURL
        /// with URL mode, so for them this returns the same value as GetServerUrl.
        /// </summary>
        public string GetServerIp()
        {
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                return GetSysOption("WebServerIP");
            return GetSysOption("ICLOCKSVRURL");
        }

        public string GetServerUrl()
        {
            return GetSysOption("ICLOCKSVRURL");
        }

        /// <summary>
        /// Switches to address mode and writes the address and port under keys that depend on the
        /// generation. The address must be dotted IPv4, so host names are refused here and belong
        /// in SetWebServerUrlAndPort.
        /// </summary>
        public void SetWebServerIpAndPort(string ip, int port)
        {
            if (!IsLocalIPValid(ip))
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidIp, "ip is not in a valid format");
            SetSysOption("WebServerURLModel", "0");
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
            {
                SetSysOption("WebServerIP", ip);
                SetSysOption("WebServerPort", port.ToString());
            }
            else
            {
                SetSysOption("ICLOCKSVRURL", ip);
                SetSysOption("IclockSvrPort", port.ToString());
            }
        }

        /// <summary>
        /// Switches to URL mode. The URL always goes to ICLOCKSVRURL and is not validated; only the
        /// port key depends on the generation.
        /// </summary>
        public void SetWebServerUrlAndPort(string url, int port)
        {
            SetSysOption("WebServerURLModel", "1");
            SetSysOption("ICLOCKSVRURL", url);
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
            {
                SetSysOption("WebServerPort", port.ToString());
            }
            else
            {
                SetSysOption("IclockSvrPort", port.ToString());
            }
        }

        public void ClearWebServer()
        {
            SetSysOption("WebServerURLModel", "0");
            SetSysOption("ICLOCKSVRURL", "");
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
            {
                SetSysOption("WebServerIP", "0.0.0.0");
                SetSysOption("WebServerPort", "80");
            }
            else
            {
                SetSysOption("IclockSvrPort", "80");
            }
        }

        public int GetServerPort()
        {
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                return GetSysOption("WebServerPort").AsInt();
            return GetSysOption("IclockSvrPort").AsInt();
        }

        public string GetMACAddress()
        {
            string macAddress = "";
            checkConnection();
            bool success = Device.GetDeviceMAC(DeviceNumber, ref macAddress);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetMACAddressError, "Unable to get MAC Address");
            return macAddress;
        }

        /// <summary>
        /// Int32.Parse throws on non-numeric text, and intToBaudRate throws for any rate outside
        /// the five listed, such as 4800.
        /// </summary>
        public BaudRates GetBaudRate()
        {
            string bdRate = "";
            checkConnection();
            bool success = Device.GetSysOption(DeviceNumber, "RS232BaudRate", out bdRate);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.GetBaudRateError, GetZkError(), "Unable to get Baud Rate value");

            return intToBaudRate(Int32.Parse(bdRate));
        }

        public void SetBaudRate(BaudRates rate)
        {
            checkConnection();
            string dec = BaudRateToInt(rate).ToString();
            bool success = Device.SetSysOption(DeviceNumber, "RS232BaudRate", dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetBaudRateError, "Unable to set Baud Rate value");
        }

        /// <summary>
        /// Only codes 0, 1, 4, 5 and 8 are recognized; any other code throws, so an unexpected
        /// value can't be read back as a speed.
        /// </summary>
        public NetSpeed GetNetSpeed()
        {
            checkConnection();
            string sNetSpeed;
            bool success = Device.GetSysOption(DeviceNumber, "HiSpeedNet", out sNetSpeed);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetNetSpeedError, "Unable to get NetSpeed value");
            switch (sNetSpeed)
            {
                case "0":
                    return NetSpeed.S10_H;
                case "1":
                    return NetSpeed.S100_H;
                case "4":
                    return NetSpeed.S10_F;
                case "5":
                    return NetSpeed.S100_F;
                case "8":
                    return NetSpeed.AUTO;
                default:
                    throw new Exception("Invalid NetSpeed");
            }
        }

        /// <summary>
        /// A value outside the five listed speeds throws before anything is written.
        /// </summary>
        public void SetNetSpeed(NetSpeed speed)
        {
            checkConnection();
            string speedString;
            switch (speed)
            {
                case NetSpeed.S10_H:
                    speedString = "0";
                    break;
                case NetSpeed.S100_H:
                    speedString = "1";
                    break;
                case NetSpeed.S10_F:
                    speedString = "4";
                    break;
                case NetSpeed.S100_F:
                    speedString = "5";
                    break;
                case NetSpeed.AUTO:
                    speedString = "8";
                    break;
                default:
                    throw new Exception("Invalid NetSpeed");
            }
            bool success = Device.SetSysOption(DeviceNumber, "HiSpeedNet", speedString);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetNetSpeedError, "Unable to set NetSpeed value");
        }



        /// <summary>
        /// Set by LoadFingerprintVersion. It chooses the template parser, the data file name and
        /// the template upload call in UpdateUser, and each parser throws when it doesn't match its
        /// format.
        /// </summary>
        public ZKFingerprintVersion FingerprintVersion
        {
            get { return _FingerprintVer; }
            set { _FingerprintVer = value; }
        }

        /// <summary>
        /// Each reader check tests one bit of AuthenticationTypes, so it reflects what Initialize
        /// found; before Initialize it tests the property's default value.
        /// </summary>
        public bool HasFaceReader
        {
            get
            {
                return (AuthenticationTypes & ZKAuthenticationType.Face) == ZKAuthenticationType.Face;
            }
        }
        public bool HasPalmReader
        {
            get
            {
                return (AuthenticationTypes & ZKAuthenticationType.PalmVein) == ZKAuthenticationType.PalmVein;
            }
        }
        public bool HasFingerprintReader
        {
            get
            {
                return (AuthenticationTypes & ZKAuthenticationType.Fingerprint) == ZKAuthenticationType.Fingerprint;
            }
        }
        public bool HasCardReader
        {
            get
            {
                return (AuthenticationTypes & ZKAuthenticationType.Card) == ZKAuthenticationType.Card;
            }
        }

        #region Loads
        /// <summary>
        /// BiometricType is a flag string in which each character position stands for one biometric
        /// kind, and '1' marks it present. The positions are: 1 General, 2 Fingerprint, 3 Face, 4
        /// Iris, 5 and 6 Retina, 7 PalmPrint, 8 FingerVein, 9 PalmVein, and 10 Face again. For
        /// "0100000010", positions 2 and 9 are '1', giving Fingerprint and PalmVein. If the option
        /// can't be read, face and fingerprint are inferred from non-zero capacity counters; card
        /// support is added either way.
        /// </summary>
        private void LoadSupportedAuthenticationsAndVersions()
        {
            string typeString;
            bool success = Device.GetSysOption(DeviceNumber, "BiometricType", out typeString);
            if (success)
            {
                int iTypeIndex = 0;
                AuthenticationTypes = ZKAuthenticationType.None;
                foreach (char type in typeString.ToCharArray())
                {
                    iTypeIndex++;
                    switch (iTypeIndex)
                    {
                        case 1:
                            // Inside the switch, continue moves to the next character, which here
                            // has the same effect as break.
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.General;
                            break;
                        case 2:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.Fingerprint;
                            break;
                        case 3:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.Face;
                            break;
                        case 4:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.Iris;
                            break;
                        case 5:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.Retina;
                            break;
                        case 6:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.Retina;
                            break;
                        case 7:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.PalmPrint;
                            break;
                        case 8:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.FingerVein;
                            break;
                        case 9:
                            if (type != '1')
                                continue;
                            AuthenticationTypes |= ZKAuthenticationType.PalmVein;
                            break;
                        case 10:
                            if (type == '1')
                                AuthenticationTypes |= ZKAuthenticationType.Face;
                            break;
                    }
                }

                // BiometricVersion is colon-separated, and zero-based index i matches character
                // position i+1 of BiometricType. Index 1 holds the fingerprint algorithm version,
                // index 2 the face version (index 9 for a face marked only at position 10) and index
                // 8 the palm version. For "0:10:7", a terminal with fingerprint and face readers gets
                // "10" and "7"; the palm version stays unset because there is no index 8.
                string biometricVersion;
                success = Device.GetSysOption(DeviceNumber, "BiometricVersion", out biometricVersion);
                if (success)
                {
                    string[] versions = biometricVersion.Split(":");

                    if (versions.Count() > 1 && HasFingerprintReader)
                        FingerprintAlgVersion = versions[1];
                    if (HasFaceReader)
                    {
                        if (versions.Count() > 2 && typeString[2] == '1')
                            FaceAlgVersion = versions[2];
                        else if (versions.Count() > 9)
                            FaceAlgVersion = versions[9];
                    }
                    if (versions.Count() > 8 && HasPalmReader)
                        PalmAlgVersion = versions[8];
                }


            }
            else
            {
                // This fallback ORs into whatever AuthenticationTypes already held rather than
                // resetting it first.
                if (GetMaxFacesAllowed() > 0)
                    AuthenticationTypes |= ZKAuthenticationType.Face;
                if (GetFingerprintCapacity() > 0)
                    AuthenticationTypes |= ZKAuthenticationType.Fingerprint;
            }
            // Values 1 and 2 add Card. The -1 start value, left when the SDK writes nothing, adds
            // nothing.
            int cardType = -1;
            Device.GetCardFun(DeviceNumber, ref cardType);
            if (cardType == 1 || cardType == 2)
                AuthenticationTypes |= ZKAuthenticationType.Card;
        }

        /// <summary>
        /// Only the exact text "10" selects VER10, and any other value, such as "9" or an empty
        /// string, falls back to VER9. A terminal without a fingerprint reader gets NONE, which
        /// makes both template parsers throw.
        /// </summary>
        private void LoadFingerprintVersion()
        {
            if (!HasFingerprintReader)
            {
                FingerprintVersion = ZKFingerprintVersion.NONE;
            }
            else
            {
                var zkfpVersion = GetSysOption("~ZKFPVersion");
                if (zkfpVersion == "10")
                    FingerprintVersion = ZKFingerprintVersion.VER10;
                else
                    FingerprintVersion = ZKFingerprintVersion.VER9;
            }
        }

        /// <summary>
        /// Reads the same BiometricType string as the capability scan and stores the characters at
        /// positions 2, 3 and 9, converted with AsInt, as the fingerprint, face and palm counts. If
        /// the option can't be read, face and fingerprint counts come from the capacity counters
        /// and the palm count keeps its reset value.
        /// </summary>
        private void LoadTemplateCapacity()
        {
            TemplateLimits.Reset();
            string typeString;
            bool success = Device.GetSysOption(DeviceNumber, "BiometricType", out typeString);
            if (success)
            {
                int i = 0;
                foreach (char bioType in typeString.ToCharArray())
                {
                    i++;
                    switch (i)
                    {
                        case 2:
                            TemplateLimits.FingerprintCount = bioType.AsInt();
                            break;
                        case 3:
                            TemplateLimits.FaceCount = bioType.AsInt();
                            break;
                        case 9:
                            TemplateLimits.PalmCount = bioType.AsInt();
                            break;
                    }
                }
            }
            else
            {
                TemplateLimits.FaceCount = GetMaxFacesAllowed();
                TemplateLimits.FingerprintCount = GetFingerprintCapacity();
            }
        }

        /// <summary>
        /// Without ~RFCardOn set the result is None, or Unknown while ~MIFARE or ~MIFAREID is set.
        /// With ~RFCardOn set, CardType 0 gives RFID and 1 gives the second listed reader type.
        /// CardType defaults to 0 when it can't be read, so such terminals report RFID. The three
        /// flag reads throw if the terminal lacks those options.
        /// </summary>
        public ZKCardReaderType GetCardReaderType()
        {
            bool rfId = GetSysOption<bool>("~RFCardOn");
            bool mifare = GetSysOption<bool>("~MIFARE");
            bool mifareId = GetSysOption<bool>("~MIFAREID");
            int cardReaderType = GetSysOption<int>("CardType", 0);
            if (rfId)
            {
                if (cardReaderType == 0 && rfId)
                    return ZKCardReaderType.RFID;
                if (cardReaderType == 1)
                    return ZKCardReaderType.HID;

                return ZKCardReaderType.Unknown;
            }
            return mifare || mifareId ? ZKCardReaderType.Unknown : ZKCardReaderType.None;
        }


        /// <summary>
        /// Only None and RFID can be written. RFID also turns on both the plain and tilde-prefixed
        /// IntWGInFunOn options and clears the other two card flags. Unknown and every other type
        /// throw before IsRebootRequired is raised.
        /// </summary>
        public void SetCardReaderType(ZKCardReaderType type)
        {
            switch (type)
            {
                case ZKCardReaderType.None:
                    SetSysOption("~RFCardOn", false);
                    SetSysOption("~MIFARE", false);
                    SetSysOption("~MIFAREID", false);
                    break;
                case ZKCardReaderType.RFID:
                    SetSysOption("~RFCardOn", true);
                    SetSysOption("~IntWGInFunOn", true);
                    SetSysOption("IntWGInFunOn", true);
                    SetSysOption("~MIFARE", false);
                    SetSysOption("~MIFAREID", false);
                    break;
                case ZKCardReaderType.Unknown:
                    throw new DeviceConnectionException((int)ZKErrorCode.InvalidZKCardReaderType, "Invalid ZK Card Reader Type");
                default:
                    throw new DeviceConnectionException((int)ZKErrorCode.InvalidZKCardReaderType, "ZK Card Reader Type not supported at this time.");
            }
            IsRebootRequired = true;
        }


        public bool GetPalmEnabled()
        {
            return GetSysOption<bool>("PvFunOn");
        }

        /// <summary>
        /// Turning a biometric method on or off raises IsRebootRequired; the fingerprint and face
        /// setters below do the same.
        /// </summary>
        public void SetPalmEnabled(bool enable)
        {
            SetSysOption("PvFunOn", enable);
            IsRebootRequired = true;
        }

        public bool GetFingerprintEnabled()
        {
            return GetSysOption<bool>("FingerFunOn");
        }

        public void SetFingerprintEnabled(bool enable)
        {
            SetSysOption("FingerFunOn", enable);
            IsRebootRequired = true;
        }

        public bool GetFaceEnabled()
        {
            return GetSysOption<bool>("FaceFunOn");
        }

        public void SetFaceEnabled(bool enable)
        {
            SetSysOption("FaceFunOn", enable);
            IsRebootRequired = true;
        }
        #endregion

        public ZKPunchStateMode GetPunchStateModeOption()
        {
            return GetSysOption<ZKPunchStateMode>("StateMode");
        }

        public int GetPunchStateTimeoutOption()
        {
            return GetSysOption<int>("TOState");
        }

        public bool GetPunchStateRequiredOption()
        {
            return GetSysOption<bool>("~MustChoiceInOut");
        }

        /// <summary>
        /// Writes the mode, the timeout and the must-choose flag, then sets the idle screen to
        /// match: Off shows the digital date and time, and any other mode shows the state buttons.
        /// A failure on any write throws and leaves the earlier writes in place.
        /// </summary>
        public void SetPunchStateOptions(ZKPunchStateMode punchStateMode, int timeout, bool required)
        {
            SetSysOption("StateMode", punchStateMode.AsInt());
            SetSysOption("TOState", timeout);
            SetSysOption("~MustChoiceInOut", required);
            if (punchStateMode == ZKPunchStateMode.Off)
                SetDesktopStype(ZKDesktopStyle.DigitalDateAndTime);
            else
                SetDesktopStype(ZKDesktopStyle.StateButtonDisplayed);

        }

        public void SetDesktopStype(ZKDesktopStyle style)
        {
            SetSysOption("desktopStyle", style.AsInt());
        }

        /// <summary>
        /// Writes the same ~MustChoiceInOut option as SetPunchStateOptions, directly through the
        /// SDK.
        /// </summary>
        public void SetMustSelectPunchOption(bool must)
        {
            checkConnection();
            string dec = BoolToString(must);
            bool success = Device.SetSysOption(DeviceNumber, "~MustChoiceInOut", dec);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetMustChoiceInOutError, "Unable to set MustChoiceInOut value");
        }

        /// <summary>
        /// Active only when both ~ShowState and ShowCheckIn are "1", and a value other than "0" or
        /// "1" in either throws from StringToBool. SetBreakInOutActive writes the same value to
        /// both.
        /// </summary>
        public bool GetBreakInOutActive()
        {
            checkConnection();
            string state = "";
            string check = "";
            bool success = Device.GetSysOption(DeviceNumber, "~ShowState", out state);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetStateEnabledError, "Unable to get ShowState value");
            success = Device.GetSysOption(DeviceNumber, "ShowCheckIn", out check);
            if (!success)
                throw new Exception("Device connection error:  Unable to get ShowCheckIn value");
            return StringToBool(state) && StringToBool(check);
        }


        public void SetBreakInOutActive(bool breakActive)
        {
            checkConnection();
            string brk = BoolToString(breakActive);
            bool success = Device.SetSysOption(DeviceNumber, "~ShowState", brk);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetStateEnabledError, "Unable to set ShowState value");
            success = Device.SetSysOption(DeviceNumber, "ShowCheckIn", brk);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetCheckInActiveError, "Unable to set ShowCheckIn value");
        }

        public string GetKeyLayout()
        {
            checkConnection();
            string layout = "";
            bool success = Device.GetSysOption(DeviceNumber, "BCIIKeyLayouts", out layout);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetKeyLayoutError, "Unable to get BCIIKeyLayout value");
            return layout;
        }

        public void SetKeyLayout(string layout)
        {
            checkConnection();
            bool success = Device.SetSysOption(DeviceNumber, "BCIIKeyLayouts", layout);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetKeyLayoutError, "Unable to set BCIIKeyLayout value");

        }

        /// <summary>
        /// Writes a fixed layout string instead of one supplied by the caller.
        /// </summary>
        public void SetKeyLayout()
        {
            checkConnection();
            string t9Layout = "3031323334353637383923424143442A9192939443449A94";
            bool success = Device.SetSysOption(DeviceNumber, "BCIIKeyLayouts", t9Layout);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetKeyLayoutError, "Unable to set BCIIKeyLayouts value");
        }

        public int GetAttLogCount()
        {
            int attLogCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.AttenceLog, ref attLogCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve attendance log count.");
            return attLogCount;
        }

        public int GetSuperLogCount()
        {
            int superLogCount = -1;
            checkConnection();
            bool success = Device.GetDeviceStatus(DeviceNumber, (int)ZKCounterType.ManipulationLog, ref superLogCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetDeviceStatusError, "Unable to retrieve attendance log count.");
            return superLogCount;
        }

        /// <summary>
        /// Downloads all attendance records on TFT terminals. A zero count returns at once, without
        /// disabling the terminal. Otherwise the terminal is disabled, the SDK loads all records
        /// into its buffer, and the loop drains them one at a time; TemperatureSupport picks the
        /// call that also returns a mask. Records whose user ID isn't an integer, such as "A12",
        /// are skipped, and ErrorOccured is set so callers can tell the list is incomplete.
        /// </summary>
        public List<ZKAttendanceLog> GetAllAttendanceLogs()
        {
            List<ZKAttendanceLog> logs = new List<ZKAttendanceLog>();
            checkConnection();
            if (GetAttLogCount() == 0)
                return logs;
            Disable();
            bool success = Device.ReadAllGLogData(DeviceNumber);
            if (!success)
            {
                Enable();
                throw new DeviceConnectionException((int)ZKErrorCode.ReadAttenceLogError, "Unable to retrieve attendance logs.");
            }
            // Reset before draining so the flag describes only this download.
            ErrorOccured = false;
            int jobCode = -1;
            if (IsTFTMachine)
            {
                string id = null;
                int verify = 0, io = 0;
                int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0, workCode = 0;

                if (TemperatureSupport)
                {
                    string mask = null;
                    while (Device.SSR_GetGeneralLogDataWithMask(DeviceNumber, ref id, ref verify, ref io, ref year, ref month, ref day, ref hour, ref minute, ref second, ref jobCode, ref workCode, ref mask))
                    {
                        if (!int.TryParse(id, out var iID))
                        {
                            ErrorOccured = true;
                            continue;
                        }
                        ZKAttendanceLog log = new ZKAttendanceLog(
                            iID,
                            verify.AsVerificationType(MultiVerificationMode),
                            io.AsRegistrationType(),
                            year,
                            month,
                            day,
                            hour,
                            minute,
                            second
                        );
                        // Only positive job codes are stored; otherwise the log's JobCode stays as
                        // the constructor left it.
                        if (jobCode > 0)
                            log.JobCode = jobCode;
                        logs.Add(log);
                    }
                }
                else
                {
                    while (Device.SSR_GetGeneralLogData(DeviceNumber, out id, out verify, out io, out year, out month, out day, out hour, out minute, out second, ref jobCode))
                    {
                        if (!int.TryParse(id, out var iID))
                        {
                            ErrorOccured = true;
                            continue;
                        }
                        ZKAttendanceLog log = new ZKAttendanceLog(
                            iID,
                            verify.AsVerificationType(MultiVerificationMode),
                            io.AsRegistrationType(),
                            year,
                            month,
                            day,
                            hour,
                            minute,
                            second
                        );
                        if (jobCode > 0)
                            log.JobCode = jobCode;
                        logs.Add(log);
                    }
                }

            }
            else
            {
                Enable();
                throw new DeviceException((int)ZKErrorCode.UnsupportedDevice, "This device is not supported");
            }
            Enable();
            return logs;
        }



        /// <summary>
        /// Drains the admin log buffer the same way as attendance logs, with the terminal disabled
        /// around the read and enabled again afterwards.
        /// </summary>
        public List<ZKAdminLog> GetAllSuperLogs()
        {
            List<ZKAdminLog> logs = new List<ZKAdminLog>();
            if (GetSuperLogCount() == 0)
                return logs;
            Disable();
            bool success = Device.ReadSuperLogData(DeviceNumber);
            if (!success)
            {
                Enable();
                throw new DeviceConnectionException((int)ZKErrorCode.ReadSuperLogError, "Unable to retrieve super attendance logs.");
            }
            int machineNumber = -1;
            int adminNumber = -1;
            int param1 = -1;
            int param2 = -1;
            int param3 = -1;
            int param4 = -1;
            int manipulationType = -1;
            int year = -1;
            int month = -1;
            int day = -1;
            int hour = -1;
            int minute = -1;
            int second = -1;
            // The variables go to GetSuperLogData2 in the order param4, param1, param2,
            // manipulationType, param3. Each name therefore follows the ZKAdminLog constructor
            // argument it feeds, not the SDK's output position.
            while (Device.GetSuperLogData2(DeviceNumber, ref machineNumber, ref adminNumber, ref param4, ref param1, ref param2, ref manipulationType, ref param3, ref year, ref month, ref day, ref hour, ref minute, ref second))
            {
                ZKAdminLog log = new ZKAdminLog(adminNumber,
                param1,
                param2,
                param3,
                param4,
                ZKAdminLog.IntToManipulationType(manipulationType),
                year,
                month,
                day,
                hour,
                minute,
                second
                 );
                logs.Add(log);
            }
            Enable();
            return logs;
        }

        /// <summary>
        /// The terminal is disabled while the logs are cleared and enabled again after both success
        /// and failure; DeleteAllSuperLogs does the same.
        /// </summary>
        public void DeleteAllAttendanceLogs()
        {
            checkConnection();
            Disable();
            bool success = Device.ClearGLog(DeviceNumber);
            if (!success)
            {
                Enable();
                throw new DeviceConnectionException((int)ZKErrorCode.ClearAttLogError, "Unable delete attendance logs");
            }
            Enable();
        }

        public void DeleteAllSuperLogs()
        {
            checkConnection();
            Disable();
            bool success = Device.ClearSLog(DeviceNumber);
            if (!success)
            {
                Enable();
                throw new DeviceConnectionException((int)ZKErrorCode.ClearAdminLogError, "Unable delete super logs");
            }
            Enable();
        }

        /// <summary>
        /// ~MaxAttLogCount holds the capacity in units of 10,000 records, so "10" gives 100000.
        /// Non-numeric text throws.
        /// </summary>
        public int GetMaxAttLogAllowed()
        {
            checkConnection();
            string maxLogCount = "";
            bool success = Device.GetSysOption(DeviceNumber, "~MaxAttLogCount", out maxLogCount);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetMaxAttLogError, "Unable to get Maximum Attendance Logs value.");
            int i;
            if (int.TryParse(maxLogCount, out i))
                return i * 10000;
            else
                throw new Exception("Unable to convert Maximum Attendance Logs Count to integer: " + maxLogCount + ".");
        }

        /// <summary>
        /// A value that doesn't parse, such as an empty string, returns 0 instead of throwing.
        /// </summary>
        public int GetMinTimeBetweenRegistrations()
        {
            checkConnection();
            int minReg = 0;
            int.TryParse(GetSysOption("AlarmReRec"), out minReg);
            return minReg;
        }

        public void SetMinTimeBetweenRegistrations(int minTimeBetweenRegistrations)
        {
            SetSysOption("AlarmReRec", minTimeBetweenRegistrations);
        }
        #endregion

        #region Bell
        /// <summary>
        /// Gets whether schedulable alarm bells are enabled.
        /// </summary>
        /// <returns>True, if alarm is enabled, false if disabled.</returns>
        public bool IsBellEnabled()
        {
            // Any option that can't be read makes the bell count as disabled. All four options
            // must hold exactly the values EnableBell writes.
            checkConnection();
            string playBellInterval = "";
            string useNewBell = "";
            string isSupportAlarmExt = "";
            string lockFunOn = "";
            if (!Device.GetSysOption(DeviceNumber, "playBellInterval", out playBellInterval))
                return false;
            if (!Device.GetSysOption(DeviceNumber, "isUseNewBell", out useNewBell))
                return false;
            if (!Device.GetSysOption(DeviceNumber, "isSupportAlarmExt", out isSupportAlarmExt))
                return false;
            if (!Device.GetSysOption(DeviceNumber, "~LockFunOn", out lockFunOn))
                return false;
            if (playBellInterval == "1" && useNewBell == "1" && isSupportAlarmExt == "1" && lockFunOn == "0")
                return true;
            return false;
        }

        /// <summary>
        /// Writes the four options IsBellEnabled checks, in order, then sets the output delay to
        /// the maximum of 10 seconds. A failure stops at that option and leaves the earlier ones
        /// written.
        /// </summary>
        public void EnableBell()
        {
            checkConnection();
            if (!Device.SetSysOption(DeviceNumber, "playBellInterval", "1"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetPlayBellIntervalError, "Unable to set playBellInterval value");
            if (!Device.SetSysOption(DeviceNumber, "isUseNewBell", "1"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetIsUseNewBellError, "Unable to set isUseNewBell value");
            if (!Device.SetSysOption(DeviceNumber, "isSupportAlarmExt", "1"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetIsSupportAlarmExtError, "Unable to set isSupportAlarmExt value");
            if (!Device.SetSysOption(DeviceNumber, "~LockFunOn", "0"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetLockFunOnError, "Unable to set ~LockFunOn value");
            SetBellDelay(10);

        }

        /// <summary>
        /// Reverses the first three flags and sets ~LockFunOn to a non-zero value, which alone
        /// makes IsBellEnabled return false, then writes further lock-related options.
        /// </summary>
        public void DisableBell()
        {
            checkConnection();
            if (!Device.SetSysOption(DeviceNumber, "playBellInterval", "0"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetPlayBellIntervalError, "Unable to set playBellInterval value");
            if (!Device.SetSysOption(DeviceNumber, "isUseNewBell", "0"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetIsUseNewBellError, "Unable to set isUseNewBell value");
            if (!Device.SetSysOption(DeviceNumber, "isSupportAlarmExt", "0"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetIsSupportAlarmExtError, "Unable to set isSupportAlarmExt value");
            if (!Device.SetSysOption(DeviceNumber, "~LockFunOn", "6"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetLockFunOnError, "Unable to set ~LockFunOn value");
            if (!Device.SetSysOption(DeviceNumber, "DUPWD", "1"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetLockWhenFakeAlaramError, "Unable to set DUPWD value");
            if (!Device.SetSysOption(DeviceNumber, "LockOn", "10"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetLockOnError, "Unable to set LockOn value");
            if (!Device.SetSysOption(DeviceNumber, "DSM", "1"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetDieSensorMathodError, "Unable to set DSM value");
            if (!Device.SetSysOption(DeviceNumber, "ODD", "99"))
                throw new DeviceConnectionException((int)ZKErrorCode.SetOpenDurationDelayError, "Unable to set ODD value");


        }
        /// <summary>
        /// Gets bell output delay (by seconds).
        /// </summary>
        /// <returns>Delay in seconds.</returns>
        public int GetBellDelay()
        {
            // StringToInt uses int.Parse, so empty or non-numeric text throws.
            checkConnection();
            string delay = "";
            bool success = Device.GetSysOption(DeviceNumber, "ExAlarmDelay", out delay);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.GetAlarmDelayError, "Unable to retrieve Alarm Delay.");
            return StringToInt(delay);
        }
        /// <summary>
        /// Sets bell output delay.
        /// </summary>
        /// <param name="seconds">Delay in seconds (2-10).</param>
        public void SetBellDelay(int seconds)
        {
            // The range check runs before checkConnection, so an out-of-range value throws even
            // when no connection is set.
            if (seconds < 2 || seconds > 10)
                throw new DeviceConnectionException((int)ZKErrorCode.InvalidBellDelay, "Delay must be between 2 and 10 seconds");
            checkConnection();
            bool success = Device.SetSysOption(DeviceNumber, "ExAlarmDelay", seconds.ToString());
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.SetAlarmDelayError, "Unable to set Alarm Delay.");
        }
        /// <summary>
        /// Gets alarm schedules of device
        /// </summary>
        /// <returns>Alarm schedules of device.</returns>
        public List<ZKBellSchedule> GetAllBellSchedules()
        {
            // A failed buffer load with SDK error 0 or -4991 is treated as having no schedules;
            // any other error code throws with the code attached.
            checkConnection();
            bool success = Device.ReadAllBellSchData(DeviceNumber);
            if (!success)
            {
                int error = GetZkError();
                if (error == 0 || error == -4991)
                    return new List<ZKBellSchedule>();
                throw new DeviceException((int)ZKErrorCode.ReadAllBellSchData, error, "Unable to load bell schedule into memory");
            }
            List<ZKBellSchedule> result = new List<ZKBellSchedule>();
            int dayOfWeeks = -1;
            int bellIndex = -1;
            int enabled = 0;
            int hour = -1;
            int minute = -1;
            int iWaveFileID = -1;
            int iType = -1;
            int intExBellDelayTime = 0;
            int externalBellDelay = 0;
            // Only the hour and minute matter, so each Time is built on a fixed date. A reported
            // hour or minute outside DateTime's range throws.
            while (Device.GetEachBellInfo(DeviceNumber, ref dayOfWeeks, ref bellIndex, ref enabled, ref hour, ref minute, ref iWaveFileID, ref iType, ref intExBellDelayTime, ref externalBellDelay))
            {
                result.Add(new ZKBellSchedule()
                {
                    DayOfWeeks = dayOfWeeks,
                    Index = bellIndex,
                    Enabled = enabled.AsBool(),
                    Time = new DateTime(2000, 1, 1, hour, minute, 0),
                    InternalRingToneNum = iWaveFileID,
                    Type = (ZKBellType)iType,
                    InternalBellDelay = intExBellDelayTime,
                    ExternalBellDelay = externalBellDelay
                });
            }
            return result;
        }
        /// <summary>
        /// Sets an alarm schedule.  Adds one if one does not already exist or edits an existing one if there is already one.
        /// </summary>
        /// <param name="bell">The bell schedule to set.</param>
        public void SetBellSchedule(ZKBellSchedule bell)
        {
            // Adds or edits the schedule keyed by bell.Index. The limit check counts all existing
            // schedules, so with 64 stored even an edit of an existing index is refused. The
            // terminal is disabled for the write and refresh, and enabled again before every throw
            // and on success.
            checkConnection();
            Device.GetDayBellSchCount(DeviceNumber, out var intExisting);
            if (intExisting >= 64)
                throw new DeviceException((int)ZKErrorCode.MaxBellSchedulesExceeded, "This device already has maximum 64 bell schedules.");
            Disable();
            bool success = Device.SetBellSchDataEx(
                DeviceNumber,
                bell.DayOfWeeks,
                bell.Index,
                bell.Enabled.AsInt(),
                bell.Time.Hour,
                bell.Time.Minute,
                bell.InternalRingToneNum,
                (int)bell.Type,
                bell.InternalBellDelay,
                bell.ExternalBellDelay);
            if (!success)
            {
                Enable();
                throw new DeviceException((int)ZKErrorCode.SetBellSchedule, GetZkError(), "Unable to set bell schedule");
            }

            success = Device.RefreshData(DeviceNumber);
            if (!success)
            {
                Enable();
                throw new DeviceException((int)ZKErrorCode.RefreshDataError, GetZkError(),
                    "Unable to refresh device data. You may need to reboot.");
            }
            Enable();
        }

        /// <summary>
        /// Deletes bell schedule for the device
        /// </summary>
        /// <param name="bell">Bell schedule to delete.</param>
        public void DeleteBellSchedule(ZKBellSchedule bell)
        {
            // Reads each listed table name into a large buffer and discards the results, then
            // deletes the BELL_INFO row matched by the bell's index. Only the delete's result
            // decides success.
            checkConnection();
            string[] names = new string[] {
        "HID_FORMAT","BELL_INFO","BELLINFO","BELL",
        "BELLS","bellinfo","bell","bells",
        "bellsinfo","bellsched","bellschedule","bellschs",
        "bellscheds","bellschedules"
        };
            foreach (var name in names)
            {
                Device.SSR_GetDeviceData(DeviceNumber, out _, 3500000, name, "*", "", string.Empty);
            }
            var success = Device.SSR_DeleteDeviceData(DeviceNumber, "BELL_INFO", $"{bell.Index}", "");
            if (!success)
                throw new DeviceException((int)ZKErrorCode.DeleteBellScheduleError, GetZkError(), $"Unable to delete bell schedule.");
        }
        #endregion

        #region CardNumberFormat
        /// <summary>
        /// Sizes the buffer at 722 characters per format row, so 3 formats give 2166. The first
        /// line is a header and is skipped. Every later line needs at least ten comma-separated
        /// fields, or the indexing throws.
        /// </summary>
        public List<ZKCardFormat> GetAllCardFormats()
        {
            var count = Device.SSR_GetDeviceDataCount(
                "HID_FORMAT", "*", string.Empty);
            var bufferSize = 722 * count;
            var success = Device.SSR_GetDeviceData(DeviceNumber, out var formats, bufferSize, "HID_FORMAT", "*", "", string.Empty);

            if (!success)
                throw new DeviceException((int)ZKErrorCode.UnableToPullData,
                    $"Unable to retrieve card format from the device");
            var result = new List<ZKCardFormat>();
            string[] formatsLines = formats.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < formatsLines.Length; i++)
            {
                string[] formatParts = formatsLines[i].Split(",");
                ZKCardFormat format = new ZKCardFormat()
                {
                    ID = formatParts[0].AsInt(),
                    Bits = formatParts[1].AsInt(),
                    Name = formatParts[2].AsString(),
                    Format = formatParts[3].AsString(),
                    FirstEven = formatParts[4].AsString(),
                    SecondEven = formatParts[5].AsString(),
                    FirstOdd = formatParts[6].AsString(),
                    SecondOdd = formatParts[7].AsString(),
                    Type = formatParts[8].AsInt(),
                    Status = formatParts[9].AsInt()
                };
                result.Add(format);
            }
            return result;

        }

        /// <summary>
        /// Validation runs before any SDK call. The row text gets a CRLF terminator, matching the
        /// line format GetAllCardFormats reads back.
        /// </summary>
        public void AddCardFormat(ZKCardFormat cardFormat)
        {
            if (!cardFormat.IsValid())
                throw new ValidationException("Some fields of cardFormat object are invalid");
            string str = cardFormat.ToDataRowText() + "\r\n";
            bool success = Device.SSR_SetDeviceData(DeviceNumber, "HID_FORMAT", str, string.Empty);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.UnableToUpdate, GetZkError(), "Unable to update card format from the device");
        }
        #endregion

        #region WorkCode
        public bool GetWorkCodeRequired()
        {
            return GetSysOption<bool>("MustChoiceWorkCode");
        }

        public void SetWorkCodeRequired(bool enable)
        {
            SetSysOption("MustChoiceWorkCode", enable);
        }

        public int GetWorkCodeInputScreenTimeout()
        {
            return GetSysOption<int>("workCodeInputTimeOut");
        }


        public void SetWorkCodeInputScreenTimeout(int inputTimeOut)
        {
            SetSysOption("workCodeInputTimeOut", inputTimeOut);
        }

        public bool GetWorkCodeMustBeDefined()
        {
            return GetSysOption<bool>("~MCWKCD");
        }
        public void SetWorkCodeMustBeDefined(bool enable)
        {
            SetSysOption("~MCWKCD", enable);
        }

        /// <summary>
        /// Older-generation terminals are refused up front. The batch text is read into a
        /// 1024-character buffer, and its first line is a header. Only rows with exactly two
        /// comma-separated fields become work codes, so a name containing a comma splits into three
        /// parts and that row is skipped.
        /// </summary>
        public List<ZKWorkCode> GetAllWorkCodes()
        {
            if (DeviceGeneration == ZKDeviceGeneration.ZKTechnologyOld)
                throw new DeviceException((int)ZKErrorCode.WorkCodeNotSupported, "GetAllWorkCodes function is not supported by this device.");
            checkConnection();
            bool success = Device.SSR_GetWorkCodeExBatch(DeviceNumber, out var result, 1024);
            if (!success)
                throw new Exception();
            string[] workCodeStrings = result.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            List<ZKWorkCode> workCodes = new List<ZKWorkCode>();
            if (workCodeStrings.Length <= 1)
                return workCodes;
            for (int i = 1; i < workCodeStrings.Length; i++)
            {
                string[] workCodeDataParts = workCodeStrings[i].Split(",");
                if (workCodeDataParts.Length != 2)
                    continue;
                workCodes.Add(new ZKWorkCode(workCodeDataParts[0].AsInt(), workCodeDataParts[1]));
            }
            return workCodes;
        }

        public void AddWorkCode(ZKWorkCode wc)
        {
            checkConnection();
            bool success = Device.SSR_SetWorkCode(wc.Code, wc.Name);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.AddNewWorkCodeError, "Error occurred adding new work code");
        }

        public void ClearWorkCodes()
        {
            checkConnection();
            bool success = Device.SSR_ClearWorkCode();
            if (!success)
                throw new DeviceException((int)ZKErrorCode.AddNewWorkCodeError, "Error occurred clearing all work codes");
        }

        public void DeleteWorkCode(ZKWorkCode wc)
        {
            checkConnection();
            bool success = Device.SSR_DeleteWorkCode(wc.Code);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.AddNewWorkCodeError, "Error occurred deleting work code");
        }
        #endregion

        #region Files
        /// <summary>
        /// The special name "*FPV10" parses the version 10 fingerprint file into memory, returns
        /// nothing and ignores localSavePath. Any other name is copied from the terminal to
        /// localSavePath with ReadFile.
        /// </summary>
        public void DownloadFile(string deviceFileName, string localSavePath)
        {
            checkConnection();
            if (deviceFileName == "*FPV10")
            {
                GeRawFingerprintsV10();
                return;
            }
            if (!Device.ReadFile(DeviceNumber, deviceFileName, localSavePath))
                throw new DeviceException((int)ZKErrorCode.UnableToPullData, GetZkError(), "Unable to download a file from device");
        }

        public void UploadFile(string fileName)
        {
            checkConnection();
            var success = Device.SendFile(DeviceNumber, fileName);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.FileUploadError, GetZkError(), "Unable to upload a file to device");
        }

        /// <summary>
        /// Restarts the terminal right after a successful upload, so IsRebootRequired is not raised
        /// here.
        /// </summary>
        public void UploadFirmware(string fileName)
        {
            checkConnection();
            var success = Device.UpdateFirmware(fileName);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.FirmwareUploadError, GetZkError(), "Unable to upload a firmware file to Device");
            success = Device.RestartDevice(DeviceNumber);
            if (!success)
                throw new Exception("Unable to restart the device");
        }

        /// <summary>
        /// Downloads one data file into a fixed subfolder of the local application data folder and
        /// returns its bytes. Any earlier copy is deleted first, so a download that writes nothing
        /// returns null instead of stale bytes from a previous run.
        /// </summary>
        private byte[] GetDataFileBytes(DataFileType fileType)
        {
            string baseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TimeClockAdmin") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(baseFolder);
            string localFileName = GetDataFileName(fileType);
            string localFile = baseFolder + localFileName;
            if (File.Exists(localFile))
            {
                File.Delete(localFile);
            }
            DownloadFile(fileType, baseFolder);
            if (!File.Exists(baseFolder + GetDataFileName(fileType)))
                return null;
            return File.ReadAllBytes(Path.Combine(baseFolder, localFileName));
        }

        public List<ZKUser> GetRawUsers()
        {
            byte[] usersData = GetDataFileBytes(DataFileType.User);
            if (usersData == null)
                throw new DeviceException((int)ZKErrorCode.UnableToPullData, "Unable to download the user file");
            return ParseUsers(usersData);
        }

        /// <summary>
        /// The file name and download route follow FingerprintVersion, but the parser throws unless
        /// that version is VER10.
        /// </summary>
        public List<RawFpTemplate10> GeRawFingerprintsV10()
        {
            byte[] templatesData = GetDataFileBytes(DataFileType.FingerprintTemplates);
            if (templatesData == null)
                throw new DeviceException((int)ZKErrorCode.UnableToPullData, "Unable to download the fingerprint file");
            return ParseFingerprintTemplates10(templatesData);
        }

        /// <summary>
        /// Queries the row count and the data for each listed table name and discards the results;
        /// nothing is returned or stored.
        /// </summary>
        public void GetRawFaces()
        {
            string[] names = new string[] {
                "Pers_Biotemplate","Face","Faces","FaceTemplate",
                "FaceTempalate7","Face_Template_7",
                "FACE","FACES","FACE_TEMPLATE",
                "FACE_TEMPLATE_7","fptemplate10","fptemplate",
                "fingerprints"
            };
            foreach(var name in names)
            {
                Device.SSR_GetDeviceDataCount(name,
                    string.Empty, string.Empty);
                Device.SSR_GetDeviceData(DeviceNumber,
                    out _, 3500000, name, "*", "", string.Empty);
            }
            
        }
        /// <summary>
        /// Each supported type maps to a fixed GetDataFile code and file name. Version 9
        /// fingerprint templates and unlisted types fall through to the name-based DownloadFile
        /// overload. The save path is joined by plain concatenation, so it must end with a
        /// separator, which GetDataFileBytes supplies by appending the platform's directory separator.
        /// </summary>
        private void DownloadFile(DataFileType fileType, string localSavePath)
        {
            string fileName = GetDataFileName(fileType);
            if (fileType == DataFileType.FingerprintTemplates && FingerprintVersion == ZKFingerprintVersion.VER10)
            {
                Device.GetDataFile(DeviceNumber, 2, localSavePath + fileName);
                return;
            }
            if (fileType == DataFileType.OperationLog)
            {
                Device.GetDataFile(DeviceNumber, 4, localSavePath + fileName);
                return;
            }
            if (fileType == DataFileType.User)
            {
                Device.GetDataFile(DeviceNumber, 5, localSavePath + fileName);
                return;
            }
            if (fileType == DataFileType.Sms)
            {
                Device.GetDataFile(DeviceNumber, 6, localSavePath + fileName);
                return;
            }
            if (fileType == DataFileType.UserExtended)
            {
                Device.GetDataFile(DeviceNumber, 8, localSavePath + fileName);
                return;
            }
            if (fileType == DataFileType.WorkCode)
            {
                Device.GetDataFile(DeviceNumber, 9, localSavePath + fileName);
                return;
            }
            DownloadFile(fileName, localSavePath);
        }

        /// <summary>
        /// Unlisted types map to an empty name.
        /// </summary>
        private string GetDataFileName(DataFileType fileType)
        {
            switch (fileType)
            {
                case DataFileType.User:
                    return "ssruser.dat";
                case DataFileType.OperationLog:
                    return "oplog.dat";
                case DataFileType.FingerprintTemplates:
                    return FingerprintVersion == ZKFingerprintVersion.VER10 ? "templatev10.dat" : "template.dat";
                case DataFileType.Sms:
                    return "sms.dat";
                case DataFileType.UserExtended:
                    return "ssruserext.dat";
                case DataFileType.WorkCode:
                    return "wkcd.dat";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds one CRLF-terminated line of tab-separated key=value pairs per template. Type is
        /// always the palm type value rather than a value taken from the template, and Valid and
        /// Duress are written as "1" or "0".
        /// </summary>
        private string GetPalmDataTableData(List<RawBioTemplate> palmTemplates)
        {
            int type = GetZKBioTypeValue(VerificationTypes.Palm);
            StringBuilder sb = new StringBuilder();
            foreach (RawBioTemplate template in palmTemplates)
            {
                string majorVersion = template.MajorVersion;
                string minorVersion = template.MinorVersion;
                string valid = template.Valid ? "1" : "0";
                string duress = template.Duress ? "1" : "0";
                sb.Append(string.Format(
                    "Pin={0}\tValid={1}\tDuress={2}\tType={3}" +
                    "\tMajorVer={4}\tMinorVer={5}\tFormat={6}\tNo={7}" +
                    "\tIndex={8}\tTmp={9}\r\n",
                    template.UserId,
                    valid,
                    duress,
                    type,
                    majorVersion,
                    minorVersion,
                    template.Format,
                    template.TemplateNo,
                    template.TemplateIndex,
                    template.Template
                ));
            }
            return sb.ToString();

        }



        private int GetZKBioTypeValue(VerificationTypes type)
        {
            switch (type)
            {
                case VerificationTypes.Fingerprint:
                    return (int)BioType.Fingerprint;
                case VerificationTypes.Face:
                    return (int)BioType.Face;
                case VerificationTypes.Palm:
                    return (int)BioType.PalmVein;
                default:
                    throw new DeviceException((int)ZKErrorCode.InvalidTemplateType, "Invalid type of template");
            }
        }

        /// <summary>
        /// Rows per user for each biometric: 1 for fingerprint, 12 for face, 6 for palm. The count
        /// is multiplied by GetZKTableRecordBufferSize to size table reads.
        /// </summary>
        private int GetZKRecordsPerBioTemplates(VerificationTypes type)
        {
            switch (type)
            {
                case VerificationTypes.Fingerprint:
                    return 1;
                case VerificationTypes.Face:
                    return 12;
                case VerificationTypes.Palm:
                    return 6;
                default:
                    throw new DeviceException((int)ZKErrorCode.InvalidTemplateType, "Invalid type of template");
            }
        }

        /// <summary>
        /// Only Pers_Biotemplate has a known record size (3500); any other table name throws.
        /// </summary>
        private int GetZKTableRecordBufferSize(string tableName)
        {
            switch (tableName)
            {
                case ZKTableNameDictionary.BioData:
                    return 3500;
                default:
                    throw new DeviceException((int)ZKErrorCode.InvalidDataTable, "Invalid type of template");
            }
        }

        /// <summary>
        /// Reads a device table as comma-separated text and maps each data row onto a new T. The
        /// buffer is bufferSize times the row count, for example 21000 × 6 = 126000 for six palm
        /// rows. Each property marked with ZKDataTableAttribute takes the value from the column
        /// whose header equals its ColumnName, converted to int, bool or string; any other property
        /// type throws.
        /// </summary>
        public IList<T> GetRawTableData<T>(string tableName, string filter, int bufferSize)
        {
            var count = Device.SSR_GetDeviceDataCount(
                tableName, filter, string.Empty);
            bool success = Device.SSR_GetDeviceData(
                            DeviceNumber, out var templates, bufferSize * count,
                            tableName, "*", filter, string.Empty);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.UnableRetrieveTable,
                    $"Unable to retrieve a table");
            if (string.IsNullOrEmpty(templates))
                throw new DeviceException((int)ZKErrorCode.MissingTableHeader,
                    $"Retrieved table does not have a header");
            string[] templatesLines = templates.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

            // The first line holds the column headers, and the rest are data rows. A header
            // missing from that line makes IndexOf return -1, so the value lookup throws.
            string[] headers = templatesLines[0].Split(",");

            List<T> result = new List<T>();
            for (int i = 1; i < templatesLines.Length; i++)
            {
                string[] values = templatesLines[i].Split(",");
                // Activator.CreateInstance requires T to have a public parameterless constructor.
                T obj = (T)Activator.CreateInstance(typeof(T));
                foreach (var prop in typeof(T).GetProperties().Where(
                    p => Attribute.IsDefined(p, typeof(ZKDataTableAttribute))))
                {
                    object[] ks = prop.GetCustomAttributes(typeof(ZKDataTableAttribute), true);
                    var index = Array.IndexOf(headers, ((ZKDataTableAttribute)ks[0]).ColumnName);
                    var v = values[index];
                    if (prop.PropertyType == typeof(int))
                    {
                        prop.SetValue(obj, v.AsInt());
                    }
                    else if (prop.PropertyType == typeof(bool))
                    {
                        prop.SetValue(obj, v.AsBool());
                    }
                    else if (prop.PropertyType == typeof(string))
                    {
                        prop.SetValue(obj, v);
                    }
                    else
                    {
                        throw new DeviceException((int)ZKErrorCode.PropertyTypeNotSupportedInGet,
                            "Value cannot be converted to property type of the T");
                    }
                }
                result.Add(obj);
            }
            return result;
        }

        /// <summary>
        /// Returns the raw option text without trimming; a failed read throws with the SDK error
        /// code.
        /// </summary>
        public string GetSysOption(string optionName)
        {
            checkConnection();
            string config;
            var success = Device.GetSysOption(DeviceNumber, optionName, out config);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.UnableToGetSysOption, GetZkError(), "Unable to get option " + optionName + " value");
            return config;
        }

        /// <summary>
        /// Returns defValue when the read fails, and converts the text untrimmed, while the
        /// overload without a default trims first. So " 1 " reads as false for bool here but as
        /// true through the throwing overload.
        /// </summary>
        public T GetSysOption<T>(string optionName, T defValue)
        {
            checkConnection();
            bool success = Device.GetSysOption(DeviceNumber, optionName, out var value);
            if (!success)
                return defValue;
            return ConvertSysOptionResult<T>(value);
        }
        public T GetSysOption<T>(string optionName)
        {
            checkConnection();
            bool success = Device.GetSysOption(DeviceNumber, optionName, out var value);
            if (!success)
                throw new DeviceException((int)ZKErrorCode.UnableToGetSysOption, GetZkError(),
                    "Unable to get option " + optionName + " value");
            return ConvertSysOptionResult<T>(value.Trim());
        }

        /// <summary>
        /// Supports only string, int, long, bool and the two enums listed; any other T throws. bool
        /// is true only for exactly "1", so "0", "" and "true" all read as false.
        /// </summary>
        private static T ConvertSysOptionResult<T>(string result)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)result;
            if (typeof(T) == typeof(int))
                return (T)(object)result.AsInt();
            if (typeof(T) == typeof(long))
                return (T)(object)result.AsLong();
            if (typeof(T) == typeof(bool))
                return (T)(object)(result == "1");
            // The parsed int is boxed and cast straight to T, which succeeds when the enum's
            // underlying type is int; the ZKLanguage branch below works the same way.
            if (typeof(T) == typeof(ZKPunchStateMode))
                return (T)(object)result.AsInt();
            if (typeof(T) == typeof(ZKLanguage))
                return (T)(object)result.AsInt();
            throw new Exception("Invalid type of T");
        }
        /// <summary>
        /// Every typed overload ends here; a rejected write throws with the option name and value
        /// in the message.
        /// </summary>
        public void SetSysOption(string optionName, string value)
        {
            checkConnection();
            bool success = Device.SetSysOption(DeviceNumber, optionName, value);
            if (!success)
            {
                int e = 0;
                Device.GetLastError(ref e);
                throw new DeviceConnectionException((int)ZKErrorCode.UnableToSetSysOption,
                    $"Unable to set option: {optionName} with value: {value}");
            }
        }

        /// <summary>
        /// Booleans are written as "1" or "0", the same form ConvertSysOptionResult reads back.
        /// </summary>
        public void SetSysOption(string optionName, bool value)
        {
            SetSysOption(optionName, value ? "1" : "0");
        }

        public void SetSysOption(string optionName, int value)
        {
            SetSysOption(optionName, value.ToString());
        }

        public void SetSysOption(string optionName, long value)
        {
            SetSysOption(optionName, value.ToString());
        }


        /// <summary>
        /// A missing or empty message file means no messages.
        /// </summary>
        public List<ZKDeviceMessage> GetAllSms()
        {
            checkConnection();

            var messages = new List<ZKDeviceMessage>();
            var smsBytes = GetDataFileBytes(DataFileType.Sms);
            if (smsBytes == null)
                return messages;
            if (smsBytes.Length == 0)
                return messages;
            messages = ParseSms(smsBytes);
            return messages;
        }

        /// <summary>
        /// Splits the message file into fixed 332-byte records, and a length not divisible by 332
        /// throws. Each record is mapped onto SSR_SMS: tag 0xFD or 0xFF gives a public message,
        /// 0xFE a private one, and any other tag throws. The message text is the 321 bytes from
        /// offset 11, cut at the first NUL.
        /// </summary>
        private List<ZKDeviceMessage> ParseSms(byte[] smsBytes)
        {
            List<ZKDeviceMessage> result = new List<ZKDeviceMessage>();
            var length = smsBytes.Length;
            if (length % 332 != 0)
                throw new DeviceException((int)ZKErrorCode.ParseSmsError, $"Unable to parse sms data");

            int recordsCount = length / 332;
            for (int i = 0; i < recordsCount; i++)
            {
                byte[] recordBytes = new byte[332];
                for (int j = 0; j < 332; j++)
                {
                    recordBytes[j] = smsBytes[i * 332 + j];
                }
                byte[] data = new byte[321];
                SSR_SMS sms = (SSR_SMS)Raw.RawDeserialize(recordBytes, typeof(SSR_SMS));
                MessageType type;
                if (sms.Tag == (int)MessageType.Public)
                    type = MessageType.Public;
                else if (sms.Tag == (int)MessageType.Private)
                    type = MessageType.Private;
                else if (sms.Tag == 0xFF)
                    type = MessageType.Public;
                else
                    throw new DeviceException((int)ZKErrorCode.InvalidSMSTag,
                        $"Invalid Message Tag (type): {sms.Tag}");
                // StartTime packs a count of seconds from year 2000 using 31-day months and
                // 12-month years, unpacked by repeated mod and divide. For 86461 = 1·86400 + 1·60
                // + 1 this gives second 1, minute 1, hour 0, day index 1 (so day 2), month 1 and
                // year 2000. A packed day 31 in a shorter month fails in the DateTime constructor
                // and is rethrown as ErrorParsingItemDateTime.
                int recordTime = (int)sms.StartTime;
                int second = recordTime % 60;
                recordTime = recordTime / 60;
                int minute = recordTime % 60;
                recordTime = recordTime / 60;
                int hour = recordTime % 24;
                recordTime = recordTime / 24;
                int day = recordTime % 31 + 1;
                recordTime = recordTime / 31;
                int month = recordTime % 12 + 1;
                recordTime = recordTime / 12;
                int year = recordTime + 2000;
                DateTime startTime;
                try
                {
                    startTime = new DateTime(year, month, day, hour, minute, second);
                }
                catch (Exception ex)
                {
                    throw new DeviceException((int)ZKErrorCode.ErrorParsingItemDateTime,
                        $"Unable to parse DateTime: {sms.StartTime}", ex);
                }

                Array.Copy(recordBytes, 11, data, 0, 321);
                ZKDeviceMessage message = new ZKDeviceMessage(
                    sms.ID, ByteArrayToString(data),
                    type, startTime, sms.ValidMinutes);
                result.Add(message);
            }
            return result;
        }

        /// <summary>
        /// The start time is sent as text in the form "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public void AddSms(ZKDeviceMessage message)
        {
            checkConnection();
            bool success = Device.SetSMS(DeviceNumber, message.Id, (int)message.Type, message.LengthInMinutes, message.StartTime.ToString("yyyy-MM-dd HH:mm:ss"), message.Message);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.UnableSetSMSMessage, "Unable set SMS Message");
        }

        public void ClearAllSms()
        {
            checkConnection();
            bool success = Device.ClearSMS(DeviceNumber);
            if (!success)
                throw new DeviceConnectionException((int)ZKErrorCode.UnableClearSMS, "Unable set SMS Message");
        }
        #endregion

        #region String/data manipulation
        /// <summary>
        /// Decodes with Encoding.Default, which is UTF-8 on .NET 8, and cuts at the first NUL so
        /// fixed-width fields lose their padding: bytes 41 42 00 43 give "AB".
        /// </summary>
        private string ByteArrayToString(byte[] valueByte)
        {
            string s = System.Text.Encoding.Default.GetString(valueByte);
            int index = s.IndexOf('\0');
            if (index >= 0)
                return s.Substring(0, index);
            return s;
        }

        protected int StringToInt(string value)
        {
            return int.Parse(value);
        }
        /// <summary>
        /// Only "0" and "1" are accepted, so an empty option value throws instead of defaulting.
        /// </summary>
        protected bool StringToBool(string b)
        {
            if (b.Equals("0")) return false;
            else if (b.Equals("1")) return true;
            else
                throw new Exception("Invalid string value: " + b);
        }

        protected string BoolToString(bool b)
        {
            if (b)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Only 0 and 1 are accepted; any other device value throws.
        /// </summary>
        protected bool IntToBool(int i)
        {
            if (i == 0) return false;
            else if (i == 1) return true;
            else throw new Exception("Invalid boolean value.  Must be 1 or 0.");
        }

        protected int BoolToInt(bool b)
        {
            if (b) return 1;
            else return 0;
        }

        /// <summary>
        /// Maps only the five listed rates; the reverse mapping below covers the same set.
        /// </summary>
        protected BaudRates intToBaudRate(int i)
        {
            switch (i)
            {
                case 9600:
                    return BaudRates.BR9600;
                case 19200:
                    return BaudRates.BR19200;
                case 38400:
                    return BaudRates.BR38400;
                case 57600:
                    return BaudRates.BR57600;
                case 115200:
                    return BaudRates.BR115200;
                default:
                    throw new Exception("Not valid Baud Rate");
            }
        }

        protected int BaudRateToInt(BaudRates rate)
        {
            switch (rate)
            {
                case BaudRates.BR9600:
                    return 9600;
                case BaudRates.BR19200:
                    return 19200;
                case BaudRates.BR38400:
                    return 38400;
                case BaudRates.BR57600:
                    return 57600;
                case BaudRates.BR115200:
                    return 115200;
                default:
                    throw new Exception("Not valid Baud Rate");
            }
        }
        #endregion

        #region Time Schedule
        /// <summary>
        /// The schedule is turned into the SDK's time-zone string before the connection check. A
        /// rejected write throws with the index and that string in the message.
        /// </summary>
        public void SetTimeZone(int timeZoneIndex, ZKTimeSchedule schedule)
        {
            string tzInfoString = schedule.GetZKTimeZoneString();
            checkConnection();
            if (!Device.SetTZInfo(DeviceNumber, timeZoneIndex, tzInfoString))
            {
                int errorCode = 0;
                Device.GetLastError(ref errorCode);
                throw new DeviceConnectionException((int)ConnectionErrorCode.UnableToSetTimeZone, $"Unable to set time zone: {timeZoneIndex} with value: {tzInfoString}");
            }
        }
        #endregion
        /// <summary>
        /// Returns -1 if the SDK leaves the value unwritten.
        /// </summary>
        private int GetZkError()
        {
            int error = -1;
            Device.GetLastError(ref error);
            return error;
        }

        /// <summary>
        /// Only checks that a connection object has been assigned. It does not test Connected or
        /// whether the link is still open, so calls made after Disconnect still pass this check.
        /// </summary>
        protected void checkConnection()
        {
            if (DeviceConnection == null)
                throw new DeviceConnectionException((int)ZKErrorCode.DeviceConnectionNotSet, "Device connection is not set.");
        }
    }
}
