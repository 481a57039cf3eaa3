/*
 * Code-behind for a popup page with compiled XAML, exposing its binding context as a typed view
 * model.
 */
using PBV8015.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Forms9Patch;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntervalPopUpPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Yields null while the binding context is unset or of another type, because the cast uses
        /// as.
        /// </summary>
        public IntervalPopUpPageViewModel ViewModel => BindingContext as IntervalPopUpPageViewModel;

        public IntervalPopUpPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Only forwards to the base handler.
            base.OnBindingContextChanged();
        }
    }
}
