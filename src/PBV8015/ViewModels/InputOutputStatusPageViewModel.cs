/*
 * Exposes BleData's input/output status list and, after a switch change, writes the input/output
 * configuration record from BleData.
 */
using System.Collections.ObjectModel;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Mvvm;

namespace PBV8015.ViewModels
{
    public class InputOutputStatusPageViewModel : BindableBase
    {
        private ObservableCollection<SettingsListItem> inputOutputStatus;
        public ObservableCollection<SettingsListItem> InputOutputStatus
        {
            get { return inputOutputStatus; }
            set { SetProperty(ref inputOutputStatus, value); }
        }

        DelegateCommand _switchChanged;
        public DelegateCommand SwitchChanged =>
        _switchChanged ?? (_switchChanged = new DelegateCommand(ExecuteSwitchChangedAsync));

        void ExecuteSwitchChangedAsync()
        {
            BLEService.SetInputOutputConfig();
        }

        /// <summary>
        /// It takes no navigation service and derives from Prism's BindableBase rather than
        /// ViewModelBase, so it has no Title and cannot navigate.
        /// </summary>
        public InputOutputStatusPageViewModel()
        {
            InputOutputStatus = BLEService.GetData().InputOutputStatus;
        }
    }
}
