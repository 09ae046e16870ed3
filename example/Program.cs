/*
 * The library's one short example: a host sets up a stand-in terminal, then a caller connects a
 * ZKDevice to it, prints the terminal's identity, adds two users and lists them.
 */
using System;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using NLog;
using zkemkeeper;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The host's part: a terminal kept in memory, registered under 127.0.0.1:4370.
            var terminal = new SimulatedTerminal
            {
                SerialNumber = "IF800-0001",
                Firmware = "Ver 6.60 Apr 12 2026",
                Platform = "ZMM220_TFT",
                MaxFaces = 400,
                CardFunction = 1
            };
            terminal.Options["~DeviceName"] = "iFace800";
            terminal.Options["BiometricType"] = "0110000010";
            terminal.Options["BiometricVersion"] = "0:10:7:0:0:0:0:0:1";
            terminal.Options["~ZKFPVersion"] = "10";
            terminal.Options["TCPPort"] = "4370";
            terminal.Register("127.0.0.1", 4370);

            // The caller's part.
            var device = new ZKDevice(LogManager.GetLogger("example"));
            // DeviceNumber 1 is the machine number passed with each call, and Password 0 is the
            // device's communication password. Host and Port repeat the values the terminal was
            // registered under above. The identity properties printed next are read after this
            // call returns.
            device.ConnectAndInitialize(new NetworkConnection { Host = "127.0.0.1", Port = 4370, Password = 0, DeviceNumber = 1 });
            Console.WriteLine($"Serial number:  {device.SerialNumber}");
            Console.WriteLine($"Firmware:       {device.FirmwareVersion}");
            Console.WriteLine($"Platform:       {device.PlatformVersion}");
            Console.WriteLine($"Name, model:    {device.DeviceName}, {device.ZKDeviceModel} ({device.DeviceGeneration})");
            // GetValues lists only named members, so each single bit set in AuthenticationTypes is
            // printed by name even though the enum has no Flags attribute. None is skipped because
            // HasFlag with 0 is true for any value. For example, 6 prints Fingerprint, Face.
            var types = Enum.GetValues<ZKAuthenticationType>().Where(t => t != ZKAuthenticationType.None && device.AuthenticationTypes.HasFlag(t));
            Console.WriteLine($"Authentication: {string.Join(", ", types)}");
            Console.WriteLine($"Fingerprints:   {device.FingerprintVersion}, algorithm {device.FingerprintAlgVersion}");

            // The two users differ in privilege, verification method and card. Only the first sets
            // CardNumber, so the listing can show "none" for the second.
            device.AddUser(new ZKUser("1", "Ada Lovelace", false, true, new ZKPrivilege(ZKPrivilegeType.Admin), null, VerificationTypes.Fingerprint, "1815") { CardNumber = 10001 });
            device.AddUser(new ZKUser("2", "Alan Turing", false, true, new ZKPrivilege(ZKPrivilegeType.User), null, VerificationTypes.Card, ""));
            foreach (ZKUser user in device.GetAllUsers())
                Console.WriteLine($"User {user.ID}: {user.Name}, {user.Privilege.PrivilegeType}, card {user.CardNumber?.ToString() ?? "none"}");
            device.Disconnect();
        }
    }
}
