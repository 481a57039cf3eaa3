// The host's part: what the phone's start-up code does (create App, which starts the app), then the screen that
// shows, printed: tab titles, the selected page's title, labels, buttons, switches and list rows.
using System;
using System.Collections.Generic;
using System.Linq;
using PBV8015;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            new App();
            Print(Application.Current.MainPage);
            foreach (var popup in PopupNavigation.PopupStack)
            {
                Print(popup);
            }
        }

        static void Print(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case NavigationPage navigation:
                    Print(navigation.CurrentPage);
                    return;
                case TabbedPage tabs:
                    Console.WriteLine("Tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
                    Print(tabs.CurrentPage);
                    return;
                case Page page:
                    Console.WriteLine("== " + page.Title + " ==");
                    break;
                case ViewCell cell:
                    Console.WriteLine("- " + string.Join("  ", Texts(cell)));
                    return;
                case Label _:
                case Button _:
                case Switch _:
                    foreach (var text in Texts(element))
                    {
                        Console.WriteLine(text);
                    }
                    return;
            }
            foreach (var child in element.LogicalChildren)
            {
                Print(child);
            }
        }

        // The visible texts under element: labels as they read, buttons in brackets, switches on/off,
        // boxes in a row as filled or empty marks (a damper's state lamp, a unit's signal bars).
        static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<string>();
            }
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? Enumerable.Empty<string>() : new[] { label.Text };
                case Button button:
                    return new[] { "[ " + button.Text + " ]" };
                case Switch toggle:
                    return new[] { toggle.IsToggled ? "(on)" : "(off)" };
                case BoxView box:
                    return new[] { box.BackgroundColor.Equals(Color.LightGray) ? "□" : "■" };
            }
            return element.LogicalChildren.SelectMany(Texts);
        }
    }
}
