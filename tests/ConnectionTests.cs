/*
 * Jobs 1-2: finding terminals, connecting, and the identity and capabilities cached by
 * ConnectAndInitialize.
 */
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectAndInitializeCachesIdentityAndCapabilities()
        {
            var terminal = Terminals.Create("US10C-7001");
            terminal.Firmware = "Ver 8.0.4-7242-01";
            terminal.Options["BiometricType"] = "0100000010";
            terminal.Options["BiometricVersion"] = "0:12:0:0:0:0:0:0:3";
            terminal.Options.Remove("~DeviceName");

            var device = Terminals.Connect(terminal);

            Assert.Equal("US10C-7001", device.SerialNumber);
            Assert.Equal("Ver 8.0.4-7242-01", device.FirmwareVersion);
            Assert.False(device.FirmwareCustom); // the old generation skips the custom-firmware check
            Assert.Equal("ZMM220_TFT", device.PlatformVersion);
            Assert.Equal("Unknown Model", device.DeviceName);
            Assert.Equal(ZKDeviceModel.US10C, device.ZKDeviceModel);
            Assert.Equal(ZKDeviceGeneration.ZKTechnologyOld, device.DeviceGeneration);
            Assert.Equal(ZKAuthenticationType.Fingerprint | ZKAuthenticationType.PalmVein | ZKAuthenticationType.Card, device.AuthenticationTypes);
            Assert.True(device.HasFingerprintReader && device.HasPalmReader && device.HasCardReader);
            Assert.False(device.HasFaceReader);
            Assert.Equal("12", device.FingerprintAlgVersion);
            Assert.Equal("3", device.PalmAlgVersion);
            Assert.Equal(ZKFingerprintVersion.VER10, device.FingerprintVersion);
            Assert.Equal(1, device.TemplateLimits.FingerprintCount);
            Assert.Equal(1, device.TemplateLimits.PalmCount);
            Assert.True(device.IsTFTMachine);
        }
    }
}
