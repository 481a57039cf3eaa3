/*
 * Checks the app's state right after start: tab order and selection, placeholder test times,
 * damper rows, which buttons are shown, and configuration rows.
 */
using System.Linq;
using Xunit;

namespace PBV8015.Tests
{
    public class StartTests : AppTests
    {
        [Fact]
        public void StartShowsTheThreeTabsWithDampersAndSettings()
        {
            Assert.Equal(new[] { "Status", "Configuration", "Log" }, Menu.Children.Select(p => p.Title));
            Assert.Same(StatusTab, Menu.CurrentPage);
            var texts = Texts(StatusTab);
            Assert.Equal(new[] { "Last test: ", "--/--/---- --:--:--", "Next test: ", "--/--/---- --:--:--" }, texts.Take(4));
            // Rows 0 to 7 must each hold exactly one text, Damper 1 to Damper 8 in order; Single
            // fails on a row with more or fewer texts.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "Damper " + i), Enumerable.Range(0, 8).Select(i => Row(StatusTab, i).Single()));
            Assert.NotNull(ButtonOn(StatusTab, "Start Test"));
            Assert.NotNull(ButtonOn(StatusTab, "Connect"));
            Assert.Null(ButtonOn(StatusTab, "Reset"));
            Assert.Equal(11, List(ConfigurationTab).TemplatedItems.Count);
            Assert.Equal(new[] { "Test Enabled", "Disabled" }, Row(ConfigurationTab, 0));
        }
    }
}
