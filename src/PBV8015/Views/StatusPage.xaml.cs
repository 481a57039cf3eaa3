/*
 * Lets the user rename a damper by tapping its row in the list while BLE is connected. A prompt
 * prefilled with the current name appears, and on OK the name is set on the model and sent through
 * BLEService with the damper's number.
 */
using PBV8015.Models;
using PBV8015.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using PBV8015.ViewModels;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusPage : ContentPage
    {
        /// <summary>
        /// Null when BindingContext is not a StatusPageViewModel.
        /// </summary>
        public StatusPageViewModel ViewModel => BindingContext as StatusPageViewModel;

        public StatusPage ()
		{
			InitializeComponent ();

            list.ItemTapped += (o, e) =>
            {
                if (e.Item is Damper)
                {
                    var damper = e.Item as Damper;

                    // When not connected the tap only clears the selection.
                    if (BLEService.IsConnected())
                    {

                        UserDialogs.Instance.Prompt(new PromptConfig
                        {
                            OkText = "Ok",
                            CancelText = "Cancel",
                            Title = "Damper name:",
                            IsCancellable = true,
                            Text = damper.Name,
                            OnAction = (result =>
                            {
                                if (result.Ok)
                                {
                                    // Cancel leaves the name untouched; OK applies the entered
                                    // text as is, even empty.
                                    damper.Name = result.Value;
                                    BLEService.SetDamperName(damper.Number, damper.Name);
                                }
                            })

                        });

                    }

                }


                // Runs right after the prompt opens, not after it closes, so the row never stays
                // selected.
                list.SelectedItem = null;
            };
        }
	}
}
