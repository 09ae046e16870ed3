/*
 * Records read from a ZK terminal's logs: attendance punches and administrator operations.
 */
using System;

using Galderex.Extensions.Extensions;

namespace Galderex.Devices.ZK
{
    /// <summary>
    /// One attendance punch. Every property except JobCode is fixed at construction.
    /// </summary>
    public class ZKAttendanceLog
    {
        public ZKAttendanceLog(int userId, VerificationTypes verificationType, RegistrationTypes registrationType,
            int year, int month, int day, int hour, int minute, int second)
        {
            UserId = userId;
            VerificationType = verificationType;
            RegistrationType = registrationType;
            // The DateTime constructor throws ArgumentOutOfRangeException for impossible parts
            // such as month 0 or 30 February, so a record with an invalid date cannot be built.
            // Kind is Unspecified.
            Time = new DateTime(year, month, day, hour, minute, second);
        }

        public int UserId { get; }
        public VerificationTypes VerificationType { get; }
        public RegistrationTypes RegistrationType { get; }
        public DateTime Time { get; }
        /// <summary>
        /// This is the only settable property, and it stays 0 unless set after construction.
        /// </summary>
        public int JobCode { get; set; }
    }

    /// <summary>
    /// The terminal's operation codes in its administrator log; any other code maps to Unknown.
    /// </summary>
    public enum ZKManipulationType
    {
        /// <summary>
        /// Codes 0 to 13 are contiguous, and Unknown is set apart at 99.
        /// </summary>
        PowerOn = 0,
        PowerOff = 1,
        VerificationFailed = 2,
        Alarm = 3,
        MenuEntered = 4,
        SettingsChanged = 5,
        FingerprintEnrolled = 6,
        PasswordEnrolled = 7,
        CardEnrolled = 8,
        UserDeleted = 9,
        FingerprintDeleted = 10,
        PasswordDeleted = 11,
        CardDeleted = 12,
        DataCleared = 13,
        Unknown = 99
    }

    /// <summary>
    /// One administrator log entry, unchanging once built.
    /// </summary>
    public class ZKAdminLog
    {
        public ZKAdminLog(int adminId, int param1, int param2, int param3, int param4, ZKManipulationType manipulationType,
            int year, int month, int day, int hour, int minute, int second)
        {
            AdminId = adminId;
            Param1 = param1;
            Param2 = param2;
            Param3 = param3;
            Param4 = param4;
            ManipulationType = manipulationType;
            // This throws like the attendance constructor when the date parts are impossible.
            Time = new DateTime(year, month, day, hour, minute, second);
        }

        public int AdminId { get; }
        public int Param1 { get; }
        public int Param2 { get; }
        public int Param3 { get; }
        public int Param4 { get; }
        public ZKManipulationType ManipulationType { get; }
        public DateTime Time { get; }

        public static ZKManipulationType IntToManipulationType(int value)
        {
            // A defined code keeps its member and any other code maps to Unknown. For example, 7
            // gives PasswordEnrolled, 14 and -1 give Unknown, and 99 gives Unknown because it is
            // defined as that member.
            return value.AsEnumeratorType(ZKManipulationType.Unknown);
        }
    }
}
