/*
 * Stand-in, not the real thing: the terminal maker's SDK client is a Windows COM library that talks
 * to a device. This class has the members ZKDevice calls, with the same out/ref parameter kinds, and
 * serves them from the SimulatedTerminal it is attached to. Bulk reads load a snapshot into the
 * client's buffer and the Get calls walk it, as with the real SDK. Every failure returns false and
 * leaves a code for GetLastError. Nothing opens a socket.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace zkemkeeper
{
    /// <summary>
    /// Mirrors the SDK client's calls against a SimulatedTerminal looked up by address: Connect_Net
    /// (after SetCommPassword with the terminal's CommPassword) or Connect_Com attaches the client,
    /// and each later call reads or changes that terminal's in-memory state, with false and
    /// ErrorNotConnected left for GetLastError when nothing is attached. Bulk reads such as
    /// ReadAllUserID, ReadAllGLogData, ReadSuperLogData and ReadAllBellSchData copy a snapshot into
    /// a queue that the matching Get calls dequeue until they return ErrorNoData. Unlike the real
    /// library, no network or serial line is used, and the machine number argument never selects a
    /// device.
    /// </summary>
    public delegate void OnEnrollFingerExEventHandler(string enrollNumber, int fingerIndex, int actionResult, int templateLength);
    public delegate void OnEnrollFingerEventHandler(int enrollNumber, int fingerIndex, int actionResult, int templateLength);

    public class CZKEMClass
    {
        public const int ErrorFailed = -1;
        public const int ErrorNotConnected = -2;
        public const int ErrorNoData = -3;

        private SimulatedTerminal _Terminal;
        private int _PendingPassword;
        private int _LastError;
        private string _StagedCard;
        private SimulatedTerminal.User _LastUserRead;
        private Queue<SimulatedTerminal.User> _Users;
        private Queue<SimulatedTerminal.Punch> _Punches;
        private Queue<SimulatedTerminal.AdminRecord> _AdminRecords;
        private Queue<SimulatedTerminal.Bell> _Bells;

        public event OnEnrollFingerExEventHandler OnEnrollFingerEx;
        public event OnEnrollFingerEventHandler OnEnrollFinger;

        private bool Attached(out SimulatedTerminal terminal)
        {
            terminal = _Terminal;
            if (terminal == null)
                _LastError = ErrorNotConnected;
            return terminal != null;
        }

        private bool Result(bool success, int error = ErrorFailed)
        {
            if (!success)
                _LastError = error;
            return success;
        }

        #region Connection and identity
        /// <summary>
        /// commType, address and size are ignored here, and every terminal in
        /// SimulatedTerminal.NetworkTerminals is listed, whereas the real SDK searches the network
        /// for devices that answer.
        /// </summary>
        public bool SearchDevice(string commType, string address, out string devices, int size)
        {
            var lines = SimulatedTerminal.NetworkTerminals.Select(t => string.Join("\t",
                "MAC=" + t.MacAddress, "SN=" + t.SerialNumber, "DeviceName=" + Option(t, "~DeviceName"),
                "FirmVer=" + t.Firmware, "Platform=" + t.Platform, "TCPPort=" + t.Port,
                "NetMask=" + Option(t, "NetMask"), "GATEIPAddress=" + Option(t, "GATEIPAddress"), "IP=" + t.Address));
            devices = string.Join("\r\n", lines);
            return true;
        }

        private static string Option(SimulatedTerminal t, string name)
        {
            return t.Options.TryGetValue(name, out var value) ? value : "";
        }

        public bool SetCommPassword(int commKey)
        {
            _PendingPassword = commKey;
            return true;
        }

        public bool Connect_Net(string ipAddress, int port)
        {
            var terminal = SimulatedTerminal.Find(ipAddress + ":" + port);
            if (terminal == null || !terminal.PoweredOn || terminal.CommPassword != _PendingPassword)
                return Result(false);
            _Terminal = terminal;
            return true;
        }

        /// <summary>
        /// No serial port is opened and the baud rate and machine number are ignored; only a
        /// terminal registered under the name "COM" plus the port number can be reached.
        /// </summary>
        public bool Connect_Com(int comPort, int machineNumber, int baudRate)
        {
            var terminal = SimulatedTerminal.Find("COM" + comPort);
            if (terminal == null || !terminal.PoweredOn)
                return Result(false);
            _Terminal = terminal;
            return true;
        }

        public void Disconnect()
        {
            _Terminal = null;
        }

        /// <summary>
        /// Always reports a fixed string, while the real library reports its own installed version.
        /// </summary>
        public bool GetSDKVersion(ref string version)
        {
            version = "1.0-standin";
            return true;
        }

        public bool IsTFTMachine(int machineNumber)
        {
            return Attached(out var t) && t.IsTFT;
        }

        public bool GetSerialNumber(int machineNumber, out string serialNumber)
        {
            serialNumber = _Terminal?.SerialNumber;
            return Attached(out _);
        }

        public bool GetFirmwareVersion(int machineNumber, ref string version)
        {
            if (!Attached(out var t))
                return false;
            version = t.Firmware;
            return true;
        }

        public bool GetDeviceFirmwareVersion(int machineNumber, ref string version)
        {
            return GetFirmwareVersion(machineNumber, ref version);
        }

        public bool GetPlatform(int machineNumber, ref string platform)
        {
            if (!Attached(out var t))
                return false;
            platform = t.Platform;
            return true;
        }

        public bool GetDeviceMAC(int machineNumber, ref string mac)
        {
            if (!Attached(out var t))
                return false;
            mac = t.MacAddress;
            return true;
        }

        public bool GetCardFun(int machineNumber, ref int cardFunction)
        {
            if (!Attached(out var t))
                return false;
            cardFunction = t.CardFunction;
            return true;
        }

        public bool GetLastError(ref int errorCode)
        {
            errorCode = _LastError;
            return true;
        }
        #endregion

        #region Control, clock, status and options
        public bool EnableDevice(int machineNumber, bool enable)
        {
            if (!Attached(out var t))
                return false;
            t.Enabled = enable;
            return true;
        }

        public bool PowerOffDevice(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            t.PoweredOn = false;
            _Terminal = null;
            return true;
        }

        public bool RestartDevice(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            t.Restarts++;
            t.Enabled = true;
            return true;
        }

        /// <summary>
        /// Only checks that a terminal is attached; the real call makes the device reload its data,
        /// which has no counterpart here because every change lands on the terminal at once.
        /// </summary>
        public bool RefreshData(int machineNumber)
        {
            return Attached(out _);
        }

        public bool EnableClock(int enable)
        {
            if (!Attached(out var t))
                return false;
            t.RunClock(enable == 1);
            return true;
        }

        public bool GetDeviceTime(int machineNumber, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second)
        {
            if (!Attached(out var t))
                return false;
            var now = t.Now;
            year = now.Year;
            month = now.Month;
            day = now.Day;
            hour = now.Hour;
            minute = now.Minute;
            second = now.Second;
            return true;
        }

        public bool SetDeviceTime2(int machineNumber, int year, int month, int day, int hour, int minute, int second)
        {
            if (!Attached(out var t))
                return false;
            t.Now = new DateTime(year, month, day, hour, minute, second);
            return true;
        }

        public bool GetDeviceInfo(int machineNumber, int infoCode, ref int value)
        {
            if (!Attached(out var t) || !t.Info.TryGetValue(infoCode, out var stored))
                return Result(false);
            value = stored;
            return true;
        }

        public bool SetDeviceInfo(int machineNumber, int infoCode, int value)
        {
            if (!Attached(out var t))
                return false;
            t.Info[infoCode] = value;
            return true;
        }

        /// <summary>
        /// Codes: 1 admins, 2 users, 3 fingerprints, 5 admin records, 6 punches, 7 fingerprint
        /// capacity, 8 user capacity, 21 faces, 22 face capacity.
        /// </summary>
        public bool GetDeviceStatus(int machineNumber, int status, ref int value)
        {
            if (!Attached(out var t))
                return false;
            switch (status)
            {
                case 1: value = t.Users.Values.Count(u => u.Privilege != 0); return true;
                case 2: value = t.Users.Count; return true;
                case 3: value = t.FingerprintCount; return true;
                case 5: value = t.AdminRecords.Count; return true;
                case 6: value = t.Punches.Count; return true;
                case 7: value = t.MaxFingerprints; return true;
                case 8: value = t.MaxUsers; return true;
                case 21: value = t.Users.Values.Count(u => !string.IsNullOrEmpty(u.Face)); return true;
                case 22: value = t.MaxFaces; return true;
                default: return Result(false);
            }
        }

        public bool GetSysOption(int machineNumber, string option, out string value)
        {
            value = "";
            if (!Attached(out var t) || !t.Options.TryGetValue(option, out var stored))
                return Result(false);
            value = stored;
            return true;
        }

        public bool SetSysOption(int machineNumber, string option, string value)
        {
            if (!Attached(out var t))
                return false;
            t.Options[option] = value ?? "";
            return true;
        }
        #endregion

        #region Users
        public bool SSR_GetUserInfo(int machineNumber, string enrollNumber, out string name, out string password, out int privilege, out bool enabled)
        {
            name = "";
            password = "";
            privilege = 0;
            enabled = false;
            if (!Attached(out var t))
                return false;
            var user = t.GetUser(enrollNumber);
            if (user == null)
                return Result(false, ErrorNoData);
            _LastUserRead = user;
            name = user.Name;
            password = user.Password;
            privilege = user.Privilege;
            enabled = user.Enabled;
            return true;
        }

        public bool GetUserInfo(int machineNumber, int enrollNumber, ref string name, ref string password, ref int privilege, ref bool enabled)
        {
            bool success = SSR_GetUserInfo(machineNumber, enrollNumber.ToString(), out var n, out var p, out var r, out var e);
            if (success)
            {
                name = n;
                password = p;
                privilege = r;
                enabled = e;
            }
            return success;
        }

        /// <summary>
        /// The card staged by SetStrCardNumber goes with this write; without one the card is kept.
        /// </summary>
        public bool SSR_SetUserInfo(int machineNumber, string enrollNumber, string name, string password, int privilege, bool enabled)
        {
            if (!Attached(out var t))
                return false;
            var user = t.SetUser(enrollNumber, name, password, privilege, enabled);
            if (user == null)
                return Result(false);
            if (_StagedCard != null)
                user.Card = _StagedCard;
            _StagedCard = null;
            return true;
        }

        public bool SetUserInfo(int machineNumber, int enrollNumber, string name, string password, int privilege, bool enabled)
        {
            return SSR_SetUserInfo(machineNumber, enrollNumber.ToString(), name, password, privilege, enabled);
        }

        public bool SetStrCardNumber(string cardNumber)
        {
            _StagedCard = cardNumber ?? "";
            return true;
        }

        public bool GetStrCardNumber(out string cardNumber)
        {
            cardNumber = _LastUserRead?.Card ?? "";
            return _LastUserRead != null;
        }

        public bool ReadAllUserID(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            _Users = new Queue<SimulatedTerminal.User>(t.Users.Values);
            return true;
        }

        public bool SSR_GetAllUserInfo(int machineNumber, out string enrollNumber, out string name, out string password, out int privilege, out bool enabled)
        {
            enrollNumber = "";
            if (_Users == null || _Users.Count == 0)
            {
                name = password = "";
                privilege = 0;
                enabled = false;
                return Result(false, ErrorNoData);
            }
            var user = _Users.Dequeue();
            enrollNumber = user.Id;
            return SSR_GetUserInfo(machineNumber, user.Id, out name, out password, out privilege, out enabled);
        }

        public bool GetAllUserInfo(int machineNumber, ref int enrollNumber, ref string name, ref string password, ref int privilege, ref bool enabled)
        {
            if (!SSR_GetAllUserInfo(machineNumber, out var id, out var n, out var p, out var r, out var e))
                return false;
            int.TryParse(id, out enrollNumber);
            name = n;
            password = p;
            privilege = r;
            enabled = e;
            return true;
        }

        /// <summary>
        /// Backup number 12 removes the whole user, 0-9 one finger.
        /// </summary>
        public bool SSR_DeleteEnrollData(int machineNumber, string enrollNumber, int backupNumber)
        {
            if (!Attached(out var t))
                return false;
            if (backupNumber == 12)
            {
                t.Table("Pers_Biotemplate").RemoveAll(r => r.GetValueOrDefault("Pin") == enrollNumber);
                return Result(t.Users.Remove(enrollNumber ?? ""), ErrorNoData);
            }
            return Result(t.DeleteFinger(enrollNumber, backupNumber), ErrorNoData);
        }

        public bool DeleteEnrollData(int machineNumber, int enrollNumber, int enrollMachineNumber, int backupNumber)
        {
            return SSR_DeleteEnrollData(machineNumber, enrollNumber.ToString(), backupNumber);
        }

        public bool ClearAdministrators(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            foreach (var user in t.Users.Values)
                user.Privilege = 0;
            return true;
        }
        #endregion

        #region Fingerprints and faces
        /// <summary>
        /// Loads nothing, unlike the real SDK, which reads all templates into the client's buffer;
        /// template reads here go straight to the terminal, so skipping this call changes no
        /// result.
        /// </summary>
        public bool ReadAllTemplate(int machineNumber)
        {
            return Attached(out _);
        }

        public bool SetUserTmpExStr(int machineNumber, string enrollNumber, int fingerIndex, int flag, string template)
        {
            return Attached(out var t) && Result(t.SetFinger(enrollNumber, fingerIndex, flag, template));
        }

        public bool SSR_SetUserTmpStr(int machineNumber, string enrollNumber, int fingerIndex, string template)
        {
            return SetUserTmpExStr(machineNumber, enrollNumber, fingerIndex, 1, template);
        }

        public bool SetUserTmpStr(int machineNumber, int enrollNumber, int fingerIndex, string template)
        {
            return SetUserTmpExStr(machineNumber, enrollNumber.ToString(), fingerIndex, 1, template);
        }

        public bool GetUserTmpExStr(int machineNumber, string enrollNumber, int fingerIndex, out int flag, out string template, out int templateLength)
        {
            flag = 0;
            template = "";
            templateLength = 0;
            if (!Attached(out var t))
                return false;
            var user = t.GetUser(enrollNumber);
            if (user == null || fingerIndex < 0 || fingerIndex > 9 || string.IsNullOrEmpty(user.Fingers[fingerIndex]))
                return Result(false, ErrorNoData);
            flag = user.FingerFlags[fingerIndex];
            template = user.Fingers[fingerIndex];
            templateLength = template.Length;
            return true;
        }

        public bool SSR_GetUserTmpStr(int machineNumber, string enrollNumber, int fingerIndex, out string template, out int templateLength)
        {
            return GetUserTmpExStr(machineNumber, enrollNumber, fingerIndex, out _, out template, out templateLength);
        }

        public bool GetUserTmpStr(int machineNumber, int enrollNumber, int fingerIndex, ref string template, ref int templateLength)
        {
            if (!GetUserTmpExStr(machineNumber, enrollNumber.ToString(), fingerIndex, out _, out var tmp, out var length))
                return false;
            template = tmp;
            templateLength = length;
            return true;
        }

        public bool SSR_DelUserTmp(int machineNumber, string enrollNumber, int fingerIndex)
        {
            return Attached(out var t) && Result(t.DeleteFinger(enrollNumber, fingerIndex), ErrorNoData);
        }

        public bool SSR_DelUserTmpExt(int machineNumber, string enrollNumber, int fingerIndex)
        {
            return SSR_DelUserTmp(machineNumber, enrollNumber, fingerIndex);
        }

        public bool DelUserTmp(int machineNumber, int enrollNumber, int fingerIndex)
        {
            return SSR_DelUserTmp(machineNumber, enrollNumber.ToString(), fingerIndex);
        }

        public bool SetUserFaceStr(int machineNumber, string enrollNumber, int faceIndex, string face, int length)
        {
            if (!Attached(out var t))
                return false;
            var user = t.GetUser(enrollNumber);
            if (user == null || faceIndex != 50 || string.IsNullOrEmpty(face))
                return Result(false);
            user.Face = face;
            return true;
        }

        public bool GetUserFaceStr(int machineNumber, string enrollNumber, int faceIndex, ref string face, ref int length)
        {
            if (!Attached(out var t))
                return false;
            var user = t.GetUser(enrollNumber);
            if (user == null || faceIndex != 50 || string.IsNullOrEmpty(user.Face))
                return Result(false, ErrorNoData);
            face = user.Face;
            length = face.Length;
            return true;
        }

        public bool DelUserFace(int machineNumber, string enrollNumber, int faceIndex)
        {
            if (!Attached(out var t))
                return false;
            var user = t.GetUser(enrollNumber);
            if (user == null || faceIndex != 50 || string.IsNullOrEmpty(user.Face))
                return Result(false, ErrorNoData);
            user.Face = null;
            return true;
        }
        #endregion

        #region Enrollment
        /// <summary>
        /// The event mask is ignored; in this stub the enroll events are raised only from
        /// StartEnrollEx, whatever was registered, whereas the real device sends just the events
        /// its mask asks for.
        /// </summary>
        public bool RegEvent(int machineNumber, int eventMask)
        {
            return Attached(out _);
        }

        /// <summary>
        /// Stands for the person at the terminal: unless the terminal says nobody presents, the
        /// capture is stored at once and the enroll event is raised with its result.
        /// </summary>
        public bool StartEnrollEx(string enrollNumber, int fingerIndex, int flag)
        {
            if (!Attached(out var t))
                return false;
            if (t.SomeonePresents)
            {
                int result = t.Capture(enrollNumber, fingerIndex, flag);
                // Raised synchronously before StartEnrollEx returns and with a template length of
                // 0, whereas on a real device the event arrives later, after the person has
                // pressed the finger.
                OnEnrollFingerEx?.Invoke(enrollNumber, fingerIndex, result, 0);
                if (int.TryParse(enrollNumber, out var number))
                    OnEnrollFinger?.Invoke(number, fingerIndex, result, 0);
            }
            return true;
        }

        public bool StartEnroll(int enrollNumber, int fingerIndex)
        {
            return StartEnrollEx(enrollNumber.ToString(), fingerIndex, 1);
        }

        /// <summary>
        /// Only checks attachment and starts nothing, so no identify events follow.
        /// </summary>
        public bool StartIdentify()
        {
            return Attached(out _);
        }

        /// <summary>
        /// Only checks attachment; there is no running operation to cancel in this stub.
        /// </summary>
        public bool CancelOperation()
        {
            return Attached(out _);
        }
        #endregion

        #region Device tables
        public int SSR_GetDeviceDataCount(string tableName, string filter, string options)
        {
            if (!Attached(out var t) || !t.Tables.TryGetValue(tableName, out var rows))
                return 0;
            return rows.Count(r => SimulatedTerminal.Matches(r, filter));
        }

        /// <summary>
        /// A header line of column names, then one comma-separated line per matching row; an
        /// unknown table reads as empty.
        /// </summary>
        public bool SSR_GetDeviceData(int machineNumber, out string buffer, int bufferSize, string tableName, string fieldNames, string filter, string options)
        {
            buffer = "";
            if (!Attached(out var t))
                return false;
            if (!t.Tables.TryGetValue(tableName, out var rows) || rows.Count == 0)
                return true;
            // fieldNames, options and bufferSize are ignored, so every column seen in any row is
            // returned, where the real SDK returns only the named fields; the header is written
            // even when the filter matches no row.
            var columns = rows.SelectMany(r => r.Keys).Distinct().ToList();
            var sb = new StringBuilder(string.Join(",", columns) + "\r\n");
            foreach (var row in rows.Where(r => SimulatedTerminal.Matches(r, filter)))
                sb.Append(string.Join(",", columns.Select(c => row.GetValueOrDefault(c, ""))) + "\r\n");
            buffer = sb.ToString();
            return true;
        }

        /// <summary>
        /// Each CRLF-ended line of tab-separated Key=Value pairs is added as a row.
        /// </summary>
        public bool SSR_SetDeviceData(int machineNumber, string tableName, string data, string options)
        {
            if (!Attached(out var t))
                return false;
            var lines = (data ?? "").Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return Result(false);
            foreach (var line in lines)
                t.Table(tableName).Add(line.Split('\t').Select(p => p.Split('=', 2))
                    .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""));
            return true;
        }

        /// <summary>
        /// BELL_INFO is the bell table and takes the bell's index; other tables take a filter.
        /// </summary>
        public bool SSR_DeleteDeviceData(int machineNumber, string tableName, string data, string options)
        {
            if (!Attached(out var t))
                return false;
            if (tableName == "BELL_INFO")
                return Result(int.TryParse(data, out var index) && t.Bells.Remove(index), ErrorNoData);
            return Result(t.Table(tableName).RemoveAll(r => SimulatedTerminal.Matches(r, data)) > 0, ErrorNoData);
        }
        #endregion

        #region Logs
        public bool ReadAllGLogData(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            _Punches = new Queue<SimulatedTerminal.Punch>(t.Punches);
            return true;
        }

        public bool SSR_GetGeneralLogData(int machineNumber, out string enrollNumber, out int verifyMode, out int inOutMode,
            out int year, out int month, out int day, out int hour, out int minute, out int second, ref int workCode)
        {
            string mask = null;
            int reserved = 0;
            enrollNumber = null;
            verifyMode = inOutMode = year = month = day = hour = minute = second = 0;
            return SSR_GetGeneralLogDataWithMask(machineNumber, ref enrollNumber, ref verifyMode, ref inOutMode,
                ref year, ref month, ref day, ref hour, ref minute, ref second, ref workCode, ref reserved, ref mask);
        }

        public bool SSR_GetGeneralLogDataWithMask(int machineNumber, ref string enrollNumber, ref int verifyMode, ref int inOutMode,
            ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second, ref int workCode, ref int reserved, ref string mask)
        {
            if (_Punches == null || _Punches.Count == 0)
                return Result(false, ErrorNoData);
            var punch = _Punches.Dequeue();
            enrollNumber = punch.UserId;
            verifyMode = punch.VerifyMode;
            inOutMode = punch.InOutMode;
            year = punch.Time.Year;
            month = punch.Time.Month;
            day = punch.Time.Day;
            hour = punch.Time.Hour;
            minute = punch.Time.Minute;
            second = punch.Time.Second;
            workCode = punch.WorkCode;
            mask = "";
            return true;
        }

        public bool ReadSuperLogData(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            _AdminRecords = new Queue<SimulatedTerminal.AdminRecord>(t.AdminRecords);
            return true;
        }

        public bool GetSuperLogData2(int machineNumber, ref int terminalNumber, ref int adminNumber, ref int param4, ref int param1, ref int param2,
            ref int manipulation, ref int param3, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second)
        {
            if (_AdminRecords == null || _AdminRecords.Count == 0)
                return Result(false, ErrorNoData);
            var record = _AdminRecords.Dequeue();
            terminalNumber = machineNumber;
            adminNumber = record.AdminId;
            param1 = record.Param1;
            param2 = record.Param2;
            param3 = record.Param3;
            param4 = record.Param4;
            manipulation = record.Manipulation;
            year = record.Time.Year;
            month = record.Time.Month;
            day = record.Time.Day;
            hour = record.Time.Hour;
            minute = record.Time.Minute;
            second = record.Time.Second;
            return true;
        }

        public bool ClearGLog(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            t.Punches.Clear();
            return true;
        }

        public bool ClearSLog(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            t.AdminRecords.Clear();
            return true;
        }
        #endregion

        #region Bells, work codes, messages, short keys, time zones
        public bool ReadAllBellSchData(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            _Bells = new Queue<SimulatedTerminal.Bell>(t.Bells.Values);
            return true;
        }

        public bool GetEachBellInfo(int machineNumber, ref int dayOfWeeks, ref int index, ref int enabled, ref int hour, ref int minute,
            ref int waveFileId, ref int type, ref int internalDelay, ref int externalDelay)
        {
            if (_Bells == null || _Bells.Count == 0)
                return Result(false, ErrorNoData);
            var bell = _Bells.Dequeue();
            dayOfWeeks = bell.DayOfWeeks;
            index = bell.Index;
            enabled = bell.Enabled;
            hour = bell.Hour;
            minute = bell.Minute;
            waveFileId = bell.WaveFileId;
            type = bell.Type;
            internalDelay = bell.InternalDelay;
            externalDelay = bell.ExternalDelay;
            return true;
        }

        public bool GetDayBellSchCount(int machineNumber, out int count)
        {
            count = _Terminal?.Bells.Count ?? 0;
            return Attached(out _);
        }

        public bool SetBellSchDataEx(int machineNumber, int dayOfWeeks, int index, int enabled, int hour, int minute,
            int waveFileId, int type, int internalDelay, int externalDelay)
        {
            if (!Attached(out var t))
                return false;
            if (!t.Bells.ContainsKey(index) && t.Bells.Count >= 64)
                return Result(false);
            t.Bells[index] = new SimulatedTerminal.Bell
            {
                DayOfWeeks = dayOfWeeks, Index = index, Enabled = enabled, Hour = hour, Minute = minute,
                WaveFileId = waveFileId, Type = type, InternalDelay = internalDelay, ExternalDelay = externalDelay
            };
            return true;
        }

        /// <summary>
        /// bufferSize is ignored, so the whole work code table is returned however small the
        /// caller's buffer is.
        /// </summary>
        public bool SSR_GetWorkCodeExBatch(int machineNumber, out string buffer, int bufferSize)
        {
            buffer = "";
            if (!Attached(out var t))
                return false;
            buffer = "Code,Name\r\n" + string.Concat(t.WorkCodes.Select(w => w.Key + "," + w.Value + "\r\n"));
            return true;
        }

        public bool SSR_SetWorkCode(int workCode, string name)
        {
            if (!Attached(out var t))
                return false;
            t.WorkCodes[workCode] = name ?? "";
            return true;
        }

        public bool SSR_DeleteWorkCode(int workCode)
        {
            return Attached(out var t) && Result(t.WorkCodes.Remove(workCode), ErrorNoData);
        }

        public bool SSR_ClearWorkCode()
        {
            if (!Attached(out var t))
                return false;
            t.WorkCodes.Clear();
            return true;
        }

        public bool SetSMS(int machineNumber, int smsId, int tag, int validMinutes, string startTime, string content)
        {
            if (!Attached(out var t))
                return false;
            if (!DateTime.TryParseExact(startTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start))
                return Result(false);
            t.Messages[smsId] = new SimulatedTerminal.Message { Id = smsId, Tag = tag, ValidMinutes = validMinutes, Start = start, Content = content ?? "" };
            return true;
        }

        public bool ClearSMS(int machineNumber)
        {
            if (!Attached(out var t))
                return false;
            t.Messages.Clear();
            return true;
        }

        public bool SSR_GetShortkey(int shortKeyId, ref int shortKeyFun, ref int stateCode, ref string stateName, ref int autoChange, ref string autoChangeTime)
        {
            if (!Attached(out var t) || !t.ShortKeys.TryGetValue(shortKeyId, out var key))
                return Result(false, ErrorNoData);
            shortKeyFun = key.Function;
            stateCode = key.StateCode;
            stateName = key.StateName;
            autoChange = key.AutoChange;
            autoChangeTime = key.AutoChangeTime;
            return true;
        }

        public bool SSR_SetShortkey(int shortKeyId, int shortKeyFun, int stateCode, string stateName, int autoChange, string autoChangeTime)
        {
            if (!Attached(out var t))
                return false;
            t.ShortKeys[shortKeyId] = new SimulatedTerminal.ShortKey
            {
                Function = shortKeyFun, StateCode = stateCode, StateName = stateName, AutoChange = autoChange, AutoChangeTime = autoChangeTime
            };
            return true;
        }

        /// <summary>
        /// A time zone is seven days of start and end times as HHmm: 56 digits.
        /// </summary>
        public bool SetTZInfo(int machineNumber, int timeZoneIndex, string timeZone)
        {
            if (!Attached(out var t))
                return false;
            if (timeZone == null || timeZone.Length != 56 || !timeZone.All(char.IsDigit))
                return Result(false);
            t.TimeZones[timeZoneIndex] = timeZone;
            return true;
        }
        #endregion

        #region Files
        /// <summary>
        /// The local file is copied into the terminal's Files table under its bare name, which is
        /// the key ReadFile later looks up; nothing is sent to a device.
        /// </summary>
        public bool SendFile(int machineNumber, string fileName)
        {
            if (!Attached(out var t) || !File.Exists(fileName))
                return Result(false);
            t.Files[Path.GetFileName(fileName)] = File.ReadAllBytes(fileName);
            return true;
        }

        public bool ReadFile(int machineNumber, string fileName, string filePath)
        {
            if (!Attached(out var t) || !t.Files.TryGetValue(fileName, out var data))
                return Result(false, ErrorNoData);
            return WriteFile(filePath + fileName, data);
        }

        public bool UpdateFile(string fileName)
        {
            if (!Attached(out var t) || !File.Exists(fileName))
                return Result(false);
            t.FirmwareFile = File.ReadAllBytes(fileName);
            return true;
        }

        public bool UpdateFirmware(string fileName)
        {
            return UpdateFile(fileName);
        }

        private bool WriteFile(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (IOException)
            {
                return Result(false);
            }
        }

        /// <summary>
        /// Writes the terminal's data in its record formats: 5 users (72-byte records), 2 version 10
        /// fingerprint templates (variable-length records), 6 short messages (332-byte records).
        /// </summary>
        public bool GetDataFile(int machineNumber, int dataFlag, string fileName)
        {
            if (!Attached(out var t))
                return false;
            var data = new List<byte>();
            switch (dataFlag)
            {
                case 5:
                    foreach (var user in t.Users.Values)
                    {
                        var record = new byte[72];
                        BitConverter.GetBytes((ushort)user.InternalId).CopyTo(record, 0);
                        record[2] = (byte)user.Privilege;
                        PutText(record, 3, 8, user.Password);
                        PutText(record, 11, 24, user.Name);
                        uint.TryParse(user.Card, out var card);
                        BitConverter.GetBytes(card).CopyTo(record, 35);
                        PutText(record, 48, 24, user.Id);
                        data.AddRange(record);
                    }
                    break;
                case 2:
                    foreach (var user in t.Users.Values)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            if (string.IsNullOrEmpty(user.Fingers[i]))
                                continue;
                            var template = Convert.FromBase64String(user.Fingers[i]);
                            data.AddRange(BitConverter.GetBytes((ushort)(template.Length + 6)));
                            data.AddRange(BitConverter.GetBytes((ushort)user.InternalId));
                            data.Add((byte)i);
                            data.Add((byte)user.FingerFlags[i]);
                            data.AddRange(template);
                        }
                    }
                    break;
                case 6:
                    foreach (var message in t.Messages.Values)
                    {
                        var record = new byte[332];
                        var s = message.Start;
                        uint packed = (uint)((((((s.Year - 2000) * 12 + s.Month - 1) * 31 + s.Day - 1) * 24 + s.Hour) * 60 + s.Minute) * 60 + s.Second);
                        record[0] = (byte)message.Tag;
                        BitConverter.GetBytes((ushort)message.Id).CopyTo(record, 1);
                        BitConverter.GetBytes((ushort)message.ValidMinutes).CopyTo(record, 3);
                        BitConverter.GetBytes(packed).CopyTo(record, 7);
                        PutText(record, 11, 320, message.Content);
                        data.AddRange(record);
                    }
                    break;
                default:
                    return Result(false);
            }
            return WriteFile(fileName, data.ToArray());
        }

        private static void PutText(byte[] record, int offset, int length, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            Array.Copy(bytes, 0, record, offset, Math.Min(bytes.Length, length));
        }
        #endregion
    }
}
