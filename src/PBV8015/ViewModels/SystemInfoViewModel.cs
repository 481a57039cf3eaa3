/*
 * Exposes the system information items from BLEService.GetSystemInfo as a bindable collection. Its
 * clock command parses the supplied date and time text and sends it to the device. It then shows
 * that text in the fourth item of the list.
 */
using System;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class SystemInfoViewModel : BindableBase
    {
        private ObservableCollection<SettingsListItem> sysInfo;
        public ObservableCollection<SettingsListItem> SysInfo
        {
            get { return sysInfo; }
            set { SetProperty(ref sysInfo, value); }
        }


        private DelegateCommand<string> setRealtimeClockCommand;
        public DelegateCommand<string> SetRealtimeClockCommand =>
            setRealtimeClockCommand ?? (setRealtimeClockCommand = new DelegateCommand<string>(ExecuteSetRealtimeClockCommand));

        void ExecuteSetRealtimeClockCommand(string dt)
        {
            // DateTime.Parse uses the current culture and throws FormatException for unparseable
            // text, so the list is only updated after a successful parse and send call. Indexing
            // at 3 needs at least four items in SysInfo.
            BLEService.SetRealtimeClock(DateTime.Parse(dt));
            SysInfo[3].TextValue = dt;
        }

        DelegateCommand _switchChanged;
        public DelegateCommand SwitchChanged =>
        _switchChanged ?? (_switchChanged = new DelegateCommand(ExecuteSwitchChangedAsync));

        void ExecuteSwitchChangedAsync()
        {
        }

        public SystemInfoViewModel()
        {
            SysInfo = BLEService.GetSystemInfo();
        }

        
    }
}
