/*
 * Code-behind for a compiled-XAML popup page that exposes its binding context as a typed view
 * model.
 */
using PBV8015.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaxTimePopupPage : PopupPage
    {
        /// <summary>
        /// Null when BindingContext is unset or of another type.
        /// </summary>
        public MaxTimePopupPageViewModel ViewModel => BindingContext as MaxTimePopupPageViewModel;

        public MaxTimePopupPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
