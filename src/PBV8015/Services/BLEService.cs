/*
 * Keeps the app's one Bluetooth link to a damper control unit and the single BleData object it
 * fills. Scanning feeds discovered units into a list the caller passes in. Connect stops the scan,
 * subscribes to the unit's characteristic, asks once for each record in InitialRecords and then,
 * every second, for PolledRecords. Each notification is dispatched on its first byte to a BleData
 * update, and a log-status record triggers requests for the log entries still missing. The Set
 * methods build records from BleData's values and write them back. Disconnect, which also runs
 * when the connection is lost, drops the characteristic and clears the data.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PBV8015.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;

namespace PBV8015.Services
{
    public enum BLEState
    {
        DISCONNECTED,
        SCANNING,
        CONNECTING,
        CONNECTED
    }

    public static class BLEService
    {
        #region Private Fields
        /// <summary>
        /// Connect looks up the service and then the characteristic by these ids; every record, in
        /// either direction, passes through that one characteristic.
        /// </summary>
        static readonly Guid ServiceId = new Guid("5e1a7ec0-8015-4a50-9b3e-000000000001");
        static readonly Guid CharacteristicId = new Guid("5e1a7ec0-8015-4a50-9b3e-000000000002");
        /// <summary>
        /// Record ids asked for once after connecting, each as a one-byte write; the unit answers
        /// each with a notification that OnValueUpdated handles.
        /// </summary>
        static readonly byte[] InitialRecords = { 0x07, 0x08, 0x04, 0x05, 0x06, 0x01, 0x02, 0x03, 0x09 };
        /// <summary>
        /// The subset written again on every timer tick while the connection lasts.
        /// </summary>
        static readonly byte[] PolledRecords = { 0x01, 0x02, 0x03, 0x09 };

        /// <summary>
        /// One BleData for the whole app: view models keep references to its collections, so it is
        /// cleared on disconnect and is never replaced.
        /// </summary>
        static readonly BleData data = new BleData();
        /// <summary>
        /// The list given to StartScan; it is null while no scan is running, so units reported
        /// after StopScan are dropped.
        /// </summary>
        static ObservableCollection<BTDevice> deviceList;
        static IDevice device;
        static ICharacteristic characteristic;
        /// <summary>
        /// Identity of the running poll timer; a timer callback keeps running only while this field
        /// still holds the token it was started with.
        /// </summary>
        static object timer;

        static IAdapter Adapter => CrossBluetoothLE.Current.Adapter;
        #endregion

        /// <summary>
        /// Runs once, on first use of BLEService, so the discovery and connection-lost handlers are
        /// attached only once.
        /// </summary>
        static BLEService()
        {
            Adapter.DeviceDiscovered += OnDeviceDiscovered;
            // A lost connection gets the same clean-up as a requested disconnect.
            Adapter.DeviceConnectionLost += (sender, e) => Disconnect();
        }

        #region Data
        public static BleData GetData()
        {
            return data;
        }

        public static ObservableCollection<SettingsListItem> GetSerialConfig()
        {
            return data.SerialInfo;
        }

        public static ObservableCollection<SettingsListItem> GetSystemInfo()
        {
            return data.SystemInfo;
        }

        public static bool IsConnected()
        {
            return data.IsConnected;
        }

        public static bool GetBluetoothState()
        {
            return CrossBluetoothLE.Current.State == BluetoothState.On;
        }
        #endregion

        #region Scan and Connection
        /// <summary>
        /// async void: the caller cannot await the scan; units are added to the given collection as
        /// the adapter reports them.
        /// </summary>
        public static async void StartScan(ObservableCollection<BTDevice> devices)
        {
            deviceList = devices;
            await Adapter.StartScanningForDevicesAsync();
        }

        public static async void StopScan()
        {
            // Cleared before stopping, so discoveries raised while the scan winds down are
            // ignored.
            deviceList = null;
            await Adapter.StopScanningForDevicesAsync();
        }

        static void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // A unit can be reported more than once; one already in the list, matched by Id, is
            // updated in place instead of being added again.
            var known = deviceList?.FirstOrDefault(d => d.Id == e.Device.Id);
            if (known != null)
            {
                known.Update(e.Device);
            }
            else
            {
                deviceList?.Add(new BTDevice(e.Device, e.Device.Name, e.Device.Id, e.Device.Rssi));
            }
        }

        public static async Task Connect(IDevice bleDevice)
        {
            StopScan();
            await Adapter.ConnectToDeviceAsync(bleDevice);
            device = bleDevice;
            var service = await device.GetServiceAsync(ServiceId);
            characteristic = await service.GetCharacteristicAsync(CharacteristicId);
            characteristic.ValueUpdated += OnValueUpdated;
            // Notifications must be on before the first requests, since each answer arrives only
            // as a ValueUpdated event.
            await characteristic.StartUpdatesAsync();
            foreach (byte record in InitialRecords)
            {
                Write(record);
            }
            // Set only after the initial requests are started; an exception earlier in Connect
            // leaves it false.
            data.IsConnected = true;

            // After Connect, Disconnect and Connect again, the first timer finds the second token
            // here and returns false, so only one poll loop runs.
            var token = timer = new object();
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (token != timer)
                {
                    // Returning false stops Device.StartTimer from calling again.
                    return false;
                }
                foreach (byte record in PolledRecords)
                {
                    Write(record);
                }
                return true;
            });
        }

        public static void StopTimer()
        {
            // Ends only the polling; the link and the data stay.
            timer = null;
        }

        /// <summary>
        /// Also works when nothing is connected: the null checks skip what is already gone, and the
        /// data is cleared in any case.
        /// </summary>
        public static void Disconnect()
        {
            StopTimer();
            if (characteristic != null)
            {
                characteristic.ValueUpdated -= OnValueUpdated;
                characteristic = null;
            }
            if (device != null)
            {
                // Not awaited; the device is forgotten at once.
                Adapter.DisconnectDeviceAsync(device);
                device = null;
            }
            data.Clear();
        }
        #endregion

        #region Records
        static void OnValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            var value = e.Characteristic.Value;
            // Ids that no case lists are ignored.
            switch (value[0])
            {
                case 0x01:
                    data.UpdateDamperStates(value);
                    break;
                case 0x02:
                    data.UpdateTestStatus(value);
                    break;
                case 0x03:
                    data.UpdateSystemStatus(value);
                    break;
                case 0x04:
                    data.UpdateTestConfig(value);
                    break;
                case 0x05:
                    data.UpdateAlarmConfig(value);
                    break;
                case 0x06:
                    data.UpdateInputOutputConfig(value);
                    break;
                case 0x07:
                    data.UpdateFirmwareVersion(value);
                    break;
                case 0x08:
                    // For this record, byte 1 is the damper's index into data.Dampers.
                    data.Dampers[value[1]].UpdateData(value);
                    break;
                case 0x09:
                    data.UpdateEventLogStatus(value);
                    RequestEventLog();
                    break;
                case 0x0A:
                    data.UpdateEventLog(value);
                    break;
            }
        }

        // Asks, in rising order, for each entry the unit holds that the log does not have yet.
        static void RequestEventLog()
        {
            // With MaxEventLogSequence 11 and EventLogCount 11, sequences 1 to 11 are checked; a
            // sequence already held, as an entry or as a damper detail of one, is skipped. Each
            // request is 0x0A followed by the sequence in four little-endian bytes, so 11 gives 0A
            // 0B 00 00 00.
            for (int sequence = data.MaxEventLogSequence - data.EventLogCount + 1; sequence <= data.MaxEventLogSequence; ++sequence)
            {
                if (!data.LogEvents.Any(e => e.SequenceNumber == sequence || (e.DamperDetails?.Any(d => d.SequenceNumber == sequence) ?? false)))
                {
                    Write(new byte[] { 0x0A }.Concat(LittleEndian(sequence, 4)).ToArray());
                }
            }
        }

        public static void ActivateManualTest()
        {
            Write(0x0C);
        }

        public static void ResetAlarm()
        {
            Write(0x0D);
        }

        public static void SetDamperName(int damper, string name)
        {
            // Take(17) counts bytes, not characters; a 20-letter ASCII name is sent as its first
            // 17 bytes, with 17 in the length byte.
            var bytes = Encoding.UTF8.GetBytes(name).Take(17).ToArray();
            Write(new byte[] { 0x08, (byte)damper, (byte)bytes.Length }.Concat(bytes).ToArray());
        }

        public static void SetRealtimeClock(DateTime time)
        {
            // The year goes as an offset from 1900 in one byte, so 2024 is sent as 124, followed
            // by month, day, hour, minute and second, one byte each.
            Write(0x0B, (byte)(time.Year - 1900), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second);
        }

        public static void SetTestConfiguration()
        {
            var start = data.GetStartDate();
            // 14 bytes: id, the interval in four little-endian bytes (10080 gives 60 27 00 00),
            // the enabled and align flags, the year in two bytes, then month, day, hour, minute
            // and second.
            Write(new byte[] { 0x04 }
                .Concat(LittleEndian(data.GetTestInterval(), 4))
                .Concat(new[] { (byte)data.GetTestEnabled(), (byte)data.GetAllignInterval() })
                .Concat(LittleEndian(start.Year, 2))
                .Concat(new[] { (byte)start.Month, (byte)start.Day, (byte)start.Hour, (byte)start.Minute, (byte)start.Second })
                .ToArray());
        }

        public static void SetAlarmConfig()
        {
            // 5 bytes: id, then the two times in two little-endian bytes each.
            Write(new byte[] { 0x05 }
                .Concat(LittleEndian(data.GetMaxActivationTime(), 2))
                .Concat(LittleEndian(data.GetMaxdeactivationTime(), 2))
                .ToArray());
        }

        public static void SetInputOutputConfig()
        {
            // Bytes 1 to 4 are sent as zeros; only the delay in bytes 5 and 6 carries a value.
            Write(new byte[] { 0x06, 0, 0, 0, 0 }.Concat(LittleEndian(data.GetAHUActivationDelay(), 2)).ToArray());
        }

        static byte[] LittleEndian(int value, int size)
        {
            // Lowest byte first; each cast keeps the low 8 bits, so anything above size bytes is
            // lost: LittleEndian(300, 2) gives 2C 01.
            return Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * i))).ToArray();
        }

        /// <summary>
        /// async void: callers cannot await a write or see it fail, and writes made in a loop start
        /// one after another without waiting; without a characteristic the record is dropped.
        /// </summary>
        static async void Write(params byte[] record)
        {
            if (characteristic != null)
            {
                await characteristic.WriteAsync(record);
            }
        }
        #endregion
    }
}
