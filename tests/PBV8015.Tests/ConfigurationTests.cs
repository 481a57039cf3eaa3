/*
 * Exercises the Configuration tab against a connected unit, checking that each setting the user
 * changes is written to the unit and shown back in its row. Switches toggle test enable and
 * interval alignment. Intervals and times are typed on a number-pad popup, whose keys carry their
 * digit, or "True" or "False" for OK and cancel, as CommandParameter. Dates and times go through a
 * date prompt followed by a time prompt. Further rows open sub-pages (serial port, I/O status, AHU
 * delay, About). While unconnected, only About opens; every other row alerts.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using PBV8015.Services;
using PBV8015.Views;
using Xamarin.Forms;
using Xunit;

namespace PBV8015.Tests
{
    public class ConfigurationTests : AppTests
    {
        public ConfigurationTests()
        {
            // The base constructor has just selected the Status tab; these tests start on
            // Configuration.
            Menu.CurrentPage = ConfigurationTab;
        }

        /// <summary>
        /// The page on top of the navigation stack; the tabbed menu itself when nothing is pushed.
        /// </summary>
        static Page Opened => Navigation.CurrentPage;

        static void Press(params string[] keys)
        {
            foreach (var key in keys)
            {
                // Single requires exactly one shown key with this parameter, so a missing or
                // duplicated key fails the test.
                Shown(Popup).OfType<Button>().Single(b => (string)b.CommandParameter == key).SendClicked();
            }
        }

        static Switch SwitchIn(int row) => Shown(List(ConfigurationTab).TemplatedItems[row]).OfType<Switch>().Single();

        /// <summary>
        /// The tappable fields on the number pad, in order: days, hours, minutes for the interval.
        /// </summary>
        static Label[] Fields => Shown(Popup).OfType<Label>().Where(l => l.GestureRecognizers.Any()).ToArray();

        /// <summary>
        /// The date prompt is answered first, and the time prompt is read only afterwards, since it
        /// is pending only once the date is accepted; timeOk false cancels the time step.
        /// </summary>
        static void Answer(DateTime date, TimeSpan time, bool timeOk = true)
        {
            Pending<DatePromptConfig>().OnAction(new DatePromptResult(true, date));
            Pending<TimePromptConfig>().OnAction(new TimePromptResult(timeOk, time));
        }

        [Fact]
        public void TestEnabledAndAlignIntervalsSwitchesReachTheUnit()
        {
            Unit.TestEnabled = false;
            Connect();
            SwitchIn(0).IsToggled = true;
            SwitchIn(3).IsToggled = true;
            Assert.True(Unit.TestEnabled);
            Assert.True(Unit.AlignIntervals);
            // Switch changes are written to the unit at once, with no save step, and the row text
            // follows.
            Assert.Equal(new[] { "Align Intervals", "Enabled" }, Row(ConfigurationTab, 3));

            SwitchIn(0).IsToggled = false;
            Assert.False(Unit.TestEnabled);
            Assert.Equal("Disabled", Row(ConfigurationTab, 0)[1]);
        }

        [Fact]
        public void TestIntervalIsTypedOnTheNumberPadAndSavedOnTheUnit()
        {
            // 2 days, 3 hours, 4 minutes in minutes: 2880 + 180 + 4 = 3064, shown as "02", "03",
            // "04".
            Unit.TestInterval = 2 * 1440 + 3 * 60 + 4;
            Connect();
            TapRow(ConfigurationTab, 1);
            Assert.Equal(new[] { "02", "03", "04" }, Fields.Select(l => l.Text));
            // Keys 1 and 2 fill the days field, and the 0 is expected to land in hours as "00";
            // the minutes field is then tapped to type 45 there.
            Press("1", "2", "0");
            Fields[2].GestureRecognizers[0].SendTapped(Fields[2]);
            Press("4", "5");
            Assert.Equal(new[] { "12", "00", "45" }, Fields.Select(l => l.Text));
            Press("True");
            Assert.Null(Popup);
            // Only "True" saves: 12 days and 45 minutes is 17280 + 45 = 17325 minutes.
            Assert.Equal(12 * 1440 + 45, Unit.TestInterval);
            Assert.Equal("12 Days 0 Hours 45 Minutes", Row(ConfigurationTab, 1)[1]);

            TapRow(ConfigurationTab, 1);
            Assert.Equal(new[] { "12", "00", "45" }, Fields.Select(l => l.Text));
            // "False" closes the pad without sending, so the unit keeps 17325.
            Press("9", "False");
            Assert.Null(Popup);
            Assert.Equal(12 * 1440 + 45, Unit.TestInterval);
        }

        [Fact]
        public void StartTimeIsPromptedAndSentToTheUnit()
        {
            Unit.TestStart = DateTime.Today.AddDays(3).AddHours(7);
            Connect();
            TapRow(ConfigurationTab, 2);
            Answer(new DateTime(2031, 1, 2), new TimeSpan(3, 4, 0), false);
            // The date alone is never sent: cancelling the time leaves TestStart as it was.
            Assert.Equal(DateTime.Today.AddDays(3).AddHours(7), Unit.TestStart);
            TapRow(ConfigurationTab, 2);
            var date = Pending<DatePromptConfig>();
            // The date prompt can't go before today and starts on the current start date; the time
            // prompt then starts on its time of day.
            Assert.Equal((DateTime.Today, DateTime.Today.AddDays(3)), (date.MinimumDate.Value, date.SelectedDate.Value));
            date.OnAction(new DatePromptResult(true, new DateTime(2030, 6, 7)));
            Assert.Equal(TimeSpan.FromHours(7), Pending<TimePromptConfig>().SelectedTime);
            Pending<TimePromptConfig>().OnAction(new TimePromptResult(true, new TimeSpan(8, 9, 0)));
            Assert.Equal(new DateTime(2030, 6, 7, 8, 9, 0), Unit.TestStart);
            Assert.Equal(new DateTime(2030, 6, 7, 8, 9, 0).ToString("dd/MM/yyyy HH:mm"), Row(ConfigurationTab, 2)[1]);
        }

        [Fact]
        public void MaxActivationAndDeactivationTimesAreSentToTheUnit()
        {
            Connect();
            TapRow(ConfigurationTab, 4);
            Assert.Equal("060", Texts(Popup)[0]);
            // After six keys in a three-digit field the expected value is 45, from the trailing 0,
            // 4, 5, not 999.
            Press("9", "9", "9", "0", "4", "5", "True");
            TapRow(ConfigurationTab, 5);
            Press("1", "2", "0", "True");
            // Both times are sent as whole seconds: 45 and 120.
            Assert.Equal((45, 120), (Unit.MaxActivationTime, Unit.MaxDeactivationTime));
            Assert.Equal(new[] { "Max Deactivation Time", "120 Seconds" }, Row(ConfigurationTab, 5));
        }

        [Fact]
        public void SystemClockSetsTheUnitsClock()
        {
            Connect();
            var clock = Unit.Clock;
            TapRow(ConfigurationTab, 9);
            Answer(new DateTime(2031, 1, 2), new TimeSpan(3, 4, 0), false);
            // A cancelled time leaves the unit's clock running on from its old value, so only a
            // few seconds may pass.
            Assert.True(Math.Abs((Unit.Clock - clock).TotalSeconds) < 5);
            TapRow(ConfigurationTab, 9);
            Answer(new DateTime(2029, 2, 3), new TimeSpan(4, 5, 0));
            Assert.True(Math.Abs((Unit.Clock - new DateTime(2029, 2, 3, 4, 5, 0)).TotalSeconds) < 5);
            Assert.StartsWith(new DateTime(2029, 2, 3, 4, 5, 0).ToString("dd/MM/yyyy HH:mm"), Row(ConfigurationTab, 9)[1]);
        }

        [Fact]
        public void SerialPortConfigurationListsTheSettingsAndIsNotSupportedYet()
        {
            Connect();
            TapRow(ConfigurationTab, 6);
            Assert.IsType<SerialConfigPage>(Opened);
            Assert.Equal(new[] { "Protocol", "Address", "Device Instance", "Baud Rate", "Parity", "Data Bits", "Stop Bits" },
                List(Opened).TemplatedItems.Select(c => Texts(c)[0]));
            TapRow(Opened, 3);
            // Baud Rate, row 3, is one of the settings the page lists but can't change yet.
            Assert.Equal("Not supported in the current version", Alerts.Single());
        }

        [Fact]
        public void InputOutputStatusShowsTheUnitsReadings()
        {
            Unit.SupplyVoltage = 2398;
            Connect();
            TapRow(ConfigurationTab, 7);
            Assert.Equal("I/O Status", Opened.Title);
            Assert.Equal(new[] { "Supply Voltage", "23.98 volt" }, Row(Opened, 0));
            // The remaining I/O readings are the unit's defaults, with units appended.
            Assert.Equal(new[] { "18 mA", "4700 ohm", "120 ohm" }, Enumerable.Range(1, 3).Select(i => Row(Opened, i)[1]));
        }

        [Fact]
        public void AhuStartDelayIsSentToTheUnit()
        {
            Connect();
            TapRow(ConfigurationTab, 8);
            Assert.Equal(new[] { "AHU Start Delay", "5 Seconds" }, Row(Opened, 0));
            TapRow(Opened, 0);
            Press("0", "1", "2", "True");
            // The typed 12 seconds is stored on the unit as 120, ten times the shown value.
            Assert.Equal(120, Unit.AhuStartDelay);
            Assert.Equal("12 Seconds", Row(Opened, 0)[1]);
        }

        [Fact]
        public void AboutShowsTheFirmwareVersionAndOpensUnconnectedToo()
        {
            TapRow(ConfigurationTab, 10);
            // About is the only row that opens unconnected; the back button then pops it before
            // connecting.
            Assert.IsType<SystemInfo>(Opened);
            Navigation.SendBackButtonPressed();
            Connect();
            TapRow(ConfigurationTab, 10);
            // The expected title ends in a space, and this exact string is compared.
            Assert.Equal("About ", Opened.Title);
            Assert.Equal(new[] { "Firmware Version", "1.02.034", "Update" }, Row(Opened, 0));
            Assert.Equal(new[] { "Android Application Version", "1.01.070" }, Row(Opened, 1));
            TapRow(Opened, 0);
            Assert.Equal("This is the newest version available", Alerts.Single());
        }

        [Fact]
        public void UnconnectedTapsAskToConnect()
        {
            // Rows 0 to 9 each alert once while unconnected; row 10, About, is left out because it
            // opens anyway.
            foreach (int row in Enumerable.Range(0, 10))
            {
                TapRow(ConfigurationTab, row);
            }
            // This text differs from Start Test's "Please connect to a device"; each is compared
            // exactly.
            Assert.Equal(Enumerable.Repeat("Please connect to device", 10), Alerts);
            Assert.Null(Popup);
            Assert.Same(Menu, Opened);
        }

        [Fact]
        public void TheTestConfigurationRecordIsWrittenFromBleDataGetters()
        {
            Connect();
            var data = BLEService.GetData();
            data.SettingsList[0].Value = 0;
            data.SettingsList[1].Value = 70000;
            data.SettingsList[3].Value = 1;
            data.StartTime = new DateTime(2300, 12, 31, 22, 33, 44);
            // SetTestConfiguration builds its record from the BleData getters, not from the
            // screen, so values set straight on SettingsList and StartTime must reach the unit
            // unchanged.
            BLEService.SetTestConfiguration();
            Assert.Equal((70000, false, true, new DateTime(2300, 12, 31, 22, 33, 44)), (Unit.TestInterval, Unit.TestEnabled, Unit.AlignIntervals, Unit.TestStart));
        }
    }
}
