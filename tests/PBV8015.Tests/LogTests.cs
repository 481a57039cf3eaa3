/*
 * Checks how the unit's event log reaches the Log tab. Entries are read on connect, named from
 * their event id with a detail such as a damper name, and sorted by sequence number. A
 * test-completed entry gathers the damper timing entries stamped with the same time, and tapping
 * it opens a popup with their times. A new entry asks the unit only for what isn't held yet. The
 * constructor gives Unit six entries, two damper names and the Log tab before each test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PBV8015.Extensions;
using PBV8015.Models;
using PBV8015.Services;
using Plugin.BLE;
using Xamarin.Forms;
using Xunit;

namespace PBV8015.Tests
{
    public class LogTests : AppTests
    {
        static readonly DateTime Tested = new DateTime(2026, 5, 6, 7, 8, 9);

        public LogTests()
        {
            // Entries 8 and 9 share entry 7's time stamp, so they become its damper times rather
            // than rows of their own.
            Unit.Log = new List<LogEntry>
            {
                new LogEntry { Sequence = 5, Time = Tested.AddDays(-1), EventId = 0x00 },
                new LogEntry { Sequence = 6, Time = Tested.AddHours(-1), EventId = 0x0A, Parameter1 = 2 },
                new LogEntry { Sequence = 7, Time = Tested, EventId = 0x10 },
                new LogEntry { Sequence = 8, Time = Tested, EventId = 0xC0, Parameter1 = 153, Parameter2 = 120 },
                new LogEntry { Sequence = 9, Time = Tested, EventId = 0xC2, Parameter1 = 300, Parameter2 = 5 },
                new LogEntry { Sequence = 10, Time = Tested.AddMinutes(1), EventId = 0x18, Parameter1 = 1 }
            };
            Unit.DamperNames[1] = "Boiler";
            Unit.DamperNames[2] = "Attic";
            Menu.CurrentPage = LogTab;
        }

        /// <summary>
        /// Each row's shown label texts joined with " | ", so one string holds time, name and
        /// detail.
        /// </summary>
        static List<string> Rows(Page page) => List(page).TemplatedItems.Select(c => string.Join(" | ", Texts(c))).ToList();

        [Fact]
        public void TheLogTabListsTheUnitsEventsAndTheTestTimes()
        {
            Connect();
            // Four rows from six entries: 8 and 9 are folded into "Test completed"; the detail for
            // 0x0A and 0x18 is the name of the damper with index Parameter1.
            Assert.Equal(new[]
            {
                Tested.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + " | Reset",
                Tested.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") + " | Thermo fuse detected | Attic",
                Tested.ToString("yyyy-MM-dd HH:mm:ss") + " | Test completed",
                Tested.AddMinutes(1).ToString("yyyy-MM-dd HH:mm:ss") + " | Damper test fault | Boiler"
            }, Rows(LogTab));

            // Only a test-completed row opens a popup; the Reset row opens nothing.
            TapRow(LogTab, 0);
            Assert.Null(Popup);
            TapRow(LogTab, 2);
            Assert.Equal("Test Completed - Test Times", Texts(Popup)[0]);
            // Times are in tenths of a second: entry 8, damper 1 unnamed on the unit, gives 120 →
            // 12 s and 153 → 15.3 s; entry 9 gives 5 → 0.5 s and 300 → 30 s for Attic.
            Assert.Equal(new[] { "Deactivate | Activate", "Damper 1 | 12 s | 15.3 s", "Attic | 0.5 s | 30 s" }, Rows(Popup));
            Tap(Popup, "Close");
            Assert.Null(Popup);
            TapRow(LogTab, 2);
            Assert.NotNull(Popup);
            Tap(Popup, "Close");

            TapRow(StatusTab, 0);
            Pending<Acr.UserDialogs.PromptConfig>().OnAction(new Acr.UserDialogs.PromptResult(true, "Lobby"));
            // Renaming a damper adds a new entry, which the log shows at the end.
            Assert.EndsWith("Damper name update", Rows(LogTab).Last());

            Tap(StatusTab, "Disconnect");
            Assert.Empty(List(LogTab).TemplatedItems);
            Connect();
            // The disconnect empties the list, and reconnecting reads back the earlier four rows
            // plus the rename entry.
            Assert.Equal(5, List(LogTab).TemplatedItems.Count);
        }

        [Fact]
        public void EachEventIdHasItsNameAndDetail()
        {
            var expected = new Dictionary<byte, string>
            {
                [0x01] = "Smoke sensor state | Idle", [0x04] = "Smoke sensor state | Loop fault", [0x07] = "ABA signal | Reset",
                [0x0A] = "Thermo fuse detected | Damper 5", [0x0D] = "Alarm reset | From smartphone application",
                [0x0E] = "Test started | From manual test button", [0x13] = "Clock updated", [0x18] = "Damper test fault | Damper 5",
                [0x19] = "Automatic test | Succeded"
            };
            // Sequences start at 1, and each entry has Parameter1 4, so damper details read
            // "Damper 5".
            Unit.Log = expected.Keys.Select((id, i) => new LogEntry { Sequence = i + 1, Time = Tested, EventId = id, Parameter1 = 4 }).ToList();
            Connect();
            Assert.Equal(expected.Values.Select(v => Tested.ToString("yyyy-MM-dd HH:mm:ss") + " | " + v), Rows(LogTab));
        }

        [Fact]
        public void DamperTimesJoinTheTestCompletedEntryWithTheSameTimeStamp()
        {
            Unit.Log = new List<LogEntry>
            {
                new LogEntry { Sequence = 1, Time = Tested, EventId = 0x10 },
                new LogEntry { Sequence = 2, Time = Tested.AddSeconds(1), EventId = 0x10 },
                new LogEntry { Sequence = 3, Time = Tested, EventId = 0xC3, Parameter1 = 100, Parameter2 = 200 },
                new LogEntry { Sequence = 4, Time = Tested.AddSeconds(1), EventId = 0xC7 }
            };
            Connect();
            var log = BLEService.GetData().LogEvents;
            Assert.Equal(2, log.Count);
            // Ids 0xC3 and 0xC7 name dampers 4 and 8; Parameter2 comes back as two little-endian
            // bytes, 200 here.
            Assert.Equal(("Damper 4", 100, 200), log[0].DamperDetails.Select(d => (d.EventName, (int)d.Parameter1[0], d.Parameter2[0] | d.Parameter2[1] << 8)).Single());
            // The 0xC7 entry joins the second test-completed entry, whose time stamp is one second
            // later, not the first.
            Assert.Equal("Damper 8", log[1].DamperDetails.Single().EventName);
        }

        [Fact]
        public void AnEntryThatArrivesLateIsSortedIntoSequenceOrder()
        {
            var late = Unit.Log[0];
            // Entry 5 is held back at connect, then returned to the unit's log, so it is first
            // seen only while the new entry 11 is fetched.
            Unit.Log.Remove(late);
            Connect();
            Unit.Log.Insert(0, late);
            Unit.AddLog(0x13);
            // The late entry must end up first, ordered by sequence number rather than arrival.
            Assert.Equal(new[] { 5, 6, 7, 10, 11 }, BLEService.GetData().LogEvents.Select(e => e.SequenceNumber));
            Assert.StartsWith(Tested.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss") + " | Reset", Rows(LogTab)[0]);
        }

        [Fact]
        public async Task SortingEqualItemsOutOfOrderEnds()
        {
            var items = new ObservableCollection<int> { 1, 1, 0 };
            // Equal items out of order once led Sort to loop forever; five seconds bounds the
            // wait.
            var sort = Task.Run(() => items.Sort());
            Assert.Same(sort, await Task.WhenAny(sort, Task.Delay(TimeSpan.FromSeconds(5))));
            Assert.Equal(new[] { 0, 1, 1 }, items);
        }

        [Fact]
        public void ALogStatusAsksOnlyForTheEntriesNotYetHeld()
        {
            var asked = new List<int>();
            Unit.ValueUpdated += (s, e) =>
            {
                if (e.Characteristic.Value[0] == 0x0A)
                {
                    // A value starting with 0x0A is taken as a request for one entry, with its
                    // sequence number in the next four bytes.
                    asked.Add(BitConverter.ToInt32(e.Characteristic.Value, 1));
                }
            };
            Connect();
            // Connecting asks for each of the six entries exactly once.
            Assert.Equal(new[] { 5, 6, 7, 8, 9, 10 }, asked);
            // Timers run three seconds first; afterwards the list must grow by exactly one
            // request, so no timer tick re-asks for entries already held.
            Device.RunTimers(TimeSpan.FromSeconds(3));
            Unit.AddLog(0x13);
            Assert.Equal(new[] { 5, 6, 7, 8, 9, 10, 11 }, asked);
            // Entry 7 still holds its two damper times after the new entry is fetched and the log
            // is re-sorted.
            Assert.Equal(2, BLEService.GetData().LogEvents[2].DamperDetails.Count);
        }
    }
}
