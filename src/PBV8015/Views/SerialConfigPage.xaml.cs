/*
 * Settings list page that reacts to taps and switch toggles on SettingsListItem rows. Tapping a
 * row shows an alert chosen by BLE connection state. Toggling a row's switch while connected sets
 * a boolean item to 1 and "Enabled" or 0 and "Disabled", then runs the view model's SwitchChanged
 * command. Toggles made while disconnected change no item.
 */
using System;
using PBV8015.Models;
using PBV8015.Services;
using PBV8015.ViewModels;

using Xamarin.Forms;

using Acr.UserDialogs;

namespace PBV8015.Views
{
    public partial class SerialConfigPage : ContentPage
    {
        public SerialConfigPage()
        {
            InitializeComponent();

            // Selection is cleared after every tap so the same row can be tapped again; rows that
            // are not SettingsListItem get only this reset.
            list.ItemTapped += (object o, ItemTappedEventArgs e) =>
            {
                if (e.Item is SettingsListItem)
                {
                    var item = e.Item as SettingsListItem;

                    if (BLEService.IsConnected())
                    {
                        UserDialogs.Instance.Alert("Not supported in the current version", null, null);
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Please connect to device", null, null);
                    }
                }

                list.SelectedItem = null;
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        public SerialConfigPageViewModel ViewModel
        {
            get { return BindingContext as SerialConfigPageViewModel; }
        }

        private void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            // The switch must sit exactly two levels below its ViewCell in the template; otherwise
            // the cast gives null and reading BindingContext throws.
            var item = (((sender as Switch).Parent.Parent as ViewCell).BindingContext) as SettingsListItem;
            

            if (BLEService.IsConnected())
            {
                if (item is object && item.Type == ConfigType.BOOLEAN)
                {
                    if (e.Value == true)
                    {
                        item.Value = 1;
                        item.TextValue = "Enabled";
                    }
                    else
                    {
                        item.Value = 0;
                        item.TextValue = "Disabled";
                    }

                    // Runs after Value and TextValue are set, so the command sees the new state.
                    ViewModel.SwitchChanged.Execute();
                }
            }
            
        }
    }
}
