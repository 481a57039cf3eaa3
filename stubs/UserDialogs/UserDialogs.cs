// Stand-in for Acr.UserDialogs (not served here): shows nothing; it keeps the alerts it was asked to show and the
// prompt that waits for an answer, which the host (or a test) gives by calling that prompt's OnAction.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public List<string> Alerts { get; } = new List<string>();

        // The last PromptConfig, DatePromptConfig or TimePromptConfig shown.
        public object Pending { get; set; }

        public void Alert(string message, string title = null, string okText = null)
        {
            // The title and okText are ignored and nothing is displayed, whereas Acr.UserDialogs
            // shows a dialog.
            Alerts.Add(message);
        }

        public void Prompt(PromptConfig config)
        {
            // The prompt is only stored, and it replaces any earlier prompt that has not been
            // answered.
            Pending = config;
        }

        public void DatePrompt(DatePromptConfig config)
        {
            Pending = config;
        }

        public void TimePrompt(TimePromptConfig config)
        {
            Pending = config;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }

    public class DatePromptConfig
    {
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public DateTime? MinimumDate { get; set; }
        public DateTime? SelectedDate { get; set; }
        public Action<DatePromptResult> OnAction { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public class TimePromptConfig
    {
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public bool IsCancellable { get; set; }
        public bool Use24HourClock { get; set; }
        public TimeSpan? SelectedTime { get; set; }
        public Action<TimePromptResult> OnAction { get; set; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan selectedTime)
        {
            Ok = ok;
            SelectedTime = selectedTime;
        }

        public bool Ok { get; }
        public TimeSpan SelectedTime { get; }
    }
}
