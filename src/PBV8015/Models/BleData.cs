/*
 * Holds the device state that the app binds to, and decodes received byte messages into it. The
 * constructor seeds eight dampers and several settings lists with placeholder text. Each Update
 * method reads one message layout, where multi-byte fields are little-endian, and writes into
 * fixed list positions or properties. Most Update methods catch and discard any exception, so a
 * short or invalid message can leave earlier fields written and later ones unchanged. Log records
 * are kept in sequence order through AddLogEvent, and per-damper detail records are nested under
 * the matching "Test completed" entry.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PBV8015.Extensions;

namespace PBV8015.Models
{
    public class BleData : BindableBase
    {
        /// <summary>
        /// Other methods address entries by position: SettingsList 0 to 5 and 9, InputOutputStatus
        /// 0 to 3, InputOutputConfig 0 and SystemInfo 0. Reordering or inserting items here changes
        /// what the Update and Get methods read and write.
        /// </summary>
        public BleData()
        {
            Dampers = new ObservableCollection<Damper>();
            SettingsList = new ObservableCollection<SettingsListItem>();
            SystemInfo = new ObservableCollection<SettingsListItem>();
            SerialInfo = new ObservableCollection<SettingsListItem>();
            InputOutputConfig = new ObservableCollection<SettingsListItem>();
            InputOutputStatus = new ObservableCollection<SettingsListItem>();
            LogEvents = new ObservableCollection<LogEvent>();

            // The third argument is the zero-based index that event-log parameters and the 0xC0 to
            // 0xC7 detail codes use to look up Dampers; 0xff is also the state Clear restores.
            Dampers.Add(new Damper("Damper 1", 0xff, 0));
            Dampers.Add(new Damper("Damper 2", 0xff, 1));
            Dampers.Add(new Damper("Damper 3", 0xff, 2));
            Dampers.Add(new Damper("Damper 4", 0xff, 3));
            Dampers.Add(new Damper("Damper 5", 0xff, 4));
            Dampers.Add(new Damper("Damper 6", 0xff, 5));
            Dampers.Add(new Damper("Damper 7", 0xff, 6));
            Dampers.Add(new Damper("Damper 8", 0xff, 7));

            IsConnected = false;

            // Positions 0 to 5 are written by UpdateTestConfig and UpdateAlarmConfig and read back
            // by the Get methods below; position 9 receives the device clock text from
            // UpdateSystemStatus.
            SettingsList.Add(new SettingsListItem("Test Enabled", "Disabled", ConfigType.BOOLEAN));
            SettingsList.Add(new SettingsListItem("Test Interval", "0 days, 00 hours, 00 minutes", ConfigType.TIMEINTERVAL));
            SettingsList.Add(new SettingsListItem("Start Time", "01/01/0001 00:00", ConfigType.DATETIME));
            SettingsList.Add(new SettingsListItem("Align Intervals", "Disabled", ConfigType.BOOLEAN));
            SettingsList.Add(new SettingsListItem("Max Activation Time", "0 seconds", ConfigType.MAXTIME));
            SettingsList.Add(new SettingsListItem("Max Deactivation Time", "0 seconds", ConfigType.MAXTIME));
            SettingsList.Add(new SettingsListItem("Serial Port Configuration", "", ConfigType.SERIALCONFIG));
            SettingsList.Add(new SettingsListItem("I/O Status", "", ConfigType.IOSTATUS));
            SettingsList.Add(new SettingsListItem("I/O Configuration", "", ConfigType.IOCONFIG));
            SettingsList.Add(new SettingsListItem("System Clock", "01/01/0001 00:00", ConfigType.CLOCK));
            SettingsList.Add(new SettingsListItem("About", "", ConfigType.SYSTEMINFO));

            SerialInfo.Add(new SettingsListItem("Protocol", "BACnet MS/TP", ConfigType.PROTOCOL));
            SerialInfo.Add(new SettingsListItem("Address", "1", ConfigType.ADDRESS));
            SerialInfo.Add(new SettingsListItem("Device Instance", "1", ConfigType.DEVICE_INSTANCE));
            SerialInfo.Add(new SettingsListItem("Baud Rate", "38400", ConfigType.BAUDRATE));
            SerialInfo.Add(new SettingsListItem("Parity", "None", ConfigType.PARITY));
            SerialInfo.Add(new SettingsListItem("Data Bits", "8", ConfigType.SIZE));
            SerialInfo.Add(new SettingsListItem("Stop Bits", "1", ConfigType.STOPBITE));

            InputOutputStatus.Add(new SettingsListItem("Supply Voltage", "00.00 volt", ConfigType.VOLTAGE));
            InputOutputStatus.Add(new SettingsListItem("Current", "0.000 mA", ConfigType.CURRENT));
            InputOutputStatus.Add(new SettingsListItem("Open Loop Resistance", "0 ohm", ConfigType.RESISTANCE));
            InputOutputStatus.Add(new SettingsListItem("Closed Loop Resistance", "0 ohm", ConfigType.RESISTANCE));

            InputOutputConfig.Add(new SettingsListItem("AHU Start Delay", "0 seconds", ConfigType.AHU_START_DELAY));

            SystemInfo.Add(new SettingsListItem("Firmware Version", "-.--.---", ConfigType.FIRMWARE_VERSION));
            SystemInfo.Add(new SettingsListItem("Android Application Version", "1.01.070", ConfigType.VOID));

            // Clear sets these same 0xff values, and UpdateDamperStates replaces them with bytes 9
            // and 10 of its message.
            ControlState = 0xff;
            SmokeSensorState = 0xff;
        }

        public ObservableCollection<LogEvent> LogEvents
        {
            get => logEvents;
            set { SetProperty(ref logEvents, value); }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set { SetProperty(ref isConnected, value); }
        }

        /// <summary>
        /// Reads a 16-bit value from bytes 5 and 6 and divides it by 10 with integer division:
        /// bytes 0x2C, 0x01 give 300, so the delay is 30 and the text reads "30 Seconds". There is
        /// no catch here, so a message shorter than 7 bytes throws to the caller.
        /// </summary>
        internal void UpdateInputOutputConfig(byte[] data)
        {
            int delay = (data[5] + (data[6] << 8)) / 10;
            InputOutputConfig[0].Value = delay;
            InputOutputConfig[0].TextValue = InputOutputConfig[0].Value+" Seconds";
        }

        /// <summary>
        /// Bytes 1 to 4 and 5 to 8 are two 32-bit counters. A set top bit in byte 4 or 8 makes the
        /// int negative. If the message is too short, MaxEventLogSequence may already be set while
        /// EventLogCount keeps its old value.
        /// </summary>
        internal void UpdateEventLogStatus(byte[] data)
        {
            try
            {
                MaxEventLogSequence = data[1] + (data[2] << 8) + (data[3] << 16) + (data[4] << 24);
                EventLogCount = data[5] + (data[6] << 8) + (data[7] << 16) + (data[8] << 24);
            } catch (Exception){}
        }

        /// <summary>
        /// Decodes one log record. The sequence number is in bytes 1 to 4, the timestamp in bytes 5
        /// to 10 with the year as an offset from 1900 (124 gives 2024), and the event id in byte
        /// 11. Two 4-byte parameters start at bytes 12 and 16. An impossible date such as month 0
        /// makes the DateTime constructor throw, and the catch drops the record. Ids with no case
        /// are discarded.
        /// </summary>
        internal void UpdateEventLog(byte[] data)
        {
            try
            {
                var logEvent = new LogEvent();
                logEvent.SequenceNumber = data[1] + (data[2] << 8) + (data[3] << 16) + (data[4] << 24);
                int year    = data[5] + 1900;
                int month   = data[6];
                int day     = data[7];
                int hour    = data[8];
                int minute  = data[9];
                int second  = data[10];
                logEvent.TimeStamp = new DateTime(year, month, day, hour, minute, second);

                logEvent.EventId = data[11];
                // Skip and Take do not throw on a short message; they return fewer than 4 bytes,
                // and the later Parameter1[0] lookup is what fails.
                logEvent.Parameter1 = data.Skip(12).Take(4).ToArray();
                logEvent.Parameter2 = data.Skip(16).Take(4).ToArray();
                switch (logEvent.EventId)
                {
                    case 0x00:
                        logEvent.EventName = "Reset";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x01:
                        logEvent.EventName = "Smoke sensor state";
                        logEvent.Detail = "Idle";
                        AddLogEvent(logEvent);
                        break;
                    case 0x02:
                        logEvent.EventName = "Smoke sensor state";
                        logEvent.Detail = "Service";
                        AddLogEvent(logEvent);
                        break;
                    case 0x03:
                        logEvent.EventName = "Smoke sensor state";
                        logEvent.Detail = "Alarm";
                        AddLogEvent(logEvent);
                        break;
                    case 0x04:
                        logEvent.EventName = "Smoke sensor state";
                        logEvent.Detail = "Loop fault";
                        AddLogEvent(logEvent);
                        break;
                    case 0x05:
                        logEvent.EventName = "Smoke sensor state";
                        logEvent.Detail = "Loop reset";
                        AddLogEvent(logEvent);
                        break;
                    case 0x06:
                        logEvent.EventName = "ABA signal";
                        logEvent.Detail = "Raise";
                        AddLogEvent(logEvent);
                        break;
                    case 0x07:
                        logEvent.EventName = "ABA signal";
                        logEvent.Detail = "Reset";
                        AddLogEvent(logEvent);
                        break;
                    case 0x08:
                        logEvent.EventName = "AHU signal";
                        logEvent.Detail = "Raise";
                        AddLogEvent(logEvent);
                        break;
                    case 0x09:
                        logEvent.EventName = "AHU signal";
                        logEvent.Detail = "Reset";
                        AddLogEvent(logEvent);
                        break;
                    case 0x0A:
                        logEvent.EventName = "Thermo fuse detected";
                        // Parameter1[0] is used as a damper index. A value above 7 throws inside
                        // the try, so this event is never added.
                        logEvent.Detail = Dampers[logEvent.Parameter1[0]].Name;
                        AddLogEvent(logEvent);
                        break;
                    case 0x0B:
                        logEvent.EventName = "Thermo fuse";
                        logEvent.Detail = "Alarm reset";
                        AddLogEvent(logEvent);
                        break;
                    case 0x0C:
                        logEvent.EventName = "Alarm reset";
                        logEvent.Detail = "From manual test button";
                        AddLogEvent(logEvent);
                        break;
                    case 0x0D:
                        logEvent.EventName = "Alarm reset";
                        logEvent.Detail = "From smartphone application";
                        AddLogEvent(logEvent);
                        break;
                    case 0x0E:
                        logEvent.EventName = "Test started";
                        logEvent.Detail = "From manual test button";
                        AddLogEvent(logEvent);
                        break;
                    case 0x0F:
                        logEvent.EventName = "Test started";
                        logEvent.Detail = "From smartphone application";
                        AddLogEvent(logEvent);
                        break;
                    // ExtendedDetail and an empty DamperDetails list let later 0xC0 to 0xC7
                    // records with the same timestamp attach here through AddDamperDetail.
                    case 0x10:
                        logEvent.EventName = "Test completed";
                        logEvent.Detail = "";
                        logEvent.ExtendedDetail = true;
                        logEvent.DamperDetails = new List<LogEvent>();
                        AddLogEvent(logEvent);
                        break;
                    case 0x11:
                        logEvent.EventName = "BLE Connected";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x12:
                        logEvent.EventName = "BLE Disconnected";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x13:
                        logEvent.EventName = "Clock updated";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x14:
                        logEvent.EventName = "Alarm config update";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x15:
                        logEvent.EventName = "Test config update";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x16:
                        logEvent.EventName = "Damper name update";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x17:
                        logEvent.EventName = "Damper config detected";
                        logEvent.Detail = "";
                        AddLogEvent(logEvent);
                        break;
                    case 0x18:
                        logEvent.EventName = "Damper test fault";
                        logEvent.Detail = Dampers[logEvent.Parameter1[0]].Name;
                        AddLogEvent(logEvent);
                        break;
                    case 0x19:
                        logEvent.EventName = "Automatic test";
                        logEvent.Detail = "Succeded";
                        AddLogEvent(logEvent);
                        break;
                    // Codes 0xC0 to 0xC7 carry details for dampers 0 to 7. They are not added to
                    // LogEvents themselves; they are nested under a "Test completed" entry
                    // instead.
                    case 0xC0:
                        AddDamperDetail(logEvent, 0);
                        break;
                    case 0xC1:
                        AddDamperDetail(logEvent, 1);
                        break;
                    case 0xC2:
                        AddDamperDetail(logEvent, 2);
                        break;
                    case 0xC3:
                        AddDamperDetail(logEvent, 3);
                        break;
                    case 0xC4:
                        AddDamperDetail(logEvent, 4);
                        break;
                    case 0xC5:
                        AddDamperDetail(logEvent, 5);
                        break;
                    case 0xC6:
                        AddDamperDetail(logEvent, 6);
                        break;
                    case 0xC7:
                        AddDamperDetail(logEvent, 7);
                        break;
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// Reverses the division in UpdateInputOutputConfig, so a Value of 30 returns 300. A device
        /// value such as 305 comes back as 300, because its remainder was dropped on decode. The
        /// short cast keeps only the low 16 bits, so Values above 3276 wrap.
        /// </summary>
        internal short GetAHUActivationDelay()
        {
            return (short)(InputOutputConfig[0].Value * 10);
        }

        /// <summary>
        /// Appends the event, then re-sorts in place only when the new sequence number is not the
        /// highest. Records that arrive in order therefore cost one Max scan, and late arrivals are
        /// moved into place by the Sort extension using LogEvent's own comparison.
        /// </summary>
        public void AddLogEvent(LogEvent logEvent)
        {
            LogEvents.Add(logEvent);

            // Max includes the item just added, so the list is never empty here. A new number that
            // ties the current maximum counts as newest and skips the sort.
            if (logEvent.SequenceNumber != LogEvents.Max(pl => pl.SequenceNumber))
            {
                LogEvents.Sort();
            }
        }

        /// <summary>
        /// Renames the detail record to the damper's name, then attaches it to the last 0x10 event
        /// with an identical timestamp. If that event has not been received yet, the detail is
        /// dropped, so a test record must arrive before its damper details. An index outside
        /// Dampers throws and is swallowed.
        /// </summary>
        public void AddDamperDetail(LogEvent logEvent, int index)
        {
            try
            {
                logEvent.EventName = Dampers[index].Name;
                //Lägg till detaljen till senaste log eventet

                LogEvent last = LogEvents.Where(pl => pl.TimeStamp == logEvent.TimeStamp && pl.EventId == 0x10).LastOrDefault();
                if (last != null)
                {
                    // DamperDetails is non-null here because UpdateEventLog creates the list for
                    // every 0x10 event.
                    last.DamperDetails.Add(logEvent);
                }
            }
            catch ( Exception)
            {
            }
        }

        /// <summary>
        /// Holds two timestamps: the last test in bytes 1 to 7 and the next test in bytes 8 to 14.
        /// Each has a full 16-bit year rather than a 1900 offset, so bytes 0xE8, 0x07 give 2024. A
        /// zero year, month or day means unset and keeps the previous value. An impossible
        /// last-test date (month 13) throws before NextTest is read.
        /// </summary>
        internal void UpdateTestStatus(byte[] data)
        {
            try
            {
                int year1 = data[1] + (data[2] << 8);
                int month1 = data[3];
                int day1 = data[4];
                int hour1 = data[5];
                int minute1 = data[6];
                int second1 = data[7];
                if (year1 > 0 && month1 > 0 && day1 > 0)
                {
                    LastTest = new DateTime(year1, month1, day1, hour1, minute1, second1);
                }

                int year2 = data[8] + (data[9] << 8);
                int month2 = data[10];
                int day2 = data[11];
                int hour2 = data[12];
                int minute2 = data[13];
                int second2 = data[14];
                if (year2 > 0 && month2 > 0 && day2 > 0)
                {
                    NextTest = new DateTime(year2, month2, day2, hour2, minute2, second2);
                }
            }
            catch (Exception){}
        }

        /// <summary>
        /// The device clock in bytes 1 to 6 uses a 1900-based year. Its own inner try means a bad
        /// clock leaves the SettingsList[9] text as it was while the measurements below are still
        /// updated.
        /// </summary>
        internal void UpdateSystemStatus(byte[] data)
        {
            try
            {
                int year = data[1] + 1900;
                int month = data[2];
                int day = data[3];
                int hour = data[4];
                int minute = data[5];
                int second = data[6];

                try
                {
                    DateTime time = new DateTime(year, month, day, hour, minute, second);
                    SettingsList[9].TextValue = time.ToString("dd/MM/yyyy HH:mm:ss");
                }
                catch (Exception) { }

                // The voltage arrives in hundredths: 1234 becomes 12.34 and shows as "12.34 volt".
                double voltage = (data[7] + (data[8] << 8)) / 100.0;
                InputOutputStatus[0].TextValue = voltage.ToString("0.00") + " volt";
                int mA = data[9] + (data[10] << 8);
                InputOutputStatus[1].TextValue = mA+" mA";
                // The open-loop and closed-loop resistances are 32-bit values in bytes 11 to 14
                // and 15 to 18; a message shorter than 19 bytes leaves them, or only the second
                // one, unchanged.
                InputOutputStatus[2].TextValue = (data[11] + (data[12] << 8) + (data[13] << 16) + (data[14] << 24)) + " ohm";
                InputOutputStatus[3].TextValue = (data[15] + (data[16] << 8) + (data[17] << 16) + (data[18] << 24)) + " ohm";

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only 20-byte messages are accepted; any other length is ignored silently. Bytes 0 to 7
        /// are the states of dampers 0 to 7 with no leading header byte, unlike UpdateDamperStates.
        /// </summary>
        public void UpdateDamperStatus(byte[] data)
        {
            try
            {
                if(data.Count() == 20)
                    for (int i = 0; i < 8; ++i)
                    {
                        Dampers[i].State = data[i];
                    }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Byte 0 is skipped. Bytes 1 to 8 are the damper states, byte 9 the control state and byte
        /// 10 the smoke sensor state. A short message updates dampers up to where the data ends and
        /// leaves the later values unchanged.
        /// </summary>
        internal void UpdateDamperStates(byte[] data)
        {
            try
            {
                for (int i = 0; i < 8; ++i)
                {
                    Dampers[i].State = data[i + 1];
                }

                ControlState = data[9];
                SmokeSensorState = data[10];
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The layout is the interval in minutes in bytes 1 to 4, the test-enabled flag in byte 5,
        /// the align flag in byte 6, and the start time with a 16-bit year in bytes 7 to 13. Any
        /// nonzero flag shows "Enabled". An impossible start date throws after the flags and
        /// interval are written, leaving StartTime and its text unchanged.
        /// </summary>
        public void UpdateTestConfig(byte[] value)
        {
            try
            {
                SettingsList[0].Value = value[5];
                SettingsList[3].Value = value[6];
                if(SettingsList[0].Value>0)
                {
                    SettingsList[0].TextValue = "Enabled";
                } else
                {
                    SettingsList[0].TextValue = "Disabled";
                }
                if (SettingsList[3].Value > 0)
                {
                    SettingsList[3].TextValue = "Enabled";
                }
                else
                {
                    SettingsList[3].TextValue = "Disabled";
                }
                SettingsList[1].Value = value[1] + (value[2] << 8) + (value[3] << 16) + (value[4] << 24);
                // Splits the minutes into days, hours and minutes: 1530 gives 1530/1440 = 1 day,
                // 90/60 = 1 hour and 90%60 = 30, so the text is "1 Days 1 Hours 30 Minutes".
                SettingsList[1].TextValue = (SettingsList[1].Value / 1440) + " Days " + ((SettingsList[1].Value % 1440) / 60) + " Hours " + ((SettingsList[1].Value % 1440) % 60) + " Minutes";
                int year = value[7] + (value[8] << 8);
                int month = value[9];
                int day = value[10];
                int hour = value[11];
                int minute = value[12];
                int second = value[13];
                StartTime = new DateTime(year, month, day, hour, minute, second);
                SettingsList[2].TextValue = StartTime.ToString("dd/MM/yyyy HH:mm");
            }
            catch (Exception){}
        }

        /// <summary>
        /// Two 16-bit second counts, in bytes 1 to 2 and 3 to 4, go to positions 4 and 5. Bytes
        /// 0x2C, 0x01 give "300 Seconds".
        /// </summary>
        public void UpdateAlarmConfig(byte[] value)
        {
            try
            {
                SettingsList[4].Value = value[1] + (value[2] << 8);
                SettingsList[4].TextValue = SettingsList[4].Value + " Seconds";

                SettingsList[5].Value = value[3] + (value[4] << 8);
                SettingsList[5].TextValue = SettingsList[5].Value + " Seconds";
            }
            catch (Exception){}
        }

        /// <summary>
        /// Major is byte 1, minor is byte 2 padded to two digits, and patch is a 16-bit value in
        /// bytes 3 to 4 padded to three. For example 1, 1, 70 gives "1.01.070", and a patch above
        /// 999 prints more digits.
        /// </summary>
        internal void UpdateFirmwareVersion(byte[] data)
        {
            try
            {
                int major = data[1];
                int minor = data[2];
                int patch  = data[3] + (data[4] << 8);

                var version = major + "." + string.Format("{0:00}", minor) + "." + string.Format("{0:000}", patch);

                SystemInfo[0].TextValue = version;

            }
            catch (Exception){}
        }

        /// <summary>
        /// These return the raw Values last decoded by UpdateAlarmConfig and UpdateTestConfig, read
        /// from the fixed SettingsList positions set up in the constructor.
        /// </summary>
        public int GetMaxActivationTime()
        {
            return SettingsList[4].Value;
        }

        public int GetMaxdeactivationTime()
        {
            return SettingsList[5].Value;
        }

        public int GetTestEnabled()
        {
            return SettingsList[0].Value;
        }

        public int GetAllignInterval()
        {
            return SettingsList[3].Value;
        }

        public int GetTestInterval()
        {
            return SettingsList[1].Value;
        }

        /// <summary>
        /// Returns default(DateTime) until UpdateTestConfig has decoded a valid start time.
        /// </summary>
        public DateTime GetStartDate()
        {
            return StartTime;
        }

        /// <summary>
        /// Replacing a collection through these setters notifies bindings. The Update methods then
        /// index into the new collection, so it must keep the constructor's item positions.
        /// </summary>
        public ObservableCollection<Damper> Dampers
        {
            get { return dampers; }
            set { SetProperty(ref dampers, value); }
        }

        public ObservableCollection<SettingsListItem> SettingsList
        {
            get { return settingsList; }
            set { SetProperty(ref settingsList, value); }
        }

        public ObservableCollection<SettingsListItem> SystemInfo
        {
            get { return systemInfo; }
            set { SetProperty(ref systemInfo, value); }
        }

        public ObservableCollection<SettingsListItem> SerialInfo
        {
            get { return serialInfo; }
            set { SetProperty(ref serialInfo, value); }
        }

        public ObservableCollection<SettingsListItem> InputOutputConfig
        {
            get { return inputOutputConfig; }
            set { SetProperty(ref inputOutputConfig, value); }
        }

        public ObservableCollection<SettingsListItem> InputOutputStatus
        {
            get { return inputOutputStatus; }
            set { SetProperty(ref inputOutputStatus, value); }
        }

        public DateTime LastTest
        {
            get => lastTest;
            set { SetProperty(ref lastTest, value); }
        }

        public DateTime NextTest
        {
            get => nextTest;
            set { SetProperty(ref nextTest, value); }
        }

        public DateTime StartTime
        {
            get => startTime;
            set { SetProperty(ref startTime, value); }
        }

        public bool TestEnabled { get => testEnabled; set => SetProperty(ref testEnabled, value); }
        public bool AlignInterval { get => alignIntervals; set => SetProperty(ref alignIntervals, value); }
        public int TestInterval { get => testInterval; set => SetProperty(ref testInterval, value); }
        /// <summary>
        /// MaxEventLogSequence and EventLogCount come from UpdateEventLogStatus. ControlState and
        /// SmokeSensorState come from UpdateDamperStates and hold 0xff until then.
        /// </summary>
        public int MaxEventLogSequence { get => maxEventLogSequence; set => SetProperty(ref maxEventLogSequence, value); }
        public int EventLogCount { get => eventLogCount; set => SetProperty(ref eventLogCount, value); }
        public int ControlState { get => controlState; set => SetProperty(ref controlState, value); }
        public int SmokeSensorState { get => smokeSensorState; set => SetProperty(ref smokeSensorState, value); }

        private ObservableCollection<LogEvent> logEvents;
        private bool isConnected;
        private ObservableCollection<Damper> dampers;
        private ObservableCollection<SettingsListItem> settingsList;
        private ObservableCollection<SettingsListItem> systemInfo;
        private ObservableCollection<SettingsListItem> serialInfo;
        private ObservableCollection<SettingsListItem> inputOutputConfig;
        private ObservableCollection<SettingsListItem> inputOutputStatus;
        private DateTime lastTest;
        private DateTime nextTest;
        private DateTime startTime;
        private bool testEnabled;
        private bool alignIntervals;
        private int testInterval;
        private int maxEventLogSequence;
        private int eventLogCount;
        private int controlState;
        private int smokeSensorState;

        /// <summary>
        /// Only SettingsList items are cleared. SystemInfo, SerialInfo, the input/output
        /// collections, StartTime and the event-log counters keep their last decoded values. Damper
        /// names are also kept; only their states return to 0xff.
        /// </summary>
        public void Clear()
        {
            IsConnected = false;
            foreach (SettingsListItem setting in settingsList)
            {
                setting.Clear();
            }
            foreach (Damper damper in Dampers)
            {
                damper.State = 0xff;
            }
            ControlState = 0xff;
            SmokeSensorState = 0xff;

            // new DateTime() equals the field default, and UpdateTestStatus replaces these values
            // only when a nonzero date arrives.
            LastTest = new DateTime();
            NextTest = new DateTime();

            // Emptying the log means the next AddLogEvent starts a fresh sequence order, and
            // AddDamperDetail cannot attach to any test record received before the clear.
            LogEvents.Clear();
        }
    }
}
