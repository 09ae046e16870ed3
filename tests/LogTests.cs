/*
 * Attendance punches and administrator records read from and cleared on the terminal,
 * with the rules of the attendance download (skipped IDs, verification codes in both modes).
 */
using System;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class LogTests
    {
        /// <summary>
        /// All punches and records share this fixed time, so the expected values do not depend on
        /// when the test runs.
        /// </summary>
        private static readonly DateTime Morning = new DateTime(2026, 3, 2, 8, 15, 30);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AttendanceLogsListPunchesSkipNonIntegerIdsAndClear(bool temperatureSupport)
        {
            var terminal = Terminals.Create();
            // The same assertions run with the temperature option both off and on. The downloaded
            // logs must therefore be identical in both modes.
            terminal.Options["IRTempDetectionFunOn"] = temperatureSupport ? "1" : "0";
            // The third argument comes back as the registration type, with 1 giving OUT and 3
            // giving BREAK_IN. The fifth argument, 4, comes back as JobCode.
            terminal.AddPunch("7", 1, 1, Morning, 4);
            // "A12" is not an integer, so this punch is left out of the result. Leaving it out
            // also sets ErrorOccured.
            terminal.AddPunch("A12", 1, 0, Morning);
            terminal.AddPunch("8", 2, 3, Morning.AddHours(1));
            var device = Terminals.Connect(terminal);

            var logs = device.GetAllAttendanceLogs();

            // The expected list keeps the terminal's own order of punches minus "A12", so the
            // download must preserve that order.
            var kept = terminal.Punches.Where(p => p.UserId != "A12").ToList();
            Assert.Equal(kept.Select(p => int.Parse(p.UserId)), logs.Select(l => l.UserId));
            Assert.Equal(kept.Select(p => p.Time), logs.Select(l => l.Time));
            Assert.Equal(kept.Select(p => p.WorkCode), logs.Select(l => l.JobCode));
            Assert.Equal(new[] { RegistrationTypes.OUT, RegistrationTypes.BREAK_IN }, logs.Select(l => l.RegistrationType));
            Assert.True(device.ErrorOccured);
            // The terminal is enabled again after the download completes.
            Assert.True(terminal.Enabled);

            device.DeleteAllAttendanceLogs();
            Assert.Empty(terminal.Punches);
            Assert.Empty(device.GetAllAttendanceLogs());
            // The minimum time between registrations is stored in AlarmReRec and parsed back as an
            // int.
            device.SetMinTimeBetweenRegistrations(3);
            Assert.Equal("3", terminal.Options["AlarmReRec"]);
            Assert.Equal(3, device.GetMinTimeBetweenRegistrations());
        }

        [Theory]
        [InlineData(false, new[] { VerificationTypes.Password, VerificationTypes.Fingerprint, VerificationTypes.Card, VerificationTypes.Undefined, VerificationTypes.Face })]
        [InlineData(true, new[] { VerificationTypes.Fingerprint | VerificationTypes.Password | VerificationTypes.Card, VerificationTypes.Fingerprint,
            VerificationTypes.Pin, VerificationTypes.Password, VerificationTypes.Face })]
        public void VerificationCodesFollowMultiVerificationMode(bool multiVerification, VerificationTypes[] expected)
        {
            var terminal = Terminals.Create();
            terminal.Options["~UserExtFmt"] = multiVerification ? "1" : "0";
            // User 5 gets one punch for each verification code. In single mode the codes 0, 1, 2,
            // 3 and 15 map to Password, Fingerprint, Card, Undefined and Face. With ~UserExtFmt
            // "1" they map to the fingerprint, password and card combination, Fingerprint, Pin,
            // Password and Face.
            foreach (int code in new[] { 0, 1, 2, 3, 15 })
                terminal.AddPunch("5", code, 0, Morning);
            var device = Terminals.Connect(terminal);

            var logs = device.GetAllAttendanceLogs();

            Assert.Equal(expected, logs.Select(l => l.VerificationType));
            // An Undefined verification type does not count as an error.
            Assert.False(device.ErrorOccured);
        }

        [Fact]
        public void NonTftTerminalIsRefusedAndLeftEnabled()
        {
            // A terminal created with tft false refuses the attendance download with
            // DeviceException. Even so, it is left enabled, so a refused download does not leave
            // the terminal disabled.
            var terminal = Terminals.Create("IF800-0002", tft: false);
            terminal.AddPunch("5", 1, 0, Morning);
            var device = Terminals.Connect(terminal);

            Assert.Throws<DeviceException>(() => device.GetAllAttendanceLogs());
            Assert.True(terminal.Enabled);
        }

        [Fact]
        public void SuperLogsListAdminRecordsAndClear()
        {
            var terminal = Terminals.Create();
            // The second argument is the operation code. Code 6 must read back as
            // FingerprintEnrolled. Code 77, which matches no known operation, must read back as
            // Unknown rather than throw.
            terminal.AddAdminRecord(1, 6, 12, 3, 40, 50, Morning);
            terminal.AddAdminRecord(2, 77, 0, 0, 0, 0, Morning.AddMinutes(5));
            var device = Terminals.Connect(terminal);

            var logs = device.GetAllSuperLogs();

            Assert.Equal(terminal.AdminRecords.Select(r => (r.AdminId, r.Param1, r.Param2, r.Param3, r.Param4, r.Time)),
                logs.Select(l => (l.AdminId, l.Param1, l.Param2, l.Param3, l.Param4, l.Time)));
            Assert.Equal(new[] { ZKManipulationType.FingerprintEnrolled, ZKManipulationType.Unknown }, logs.Select(l => l.ManipulationType));
            Assert.True(terminal.Enabled);
            device.DeleteAllSuperLogs();
            Assert.Empty(terminal.AdminRecords);
            Assert.Empty(device.GetAllSuperLogs());
        }
    }
}
