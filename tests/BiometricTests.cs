/*
 * Enrolling fingerprints, faces and palms, deleting fingerprints, and reading palm
 * templates and device tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galderex.Devices.ZK;
using Xunit;
using zkemkeeper;

namespace Galderex.Devices.ZK.Tests
{
    public class BiometricTests
    {
        /// <summary>
        /// Appends six Type 8 rows for one id to the Pers_Biotemplate table, and creates the table
        /// first if it is missing, so a second call for another id adds its rows after the first
        /// id's rows. MajorVer, MinorVer, Format and No get the separate values 1 to 4 so that a
        /// raw-table read can show which field each column lands in. Tmp is keyed 100 * id length +
        /// index, which gives 100 to 105 for "7" and 200 to 205 for "15".
        /// </summary>
        internal static void PutPalm(SimulatedTerminal terminal, string id)
        {
            var rows = terminal.Tables.TryGetValue("Pers_Biotemplate", out var t) ? t : terminal.Tables["Pers_Biotemplate"] = new List<Dictionary<string, string>>();
            for (int i = 0; i < 6; i++)
            {
                rows.Add(new Dictionary<string, string>
                {
                    ["Pin"] = id, ["Valid"] = "1", ["Duress"] = "0", ["Type"] = "8", ["MajorVer"] = "1", ["MinorVer"] = "2",
                    ["Format"] = "3", ["No"] = "4", ["Index"] = i.ToString(), ["Tmp"] = UserTests.Tmp(100 * id.Length + i)
                });
            }
        }

        /// <summary>
        /// Every test user is built the same way apart from the id.
        /// </summary>
        private static ZKUser User(string id)
        {
            return new ZKUser(id, "Ann", true, true, new ZKPrivilege(0), null, VerificationTypes.Fingerprint, "");
        }

        [Theory]
        [InlineData("IF800-0001", true, 3)]
        [InlineData("US10C-0001", false, 1)]
        public void EnrollFingerprintStoresTheCapture(string serial, bool tft, int flag)
        {
            var terminal = Terminals.Create(serial, tft);
            // Slot 2 starts with a known template so that the test can tell whether the enrollment
            // overwrote it.
            UserTests.Put(terminal, "7").Fingers[2] = UserTests.Tmp(2);
            var device = Terminals.Connect(terminal);
            var user = User("7");

            device.EnrollFingerprint(user, 3, true, CancellationToken.None);

            // Fingers is a get-only array, so stored is the terminal's live array and sees the
            // delete below without being read again.
            var stored = terminal.Users["7"].Fingers;
            Assert.NotEqual(UserTests.Tmp(2), stored[2]);
            Assert.Equal((2, stored[2], flag), (user.Fingerprints.Single().Index, user.Fingerprints.Single().Template, terminal.Users["7"].FingerFlags[2]));
            device.DeleteFingerprint(user, 3);
            Assert.Null(stored[2]);
        }

        [Fact]
        public void EnrollFaceAndPalm()
        {
            var terminal = Terminals.Create();
            UserTests.Put(terminal, "7");
            var device = Terminals.Connect(terminal);
            var user = User("7");

            device.EnrollFace(user, CancellationToken.None);
            device.EnrollPalm(user, CancellationToken.None);

            Assert.NotNull(terminal.Users["7"].Face);
            // The comparison covers the whole table, so it relies on the table holding only the
            // six rows this palm enrollment wrote.
            Assert.Equal(terminal.Tables["Pers_Biotemplate"].Select(r => r["Tmp"]), user.Palm);
            Assert.Equal(6, user.Palm.Length);
        }

        [Fact]
        public void EnrollmentRefusesFailsAndCancels()
        {
            var terminal = Terminals.Create();
            UserTests.Put(terminal, "7").Fingers[0] = UserTests.Tmp(0);
            var device = Terminals.Connect(terminal);
            var user = User("7");

            // Assert.Throws<Exception> passes only when exactly System.Exception is thrown, so a
            // subclass such as DeviceException would fail these four checks.
            Assert.Throws<Exception>(() => device.EnrollFingerprint(user, 0, false, CancellationToken.None));
            Assert.Throws<Exception>(() => device.EnrollFingerprint(user, 11, false, CancellationToken.None));
            Assert.Throws<Exception>(() => device.DeleteFingerprint(user, 11));
            Assert.Throws<Exception>(() => device.DeleteFingerprint(user, 2));
            // User 8 is not on the terminal, and for an unknown user the stub's Capture reports 1.
            Assert.Equal((int)ZKErrorCode.EnrollError, Assert.Throws<DeviceException>(() => device.EnrollFace(User("8"), CancellationToken.None)).Code);
            // None of the refused calls may have touched the template placed in slot 0.
            Assert.Equal(UserTests.Tmp(0), terminal.Users["7"].Fingers[0]);

            // With nobody presenting, the palm enrollment can only end through the 200 ms token.
            // ThrowsAny also accepts subclasses such as TaskCanceledException.
            terminal.SomeonePresents = false;
            using var cts = new CancellationTokenSource(200);
            Assert.ThrowsAny<OperationCanceledException>(() => device.EnrollPalm(user, cts.Token));
        }

        [Fact]
        public void PalmTemplatesAndTablesReadTheRightRows()
        {
            var terminal = Terminals.Create();
            PutPalm(terminal, "7");
            PutPalm(terminal, "15");
            var device = Terminals.Connect(terminal);
            var user = User("15");
            // User 15's rows are the second six that PutPalm appended.
            var expected = terminal.Tables["Pers_Biotemplate"].Skip(6).Select(r => r["Tmp"]).ToArray();

            device.ReadPalmTemplate(user);
            Assert.Equal(expected, user.Palm);
            // Clearing Palm makes the next assertion prove that the bulk read followed by
            // ReadPalmTemplates filled it again.
            user.Palm = null;
            Assert.True(device.ReadAllPalmTemplates());
            Assert.True(device.ReadPalmTemplates(user));
            Assert.Equal(expected, user.Palm);

            // The filter holds tab-separated Key=Value conditions, and the stub's Matches requires
            // all of them to hold, so only the Index 5 row of user 15 comes back.
            var row = device.GetRawTableData<RawBioTemplate>("Pers_Biotemplate", "Pin=15\tIndex=5", 3500).Single();
            Assert.Equal(("15", true, false, "1", "2", 3, 4, 5, expected[5]),
                (row.UserId, row.Valid, row.Duress, row.MajorVersion, row.MinorVersion, row.Format, row.TemplateNo, row.TemplateIndex, row.Template));
        }
    }
}
