/*
 * Shows a popup list of Bluetooth devices; tapping a BTDevice row passes it to the view model's
 * DeviceClicked command, and pressing back stops scanning and broadcasts "PopupClosed" before the
 * popup closes.
 */
using PBV8015.Services;
using PBV8015.ViewModels;
using PBV8015.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism;
using Prism.Ioc;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectListPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Yields null when the binding context is any other type.
        /// </summary>
        public ConnectListPopupPageViewModel ViewModel => BindingContext as ConnectListPopupPageViewModel;

        public ConnectListPopupPage()
        {
            InitializeComponent();
            list.ItemTapped += (o, e) =>
            {
                // Taps on items that are not BTDevice are ignored.
                if(e.Item is BTDevice)
                {
                    var item = e.Item as BTDevice;
                    ViewModel.DeviceClicked.Execute(item);
                }
            };
        }

        protected override bool OnBackButtonPressed()
        {
            BLEService.StopScan();
            // Sent with this page as the sender, under the "PopupClosed" message name.
            MessagingCenter.Send<object>(this, "PopupClosed");
            return base.OnBackButtonPressed();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

    }
}
