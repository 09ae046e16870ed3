/*
 * The user and fingerprint data files parsed into records, and the raw table reads.
 */
using System;
using System.Linq;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    [Collection("DataFiles")]
    public class RawDataTests
    {
        [Fact]
        public void RawUsersAndFingerprintsParseTheDataFiles()
        {
            var terminal = Terminals.Create();
            // The users come back in insertion order with InternalId 1 and 2. Privilege 14 reads
            // as Admin, and the card "0" of the second user reads as null.
            UserTests.Put(terminal, "A7", 14, "10000").Fingers[9] = UserTests.Tmp(9);
            var other = UserTests.Put(terminal, "8", 0, "0");
            other.Fingers[0] = UserTests.Tmp(0);
            var device = Terminals.Connect(terminal);

            var users = device.GetRawUsers();
            Assert.Equal(2, users.Count);
            Assert.Equal((1, "A7", "NA7", "PA7", ZKPrivilegeType.Admin, 10000L), (users[0].InternalId, users[0].ID, users[0].Name, users[0].Password, users[0].Privilege.PrivilegeType, users[0].CardNumber));
            Assert.Equal((2, "8"), (users[1].InternalId, users[1].ID));
            Assert.Null(users[1].CardNumber);

            var templates = device.GeRawFingerprintsV10();
            // Each template is tied to its user by InternalId, not by the user ID text, and keeps
            // its finger index.
            Assert.Equal(new[] { (1, 9, UserTests.Tmp(9)), (2, 0, UserTests.Tmp(0)) }, templates.Select(t => (t.InternalId, t.Index, t.Template)));
            // These two calls have no assertions, so they only need to complete without throwing.
            device.DownloadFile("*FPV10", "ignored");
            device.GetRawFaces();
        }
    }
}
