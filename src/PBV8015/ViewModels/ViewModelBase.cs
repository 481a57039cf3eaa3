/*
 * Base class for navigable view models. It keeps the Prism navigation service for subclasses,
 * provides a bindable Title, and supplies empty virtual navigation and destroy hooks. Subclasses
 * override these hooks, so calling the base versions adds no behaviour.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace PBV8015.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, INavigatedAware, INavigatingAware, IDestructible
    {
        protected INavigationService NavigationService { get; private set; }
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;

        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }
        public virtual void OnNavigatedTo(INavigationParameters parameters) { }
        public virtual void OnNavigatingTo(INavigationParameters parameters) { }
        public virtual void Destroy() { }
    }
}
