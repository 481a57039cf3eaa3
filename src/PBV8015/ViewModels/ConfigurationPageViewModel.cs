/*
 * Backs the configuration page: it shows BleData's shared settings list and turns user actions
 * either into navigation to a popup or detail page or into a write to the unit. The popups receive
 * the tapped list item under the key "item". Setting the start time or changing the switch writes
 * the whole test configuration from BleData, and SetRealtimeClockCommand sets the unit's clock.
 * Date and Time read BleData afresh each time they are asked for.
 */
using System;
using System.Collections.ObjectModel;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;

namespace PBV8015.ViewModels
{
    public class ConfigurationPageViewModel : ViewModelBase
    {
        #region Public Properties
        private ObservableCollection<SettingsListItem> settingsList;
        /// <summary>
        /// The same collection object as BleData.SettingsList, so changes made there show here
        /// without reassigning.
        /// </summary>
        public ObservableCollection<SettingsListItem> SettingsList
        {
            get { return settingsList; }
            set { SetProperty(ref settingsList, value); }
        }

        // The start time prompts: from today on, opening at the unit's start time.
        public DateTime MinDate => DateTime.Today;
        /// <summary>
        /// A start date in the past is shown as today: a start 30 days ago shows today's date,
        /// while Time still gives the stored time of day.
        /// </summary>
        public DateTime Date => BLEService.GetData().StartTime.Date > MinDate ? BLEService.GetData().StartTime.Date : MinDate;
        public TimeSpan Time => BLEService.GetData().StartTime.TimeOfDay;
        #endregion

        #region Public Commands
        private DelegateCommand<SettingsListItem> openTimeIntervalEntry;
        /// <summary>
        /// Each command is created on first use and then cached in its backing field.
        /// </summary>
        public DelegateCommand<SettingsListItem> OpenTimeIntervalEntry =>
            openTimeIntervalEntry ?? (openTimeIntervalEntry = new DelegateCommand<SettingsListItem>(item => Open("IntervalPopUpPage", item)));

        private DelegateCommand<SettingsListItem> openMaxTimePopup;
        public DelegateCommand<SettingsListItem> OpenMaxTimePopup =>
            openMaxTimePopup ?? (openMaxTimePopup = new DelegateCommand<SettingsListItem>(item => Open("MaxTimePopupPage", item)));

        private DelegateCommand openSystemInfo;
        public DelegateCommand OpenSystemInfo =>
            openSystemInfo ?? (openSystemInfo = new DelegateCommand(() => Open("SystemInfo")));

        private DelegateCommand openSerialConfig;
        public DelegateCommand OpenSerialConfig =>
            openSerialConfig ?? (openSerialConfig = new DelegateCommand(() => Open("SerialConfigPage")));

        private DelegateCommand openInputOutputStatus;
        public DelegateCommand OpenInputOutputStatus =>
            openInputOutputStatus ?? (openInputOutputStatus = new DelegateCommand(() => Open("InputOutputStatusPage")));

        private DelegateCommand openInputOutputConfig;
        public DelegateCommand OpenInputOutputConfig =>
            openInputOutputConfig ?? (openInputOutputConfig = new DelegateCommand(() => Open("InputOutputConfigPage")));

        async void Open(string page, SettingsListItem item = null)
        {
            NavigationParameters parameters = new NavigationParameters();
            // The item is added under "item" even when it is null, as for the pages opened without
            // one.
            parameters.Add("item", item);
            await NavigationService.NavigateAsync(page, parameters);
        }

        private DelegateCommand<string> setStartTime;
        public DelegateCommand<string> SetStartTime =>
            setStartTime ?? (setStartTime = new DelegateCommand<string>(ExecuteSetStartTime));

        void ExecuteSetStartTime(string dt)
        {
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read; StartTime is set first so that SetTestConfiguration sends the new value.
            BLEService.GetData().StartTime = DateTime.Parse(dt);
            BLEService.SetTestConfiguration();
        }

        private DelegateCommand<string> setRealtimeClockCommand;
        public DelegateCommand<string> SetRealtimeClockCommand =>
            setRealtimeClockCommand ?? (setRealtimeClockCommand = new DelegateCommand<string>(ExecuteSetRealtimeClockCommand));

        void ExecuteSetRealtimeClockCommand(string dt)
        {
            // Parsed and sent at once; nothing is stored in BleData.
            BLEService.SetRealtimeClock(DateTime.Parse(dt));
        }

        DelegateCommand _switchChanged;
        public DelegateCommand SwitchChanged =>
        _switchChanged ?? (_switchChanged = new DelegateCommand(ExecuteSwitchChangedAsync));

        void ExecuteSwitchChangedAsync()
        {
            // Sends the whole test configuration as BleData holds it; nothing here reads the
            // switch.
            BLEService.SetTestConfiguration();
        }
        #endregion

        #region Constructor
        public ConfigurationPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "Configuration";
            // Set once at construction; the list stays the one BleData owns.
            SettingsList = BLEService.GetData().SettingsList;
        }
        #endregion
    }
}
