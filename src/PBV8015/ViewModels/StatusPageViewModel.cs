using System;
using Acr.UserDialogs;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace PBV8015.ViewModels
{
    /// <summary>
    /// Status page logic: it binds to the shared BLE data object, toggles the connection, starts a
    /// manual test and resets alarms. A popupOpen flag stops the connect list popup from opening
    /// twice. The flag is cleared by a "PopupClosed" message and by the navigation callbacks.
    /// </summary>
    public class StatusPageViewModel : ViewModelBase
    {
        #region Public Properties
        private BleData data;
        public BleData Data
        {
            get { return data; }
            set { SetProperty(ref data, value); }
        }
        private string connectButtonText;
        public string ConnectButtonText
        {
            get { return connectButtonText; }
            set { SetProperty(ref connectButtonText, value); }
        }
        #endregion

        #region Public Commands
        private DelegateCommand startTest;
        public DelegateCommand StartTest =>
            startTest ?? (startTest = new DelegateCommand(ExecuteStartTest));

        void ExecuteStartTest()
        {
            // A manual test is only requested while connected; otherwise the user is told to
            // connect first.
            if (Data.IsConnected)
            {
                BLEService.ActivateManualTest();
            }
            else
            {
                UserDialogs.Instance.Alert("Please connect to a device");
            }
        }

        DelegateCommand _resetCommand;
        public DelegateCommand ResetCommand =>
        _resetCommand ?? (_resetCommand = new DelegateCommand(ExecuteResetCommand));

        void ExecuteResetCommand()
        {
            // The alarm reset is sent without checking the connection state.
            BLEService.ResetAlarm();
        }

        private bool popupOpen;

        private ObservableCollection<Damper> _dampers;
        public ObservableCollection<Damper> Dampers
        {
            get { return _dampers; }
            set
            {
                SetProperty(ref _dampers, value);
            }
        }

        DelegateCommand _connect;
        public DelegateCommand Connect =>
        _connect ?? (_connect = new DelegateCommand(ExecuteConnectAsync));

        async void ExecuteConnectAsync()
        {
            // The timer is stopped before either branch, including when a popup is already open
            // and nothing else happens.
            BLEService.StopTimer();
            if (Data.IsConnected)
            {
                BLEService.Disconnect();
            }
            else
            {
                if (!popupOpen)
                {
                    if (BLEService.GetBluetoothState())
                    {
                        // Set before the awaited navigation so that repeated taps cannot push a
                        // second connect list popup.
                        popupOpen = true;
                        await NavigationService.NavigateAsync("ConnectListPopupPage");
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Bluetooth turned off \nPlease turn on bluetooth to connect");
                    }
                }
            }
        }
        #endregion

        #region Constructor
        public StatusPageViewModel(INavigationService navigationService)
       : base(navigationService)
        {
            Title = "Status";
            Data = BLEService.GetData();
            
            ConnectButtonText = "Connect";

            // Any message named "PopupClosed" sent with Object as the sender type clears the
            // guard, allowing the connect popup to be opened again.
            MessagingCenter.Subscribe<Object>(this, "PopupClosed", (sender) =>  { popupOpen = false; });
        }
        #endregion

        #region Navigation
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            popupOpen = false;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Also cleared on the way in, so a flag left set when the page was last left does not
            // block connecting.
            popupOpen = false;
        }
        #endregion
    }
}
