// Stand-in for Rg.Plugins.Popup (not served here): popup pages on a popup stack above the main page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // The platform's back button: the top popup gets it first and is closed unless it handles it;
        // with no popup open, backPressedHandler runs and false is returned.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.PopupStack;
            if (stack.Count == 0)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!stack[stack.Count - 1].SendBackButtonPressed())
            {
                PopupNavigation.PopAsync();
            }
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public ScaleAnimation Animation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack;

        public static Task PushAsync(PopupPage page)
        {
            stack.Add(page);
            return Task.CompletedTask;
        }

        public static Task PopAsync()
        {
            stack.RemoveAt(stack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
