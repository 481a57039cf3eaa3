/*
 * Shows the activation and deactivation times of the dampers recorded in one log event, which is
 * passed in under the "item" key. On navigation it rebuilds a list that starts with a header row,
 * followed by one row per detail event. Each time is decoded from two bytes. The close command
 * dismisses the popup stack.
 */
using System;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace PBV8015.ViewModels
{
    public class LogDamperTimePopUpPageViewModel : ViewModelBase
    {
        #region Public Properties
        private LogEvent logEvent;
        public LogEvent LogEvent
        {
            get { return logEvent; }
            set { SetProperty(ref logEvent, value); }
        }

        private ObservableCollection<DamperTimes> damperTimes;

        public ObservableCollection<DamperTimes> DamperTimes
        {
            get { return damperTimes; }
            set { SetProperty(ref damperTimes, value); }
        }

        DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand =>
        _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteCloseCommandAsync));

        async void ExecuteCloseCommandAsync()
        {
            await NavigationService.ClearPopupStackAsync();
        }


        #endregion Public Commands
        #region Constructor
        public LogDamperTimePopUpPageViewModel(INavigationService navigationService) : base(navigationService)
        {

        }
        #endregion

        #region Navigation

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("item"))
            {
                LogEvent = parameters["item"] as LogEvent;

                DamperTimes = new ObservableCollection<DamperTimes>();
                // The first row carries the column titles, so the list can show headers as an
                // ordinary item.
                DamperTimes.Add(new DamperTimes { DamperName = "", ActivationTime = "Activate", DeactivationTime = "Deactivate" });
                foreach (LogEvent le in logEvent.DamperDetails)
                {
                    DamperTimes dt = new DamperTimes();
                    dt.DamperName = le.EventName;
                    // Reads the first two bytes as a little-endian count of tenths of a second.
                    // Example: bytes 44 and 1 give 44 | 256 = 300, which is shown as "30 s". Each
                    // parameter needs at least two bytes.
                    dt.ActivationTime = (((le.Parameter1[0] | (le.Parameter1[1] << 8)) / 10f)).ToString() + " s";
                    dt.DeactivationTime = (((le.Parameter2[0] | (le.Parameter2[1] << 8)) / 10f)).ToString() + " s";
                    DamperTimes.Add(dt);
                }
            }
        }
        #endregion
    }
}
