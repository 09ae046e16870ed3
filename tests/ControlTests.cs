/*
 * Terminal control, date and time (with the AM/PM option per model and generation), and
 * the counters and capacities.
 */
using System;
using System.Collections.Generic;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class ControlTests
    {
        [Fact]
        public void ControlChangesTerminalState()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // Disable and Enable toggle terminal.Enabled, and each Reboot adds one to Restarts.
            device.Disable();
            Assert.False(terminal.Enabled);
            device.Enable();
            Assert.True(terminal.Enabled);
            device.Reboot();
            Assert.Equal(1, terminal.Restarts);
            // The test expects the text "Unknown" from both the adaptor-type query and the
            // memory-size query.
            Assert.Equal("Unknown", device.GetCommunicationAdaptorType());
            Assert.Equal("Unknown", device.GetMemorySize());
            // PowerOff comes last because the terminal is off afterwards.
            device.PowerOff();
            Assert.False(terminal.PoweredOn);
        }

        [Fact]
        public void DateTimeAndFormatRoundTrip()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            var time = new DateTime(2031, 2, 3, 4, 5, 6);

            // The clock is stopped before the time is set, so terminal.Now can be compared exactly
            // with the value written. StartClock then sets ClockRunning back to true.
            device.StopClock();
            device.SetDateTime(time);
            Assert.False(terminal.ClockRunning);
            Assert.Equal(time, terminal.Now);
            Assert.Equal(time, device.GetDateTime());
            device.StartClock();
            Assert.True(terminal.ClockRunning);

            // The date format is written to the TimeFormat device-info entry. GetDateFormat
            // returns the same number through DeviceValue.
            device.SetDateFormat(new ZKDateFormat(5));
            Assert.Equal(5, terminal.Info[(int)ZKDeviceInfoCode.TimeFormat]);
            Assert.Equal(5, device.GetDateFormat().DeviceValue);
        }

        [Theory]
        [InlineData("F300-0001", "MainWinStyle")]
        [InlineData("US10C-0001", "AmPmFormatFunOn")]
        [InlineData("IF800-0001", "timeFormat")]
        public void AmPmSettingUsesOptionOfModelAndGeneration(string serial, string option)
        {
            var terminal = Terminals.Create(serial);
            var device = Terminals.Connect(terminal);

            device.SetAMPMSetting(true);
            Assert.Equal("0", terminal.Options[option]);
            Assert.True(device.GetAMPMSetting());
            terminal.Options[option] = "1";
            Assert.False(device.GetAMPMSetting());
        }

        [Fact]
        public void CountersReportTerminalState()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            // The template is the Base64 text of 16 zero bytes.
            var fingerprint = new ZKFingerprint { Index = 3, Template = Convert.ToBase64String(new byte[16]) };
            // User 1 is an administrator with one fingerprint and a face, and user 2 is a plain
            // card user with no fingerprints. Together with one punch and one admin record, this
            // makes every expected count 1 except the user count, which is 2.
            device.AddUser(new ZKUser("1", "A", false, true, new ZKPrivilege(ZKPrivilegeType.Admin),
                new List<ZKFingerprint> { fingerprint }, VerificationTypes.Fingerprint, "") { Face = "face" });
            device.AddUser(new ZKUser("2", "B", false, true, new ZKPrivilege(ZKPrivilegeType.User), null, VerificationTypes.Card, ""));
            terminal.AddPunch("2", 1, 0, DateTime.Now);
            terminal.AddAdminRecord(1, 4, 0, 0, 0, 0, DateTime.Now);
            terminal.Options["~MaxAttLogCount"] = "10";

            Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 1 }, new[] { device.GetUserCount(), device.GetAdminCount(), device.GetFingerprintsCount(),
                device.GetFingerprintCount(), device.GetFacesCount(), device.GetAttLogCount(), device.GetSuperLogCount() });
            // These capacities are fixed expectations. GetMaxAttLogAllowed must return 100000 even
            // though ~MaxAttLogCount is "10".
            Assert.Equal(new[] { 3000, 3000, 3000, 400, 100000 }, new[] { device.GetMaxUserAllowed(), device.GetMaxFingerprintsAllowed(),
                device.GetFingerprintCapacity(), device.GetMaxFacesAllowed(), device.GetMaxAttLogAllowed() });
            terminal.Options["~MaxAttLogCount"] = "ten";
            // Assert.Throws requires the exact type, so a non-numeric ~MaxAttLogCount must raise a
            // plain Exception, not a subclass.
            Assert.Throws<Exception>(() => device.GetMaxAttLogAllowed());
        }
    }
}
