/*
 * Code-behind for a settings page that sends user edits to a bound SystemInfoViewModel once a
 * Bluetooth device is connected. Tapping a DATETIME row chains a date prompt into a time prompt
 * and passes the combined value as a string to SetRealtimeClockCommand. Tapping a FIRMWARE_VERSION
 * row shows a fixed alert. Toggling a row's Switch writes the new state into its BOOLEAN
 * SettingsListItem, then runs SwitchChanged. Both handlers show or change nothing while BLEService
 * reports no connection, except that a tap still clears the selection.
 */
using System;
using PBV8015.ViewModels;
using Xamarin.Forms;
using PBV8015.Models;
using PBV8015.Services;
using Acr.UserDialogs;
namespace PBV8015.Views
{
    public partial class SystemInfo : ContentPage
    {
        /// <summary>
        /// Returns null when BindingContext is not a SystemInfoViewModel, so the command calls
        /// below depend on the page being bound first.
        /// </summary>
        public SystemInfoViewModel ViewModel
        {
            get { return BindingContext as SystemInfoViewModel; }
        }

        public SystemInfo()
        {
            InitializeComponent();


            list.ItemTapped += (o, e) =>
            {
                if (e.Item is SettingsListItem)
                {
                    var item = e.Item as SettingsListItem;
                    if (BLEService.IsConnected())
                    {
                        switch (item.Type)
                        {


                            case ConfigType.DATETIME:
                                
                                // Limits the earliest pickable date to 1 January 2000, and starts
                                // the picker at the current moment.
                                var datePromptConfig = new DatePromptConfig
                                {
                                    OkText = "Ok",
                                    CancelText = "Cancel",
                                    IsCancellable = true,
                                    MinimumDate = DateTime.ParseExact("01/01/2000 00:00:00","dd/MM/yyyy HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture),
                                    SelectedDate = DateTime.Now,
                                    OnAction = result => {
                                        if (result.Ok)
                                        {
                                            var timePromptConfig = new TimePromptConfig
                                            {
                                                OkText = "Ok",
                                                CancelText = "Cancel",
                                                IsCancellable = true,
                                                Use24HourClock = true,
                                                SelectedTime = DateTime.Now.TimeOfDay,
                                                OnAction = timeResult =>
                                                {
                                                    if (timeResult.Ok)
                                                    {
                                                        // The time picker's value is added to the date at
                                                        // midnight, and the "HH:mm" format drops seconds, so
                                                        // a picked time of 09:07:45 is sent as "09:07".
                                                        var dateTime = result.SelectedDate.Date + timeResult.SelectedTime;
                                                        this.ViewModel.SetRealtimeClockCommand.Execute(dateTime.ToString("yyyy/MM/dd HH:mm"));
                                                    }
                                                }
                                            };
                                            // The time prompt opens only after the date is
                                            // confirmed, so cancelling either prompt sends nothing
                                            // to the view model.
                                            UserDialogs.Instance.TimePrompt(timePromptConfig);
                                        }

                                    }
                                };
                                UserDialogs.Instance.DatePrompt(datePromptConfig);
                                
                                break;

                            case ConfigType.FIRMWARE_VERSION:
                                UserDialogs.Instance.Alert("This is the newest version available");
                                break;


                        }

                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Please connect to device");
                    }

                }
                // Runs on every tap, whether connected or not and whatever the item type, so no
                // row stays highlighted.
                list.SelectedItem = null;
            };
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Expects the Switch to sit exactly two levels below its ViewCell; with any other
            // nesting the cast gives null and reading BindingContext throws.
            SettingsListItem item = ((sender as Switch).Parent.Parent as ViewCell).BindingContext as SettingsListItem;
            if (BLEService.IsConnected())
            {

                // Items of other types, or a null item, leave the toggle without effect.
                if (item != null && item.Type == ConfigType.BOOLEAN)
                {
                    if (e.Value)
                    {
                        // Value and TextValue are updated before the command runs, so the view
                        // model reads the new state.
                        item.Value = 1;
                        item.TextValue = "Enabled";

                    }
                    else
                    {
                        item.Value = 0;
                        item.TextValue = "Disabled";

                    }

                    // The command gets no parameter, so the changed item reaches it only through
                    // its own updated properties.
                    this.ViewModel.SwitchChanged.Execute();
                }
            }
        }
    }
}
