// Stand-in for Plugin.BLE (not served here): a simulated PBV8015 fire-damper control unit, which is at once the
// device, its one service and its one characteristic. It answers the app's Bluetooth protocol (records are
// little-endian, byte 0 is the record id) and keeps its state public for a host or test to set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class LogEntry
    {
        public int Sequence;
        public DateTime Time;
        public byte EventId;
        public int Parameter1;
        public int Parameter2;
    }

    /// <summary>
    /// One object serves as the device, its service and its characteristic; in Plugin.BLE each of
    /// these is a separate object.
    /// </summary>
    public class SimulatedController : IDevice, IService, ICharacteristic
    {
        public static readonly Guid ServiceId = new Guid("5e1a7ec0-8015-4a50-9b3e-000000000001");
        public static readonly Guid CharacteristicId = new Guid("5e1a7ec0-8015-4a50-9b3e-000000000002");

        private const int MaxNameBytes = 17;
        private TimeSpan clockOffset;
        private bool connected;
        private bool notifying;

        public SimulatedController(string name, Guid id, int rssi)
        {
            Name = name;
            Id = id;
            Rssi = rssi;
            var now = WholeSeconds(DateTime.Now);
            TestStart = now.Date.AddDays(-30).AddHours(2);
            for (int i = 0; i < 8; ++i)
            {
                DamperNames[i] = "Damper " + (i + 1);
                ActivationTimes[i] = 150 + 7 * i;
                DeactivationTimes[i] = 120 + 5 * i;
            }

            AddLog(0x00, 0, 0, now.AddDays(-2));
            var tested = now.AddDays(-1).AddHours(-3);
            AddLog(0x0E, 0, 0, tested);
            AddLog(0x10, 0, 0, tested);
            for (int i = 0; i < 8; ++i)
            {
                AddLog((byte)(0xC0 + i), ActivationTimes[i], DeactivationTimes[i], tested);
            }
            LastTest = tested;
            NextTest = tested.AddMinutes(TestInterval);
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Rssi { get; set; }
        public byte[] Value { get; private set; } = new byte[0];
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public string[] DamperNames = new string[8];
        public int[] DamperStates = new int[8];
        public int ControlState = 2;
        public int SmokeSensorState = 0;
        public int SupplyVoltage = 2412;
        public int Current = 18;
        public int OpenLoopResistance = 4700;
        public int ClosedLoopResistance = 120;
        public int FirmwareMajor = 1;
        public int FirmwareMinor = 2;
        public int FirmwarePatch = 34;
        public int TestInterval = 7 * 1440;
        public bool TestEnabled = true;
        public bool AlignIntervals = false;
        public DateTime TestStart;
        public int MaxActivationTime = 60;
        public int MaxDeactivationTime = 60;
        public int AhuStartDelay = 50;
        public DateTime LastTest;
        public DateTime NextTest;
        public int[] ActivationTimes = new int[8];
        public int[] DeactivationTimes = new int[8];
        public List<LogEntry> Log = new List<LogEntry>();

        public DateTime Clock
        {
            get => DateTime.Now + clockOffset;
            set => clockOffset = value - DateTime.Now;
        }

        public Task<IService> GetServiceAsync(Guid id)
        {
            return Task.FromResult<IService>(id == ServiceId ? this : null);
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(id == CharacteristicId ? this : null);
        }

        public Task StartUpdatesAsync()
        {
            notifying = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            notifying = false;
            return Task.CompletedTask;
        }

        internal void SetConnected(bool value)
        {
            connected = value;
            if (!value)
            {
                notifying = false;
            }
        }

        public void AddLog(byte eventId, int parameter1 = 0, int parameter2 = 0, DateTime? time = null)
        {
            int sequence = Log.Count == 0 ? 1 : Log.Max(e => e.Sequence) + 1;
            Log.Add(new LogEntry { Sequence = sequence, Time = time ?? WholeSeconds(Clock), EventId = eventId, Parameter1 = parameter1, Parameter2 = parameter2 });
            Notify(Record(0x09));
        }

        public void FireAlarm()
        {
            ControlState = 3;
            SetDampers(2);
            AddLog(0x03);
            StatesChanged();
        }

        public void StatesChanged()
        {
            Notify(Record(0x01));
            Notify(Record(0x03));
        }

        /// <summary>
        /// Null or empty data is ignored here and still reported as written, and there is no
        /// cancellation token; Plugin.BLE's WriteAsync throws ArgumentNullException for null data.
        /// </summary>
        public Task<bool> WriteAsync(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                Handle(data);
            }
            return Task.FromResult(true);
        }

        private void Handle(byte[] data)
        {
            byte id = data[0];
            bool set = data.Length > 1;
            var d = new byte[Math.Max(data.Length, 20)];
            Array.Copy(data, d, data.Length);
            switch (id)
            {
                case 0x04 when set:
                    TestInterval = ReadInt(d, 1, 4);
                    TestEnabled = d[5] != 0;
                    AlignIntervals = d[6] != 0;
                    TestStart = ReadDate(d, 7, false) ?? TestStart;
                    Notify(Record(0x04));
                    AddLog(0x15);
                    break;
                case 0x05 when set:
                    MaxActivationTime = ReadInt(d, 1, 2);
                    MaxDeactivationTime = ReadInt(d, 3, 2);
                    Notify(Record(0x05));
                    AddLog(0x14);
                    break;
                case 0x06 when set:
                    AhuStartDelay = ReadInt(d, 5, 2);
                    Notify(Record(0x06));
                    break;
                case 0x08 when set:
                    if (d[1] < 8)
                    {
                        DamperNames[d[1]] = Utf8Prefix(d, 3, Math.Min(d[2], data.Length - 3));
                        Notify(NameRecord(d[1]));
                        AddLog(0x16, d[1]);
                    }
                    break;
                case 0x08:
                    for (int i = 0; i < 8; ++i)
                    {
                        Notify(NameRecord(i));
                    }
                    break;
                case 0x0A:
                    if (data.Length >= 5)
                    {
                        int sequence = ReadInt(d, 1, 4);
                        var entry = Log.FirstOrDefault(e => e.Sequence == sequence);
                        if (entry != null)
                        {
                            Notify(LogRecord(entry));
                        }
                    }
                    break;
                case 0x0B:
                    var clock = ReadDate(d, 1, true);
                    if (clock.HasValue)
                    {
                        Clock = clock.Value;
                        AddLog(0x13);
                        Notify(Record(0x03));
                    }
                    break;
                case 0x0C:
                    RunTest();
                    break;
                case 0x0D:
                    AddLog(0x0D);
                    if (ControlState == 3)
                    {
                        ControlState = 2;
                        SetDampers(0);
                    }
                    StatesChanged();
                    break;
                default:
                    if (id >= 0x01 && id <= 0x09)
                    {
                        Notify(Record(id));
                    }
                    break;
            }
        }

        private void RunTest()
        {
            AddLog(0x0F);
            foreach (var (control, first, second) in new[] { (4, 1, 2), (5, 3, 0) })
            {
                ControlState = control;
                Notify(Record(0x01));
                SetDampers(first);
                Notify(Record(0x01));
                SetDampers(second);
                Notify(Record(0x01));
            }
            ControlState = 2;
            var now = WholeSeconds(Clock);
            AddLog(0x10, 0, 0, now);
            for (int i = 0; i < 8; ++i)
            {
                AddLog((byte)(0xC0 + i), ActivationTimes[i], DeactivationTimes[i], now);
            }
            LastTest = now;
            if (TestEnabled)
            {
                NextTest = now.AddMinutes(TestInterval);
            }
            Notify(Record(0x01));
            Notify(Record(0x02));
        }

        private void SetDampers(int state)
        {
            for (int i = 0; i < DamperStates.Length; ++i)
            {
                DamperStates[i] = state;
            }
        }

        /// <summary>
        /// ValueUpdated is raised at once, on the caller's thread, so a write receives its answers,
        /// and any writes those answers trigger, before WriteAsync returns; Plugin.BLE delivers
        /// notifications later, from the platform's Bluetooth callbacks.
        /// </summary>
        private void Notify(byte[] record)
        {
            if (connected && notifying)
            {
                Value = record;
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs { Characteristic = this });
            }
        }

        private byte[] Record(byte id)
        {
            switch (id)
            {
                case 0x01:
                    var states = new byte[11];
                    for (int i = 0; i < 8; ++i)
                    {
                        states[i + 1] = (byte)DamperStates[i];
                    }
                    states[9] = (byte)ControlState;
                    states[10] = (byte)SmokeSensorState;
                    return Build(id, states);
                case 0x02:
                    var test = new byte[15];
                    WriteDate(test, 1, LastTest, false);
                    WriteDate(test, 8, NextTest, false);
                    return Build(id, test);
                case 0x03:
                    var status = new byte[19];
                    WriteDate(status, 1, Clock, true);
                    WriteInt(status, 7, SupplyVoltage, 2);
                    WriteInt(status, 9, Current, 2);
                    WriteInt(status, 11, OpenLoopResistance, 4);
                    WriteInt(status, 15, ClosedLoopResistance, 4);
                    return Build(id, status);
                case 0x04:
                    var config = new byte[14];
                    WriteInt(config, 1, TestInterval, 4);
                    config[5] = (byte)(TestEnabled ? 1 : 0);
                    config[6] = (byte)(AlignIntervals ? 1 : 0);
                    WriteDate(config, 7, TestStart, false);
                    return Build(id, config);
                case 0x05:
                    var alarm = new byte[5];
                    WriteInt(alarm, 1, MaxActivationTime, 2);
                    WriteInt(alarm, 3, MaxDeactivationTime, 2);
                    return Build(id, alarm);
                case 0x06:
                    var io = new byte[7];
                    WriteInt(io, 5, AhuStartDelay, 2);
                    return Build(id, io);
                case 0x07:
                    var firmware = new byte[5];
                    firmware[1] = (byte)FirmwareMajor;
                    firmware[2] = (byte)FirmwareMinor;
                    WriteInt(firmware, 3, FirmwarePatch, 2);
                    return Build(id, firmware);
                case 0x08:
                    return NameRecord(0);
                default:
                    var log = new byte[9];
                    WriteInt(log, 1, Log.Count == 0 ? 0 : Log.Max(e => e.Sequence), 4);
                    WriteInt(log, 5, Log.Count, 4);
                    return Build(id, log);
            }
        }

        private byte[] NameRecord(int damper)
        {
            var full = Encoding.UTF8.GetBytes(DamperNames[damper] ?? "");
            var name = Encoding.UTF8.GetBytes(Utf8Prefix(full, 0, full.Length));
            var record = new byte[3 + name.Length];
            record[1] = (byte)damper;
            record[2] = (byte)name.Length;
            name.CopyTo(record, 3);
            return Build(0x08, record);
        }

        // At most MaxNameBytes bytes of UTF-8, cut before a character rather than inside it.
        private static string Utf8Prefix(byte[] bytes, int offset, int count)
        {
            count = Math.Max(0, Math.Min(count, MaxNameBytes));
            while (count > 0 && offset + count < bytes.Length && (bytes[offset + count] & 0xC0) == 0x80)
            {
                count--;
            }
            return Encoding.UTF8.GetString(bytes, offset, count);
        }

        private static byte[] LogRecord(LogEntry entry)
        {
            var record = new byte[20];
            WriteInt(record, 1, entry.Sequence, 4);
            WriteDate(record, 5, entry.Time, true);
            record[11] = entry.EventId;
            WriteInt(record, 12, entry.Parameter1, 4);
            WriteInt(record, 16, entry.Parameter2, 4);
            return Build(0x0A, record);
        }

        private static byte[] Build(byte id, byte[] record)
        {
            record[0] = id;
            return record;
        }

        private static DateTime WholeSeconds(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        private static void WriteInt(byte[] buffer, int offset, int value, int size)
        {
            for (int i = 0; i < size; ++i)
            {
                buffer[offset + i] = (byte)(value >> (8 * i));
            }
        }

        private static int ReadInt(byte[] buffer, int offset, int size)
        {
            int value = 0;
            for (int i = 0; i < size; ++i)
            {
                value |= buffer[offset + i] << (8 * i);
            }
            return value;
        }

        // A date as the records hold it: the year in one byte (year - 1900) or two (little-endian), then month,
        // day, hour, minute, second. default(DateTime) stands for none and is sent as zeros.
        private static void WriteDate(byte[] buffer, int offset, DateTime time, bool shortYear)
        {
            if (time == default(DateTime))
            {
                return;
            }
            if (shortYear)
            {
                buffer[offset++] = (byte)(time.Year - 1900);
            }
            else
            {
                WriteInt(buffer, offset, time.Year, 2);
                offset += 2;
            }
            buffer[offset] = (byte)time.Month;
            buffer[offset + 1] = (byte)time.Day;
            buffer[offset + 2] = (byte)time.Hour;
            buffer[offset + 3] = (byte)time.Minute;
            buffer[offset + 4] = (byte)time.Second;
        }

        private static DateTime? ReadDate(byte[] buffer, int offset, bool shortYear)
        {
            int year = shortYear ? buffer[offset++] + 1900 : ReadInt(buffer, offset, 2);
            offset += shortYear ? 0 : 2;
            try
            {
                return new DateTime(year, buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3], buffer[offset + 4]);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
    }
}
