/*
 * Finding terminals, connecting, and the identity and capabilities cached by
 * ConnectAndInitialize.
 */
using Galderex.Devices;
using Galderex.Devices.ZK;
using NLog;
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
            // Without ~DeviceName, the name is expected to fall back to Unknown Model.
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
            // The expected versions are the second (12) and ninth (3) colon-separated fields of
            // BiometricVersion.
            Assert.Equal("12", device.FingerprintAlgVersion);
            Assert.Equal("3", device.PalmAlgVersion);
            Assert.Equal(ZKFingerprintVersion.VER10, device.FingerprintVersion);
            Assert.Equal(1, device.TemplateLimits.FingerprintCount);
            Assert.Equal(1, device.TemplateLimits.PalmCount);
            Assert.True(device.IsTFTMachine);
        }

        [Fact]
        public void SearchDeviceListsRegisteredAddresses()
        {
            // The registry is shared by the whole process. Assert.Single with a value only
            // requires exactly one entry equal to that address, so terminals that other tests
            // register elsewhere do not break it.
            Terminals.Create().Register("127.0.0.17", 4370);

            Assert.Single(new ZKDevice(LogManager.GetLogger("tests")).SearchDevice(), "127.0.0.17");
        }

        [Fact]
        public void ConnectAndInitializeOverRs232ReadsOptions()
        {
            var terminal = Terminals.Create("MF900-0001");
            terminal.Firmware = "Ver 6.60-7242-02";
            terminal.Options["~ZKFPVersion"] = "9";
            terminal.Options["IsSupportABCPin"] = "1";
            terminal.Options["WIFI"] = "1";
            terminal.Options["~UserExtFmt"] = "1";
            terminal.Options["IRTempDetectionFunOn"] = "1";
            // The Port of the connection that Terminals.Register returns is reused as the COM
            // number. The same terminal is then registered both under an address and port and
            // under COM plus that number.
            int com = Terminals.Register(terminal).Port;
            terminal.Register(com);
            var device = new ZKDevice(LogManager.GetLogger("tests"));

            device.ConnectAndInitialize(new Serial232Connection { SerialPort = com, BoudRate = BaudRates.BR115200, DeviceNumber = 1 });

            Assert.True(device.FirmwareCustom);
            // The SDKVersion cached at connect must equal a fresh GetSdkVersion call.
            Assert.Equal(device.GetSdkVersion(), device.SDKVersion);
            Assert.Equal("iFace800", device.DeviceName);
            Assert.Equal(ZKDeviceModel.mFace900, device.ZKDeviceModel);
            Assert.Equal(ZKDeviceGeneration.Galderex, device.DeviceGeneration);
            Assert.Equal("7", device.FaceAlgVersion);
            Assert.Equal(1, device.TemplateLimits.FaceCount);
            Assert.Equal(ZKFingerprintVersion.VER9, device.FingerprintVersion);
            Assert.True(device.AlphanumbericId && device.WiFiInstalled && device.MultiVerificationMode && device.TemperatureSupport);
        }

        /// <summary>
        /// CardFunction 0 means no card reader and 1 or 2 means a card reader, which is why only
        /// the middle row lacks Card. The face version 5, the tenth BiometricVersion field, is
        /// expected only in the row whose capabilities include Face. With BiometricType removed,
        /// the last row expects just Fingerprint and Card.
        /// </summary>
        [Theory]
        [InlineData("1001111100", null, 1, ZKAuthenticationType.General | ZKAuthenticationType.Iris | ZKAuthenticationType.Retina
            | ZKAuthenticationType.PalmPrint | ZKAuthenticationType.FingerVein | ZKAuthenticationType.Card)]
        [InlineData("0000000001", "5", 0, ZKAuthenticationType.Face)]
        [InlineData(null, null, 2, ZKAuthenticationType.Fingerprint | ZKAuthenticationType.Card)]
        public void CapabilityScanReadsBiometricTypeOrCapacities(string biometricType, string faceVersion, int cardFunction, ZKAuthenticationType expected)
        {
            var terminal = Terminals.Create(tft: false);
            terminal.Options.Remove("BiometricType");
            if (biometricType != null)
                terminal.Options["BiometricType"] = biometricType;
            terminal.Options["BiometricVersion"] = "0:10:0:0:0:0:0:0:1:5";
            terminal.MaxFaces = 0;
            terminal.CardFunction = cardFunction;

            var device = Terminals.Connect(terminal);

            Assert.Equal(expected, device.AuthenticationTypes);
            Assert.Equal(faceVersion, device.FaceAlgVersion);
            Assert.False(device.IsTFTMachine);
        }

        [Fact]
        public void ReconnectChecksSerialNumber()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            device.Disconnect();

            // The value changes while no client is attached. The state lives in the terminal, so
            // the reconnected client must read 1234.
            terminal.MaxUsers = 1234;

            device.Connect(Terminals.Register(terminal));
            Assert.Equal(1234, device.GetMaxUserAllowed());

            // A second terminal has its own address and serial, and the same device object must
            // refuse it on Connect.
            var other = Terminals.Register(Terminals.Create("IF800-0002"));
            var e = Assert.Throws<DeviceException>(() => device.Connect(other));
            Assert.Equal((int)ZKErrorCode.DifferentDeviceSerialNumberWhenConnected, e.Code);
        }

        /// <summary>
        /// Just enough of IConnection to ask for an RS485 link.
        /// </summary>
        private class Rs485Connection : IConnection
        {
            public ConnectionType TypeOfConnection => ConnectionType.SERIAL485;
            public int DeviceNumber => 1;
        }

        [Fact]
        public void ConnectionsRefused()
        {
            var terminal = Terminals.Create();
            var connection = Terminals.Register(terminal);
            connection.Password = terminal.CommPassword + 1;
            var device = new ZKDevice(LogManager.GetLogger("tests"));

            // No connection has been set up yet, so even a plain query must fail.
            var e = Assert.Throws<DeviceConnectionException>(() => device.GetUserCount());
            Assert.Equal((int)ZKErrorCode.DeviceConnectionNotSet, e.Code);
            e = Assert.Throws<DeviceConnectionException>(() => device.ConnectAndInitialize(new Rs485Connection()));
            Assert.Equal((int)ConnectionErrorCode.Serial485NotSupported, e.Code);
            // A password one off the terminal's CommPassword is expected to show up as a network
            // error.
            e = Assert.Throws<DeviceConnectionException>(() => device.ConnectAndInitialize(connection));
            Assert.Equal((int)ZKErrorCode.NetWorkError, e.Code);
        }
    }
}
