/*
 * Code-behind for a popup page whose layout comes from compiled XAML.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PBV8015.ViewModels;

namespace PBV8015.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogDamperTimePopUpPage : PopupPage
    {
        /// <summary>
        /// Null while the binding context is unset or holds another type, since the as cast yields
        /// null rather than throwing.
        /// </summary>
        public LogDamperTimePopUpPageViewModel ViewModel => BindingContext as LogDamperTimePopUpPageViewModel;
        public LogDamperTimePopUpPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
