/*
 * Sets up one shared App and returns it to a known state before every test, then offers helpers
 * that read and tap the screen the way a user would. The static constructor creates the App once
 * per process. Each instance constructor disconnects, selects the Status tab, closes popups and
 * pushed pages, clears recorded dialogs, turns Bluetooth on and puts two fresh units in range. The
 * helpers walk logical children depth first and skip hidden subtrees. Tests run one at a time
 * because the App, adapter, popup stack and dialog record are process-wide statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using PBV8015;
using PBV8015.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PBV8015.Tests
{
    // The app as the phone runs it: one App for the process, driven through its pages as a user taps them,
    // against simulated units in range. Each test starts unconnected on the Status tab with fresh units.
    public abstract class AppTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own Unit with
        /// default settings.
        /// </summary>
        protected readonly SimulatedController Unit = new SimulatedController("PBV8015 Office", new Guid("00000000-0000-0000-0000-0a1b2c3d4e5f"), -62);

        static AppTests()
        {
            new App();
        }

        protected AppTests()
        {
            // Disconnecting first means the resets below act on an unconnected app.
            BLEService.Disconnect();
            foreach (var damper in BLEService.GetData().Dampers)
            {
                // damper names outlive a disconnect (BleData.Clear keeps them); a new process starts with these
                damper.Name = "Damper " + (damper.Number + 1);
            }
            Menu.CurrentPage = Menu.Children[0];
            // Closes any popup a previous test left open, such as an unanswered connect list.
            new PageNavigationService(null).ClearPopupStackAsync();
            while (Navigation.NavigationStack.Count > 1)
            {
                Navigation.PopAsync();
            }
            UserDialogs.Instance.Alerts.Clear();
            UserDialogs.Instance.Pending = null;
            CrossBluetoothLE.Current.State = BluetoothState.On;
            // Hall is listed first, so Unit is always row 1 in the connect popup.
            CrossBluetoothLE.Current.Adapter.DevicesInRange = new List<SimulatedController>
            {
                new SimulatedController("PBV8015 Hall", new Guid("00000000-0000-0000-0000-001122334455"), -90), Unit
            };
        }

        /// <summary>
        /// MainPage is a NavigationPage whose root page is the tabbed menu; other pages are pushed
        /// above it.
        /// </summary>
        protected static NavigationPage Navigation => (NavigationPage)Application.Current.MainPage;

        protected static TabbedPage Menu => (TabbedPage)Navigation.NavigationStack[0];

        protected static Page StatusTab => Menu.Children[0];

        protected static Page ConfigurationTab => Menu.Children[1];

        protected static Page LogTab => Menu.Children[2];

        protected static Page Popup => PopupNavigation.PopupStack.LastOrDefault();

        protected static List<string> Alerts => UserDialogs.Instance.Alerts;

        /// <summary>
        /// The dialog config still waiting for an answer, cast to the type the test expects; a
        /// wrong type throws.
        /// </summary>
        protected static T Pending<T>() => (T)UserDialogs.Instance.Pending;

        // Every element under root that is shown, depth first.
        protected static IEnumerable<Element> Shown(Element root)
        {
            // A hidden element hides its whole subtree, as on the printed screen.
            if (root is VisualElement visual && !visual.IsVisible)
            {
                return Enumerable.Empty<Element>();
            }
            return new[] { root }.Concat(root.LogicalChildren.SelectMany(Shown));
        }

        protected static List<string> Texts(Element root)
        {
            // Only non-empty label texts, in depth-first order; tests index into this list, so
            // adding or hiding a label shifts those positions.
            return Shown(root).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        protected static Button ButtonOn(Element root, string text)
        {
            // Null when no shown button has this text; throws if two shown buttons do.
            return Shown(root).OfType<Button>().SingleOrDefault(b => b.Text == text);
        }

        protected static void Tap(Element root, string text)
        {
            ButtonOn(root, text).SendClicked();
        }

        protected static ListView List(Page page)
        {
            return Shown(page).OfType<ListView>().First();
        }

        protected static List<string> Row(Page page, int index)
        {
            return Texts(List(page).TemplatedItems[index]);
        }

        protected static void TapRow(Page page, int index)
        {
            List(page).NotifyRowTapped(index);
        }

        // Opens the connect popup and taps the row of Unit.
        protected void Connect()
        {
            Tap(StatusTab, "Connect");
            // FindIndex gives -1 if Unit's name appears in no row, and tapping that row index
            // would fail.
            TapRow(Popup, List(Popup).TemplatedItems.ToList().FindIndex(c => Texts(c).Contains(Unit.Name)));
        }
    }
}
