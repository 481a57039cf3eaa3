// Stand-in for Xamarin.Forms (not served here): the application and its pages.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        /// <summary>
        /// Unlike Xamarin.Forms, setting this does not make the page a child of the application, so
        /// the application's BindingContext does not reach it.
        /// </summary>
        public Page MainPage { get; set; }
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }

        // What the platform does when the back button is pressed: true when the page handled it.
        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get => content;
            set => SetChild(ref content, value);
        }
    }

    [ContentProperty("Children")]
    public class TabbedPage : Page
    {
        public TabbedPage()
        {
            Children = new ElementCollection<Page>(page =>
            {
                page.Parent = this;
                CurrentPage = CurrentPage ?? page;
            });
        }

        public IList<Page> Children { get; }

        public Page CurrentPage { get; set; }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> stack = new List<Page>();

        public IReadOnlyList<Page> NavigationStack => stack;

        public Page CurrentPage => stack.LastOrDefault();

        public Task PushAsync(Page page)
        {
            page.Parent = this;
            stack.Add(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike Xamarin.Forms, this also pops the root page.
        /// </summary>
        public Task<Page> PopAsync()
        {
            var page = CurrentPage;
            stack.Remove(page);
            page.Parent = null;
            return Task.FromResult(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
            {
                return true;
            }
            if (stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }
    }
}
