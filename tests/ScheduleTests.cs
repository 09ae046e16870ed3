/*
 * Bells and their schedules, work codes and access time zones, with the bell
 * delay range, the 64-bell limit and the old generation's refusal of work codes.
 */
using System;
using System.Linq;
using Galderex.Devices;
using Galderex.Devices.ZK;
using Xunit;

namespace Galderex.Devices.ZK.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Only the hour and minute of Time are compared later, so the date part does not matter.
        /// </summary>
        private static ZKBellSchedule Bell(int index, int hour)
        {
            return new ZKBellSchedule
            {
                DayOfWeeks = 62, Index = index, Enabled = true, Time = new DateTime(2000, 1, 1, hour, 30, 0),
                InternalRingToneNum = 2, Type = ZKBellType.External, InternalBellDelay = 5, ExternalBellDelay = 7
            };
        }

        [Fact]
        public void BellsSwitchAndSchedulesAreAddedEditedListedAndDeleted()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            // GetBellDelay returns 10 before any SetBellDelay call. SetBellDelay writes its value
            // to ExAlarmDelay.
            device.EnableBell();
            Assert.True(device.IsBellEnabled());
            Assert.Equal(10, device.GetBellDelay());
            device.DisableBell();
            Assert.False(device.IsBellEnabled());
            device.SetBellDelay(4);
            Assert.Equal("4", terminal.Options["ExAlarmDelay"]);

            // Index 1 is set twice, and the second call replaces the first. The terminal ends with
            // two bells, and bell 1 rings at hour 9.
            device.SetBellSchedule(Bell(1, 8));
            device.SetBellSchedule(Bell(2, 12));
            device.SetBellSchedule(Bell(1, 9));
            var bells = device.GetAllBellSchedules();

            // InternalRingToneNum is stored as WaveFileId and Type as its int value, and the list
            // must follow the terminal's key order.
            Assert.Equal(terminal.Bells.Values.Select(b => (b.Index, b.Hour, b.Minute, b.DayOfWeeks, b.WaveFileId, b.Type, b.InternalDelay, b.ExternalDelay)),
                bells.Select(b => (b.Index, b.Time.Hour, b.Time.Minute, b.DayOfWeeks, b.InternalRingToneNum, (int)b.Type, b.InternalBellDelay, b.ExternalBellDelay)));
            Assert.Equal(9, terminal.Bells[1].Hour);
            Assert.True(bells.All(b => b.Enabled));
            // The terminal is enabled again after the schedules are read.
            Assert.True(terminal.Enabled);
            // Deleting the first listed schedule, which is index 1, leaves only key 2.
            device.DeleteBellSchedule(bells[0]);
            Assert.Equal(new[] { 2 }, terminal.Bells.Keys);
        }

        [Fact]
        public void BellDelayOutsideTwoToTenAndA65thScheduleAreRefused()
        {
            var terminal = Terminals.Create();
            // The terminal is filled with 64 bells before connecting, so a 65th schedule reaches
            // the limit.
            for (int i = 1; i <= 64; i++)
                terminal.Bells[i] = new zkemkeeper.SimulatedTerminal.Bell { Index = i, Hour = 7 };
            var device = Terminals.Connect(terminal);

            device.SetBellDelay(2);
            device.SetBellDelay(10);
            // Delays 2 and 10 are accepted and 1 and 11 are refused, so the range is 2 to 10
            // inclusive. The stored value stays "10", the last accepted one.
            Assert.Throws<DeviceConnectionException>(() => device.SetBellDelay(1));
            Assert.Throws<DeviceConnectionException>(() => device.SetBellDelay(11));
            Assert.Equal("10", terminal.Options["ExAlarmDelay"]);
            // The 65th schedule is refused with DeviceException, and the bell count stays 64.
            Assert.Throws<DeviceException>(() => device.SetBellSchedule(Bell(65, 8)));
            Assert.Equal(64, terminal.Bells.Count);
        }

        [Fact]
        public void WorkCodeOptionsAndCodesRoundTrip()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);

            device.SetWorkCodeRequired(true);
            device.SetWorkCodeInputScreenTimeout(15);
            device.SetWorkCodeMustBeDefined(true);
            // The three work-code options are stored under MustChoiceWorkCode,
            // workCodeInputTimeOut and ~MCWKCD.
            Assert.Equal(("1", "15", "1"), (terminal.Options["MustChoiceWorkCode"], terminal.Options["workCodeInputTimeOut"], terminal.Options["~MCWKCD"]));
            Assert.True(device.GetWorkCodeRequired() && device.GetWorkCodeMustBeDefined());
            Assert.Equal(15, device.GetWorkCodeInputScreenTimeout());

            device.AddWorkCode(new ZKWorkCode(3, "Repairs"));
            device.AddWorkCode(new ZKWorkCode(8, "Travel"));
            Assert.Equal(terminal.WorkCodes.Select(w => (w.Key, w.Value)), device.GetAllWorkCodes().Select(w => (w.Code, w.Name)));
            // The work code is deleted by its number, leaving only code 8.
            device.DeleteWorkCode(new ZKWorkCode(3, "Repairs"));
            Assert.Equal(new[] { 8 }, terminal.WorkCodes.Keys);
            device.ClearWorkCodes();
            Assert.Empty(device.GetAllWorkCodes());
        }

        [Fact]
        public void OldGenerationRefusesWorkCodes()
        {
            // A US10C serial yields the ZKTechnologyOld generation. Reading work codes then throws
            // DeviceException even though one code is stored.
            var terminal = Terminals.Create("US10C-7002");
            terminal.WorkCodes[3] = "Repairs";
            var device = Terminals.Connect(terminal);

            Assert.Equal(ZKDeviceGeneration.ZKTechnologyOld, device.DeviceGeneration);
            Assert.Throws<DeviceException>(() => device.GetAllWorkCodes());
        }

        [Fact]
        public void TimeZoneIsStoredAsSevenDaysOfStartAndEnd()
        {
            var terminal = Terminals.Create();
            var device = Terminals.Connect(terminal);
            var schedule = new ZKTimeSchedule();
            schedule.SetDay(DayOfWeek.Monday, new TimeSpan(8, 0, 0), new TimeSpan(17, 30, 0));
            schedule.SetDay(DayOfWeek.Saturday, new TimeSpan(9, 15, 0), new TimeSpan(12, 0, 0));

            device.SetTimeZone(2, schedule);

            // Seven days of 8 digits each are stored as HHmm start then HHmm end, starting with
            // Sunday. Sunday is 00000000, Monday 08001730, Tuesday to Friday 4 × 8 zeros, and
            // Saturday 09151200, for 56 characters in total.
            Assert.Equal("00000000" + "08001730" + new string('0', 32) + "09151200", terminal.TimeZones[2]);
        }
    }
}
