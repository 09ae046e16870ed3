/*
 * Card formats, short messages, and files and firmware sent to and read from
 * the terminal, with card format validity and the message tags. GetAllSms downloads a data file.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using Galderex.Devices.ZK.CardFormat;
using Xunit;
using zkemkeeper;

namespace Galderex.Devices.ZK.Tests
{
    /// <summary>
    /// xUnit runs test classes that share a collection name one after another instead of in
    /// parallel, so these tests never overlap with RawDataTests, which uses the same "DataFiles"
    /// name.
    /// </summary>
    [Collection("DataFiles")]
    public class ContentTests
    {
        /// <summary>
        /// Each call builds a new object, so a test can change one field of its copy without
        /// affecting other tests. The Format string has one character per bit: 1 + 8 + 16 + 1 = 26,
        /// which matches Bits.
        /// </summary>
        private static ZKCardFormat Wiegand26()
        {
            return new ZKCardFormat
            {
                ID = 4, Bits = 26, Name = "Wiegand26", Format = "pFFFFFFFFCCCCCCCCCCCCCCCCp", FirstEven = "0", SecondEven = "12",
                FirstOdd = "13", SecondOdd = "25", Type = (int)ZKCardFormatType.External, Status = 1
            };
        }

        [Fact]
        public void CardFormatIsStoredAndReadBackFieldByField()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // AddCardFormat must write exactly one row to the HID_FORMAT table. The table stores
            // every column as a string, and ZKCardFormatType.External is stored as "3".
            device.AddCardFormat(Wiegand26());

            var row = Assert.Single(terminal.Tables["HID_FORMAT"]);
            Assert.Equal(("26", "pFFFFFFFFCCCCCCCCCCCCCCCCp", "3"), (row["Bits"], row["Format"], row["Type"]));
            var read = Assert.Single(device.GetAllCardFormats());
            // Comparing row.Values in order against the read-back fields checks the column order
            // as well as the values: ID, Bits, Name, Format, the four parity fields, Type, then
            // Status.
            Assert.Equal(row.Values, new[] { read.ID.ToString(), read.Bits.ToString(), read.Name, read.Format, read.FirstEven,
                read.SecondEven, read.FirstOdd, read.SecondOdd, read.Type.ToString(), read.Status.ToString() });
        }

        [Fact]
        public void InvalidCardFormatsAreRefused()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            // Each copy differs from the valid format in exactly one field. The fields are an
            // empty Name, a four-character Format for a 26-bit card, and a Type of 0.
            var noName = Wiegand26();
            noName.Name = "";
            var shortFormat = Wiegand26();
            shortFormat.Format = "pFFp";
            var unknownType = Wiegand26();
            unknownType.Type = 0;

            foreach (var format in new[] { noName, shortFormat, unknownType })
                Assert.Throws<ValidationException>(() => device.AddCardFormat(format));
            // No HID_FORMAT table exists after the three refusals. This shows that validation runs
            // before anything is written to the terminal.
            Assert.False(terminal.Tables.ContainsKey("HID_FORMAT"));
        }

        [Fact]
        public void MessagesAreAddedListedAndCleared()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            var start = new DateTime(2026, 4, 30, 7, 45, 10);

            // The arguments are the message ID, text, type, start time and length in minutes. The
            // second message is private and starts one day after the first.
            device.AddSms(new ZKDeviceMessage(3, "Fire drill at noon", MessageType.Public, start, 90));
            device.AddSms(new ZKDeviceMessage(9, "See HR", MessageType.Private, start.AddDays(1), 30));

            // The terminal's stored messages, in dictionary order, must match GetAllSms element by
            // element. Tag is compared with (int)Type, so each enum value equals the tag the
            // terminal stores.
            Assert.Equal(terminal.Messages.Values.Select(m => (m.Id, m.Content, m.Tag, m.Start, m.ValidMinutes)),
                device.GetAllSms().Select(m => (m.Id, m.Message, (int)m.Type, m.StartTime, m.LengthInMinutes)));
            device.ClearAllSms();
            Assert.Empty(terminal.Messages);
            // After ClearAllSms, reading messages returns an empty sequence, not null and not an
            // exception.
            Assert.Empty(device.GetAllSms());
        }

        [Fact]
        public void MessageTagsGiveTheirTypeAndAnUnknownTagThrows()
        {
            var terminal = Terminals.Create();
            var start = new DateTime(2026, 1, 31, 23, 59, 59);
            // The messages are written directly into the terminal before connecting. Tag 0xFF must
            // read back as Public and tag 0xFE as Private.
            terminal.Messages[1] = new SimulatedTerminal.Message { Id = 1, Tag = 0xFF, Start = start, Content = "all" };
            terminal.Messages[2] = new SimulatedTerminal.Message { Id = 2, Tag = 0xFE, Start = start, Content = "one" };
            var device = Terminals.Connect(terminal);

            Assert.Equal(new[] { MessageType.Public, MessageType.Private }, device.GetAllSms().Select(m => m.Type));
            // GetAllSms reads the terminal again on every call. A single message with an
            // unrecognised tag makes the whole call throw DeviceException instead of being
            // skipped.
            terminal.Messages[3] = new SimulatedTerminal.Message { Id = 3, Tag = 1, Start = start, Content = "bad" };
            Assert.Throws<DeviceException>(() => device.GetAllSms());
        }

        [Fact]
        public void FilesRoundTripAndFirmwareIsUpdatedOrUploaded()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            // The GUID in "N" format gives a new 32-hex-digit folder name on every run, so
            // leftovers from one run cannot collide with another. The finally block removes the
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string local = Path.Combine(folder, "logo.jpg");
            // The bytes include 0 and 250. The byte-for-byte comparison therefore also covers a
            // zero byte and a value above 127.
            byte[] data = { 1, 2, 3, 250, 0, 7 };
            File.WriteAllBytes(local, data);
            try
            {
                // UploadFile stores the file on the terminal under its bare name, logo.jpg, not
                // under the local path.
                device.UploadFile(local);
                Assert.Equal(data, terminal.Files["logo.jpg"]);
                // The trailing separator matters because the read-back path is built by plain
                // string concatenation, back + "logo.jpg".
                string back = Path.Combine(folder, "back") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(back);
                device.DownloadFile("logo.jpg", back);
                Assert.Equal(data, File.ReadAllBytes(back + "logo.jpg"));
                Assert.Throws<DeviceException>(() => device.DownloadFile("missing.jpg", back));

                // UpdateFirmware only flags that a reboot is needed and does not restart the
                // terminal. UploadFirmware, by contrast, writes the image and restarts the
                // terminal once.
                device.UpdateFirmware(local);
                Assert.True(device.IsRebootRequired);
                Assert.Equal(0, terminal.Restarts);
                // Clearing FirmwareFile first proves that the next assertion sees bytes written by
                // UploadFirmware, not bytes left over from an earlier step.
                terminal.FirmwareFile = null;
                device.UploadFirmware(local);
                Assert.Equal(data, terminal.FirmwareFile);
                Assert.Equal(1, terminal.Restarts);
            }
            finally
            {
                // The recursive delete also removes the "back" subfolder and its file. It runs
                // even when an assertion above has failed.
                Directory.Delete(folder, true);
            }
        }
    }
}
