/*
 * Stand-in, not the real thing: a simulated attendance terminal kept in memory. The real SDK talks to
 * a physical device; here a caller sets a terminal up, registers it under a network address and
 * port or a COM port, and CZKEMClass (the stand-in SDK client) attaches to it. Everything the client
 * reads comes from this state, and what it writes is stored here, so a new client after a
 * disconnect sees the same data. The registry is process-wide and safe for parallel tests; a terminal
 * itself serves one client at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace zkemkeeper
{
    /// <summary>
    /// Keeps one simulated terminal's whole state in public properties and collections, and
    /// publishes the terminal in a static registry. Register(address, port) files it under
    /// "address:port" and Register(comPort) under "COM" plus the number, and Find looks a terminal
    /// up by that exact key. The internal helpers enforce MaxUsers and MaxFingerprints only when a
    /// new user or finger slot would be added. A new user's InternalId is 1 on an empty terminal,
    /// or one above the current highest. Now moves forward with real elapsed time from the last
    /// value assigned, and RunClock freezes or resumes it at its current reading.
    /// </summary>
    public class SimulatedTerminal
    {
        private static readonly ConcurrentDictionary<string, SimulatedTerminal> _Registry = new ConcurrentDictionary<string, SimulatedTerminal>();

        public string SerialNumber { get; set; } = "";
        public bool IsTFT { get; set; } = true;
        public string Firmware { get; set; } = "";
        public string Platform { get; set; } = "";
        public string MacAddress { get; set; } = "";
        public int CommPassword { get; set; }
        public int MaxUsers { get; set; } = 3000;
        public int MaxFingerprints { get; set; } = 3000;
        public int MaxFaces { get; set; }
        /// <summary>
        /// What GetCardFun reports: 0 no card reader, 1 or 2 a card reader.
        /// </summary>
        public int CardFunction { get; set; }
        /// <summary>
        /// When false nobody presents a finger, face or palm, so an enrollment never completes.
        /// </summary>
        public bool SomeonePresents { get; set; } = true;

        public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
        public Dictionary<int, int> Info { get; } = new Dictionary<int, int>();

        public bool Enabled { get; set; } = true;
        public bool PoweredOn { get; set; } = true;
        public int Restarts { get; set; }
        public bool ClockRunning { get; private set; } = true;
        public byte[] FirmwareFile { get; set; }

        public Dictionary<string, User> Users { get; } = new Dictionary<string, User>();
        public Dictionary<string, List<Dictionary<string, string>>> Tables { get; } = new Dictionary<string, List<Dictionary<string, string>>>();
        public List<Punch> Punches { get; } = new List<Punch>();
        public List<AdminRecord> AdminRecords { get; } = new List<AdminRecord>();
        public SortedDictionary<int, Bell> Bells { get; } = new SortedDictionary<int, Bell>();
        public SortedDictionary<int, string> WorkCodes { get; } = new SortedDictionary<int, string>();
        public SortedDictionary<int, Message> Messages { get; } = new SortedDictionary<int, Message>();
        public Dictionary<int, ShortKey> ShortKeys { get; } = new Dictionary<int, ShortKey>();
        public Dictionary<int, string> TimeZones { get; } = new Dictionary<int, string>();
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        internal string Address { get; private set; }
        internal int Port { get; private set; }
        private DateTime _Clock = DateTime.Now;
        private DateTime _ClockSetAt = DateTime.UtcNow;

        public void Register(string address, int port)
        {
            Address = address;
            Port = port;
            _Registry[address + ":" + port] = this;
        }

        public void Register(int comPort)
        {
            _Registry["COM" + comPort] = this;
        }

        internal static SimulatedTerminal Find(string key)
        {
            _Registry.TryGetValue(key, out var terminal);
            return terminal;
        }

        internal static IEnumerable<SimulatedTerminal> NetworkTerminals
        {
            get { return _Registry.Values.Where(t => t.Address != null).Distinct(); }
        }

        public DateTime Now
        {
            get { return ClockRunning ? _Clock + (DateTime.UtcNow - _ClockSetAt) : _Clock; }
            set { _Clock = value; _ClockSetAt = DateTime.UtcNow; }
        }

        internal void RunClock(bool run)
        {
            Now = Now;
            ClockRunning = run;
        }

        /// <summary>
        /// A punch as a person makes it at the terminal.
        /// </summary>
        public void AddPunch(string userId, int verifyMode, int inOutMode, DateTime time, int workCode = 0)
        {
            Punches.Add(new Punch { UserId = userId, VerifyMode = verifyMode, InOutMode = inOutMode, Time = time, WorkCode = workCode });
        }

        public void AddAdminRecord(int adminId, int manipulation, int param1, int param2, int param3, int param4, DateTime time)
        {
            AdminRecords.Add(new AdminRecord { AdminId = adminId, Manipulation = manipulation, Param1 = param1, Param2 = param2, Param3 = param3, Param4 = param4, Time = time });
        }

        internal User GetUser(string id)
        {
            Users.TryGetValue(id ?? "", out var user);
            return user;
        }

        internal User SetUser(string id, string name, string password, int privilege, bool enabled)
        {
            var user = GetUser(id);
            if (user == null)
            {
                if (Users.Count >= MaxUsers)
                    return null;
                user = new User { Id = id, InternalId = Users.Count == 0 ? 1 : Users.Values.Max(u => u.InternalId) + 1 };
                Users[id] = user;
            }
            user.Name = name ?? "";
            user.Password = password ?? "";
            user.Privilege = privilege;
            user.Enabled = enabled;
            return user;
        }

        internal int FingerprintCount
        {
            get { return Users.Values.Sum(u => u.Fingers.Count(f => !string.IsNullOrEmpty(f))); }
        }

        internal bool SetFinger(string id, int index, int flag, string template)
        {
            var user = GetUser(id);
            if (user == null || index < 0 || index > 9 || string.IsNullOrEmpty(template))
                return false;
            if (string.IsNullOrEmpty(user.Fingers[index]) && FingerprintCount >= MaxFingerprints)
                return false;
            user.Fingers[index] = template;
            user.FingerFlags[index] = flag;
            return true;
        }

        internal bool DeleteFinger(string id, int index)
        {
            var user = GetUser(id);
            if (user == null || index < 0 || index > 9 || string.IsNullOrEmpty(user.Fingers[index]))
                return false;
            user.Fingers[index] = null;
            return true;
        }

        internal List<Dictionary<string, string>> Table(string name)
        {
            if (!Tables.TryGetValue(name, out var rows))
                Tables[name] = rows = new List<Dictionary<string, string>>();
            return rows;
        }

        /// <summary>
        /// Filters are tab-separated Key=Value conditions; "*" or an empty filter matches every row.
        /// </summary>
        internal static bool Matches(Dictionary<string, string> row, string filter)
        {
            if (string.IsNullOrEmpty(filter) || filter == "*")
                return true;
            foreach (var condition in filter.Split('\t', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = condition.Split('=', 2);
                if (!row.TryGetValue(pair[0], out var value) || value != (pair.Length > 1 ? pair[1] : ""))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Stands for a person presenting a finger (index 0-9), a face (111) or a palm (112) during
        /// an enrollment. Returns the action result the terminal reports: 0 on success.
        /// </summary>
        internal int Capture(string id, int index, int flag)
        {
            var user = GetUser(id);
            if (user == null)
                return 1;
            string template = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            if (index >= 0 && index <= 9)
                return SetFinger(id, index, flag, template) ? 0 : 2;
            if (index == 111)
            {
                user.Face = template;
                return 0;
            }
            if (index == 112)
            {
                var rows = Table("Pers_Biotemplate");
                rows.RemoveAll(r => r["Pin"] == id && r["Type"] == "8");
                for (int i = 0; i < 6; i++)
                {
                    rows.Add(new Dictionary<string, string>
                    {
                        ["Pin"] = id, ["Valid"] = "1", ["Duress"] = flag == 3 ? "1" : "0", ["Type"] = "8",
                        ["MajorVer"] = "1", ["MinorVer"] = "0", ["Format"] = "0", ["No"] = "0",
                        ["Index"] = i.ToString(), ["Tmp"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray())
                    });
                }
                return 0;
            }
            return 3;
        }

        public class User
        {
            public string Id { get; set; }
            public int InternalId { get; set; }
            public string Name { get; set; } = "";
            public string Password { get; set; } = "";
            public int Privilege { get; set; }
            public bool Enabled { get; set; }
            public string Card { get; set; } = "";
            public string[] Fingers { get; } = new string[10];
            public int[] FingerFlags { get; } = new int[10];
            public string Face { get; set; }
        }

        public class Punch
        {
            public string UserId { get; set; }
            public int VerifyMode { get; set; }
            public int InOutMode { get; set; }
            public DateTime Time { get; set; }
            public int WorkCode { get; set; }
        }

        public class AdminRecord
        {
            public int AdminId { get; set; }
            public int Manipulation { get; set; }
            public int Param1 { get; set; }
            public int Param2 { get; set; }
            public int Param3 { get; set; }
            public int Param4 { get; set; }
            public DateTime Time { get; set; }
        }

        public class Bell
        {
            public int DayOfWeeks { get; set; }
            public int Index { get; set; }
            public int Enabled { get; set; }
            public int Hour { get; set; }
            public int Minute { get; set; }
            public int WaveFileId { get; set; }
            public int Type { get; set; }
            public int InternalDelay { get; set; }
            public int ExternalDelay { get; set; }
        }

        public class Message
        {
            public int Id { get; set; }
            public int Tag { get; set; }
            public int ValidMinutes { get; set; }
            public DateTime Start { get; set; }
            public string Content { get; set; }
        }

        public class ShortKey
        {
            public int Function { get; set; }
            public int StateCode { get; set; }
            public string StateName { get; set; }
            public int AutoChange { get; set; }
            public string AutoChangeTime { get; set; }
        }
    }
}
