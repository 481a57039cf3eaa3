/*
 * Backs the input/output configuration page: it shows BleData's InputOutputConfig list, opens the
 * max-time popup for a tapped item, passing it under the key "item", and after a switch change
 * writes the input/output configuration record built from BleData.
 */
using System.Collections.ObjectModel;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;

namespace PBV8015.ViewModels
{
    public class InputOutputConfigPageViewModel : ViewModelBase
    {
        #region Public Properties
        private ObservableCollection<SettingsListItem> inputOutputConfig;
        public ObservableCollection<SettingsListItem> InputOutputConfig
        {
            get { return inputOutputConfig; }
            set { SetProperty(ref inputOutputConfig, value); }
        }
        #endregion

        #region Public Commands
        private DelegateCommand<SettingsListItem> openMaxTimePopup;
        public DelegateCommand<SettingsListItem> OpenMaxTimePopup =>
            openMaxTimePopup ?? (openMaxTimePopup = new DelegateCommand<SettingsListItem>(ExecuteOpenMaxTimePopup));

        /// <summary>
        /// Navigates the same way as OpenMaxTimePopup in ConfigurationPageViewModel.
        /// </summary>
        async void ExecuteOpenMaxTimePopup(SettingsListItem item)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("item", item);
            await NavigationService.NavigateAsync("MaxTimePopupPage", parameters);
        }

        DelegateCommand _switchChanged;
        public DelegateCommand SwitchChanged =>
        _switchChanged ?? (_switchChanged = new DelegateCommand(ExecuteSwitchChangedAsync));

        void ExecuteSwitchChangedAsync()
        {
            // The record sent carries only BleData's activation delay, with four zero bytes before
            // it; the switch's own value is not read here.
            BLEService.SetInputOutputConfig();
        }
        #endregion

        #region Constructor
        public InputOutputConfigPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            InputOutputConfig = BLEService.GetData().InputOutputConfig;
        }
        #endregion
    }
}
