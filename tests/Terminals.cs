/*
 * Test helper: sets up stand-in terminals as a host would and connects a ZKDevice to them. Each
 * terminal gets its own port, since xunit runs test classes in parallel.
 */
using System.Threading;
using Galderex.Devices;
using Galderex.Devices.ZK;
using NLog;
using zkemkeeper;

namespace Galderex.Devices.ZK.Tests
{
    internal static class Terminals
    {
        private static int _LastPort = 14370;

        /// <summary>
        /// A TFT terminal with fingerprint, face and palm readers, VER10 templates and a card reader.
        /// </summary>
        public static SimulatedTerminal Create(string serial = "IF800-0001", bool tft = true)
        {
            var terminal = new SimulatedTerminal
            {
                SerialNumber = serial,
                IsTFT = tft,
                Firmware = "Ver 6.60 Apr 12 2026",
                Platform = "ZMM220_TFT",
                MacAddress = "00:17:61:10:20:30",
                MaxUsers = 3000,
                MaxFingerprints = 3000,
                MaxFaces = 400,
                CardFunction = 1
            };
            terminal.Options["BiometricType"] = "0110000010";
            terminal.Options["BiometricVersion"] = "0:10:7:0:0:0:0:0:1";
            terminal.Options["~ZKFPVersion"] = "10";
            terminal.Options["~DeviceName"] = "iFace800";
            return terminal;
        }

        public static NetworkConnection Register(SimulatedTerminal terminal)
        {
            int port = Interlocked.Increment(ref _LastPort);
            terminal.Register("127.0.0.1", port);
            return new NetworkConnection { Host = "127.0.0.1", Port = port, Password = terminal.CommPassword, DeviceNumber = 1 };
        }

        public static ZKDevice Connect(SimulatedTerminal terminal)
        {
            var device = new ZKDevice(LogManager.GetLogger("tests"));
            device.ConnectAndInitialize(Register(terminal));
            return device;
        }
    }
}
