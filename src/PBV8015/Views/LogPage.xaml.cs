/*
 * Code-behind for a log page: tapping a log event with event id 16 passes it to the view model's
 * OpenDamperDetail command, and every tap clears the selection.
 */
using PBV8015.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PBV8015.Views
{
	public partial class LogPage : ContentPage
	{
		public LogPage()
		{
			InitializeComponent();
            // Hooked up after InitializeComponent, which creates logList.
            logList.ItemTapped += (o, e) =>
            {
                if (e.Item is Models.LogEvent)
                {
                    var item = e.Item as Models.LogEvent;
                    switch (item.EventId)
                    {
                        case 16:
                                ViewModel.OpenDamperDetail.Execute(item);   
                            break;
                    }
                }
                // Clearing the selection lets the same row fire ItemTapped again.
                logList.SelectedItem = null;
            };
                    
		}
        /// <summary>
        /// Null when BindingContext is unset or of another type.
        /// </summary>
        public LogPageViewModel ViewModel => BindingContext as LogPageViewModel;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
	}
}
