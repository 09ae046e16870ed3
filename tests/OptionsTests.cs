/*
 * User ID settings and raw options: what is set is read back, and GetSysOption<T>
 * converts the types it supports.
 */
using System;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void UserIdSettingsRoundTrip()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // The maximum ID length goes to ~PIN2Width and alphanumeric IDs to IsSupportABCPin.
            // Disabling the power button stores LockPowerKey "1", which is an inverted flag.
            device.SetMaxUserIdLength(9);
            device.SetAlphanumericIdEnabled(true);
            device.SetPowerButtonEnabled(false);

            Assert.Equal("9", terminal.Options["~PIN2Width"]);
            Assert.Equal("1", terminal.Options["IsSupportABCPin"]);
            Assert.Equal("1", terminal.Options["LockPowerKey"]);
            Assert.Equal(9, device.GetMaxUserIdLength());
            Assert.True(device.GetAlphanumericIdEnabled());
            Assert.False(device.GetPowerButtonEnabled());
        }

        [Fact]
        public void SysOptionsRoundTripAndConvert()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // The untyped GetSysOption returns " text " unchanged, while GetSysOption<string>
            // trims it to "text".
            device.SetSysOption("A", " text ");
            device.SetSysOption("B", 69);
            // 5000000000 is above int.MaxValue, so this checks that a long round-trips without
            // being cut to 32 bits.
            device.SetSysOption("C", 5000000000L);
            device.SetSysOption("D", true);

            Assert.Equal(" text ", device.GetSysOption("A"));
            Assert.Equal("text", device.GetSysOption<string>("A"));
            Assert.Equal(69, device.GetSysOption<int>("B"));
            // The stored 69 converts to an int and also to the ZKLanguage value English. This
            // shows that an enum type argument is converted from its number.
            Assert.Equal(ZKLanguage.English, device.GetSysOption<ZKLanguage>("B"));
            Assert.Equal(5000000000L, device.GetSysOption<long>("C"));
            Assert.True(device.GetSysOption<bool>("D"));
            Assert.Equal("1", terminal.Options["D"]);
            terminal.Options["E"] = "3";
            // The overload with a default returns the parsed value when the key exists ("3" gives
            // ManualAuto) and returns the default when the key "F" is missing.
            Assert.Equal(ZKPunchStateMode.ManualAuto, device.GetSysOption("E", ZKPunchStateMode.Unknown));
            Assert.Equal(ZKPunchStateMode.Unknown, device.GetSysOption("F", ZKPunchStateMode.Unknown));
            // double is not a supported type and raises a plain Exception. A missing key with no
            // default raises DeviceException.
            Assert.Throws<Exception>(() => device.GetSysOption<double>("B"));
            Assert.Throws<DeviceException>(() => device.GetSysOption<int>("F"));
        }
    }
}
