/*
 * Exposes the serial configuration items returned by BLEService.GetSerialConfig as a bindable
 * collection, loaded once when the view model is constructed. It derives from BindableBase rather
 * than ViewModelBase, so it has no navigation service or navigation callbacks.
 */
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
    public class SerialConfigPageViewModel : BindableBase
    {
        private ObservableCollection<SettingsListItem> serialConfig;
        public ObservableCollection<SettingsListItem> SerialConfig
        {
            get { return serialConfig; }
            set { SetProperty(ref serialConfig, value); }
        }

        DelegateCommand _switchChanged;
        public DelegateCommand SwitchChanged =>
        _switchChanged ?? (_switchChanged = new DelegateCommand(ExecuteSwitchChangedAsync));

        void ExecuteSwitchChangedAsync()
        {
        }

        public SerialConfigPageViewModel()
        {
            SerialConfig = BLEService.GetSerialConfig();
        }
    }
}
