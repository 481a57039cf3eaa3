/*
 * Bindable view model with no properties or commands; it only gives its page a binding context.
 */
using PBV8015.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class MenuTappedPageViewModel :BindableBase
    {
        


        public MenuTappedPageViewModel()
        {
        }
    }
}
