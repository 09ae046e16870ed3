/*
 * Reading and writing users with their card, fingerprints, face and palm rows, on TFT
 * (string ID) and non-TFT (integer ID) terminals, and the refusals of the user calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galderex.Devices.ZK;
using NLog;
using Xunit;
using zkemkeeper;

namespace Galderex.Devices.ZK.Tests
{
    /// <summary>
    /// Tests of ZKDevice user calls against a SimulatedTerminal. Each test builds its own terminal,
    /// seeds it directly, then checks both what the device returns and what the terminal's tables
    /// hold afterwards.
    /// </summary>
    public class UserTests
    {
        /// <summary>
        /// Writes a user straight into the terminal, without going through the device. Name and
        /// Password come from the id, so "7" gives "N7" and "P7", which the read tests expect.
        /// InternalId is Count + 1, so users put in order get 1, 2, 3.
        /// </summary>
        internal static SimulatedTerminal.User Put(SimulatedTerminal terminal, string id, int privilege = 0, string card = "")
        {
            var user = new SimulatedTerminal.User { Id = id, InternalId = terminal.Users.Count + 1, Name = "N" + id, Password = "P" + id, Privilege = privilege, Enabled = true, Card = card };
            terminal.Users[id] = user;
            return user;
        }

        /// <summary>
        /// Builds a six-byte Base64 template whose first byte is n, so templates for different
        /// fingers differ. The cast wraps, so Tmp(256) equals Tmp(0).
        /// </summary>
        internal static string Tmp(int n)
        {
            return Convert.ToBase64String(new byte[] { (byte)n, 1, 2, 3, 4, 5 });
        }

        /// <summary>
        /// An Admin user named "Ann" with password "123". A null card means the user has no card;
        /// stored, Admin shows as privilege 14 (see the AddUser test).
        /// </summary>
        private static ZKUser NewUser(string id, long? card = null)
        {
            return new ZKUser(id, "Ann", true, true, new ZKPrivilege(ZKPrivilegeType.Admin), null, VerificationTypes.Fingerprint, "123") { CardNumber = card };
        }

        [Fact]
        public void AddUserStoresCardFingerprintsAndFace()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            var user = NewUser("7", 10000);
            user.Fingerprints.Add(new ZKFingerprint { Index = 0, Template = Tmp(0) });
            user.Fingerprints.Add(new ZKFingerprint { Index = 5, Template = Tmp(5) });
            user.Face = Tmp(50);

            device.AddUser(user);
            device.AddUser(NewUser("8"));

            var stored = terminal.Users["7"];
            Assert.Equal(("Ann", "123", 14, true, "10000"), (stored.Name, stored.Password, stored.Privilege, stored.Enabled, stored.Card));
            // Fingers holds one slot per finger index 0 to 9. Only indexes 0 and 5 were sent, so
            // the other eight slots stay null.
            Assert.Equal(new[] { Tmp(0), null, null, null, null, Tmp(5), null, null, null, null }, stored.Fingers);
            Assert.Equal(Tmp(50), stored.Face);
            Assert.Equal("", terminal.Users["8"].Card); // the card staged for 7 does not go with 8
        }

        [Fact]
        public void GetUserAndGetAllUsersReadTheTerminal()
        {
            var terminal = Terminals.Create();
            var stored = Put(terminal, "7", 14, "10000");
            stored.Fingers[3] = Tmp(3);
            stored.Face = Tmp(50);
            // A terminal card of "0" comes back as a null CardNumber, checked further down.
            Put(terminal, "9", 0, "0");
            BiometricTests.PutPalm(terminal, "7");
            // Set to 5005 before connecting; the test expects the calls in between to leave it at
            // "4370".
            terminal.Options["TCPPort"] = "5005";
            var progress = new List<string>();
            // Declared before the logger because the log callback reads the variable when an event
            // is written. Each log event then samples GetAllUsersProgress while the device is
            // working.
            ZKDevice device = null;
            var logs = new LogFactory().Setup().LoadConfiguration(c => c.ForLogger().WriteToMethodCall((e, a) => progress.Add(device.GetAllUsersProgress())));
            device = new ZKDevice(logs.GetLogger("users"));
            device.ConnectAndInitialize(Terminals.Register(terminal));

            // The single and bulk reads go through the same assertions, so both must decode the
            // stored user alike.
            foreach (var user in new[] { device.GetUser("7"), device.GetAllUsers().Single(u => u.ID == "7") })
            {
                Assert.Equal(("N7", "P7", ZKPrivilegeType.Admin, true, 10000L), (user.Name, user.Password, user.Privilege.PrivilegeType, user.Enabled, user.CardNumber));
                // The read yields an entry for every index 0 to 9 even though only index 3 holds a
                // template.
                Assert.Equal(Enumerable.Range(0, 10), user.Fingerprints.Select(f => f.Index));
                Assert.Equal(Tmp(3), user.Fingerprints.Single(f => !string.IsNullOrEmpty(f.Template)).Template);
                Assert.Equal(Tmp(50), user.Face);
            }
            var all = device.GetAllUsers();
            // Palm must carry the Tmp column of the Pers_Biotemplate rows, in row order.
            Assert.Equal(terminal.Tables["Pers_Biotemplate"].Select(r => r["Tmp"]), all.Single(u => u.ID == "7").Palm);
            Assert.Null(all.Single(u => u.ID == "9").CardNumber);
            // With two users the counter passes "1 / 2" and "2 / 2" during a bulk read and reads
            // "0 / 2" once the read is done.
            Assert.Contains("1 / 2", progress);
            Assert.Contains("2 / 2", progress);
            Assert.Equal("0 / 2", device.GetAllUsersProgress());
            Assert.Equal("4370", terminal.Options["TCPPort"]);
        }

        [Fact]
        public void UpdateUserReplacesTemplatesAndRemovesEmptyOnes()
        {
            var terminal = Terminals.Create();
            var stored = Put(terminal, "7", 0, "10000");
            stored.Fingers[1] = Tmp(1);
            stored.Fingers[2] = Tmp(2);
            stored.Face = Tmp(50);
            var device = Terminals.Connect(terminal);
            var user = device.GetUser("7");
            user.Name = "Bob";
            // A new template replaces the stored one, while an empty string for a finger or the
            // face removes the stored one.
            user.Fingerprints[1].Template = Tmp(11);
            user.Fingerprints[2].Template = "";
            user.Face = "";

            device.UpdateUser(user);

            // The card stays "10000" because the user read from the terminal carried it into the
            // update.
            Assert.Equal(("Bob", "10000"), (stored.Name, stored.Card));
            Assert.Equal(Tmp(11), stored.Fingers[1]);
            Assert.Null(stored.Fingers[2]);
            Assert.Null(stored.Face);
        }

        [Fact]
        public void UpdateUserOnVer9ReplacesTemplate()
        {
            var terminal = Terminals.Create();
            // The same replace, with the terminal reporting fingerprint version 9 instead of 10.
            terminal.Options["~ZKFPVersion"] = "9";
            Put(terminal, "7").Fingers[4] = Tmp(4);
            var device = Terminals.Connect(terminal);
            var user = NewUser("7");
            user.Fingerprints.Add(new ZKFingerprint { Index = 4, Template = Tmp(44) });

            device.UpdateUser(user);

            Assert.Equal(Tmp(44), terminal.Users["7"].Fingers[4]);
        }

        [Fact]
        public void NonTftTerminalUsesIntegerIds()
        {
            // A non-TFT terminal keys users by integer, so an id such as "A12" cannot be parsed
            // and fails with CanNotParseId.
            var terminal = Terminals.Create("MF900-0001", tft: false);
            Put(terminal, "12").Fingers[0] = Tmp(0);
            var device = Terminals.Connect(terminal);
            device.AddUser(NewUser("13", 555));

            var users = device.GetAllUsers();
            Assert.Equal(new[] { "12", "13" }, users.Select(u => u.ID));
            Assert.Equal(Tmp(0), users[0].Fingerprints[0].Template);
            Assert.Equal(("Ann", "123", 555L), (users[1].Name, users[1].Password, users[1].CardNumber));

            // A fresh user object with only index 6 still gets its name written and that template
            // stored.
            var user = NewUser("13");
            user.Fingerprints.Add(new ZKFingerprint { Index = 6, Template = Tmp(6) });
            device.UpdateUser(user);
            Assert.Equal(("Ann", Tmp(6)), (terminal.Users["13"].Name, terminal.Users["13"].Fingers[6]));

            device.DeleteUser(users[0]);
            device.DeleteUser("13");
            Assert.Empty(terminal.Users);
            Assert.Equal((int)ZKErrorCode.CanNotParseId, Assert.Throws<DeviceException>(() => device.DeleteUser("A12")).Code);
        }

        [Fact]
        public void UserCallsRefuseWhatTheyMust()
        {
            var terminal = Terminals.Create();
            Put(terminal, "7");
            var device = Terminals.Connect(terminal);

            // Throws<Exception> passes only for that exact type. A duplicate id, an empty id and
            // an unknown id must each be refused while leaving user 7 unchanged.
            Assert.Throws<Exception>(() => device.AddUser(NewUser("7")));
            Assert.Throws<Exception>(() => device.AddUser(NewUser("")));
            Assert.Throws<Exception>(() => device.DeleteUser("8"));
            Assert.Equal(new[] { "7" }, terminal.Users.Keys);
            Assert.Equal("N7", terminal.Users["7"].Name);
        }

        [Fact]
        public void DeleteUserAndClearAdminPrivileges()
        {
            var terminal = Terminals.Create();
            Put(terminal, "7", 14);
            Put(terminal, "8", 3);
            Put(terminal, "9");
            var device = Terminals.Connect(terminal);

            device.DeleteUser("9");
            // A new object that carries only id "8" still deletes that user, so deletion goes by
            // ID.
            device.DeleteUser(NewUser("8"));
            device.ClearAdminPrivileges();

            Assert.Equal(new[] { "7" }, terminal.Users.Keys);
            // User 7 had privilege 14, yet after ClearAdminPrivileges the admin count must be 0.
            Assert.Equal(0, device.GetAdminCount());
        }
    }
}
