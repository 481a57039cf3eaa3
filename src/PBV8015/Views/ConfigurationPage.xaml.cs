/*
 * Routes taps on a settings list and toggles of switches inside its cells to a
 * ConfigurationPageViewModel read from BindingContext. While BLEService reports a connection, a
 * tapped item's type picks the action: a view-model command, a date prompt followed by a time
 * prompt for the start time or device clock, or a text prompt. When disconnected, only the
 * system-info item opens and any other settings item shows an alert. A switch on a boolean item
 * sets the item's Value and TextValue and then runs SwitchChanged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Xamarin.Forms;
using Acr.UserDialogs;
using PBV8015.Services;
using PBV8015.ViewModels;
using PBV8015.Models;
using Plugin.BLE.Abstractions.Contracts;

namespace PBV8015.Views
{
    public partial class ConfigurationPage : ContentPage
    {
        /// <summary>
        /// Returns null when BindingContext is unset or of another type, and the handlers below use
        /// it without a check, so the view model must be bound before the user taps or toggles
        /// anything.
        /// </summary>
        public ConfigurationPageViewModel ViewModel
        {
            get { return BindingContext as ConfigurationPageViewModel; }
        } 

        public ConfigurationPage()
        {
            InitializeComponent();

            // Handles every tap on the list; items that are not SettingsListItem skip straight to
            // clearing the selection.
            list.ItemTapped += (o, e) =>
            {
                if (e.Item is SettingsListItem)
                {
                    var item = e.Item as SettingsListItem;
                    if (BLEService.IsConnected())
                    {
                        switch (item.Type)
                        {
                            // These two types take no action on tap here, even when connected.
                            case ConfigType.RESISTANCE:
                            case ConfigType.AHU_START_DELAY:
                                break;
                            case ConfigType.TIMEINTERVAL:
                                {
                                    ViewModel.OpenTimeIntervalEntry.Execute(item);
                                    break;
                                }
                            case ConfigType.MAXTIME:
                                {
                                    ViewModel.OpenMaxTimePopup.Execute(item);
                                    break;
                                }
                            case ConfigType.DATETIME:
                                {
                                    // The start time is chosen in two steps: the time prompt is
                                    // built and shown only after the date prompt returns Ok, so
                                    // cancelling the date skips the time entirely.
                                    var config = new DatePromptConfig();
                                    config.OkText = "Ok";
                                    config.CancelText = "Cancel";
                                    config.IsCancellable = true;
                                    // The earliest selectable day and the initial selection both
                                    // come from the view model, so the prompt opens on the
                                    // currently configured start date.
                                    config.MinimumDate = ViewModel.MinDate;
                                    config.SelectedDate = ViewModel.Date;

                                    config.OnAction += result =>
                                    {
                                        if (result.Ok)
                                        {
                                            var timeConfig = new TimePromptConfig();
                                            timeConfig.OkText = "Ok";
                                            timeConfig.CancelText = "Cancel";
                                            timeConfig.IsCancellable = true;
                                            timeConfig.Use24HourClock = true;
                                            timeConfig.SelectedTime = ViewModel.Time;

                                            timeConfig.OnAction = timeResult =>
                                            {
                                                if (timeResult.Ok)
                                                {
                                                    // SelectedDate.Date strips any time part, and the
                                                    // picked TimeSpan is added to it; a chosen day plus
                                                    // 14:05 gives that day at 14:05.
                                                    var dateTime = result.SelectedDate.Date + timeResult.SelectedTime;
                                                    // The command receives text rather than a DateTime,
                                                    // and the format keeps only minutes, so seconds are
                                                    // never sent.
                                                    ViewModel.SetStartTime.Execute(dateTime.ToString("yyyy/MM/dd HH:mm"));
                                                }
                                            };
                                            UserDialogs.Instance.TimePrompt(timeConfig);
                                        }
                                    };
                                    UserDialogs.Instance.DatePrompt(config);
                                    break;
                                }
                            case ConfigType.CLOCK:
                                {
                                    var config = new DatePromptConfig();
                                    config.OkText = "Ok";
                                    config.CancelText = "Cancel";
                                    config.IsCancellable = true;
                                    // Parsed with the invariant culture from a fixed string, so
                                    // the lower bound is the same whatever the phone's regional
                                    // settings are.
                                    config.MinimumDate = DateTime.ParseExact("01/01/2000 00:00:00", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);  // reasonable min limit
                                    // Both prompts start at the phone's local date and time, so
                                    // accepting them unchanged sets the device clock to the
                                    // phone's time, truncated to the minute.
                                    config.SelectedDate = DateTime.Now;
                                    config.OnAction += result =>
                                    {
                                        if (result.Ok)
                                        {
                                            var timeConfig = new TimePromptConfig();
                                            timeConfig.OkText = "Ok";
                                            timeConfig.CancelText = "Cancel";
                                            timeConfig.IsCancellable = true;
                                            timeConfig.Use24HourClock = true;
                                            // TimeOfDay gives the current time as a TimeSpan,
                                            // matching the type SelectedTime expects.
                                            timeConfig.SelectedTime = DateTime.Now.TimeOfDay;

                                            timeConfig.OnAction = timeResult =>
                                            {
                                                if (timeResult.Ok)
                                                {
                                                    var dateTime = result.SelectedDate.Date + timeResult.SelectedTime;
                                                    ViewModel.SetRealtimeClockCommand.Execute(dateTime.ToString("yyyy/MM/dd HH:mm"));
                                                }
                                            };
                                            UserDialogs.Instance.TimePrompt(timeConfig);
                                        }
                                    };
                                    UserDialogs.Instance.DatePrompt(config);
                                    break;
                                }
                            case ConfigType.TEXT:
                                {
                                    var config = new PromptConfig();
                                    config.OkText = "Ok";
                                    config.CancelText = "Cancel";
                                    config.IsCancellable = true;
                                    // The text prompt reads and writes SettingsList entry 6, not
                                    // the tapped item, so this relies on the text setting staying
                                    // at index 6; reordering the list would edit a different
                                    // entry.
                                    config.Text = ViewModel.SettingsList[6].TextValue;
                                    config.OnAction = result =>
                                    {
                                        if (result.Ok)
                                        {
                                            // Only an Ok result overwrites the stored text;
                                            // cancelling leaves it as it was, and no command runs
                                            // from this prompt.
                                            ViewModel.SettingsList[6].TextValue = result.Text;
                                        }
                                    };
                                    UserDialogs.Instance.Prompt(config);
                                    break;
                                }
                            // These last four types open their screens by running parameterless
                            // commands, unlike the interval and max-time commands, which receive
                            // the tapped item.
                            case ConfigType.SYSTEMINFO:
                                ViewModel.OpenSystemInfo.Execute();
                                break;
                            case ConfigType.SERIALCONFIG:
                                ViewModel.OpenSerialConfig.Execute();
                                break;
                            case ConfigType.IOSTATUS:
                                ViewModel.OpenInputOutputStatus.Execute();
                                break;
                            case ConfigType.IOCONFIG:
                                ViewModel.OpenInputOutputConfig.Execute();
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // System info is the only item reachable without a connection; every other
                        // SettingsListItem tap gets the alert instead.
                        if (item.Type == ConfigType.SYSTEMINFO)
                        {
                            ViewModel.OpenSystemInfo.Execute();
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Please connect to device");
                        }
                    }
                }
                // Runs after every tap, whichever branch ran, so no row stays highlighted as
                // selected.
                list.SelectedItem = null;
            };
        }
        /// <summary>
        /// Only calls the base implementation; the ViewModel property reads BindingContext on each
        /// access, so nothing needs caching here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            // Walks two parents up from the Switch to reach its ViewCell, so this depends on the
            // cell layout nesting the switch exactly one container deep; a different layout makes
            // the cast null and the BindingContext access throws.
            SettingsListItem item = ((sender as Xamarin.Forms.Switch).Parent.Parent as ViewCell).BindingContext as SettingsListItem;
            // When disconnected or when the cell's context is not a SettingsListItem, the item's
            // values are left untouched.
            if (BLEService.IsConnected() && item != null)
            {
                switch (item.Type)
                {
                    // Only boolean items react; any other type reaching this handler is ignored.
                    case ConfigType.BOOLEAN:
                        {
                            // The switch state maps to Value 1 with "Enabled" or Value 0 with
                            // "Disabled", keeping the number and the label in step.
                            if (e.Value)
                            {
                                item.Value = 1;
                                item.TextValue = "Enabled";
                            }
                            else
                            {
                                item.Value = 0;
                                item.TextValue = "Disabled";
                            }
                            // Runs after the item has been updated, so the command sees the new
                            // Value and TextValue.
                            ViewModel.SwitchChanged.Execute();
                            break;
                        }
                    default:
                        break;
                }
            }
        }
    }
}
