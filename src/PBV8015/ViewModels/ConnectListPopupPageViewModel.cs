/*
 * Backs the device-list popup: arriving at it starts a scan that fills DeviceList, tapping a unit
 * connects to it and then closes the popup, and closing stops the scan, sends "PopupClosed"
 * through MessagingCenter and clears the popup stack.
 */
using System;
using System.Collections.ObjectModel;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class ConnectListPopupPageViewModel : ViewModelBase
    {
        #region Public Properties
        private ObservableCollection<BTDevice> deviceList;
        public ObservableCollection<BTDevice> DeviceList
        {
            get { return deviceList; }
            set { SetProperty(ref deviceList, value); }
        }
        #endregion

        #region Public Commands
        private DelegateCommand<BTDevice> deviceClicked;
        public DelegateCommand<BTDevice> DeviceClicked =>
            deviceClicked ?? (deviceClicked = new DelegateCommand<BTDevice>(ExecuteDeviceClicked));

        async void ExecuteDeviceClicked(BTDevice device)
        {
            // Close runs only after Connect finishes, initial requests included; if Connect
            // throws, the exception leaves this async void method and the popup stays open.
            await BLEService.Connect(device.Device);
            ExecuteClose();
        }

        DelegateCommand _close;
        public DelegateCommand Close =>
        _close ?? (_close = new DelegateCommand(ExecuteClose));

        async void ExecuteClose()
        {
            // After a tap, Connect has already stopped the scan; closing without a tap needs this
            // call.
            BLEService.StopScan();
            MessagingCenter.Send<object>(this, "PopupClosed");
            await NavigationService.ClearPopupStackAsync();
        }
        #endregion

        #region Constructor
        public ConnectListPopupPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // A fresh list for each view model, so each popup starts with no units.
            DeviceList = new ObservableCollection<BTDevice>();
        }
        #endregion

        #region Navigation
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            BLEService.StartScan(DeviceList);
        }
        #endregion
    }
}
