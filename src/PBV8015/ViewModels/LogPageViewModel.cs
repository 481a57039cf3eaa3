/*
 * Lists the log events held in the data object from BLEService. Tapping an event opens the damper
 * detail popup with that event as the "item" parameter. A popupOpen flag stops repeated taps from
 * stacking popups, and the navigation callbacks clear it when the page is shown again.
 */
using System;
using Acr.UserDialogs;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;

using System.Collections.ObjectModel;

namespace PBV8015.ViewModels
{
    public class LogPageViewModel : ViewModelBase
    {
        #region Public Properties
        private ObservableCollection<LogEvent> logEvents;
        public ObservableCollection<LogEvent> LogEvents
        {
            get { return logEvents; }
            set { SetProperty(ref logEvents, value); }
        }
        #endregion
        #region Public Commands
        private DelegateCommand<LogEvent> openDamperDetail;
        public DelegateCommand<LogEvent> OpenDamperDetail =>
            openDamperDetail ?? (openDamperDetail = new DelegateCommand<LogEvent>(ExecuteOpenDamperDetailAsync));

        public bool popupOpen { get; set; }
        private async void ExecuteOpenDamperDetailAsync(LogEvent logEvent)
        {
            if (!popupOpen)
			{
				NavigationParameters parameters = new NavigationParameters();
                parameters.Add("item", logEvent);
                // Set before the awaited navigation, so a second tap while the popup is opening is
                // ignored.
                popupOpen = true;

                await NavigationService.NavigateAsync("LogDamperTimePopUpPage", parameters);
            }
        }
        #endregion
        #region Constructor
        public LogPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "Log";

            // The list shows the LogEvents collection held in the data object returned by GetData.
            LogEvents = BLEService.GetData().LogEvents;  
            popupOpen = false;
        }
        #endregion

        #region Navigation
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);

            // Clears the guard when the page is being returned to, so the next tap can open a
            // popup again.
            popupOpen = false;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Clears the guard again once navigation to this page has completed.
            popupOpen = false;
        }
        #endregion
    }
}
