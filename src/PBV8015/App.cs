/*
 * Starts the app through Prism, which calls RegisterTypes before OnInitialized: each page is
 * registered under its type name, then the navigation path "NavigationPage/MenuTappedPage" opens
 * the tab page inside a navigation page, so the other pages can be pushed on top of it.
 */
using PBV8015.Views;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace PBV8015
{
    public class App : PrismApplication
    {
        protected override async void OnInitialized()
        {
            await NavigationService.NavigateAsync("NavigationPage/MenuTappedPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Every name used in a navigation path or passed to NavigateAsync, such as
            // "IntervalPopUpPage" in ConfigurationPageViewModel, must be registered here.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MenuTappedPage>();
            containerRegistry.RegisterForNavigation<ConnectListPopupPage>();
            containerRegistry.RegisterForNavigation<IntervalPopUpPage>();
            containerRegistry.RegisterForNavigation<MaxTimePopupPage>();
            containerRegistry.RegisterForNavigation<LogDamperTimePopUpPage>();
            containerRegistry.RegisterForNavigation<SystemInfo>();
            containerRegistry.RegisterForNavigation<SerialConfigPage>();
            containerRegistry.RegisterForNavigation<InputOutputStatusPage>();
            containerRegistry.RegisterForNavigation<InputOutputConfigPage>();
        }
    }
}
