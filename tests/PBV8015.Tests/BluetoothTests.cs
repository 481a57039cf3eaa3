/*
 * Drives the Bluetooth side of the app through the Status tab and the connect popup against the
 * simulated units. The tests cover refusing to connect with Bluetooth off, and listing units with
 * address and signal bars. They also cover connecting, closing the popup, and disconnecting or
 * losing the link. Once connected, they check status texts as the unit changes, running a test,
 * resetting after a fire alarm, renaming dampers, and every record the unit sends ending up in
 * BleData. Two converters are also checked directly with worked values.
 */
using System;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using PBV8015.Models;
using PBV8015.Services;
using PBV8015.ViewModels;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Xunit;

namespace PBV8015.Tests
{
    public class BluetoothTests : AppTests
    {
        [Fact]
        public void ConnectWithBluetoothOffAlerts()
        {
            CrossBluetoothLE.Current.State = BluetoothState.Off;
            Tap(StatusTab, "Connect");
            // The alert text holds a space before the line break; no popup may open while
            // Bluetooth is off.
            Assert.Equal("Bluetooth turned off \nPlease turn on bluetooth to connect", Alerts.Single());
            Assert.Null(Popup);
        }

        [Fact]
        public void ConnectListsTheUnitsInRangeAndConnectsToTheTappedOne()
        {
            // The name is set on the unit before connecting, so the later check on Status row 2
            // shows the app reads damper names from the unit.
            Unit.DamperNames[2] = "Kitchen";
            Tap(StatusTab, "Connect");
            Assert.Equal("Select Device:", Texts(Popup)[0]);
            // Row 1 is Unit, after Hall; the address is the last twelve hex digits of its Id in
            // pairs.
            Assert.Equal(new[] { "PBV8015 Office", "0A:1B:2C:3D:4E:5F" }, Row(Popup, 1));
            var bars = Shown(List(Popup).TemplatedItems[1]).OfType<BoxView>().Select(b => b.BackgroundColor.Equals(Color.LightGray));
            // Unit reports -62 dBm: (-62 + 100) / 10 = 3, so bars 1 to 3 are lit and bars 4 and 5
            // stay light gray.
            Assert.Equal(new[] { false, false, false, true, true }, bars);

            TapRow(Popup, 1);
            Assert.Null(Popup);
            Assert.NotNull(ButtonOn(StatusTab, "Disconnect"));
            Assert.Equal("Kitchen", Row(StatusTab, 2)[0]);
        }

        [Fact]
        public void CloseAndBackCloseThePopupAndConnectOpensItAgain()
        {
            Tap(StatusTab, "Connect");
            Tap(Popup, "Close");
            Assert.Null(Popup);
            Tap(StatusTab, "Connect");
            // True means a popup took the back press; the connect popup doesn't handle it, so it
            // is popped.
            Assert.True(Rg.Plugins.Popup.Popup.SendBackPressed());
            Assert.Null(Popup);
            Tap(StatusTab, "Connect");
            Assert.NotNull(Popup);
            // Closing the popup either way must not connect to any unit.
            Assert.False(BLEService.IsConnected());
        }

        [Fact]
        public void DisconnectOrALostConnectionClearsTheData()
        {
            Connect();
            Tap(StatusTab, "Disconnect");
            Assert.NotNull(ButtonOn(StatusTab, "Connect"));
            Assert.Equal("--/--/---- --:--:--", Texts(StatusTab)[1]);
            // After a disconnect every damper state and ControlState are 0xff, and the log is
            // emptied.
            Assert.All(BLEService.GetData().Dampers, d => Assert.Equal(0xff, d.State));
            Assert.Equal(0xff, BLEService.GetData().ControlState);
            Assert.Empty(BLEService.GetData().LogEvents);

            Connect();
            // DropConnection marks the unit unconnected and raises DeviceConnectionLost; the app
            // must return to Connect and clear the log without a Disconnect tap.
            CrossBluetoothLE.Current.Adapter.DropConnection(Unit);
            Assert.NotNull(ButtonOn(StatusTab, "Connect"));
            Assert.Empty(BLEService.GetData().LogEvents);
        }

        [Fact]
        public void StatusShowsWhatTheUnitReportsAlsoWhenItChanges()
        {
            Unit.LastTest = new DateTime(2026, 3, 4, 5, 6, 7);
            Unit.NextTest = new DateTime(2026, 4, 4, 5, 6, 7);
            Unit.DamperStates[1] = 4;
            Unit.SmokeSensorState = 1;
            Connect();
            var texts = Texts(StatusTab);
            // The second and fourth shown labels hold the last and next test times as dd/MM/yyyy
            // HH:mm:ss.
            Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7).ToString("dd/MM/yyyy HH:mm:ss"), texts[1]);
            Assert.Equal(new DateTime(2026, 4, 4, 5, 6, 7).ToString("dd/MM/yyyy HH:mm:ss"), texts[3]);
            Assert.Equal(new[] { "Damper 1", "Active" }, Row(StatusTab, 0));
            // Damper state 4 shows as "#Failure"; damper 1 still has its default state, shown as
            // "Active".
            Assert.Equal(new[] { "Damper 2", "#Failure" }, Row(StatusTab, 1));
            Assert.Contains("Dampers activated - Actuator voltage on", texts);
            Assert.Contains("Loop Fault", texts);

            Unit.DamperStates[1] = 0;
            Unit.SmokeSensorState = 2;
            // StatesChanged pushes the new damper and smoke sensor states, so the rows update
            // without reconnecting.
            Unit.StatesChanged();
            Assert.Equal(new[] { "Damper 2", "Active" }, Row(StatusTab, 1));
            Assert.Contains("Service", Texts(StatusTab));

            Unit.ControlState = 1;
            // ControlState is changed without StatesChanged, so the new text only appears once the
            // app's timers have run a second, which means the app is expected to poll the control
            // state.
            Device.RunTimers(TimeSpan.FromSeconds(1));
            Assert.Contains("Waiting for dampers to reach active/normal position", Texts(StatusTab));
        }

        [Fact]
        public void StartTestRunsTheUnitsTestOnceConnected()
        {
            Tap(StatusTab, "Start Test");
            // Unconnected, Start Test only alerts; the unit is untouched.
            Assert.Equal("Please connect to a device", Alerts.Single());

            Unit.DamperStates[0] = 2;
            Connect();
            Assert.Equal(new[] { "Damper 1", "Deactivated" }, Row(StatusTab, 0));
            Tap(StatusTab, "Start Test");
            // Starting a test sets the unit's LastTest to now, which the screen must show at once,
            // along with damper 1 back to "Active" from "Deactivated".
            Assert.True(Unit.LastTest > DateTime.Now.AddMinutes(-1));
            Assert.Equal(Unit.LastTest.ToString("dd/MM/yyyy HH:mm:ss"), Texts(StatusTab)[1]);
            Assert.Equal(new[] { "Damper 1", "Active" }, Row(StatusTab, 0));
            // The log must end with the start and completion events the test produces.
            Assert.Equal(new[] { "Test started", "Test completed" }, BLEService.GetData().LogEvents.TakeLast(2).Select(e => e.EventName));
        }

        [Fact]
        public void ResetShowsOnlyInFireAlarmAndResetsTheUnit()
        {
            Connect();
            Assert.Null(ButtonOn(StatusTab, "Reset"));
            Unit.FireAlarm();
            Assert.Contains("Fire alarm - Actuator voltage off", Texts(StatusTab));
            Assert.Equal(new[] { "Damper 1", "Deactivated" }, Row(StatusTab, 0));

            Tap(StatusTab, "Reset");
            // Reset sets ControlState to 2, which hides the Reset button again.
            Assert.Equal(2, Unit.ControlState);
            Assert.Null(ButtonOn(StatusTab, "Reset"));
            Assert.Equal(new[] { "Damper 1", "Active" }, Row(StatusTab, 0));
        }

        [Fact]
        public void TappingADamperRenamesItOnTheUnit()
        {
            Connect();
            TapRow(StatusTab, 3);
            var prompt = Pending<PromptConfig>();
            Assert.Equal(("Damper name:", "Damper 4"), (prompt.Title, prompt.Text));
            // A cancelled prompt leaves the name on the unit as it was, whatever text was typed.
            prompt.OnAction(new PromptResult(false, "Ignored"));
            Assert.Equal("Damper 4", Unit.DamperNames[3]);

            TapRow(StatusTab, 3);
            Pending<PromptConfig>().OnAction(new PromptResult(true, "Server room"));
            Assert.Equal("Server room", Unit.DamperNames[3]);
            Assert.Equal("Server room", Row(StatusTab, 3)[0]);
        }

        [Fact]
        public void EachRecordTheUnitSendsLandsInBleData()
        {
            Unit.FirmwareMajor = 3;
            Unit.FirmwareMinor = 4;
            Unit.FirmwarePatch = 300;
            Unit.DamperNames[7] = "Roof";
            Unit.DamperStates[7] = 3;
            Unit.ControlState = 5;
            Unit.SmokeSensorState = 2;
            Unit.SupplyVoltage = 2345;
            Unit.Current = 321;
            Unit.OpenLoopResistance = 70000;
            Unit.ClosedLoopResistance = 12;
            Unit.Clock = new DateTime(2031, 12, 30, 23, 58, 0);
            Unit.LastTest = new DateTime(2030, 1, 2, 3, 4, 5);
            Unit.NextTest = new DateTime(2030, 1, 9, 3, 4, 5);
            Connect();
            var data = BLEService.GetData();
            // Minor is padded to two digits: 3, 4 and 300 read "3.04.300".
            Assert.Equal("3.04.300", data.SystemInfo[0].TextValue);
            Assert.Equal(("Roof", 3), (data.Dampers[7].Name, data.Dampers[7].State));
            Assert.Equal((5, 2), (data.ControlState, data.SmokeSensorState));
            // SupplyVoltage is in hundredths of a volt: 2345 reads "23.45 volt"; current and
            // resistances are shown as sent.
            Assert.Equal(new[] { "23.45 volt", "321 mA", "70000 ohm", "12 ohm" }, data.InputOutputStatus.Select(i => i.TextValue));
            // Only minutes are compared, since the unit's clock may move on while connecting.
            Assert.StartsWith(new DateTime(2031, 12, 30, 23, 58, 0).ToString("dd/MM/yyyy HH:mm"), data.SettingsList[9].TextValue);
            Assert.Equal((Unit.LastTest, Unit.NextTest), (data.LastTest, data.NextTest));
        }

        [Fact]
        public void SignalBarsAndAddressFollowRssiAndId()
        {
            var bars = new BoxViewColorConverter();
            Func<int, int> lit = rssi => Enumerable.Range(1, 5).Count(n => !bars.Convert(rssi, typeof(Color), n.ToString(), CultureInfo.InvariantCulture).Equals(Color.LightGray));
            // Worked cases: -120 gives -2, raised to 0; -91 gives 9 / 10 = 0; -89 gives 1; -55
            // gives 4; -50 gives 5; -20 gives 8, capped at 5.
            Assert.Equal(new[] { 0, 0, 1, 4, 5, 5 }, new[] { -120, -91, -89, -55, -50, -20 }.Select(lit));
            // "N" formats the Guid as 32 hex digits; from digit 20 on, the last twelve are grouped
            // in pairs.
            Assert.Equal("C8:DF:84:A1:B2:C3", new IdConverter().Convert(new Guid("00000000-0000-0000-0000-c8df84a1b2c3"), typeof(string), "0", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void AUnitSeenTwiceInAScanIsOneUpdatedRow()
        {
            Tap(StatusTab, "Connect");
            Unit.Rssi = -45;
            Unit.Name = "PBV8015 Office 2";
            CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync();
            // Rescanning raises DeviceDiscovered for Unit again; the popup must update its row in
            // place rather than add a third one.
            Assert.Equal(2, List(Popup).TemplatedItems.Count);
            Assert.Equal(new[] { "PBV8015 Office 2", "0A:1B:2C:3D:4E:5F" }, Row(Popup, 1));
            // -45 dBm gives (-45 + 100) / 10 = 5, so all five bars are lit.
            Assert.Equal(5, Shown(List(Popup).TemplatedItems[1]).OfType<BoxView>().Count(b => !b.BackgroundColor.Equals(Color.LightGray)));
        }
    }
}
