/*
 * Code-behind for a settings list page that handles row taps and row switch toggles for
 * SettingsListItem rows. Each handler first checks the Bluetooth connection through BLEService.
 * When connected, tapping an AHU_START_DELAY row opens a popup through the view-model. When
 * connected, toggling a BOOLEAN row stores 1 or 0 with matching text, then runs the view-model's
 * SwitchChanged command.
 */
using System;
using Acr.UserDialogs;
using PBV8015.Models;
using PBV8015.Services;
using PBV8015.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputOutputConfigPage : ContentPage
    {
        /// <summary>
        /// Yields null when BindingContext is not an InputOutputConfigPageViewModel.
        /// </summary>
        public InputOutputConfigPageViewModel ViewModel => BindingContext as InputOutputConfigPageViewModel;
        public InputOutputConfigPage ()
		{
			InitializeComponent ();

            list.ItemTapped += (sender, e) =>
            {
                if(e.Item != null)
                {
                    if (e.Item is SettingsListItem)
                    {
                        SettingsListItem item = e.Item as SettingsListItem;

                        // A disconnected tap shows the alert for any row type; a connected tap
                        // acts only on AHU_START_DELAY rows.
                        if(BLEService.IsConnected())
                        {
                            if (item.Type == ConfigType.AHU_START_DELAY)
                            {
                                ViewModel.OpenMaxTimePopup.Execute(item);
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Please connect to device");
                        }
                    }
                }

                (sender as ListView).SelectedItem = null;


            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        
        void OnSwitchToggled(Object sender, ToggledEventArgs e)
        {
            // Walks up exactly two parents from the Switch to reach its ViewCell, so this relies
            // on the XAML template's nesting depth.
            SettingsListItem item = ((sender as Switch).Parent.Parent as ViewCell).BindingContext as SettingsListItem;

            // A toggle while disconnected leaves the item unchanged and shows no alert.
            if(BLEService.IsConnected())
            {
                if (item != null)
                {
                    if(item.Type == ConfigType.BOOLEAN)
                    {
                        if(e.Value == true)
                        {
                            item.Value = 1;
                            item.TextValue = "Enabled";
                        }
                        else
                        {
                            item.Value = 0;
                            item.TextValue = "Disabled";
                        }
                        // Runs only after Value and TextValue are set, so the command sees the
                        // updated item.
                        ViewModel.SwitchChanged.Execute();
                    }
                }
            }
        }
    }
}
