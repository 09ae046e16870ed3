/*
 * Terminal settings and content exchanged with a ZK terminal: bell schedules, work codes, messages,
 * the date format code, function-key mappings, template capacities and weekly time zones.
 */
using System;
using System.Text;

namespace Galderex.Devices.ZK
{
    public class ZKBellSchedule
    {
        public int DayOfWeeks { get; set; }
        public int Index { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// Only the hour and minute are used.
        /// </summary>
        public DateTime Time { get; set; }
        public int InternalRingToneNum { get; set; }
        public ZKBellType Type { get; set; }
        public int InternalBellDelay { get; set; }
        public int ExternalBellDelay { get; set; }
    }

    public class ZKWorkCode
    {
        public ZKWorkCode(int code, string name)
        {
            Code = code;
            Name = name;
        }

        public int Code { get; }
        public string Name { get; }
    }

    public class ZKDeviceMessage
    {
        public ZKDeviceMessage(int id, string message, MessageType type, DateTime startTime, int lengthInMinutes)
        {
            Id = id;
            Message = message;
            Type = type;
            StartTime = startTime;
            LengthInMinutes = lengthInMinutes;
        }

        public int Id { get; }
        public string Message { get; }
        public MessageType Type { get; }
        public DateTime StartTime { get; }
        public int LengthInMinutes { get; }
    }

    public class ZKDateFormat
    {
        public ZKDateFormat(int deviceValue)
        {
            DeviceValue = deviceValue;
        }

        /// <summary>
        /// The terminal's own date-format code.
        /// </summary>
        public int DeviceValue { get; }
    }

    public class FKey
    {
        public int KeyIndex { get; set; }
        public ZKFKeyFunction KeyFunction { get; set; }
        public int StateCode { get; set; }
        public string StateName { get; set; }
        public int AutoChange { get; set; }
        public string AutoChangeTime { get; set; }
    }

    public class TemplateLimits
    {
        public int FingerprintCount { get; set; }
        public int FaceCount { get; set; }
        public int PalmCount { get; set; }

        public void Reset()
        {
            FingerprintCount = 0;
            FaceCount = 0;
            PalmCount = 0;
        }
    }

    /// <summary>
    /// One time range per day of the week; a day not set runs 00:00-00:00.
    /// </summary>
    public class ZKTimeSchedule
    {
        private readonly TimeSpan[] _Starts = new TimeSpan[7];
        private readonly TimeSpan[] _Ends = new TimeSpan[7];

        public void SetDay(DayOfWeek day, TimeSpan start, TimeSpan end)
        {
            _Starts[(int)day] = start;
            _Ends[(int)day] = end;
        }

        /// <summary>
        /// Sunday to Saturday, each day's start then end as HHmm: 56 digits.
        /// </summary>
        public string GetZKTimeZoneString()
        {
            StringBuilder sb = new StringBuilder();
            for (int day = 0; day < 7; day++)
            {
                sb.Append(_Starts[day].ToString("hhmm"));
                sb.Append(_Ends[day].ToString("hhmm"));
            }
            return sb.ToString();
        }
    }
}
