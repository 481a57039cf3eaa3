/*
 * Code-behind for an input/output status list page: tapping a row clears its selection, and
 * flipping a row's switch while a BLE connection is up writes 1 or 0 and a matching label onto
 * that row's boolean setting, then runs the view model's SwitchChanged command.
 */
using PBV8015.Models;
using PBV8015.Services;
using PBV8015.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputOutputStatusPage : ContentPage
    {
        public InputOutputStatusPageViewModel ViewModel => BindingContext as InputOutputStatusPageViewModel;

        public InputOutputStatusPage()
        {
            InitializeComponent();

            list.ItemTapped += (o, e) =>
            {
                // Clearing the selection on every tap keeps rows from staying highlighted.
                list.SelectedItem = null;
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            // The switch's grandparent must be the row's ViewCell, whose binding context holds the
            // setting item.
            SettingsListItem item = ((sender as Switch).Parent.Parent as ViewCell).BindingContext as SettingsListItem;

            // When disconnected, or on a non-boolean row, the item stays unchanged and no command
            // runs.
            if (BLEService.IsConnected() &&
                item != null && item.Type == ConfigType.BOOLEAN)
            {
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

                // Runs only after Value and TextValue are updated.
                ViewModel.SwitchChanged.Execute();
            }
        }
    }
}
