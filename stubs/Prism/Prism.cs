// Stand-in for Prism.Forms 7 and Prism.Plugin.Popups (not served here): MVVM base, commands, view-model
// autowiring, page registration and navigation (pages onto the nearest NavigationPage, popups onto the popup stack).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
        {
            NavigationService = new PageNavigationService(null);
            RegisterTypes(new ContainerRegistry());
            OnInitialized();
        }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView>(string name = null) where TView : Page;
    }

    internal sealed class ContainerRegistry : IContainerRegistry
    {
        public void RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            PageNavigationService.Pages[name ?? typeof(TView).Name] = typeof(TView);
        }
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        // Views.X gets ViewModels.XViewModel, with an INavigationService for that page if its constructor asks for one.
        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            if (value != true)
            {
                return;
            }
            var viewType = bindable.GetType();
            var viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            var constructor = viewModelType.GetConstructors().First();
            // Unlike Prism, which resolves every constructor parameter from its container, this
            // stub passes a new PageNavigationService for INavigationService parameters and null
            // for all others. It also always appends "ViewModel", where Prism appends only "Model"
            // to view names that already end in "View".
            bindable.BindingContext = constructor.Invoke(constructor.GetParameters()
                .Select(p => p.ParameterType == typeof(INavigationService) ? new PageNavigationService(bindable as Page) : null).ToArray());
        }
    }
}

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute()
        {
            executeMethod();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(T parameter)
        {
            executeMethod(parameter);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        object this[string key] { get; }

        bool ContainsKey(string key);
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name, INavigationParameters parameters = null);
    }

    public static class PopupNavigationExtensions
    {
        // Pops every popup, then tells the page now on top (and a TabbedPage's current tab) OnNavigatedTo.
        public static Task ClearPopupStackAsync(this INavigationService navigationService)
        {
            while (PopupNavigation.PopupStack.Count > 0)
            {
                PopupNavigation.PopAsync();
            }
            var mainPage = Application.Current.MainPage;
            PageNavigationService.Notify<INavigatedAware>((mainPage as NavigationPage)?.CurrentPage ?? mainPage,
                aware => aware.OnNavigatedTo(new NavigationParameters()));
            return Task.CompletedTask;
        }
    }
}

namespace Prism.Services
{
    public class PageNavigationService : INavigationService
    {
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        readonly Page page;

        public PageNavigationService(Page page)
        {
            this.page = page;
        }

        public Task NavigateAsync(string name, INavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            NavigationPage navigationPage = null;
            for (Element element = page; element != null && navigationPage == null; element = element.Parent)
            {
                navigationPage = element as NavigationPage;
            }
            // A leading "/" is not treated as absolute navigation as it is in Prism: the split
            // yields an empty first segment, which is looked up in Pages like any other name. The
            // page being left never gets OnNavigatedFrom, though Prism calls it.
            foreach (var segment in name.Split('/'))
            {
                var next = (Page)Activator.CreateInstance(Pages[segment]);
                Notify<INavigatingAware>(next, aware => aware.OnNavigatingTo(parameters));
                if (next is PopupPage popup)
                {
                    PopupNavigation.PushAsync(popup);
                }
                else if (navigationPage != null)
                {
                    navigationPage.PushAsync(next);
                }
                else
                {
                    Application.Current.MainPage = next;
                }
                Notify<INavigatedAware>(next, aware => aware.OnNavigatedTo(parameters));
                navigationPage = next as NavigationPage ?? navigationPage;
            }
            return Task.CompletedTask;
        }

        internal static void Notify<T>(Page page, Action<T> action)
        {
            // Only the BindingContext is notified here, while Prism also invokes the action on the
            // page itself when the page implements the interface.
            if (page?.BindingContext is T aware)
            {
                action(aware);
            }
            if ((page as TabbedPage)?.CurrentPage?.BindingContext is T current)
            {
                action(current);
            }
        }
    }
}
