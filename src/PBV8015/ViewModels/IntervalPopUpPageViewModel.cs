/*
 * Edits an interval held as whole minutes on a SettingsListItem, shown as separate day, hour and
 * minute fields. On navigation the stored minutes are split into the three fields. Number-pad
 * presses then fill the active field two digits at a time, moving Days to Hours to Minutes and
 * back to Days. Tapping a label jumps to that field. OK with the save flag writes the total
 * minutes and a text form back to the item, sends the test configuration, and then closes the
 * popup either way.
 */
using System;
using PBV8015.Models;
using PBV8015.Services;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;

namespace PBV8015.ViewModels
{
    public class IntervalPopUpPageViewModel : ViewModelBase
    {
        #region Public Properties 

        /// <summary>
        /// The item being edited; its Value is a total in minutes and its TextValue is the
        /// displayed form.
        /// </summary>
        private SettingsListItem item;
        public SettingsListItem Item
        {
            get { return item; }
            set { SetProperty(ref item, value); }
        }

        private int days;
        public int Days
        {
            get { return days; }
            set { SetProperty(ref days, value); }
        }

        private int hours;
        public int Hours
        {
            get { return hours; }
            set { SetProperty(ref hours, value); }
        }

        private int minutes;
        public int Minutes
        {
            get { return minutes; }
            set { SetProperty(ref minutes, value); }
        }
        private string activeLabel;
        public string ActiveLabel
        {
            get { return activeLabel; }
            set { SetProperty(ref activeLabel, value); }
        }

        /// <summary>
        /// True when the next digit starts the active field afresh, false when it is appended as a
        /// second digit.
        /// </summary>
        private bool firstEntry;
        public bool FirstEntry
        {
            get { return firstEntry; }
            set { SetProperty(ref firstEntry, value); }
        }

        #endregion 

        #region Public Commands
        private DelegateCommand<string> okClicked;
        public DelegateCommand<string> OkClicked =>
            okClicked ?? (okClicked = new DelegateCommand<string>(ExecuteOkClicked));

        async void ExecuteOkClicked(string saveValue)
        {
            
            // bool.ToString gives "True", so only that exact, case-sensitive parameter saves; any
            // other string just closes the popup.
            if (saveValue == true.ToString())
            {
                
                Item.TextValue = Days + " days " + Hours + " hours " + Minutes + " minutes";
                // Example: 1 day, 2 hours, 30 minutes gives 1440 + 120 + 30 = 1590 minutes.
                Item.Value = Days * 24 * 60 + Hours * 60 + Minutes; 
                BLEService.SetTestConfiguration();
            }
            // Runs whether or not the value was saved, so cancel and OK both dismiss every open
            // popup.
            await NavigationService.ClearPopupStackAsync();
            
        }

        private DelegateCommand<string> onNumberClicked;
        public DelegateCommand<string> OnNumberClicked =>
            onNumberClicked ?? (onNumberClicked = new DelegateCommand<string>(ExecuteOnNumberClicked));

        /// <summary>
        /// Example: with Days active and a fresh entry, pressing 1 sets Days to 1; pressing 2 then
        /// makes Days 12 and moves to Hours for a new entry. Each field therefore holds 0 to 99.
        /// </summary>
        void ExecuteOnNumberClicked(string n)
        {
            // Convert.ToInt32 throws FormatException for non-numeric text and returns 0 for null.
            int number = Convert.ToInt32(n);
            // A label other than these three leaves every field unchanged.
            switch (ActiveLabel)
            {
                case "Days":
                    if (FirstEntry)
                    {
                        FirstEntry = false;
                        Days = number;
                    }
                    else
                    {
                        Days = Days * 10 + number;
                        ActiveLabel = "Hours";
                        FirstEntry = true;
                    }
                    break;
                case "Hours":
                    if (FirstEntry)
                    {
                        FirstEntry = false;
                        Hours = number;
                    }
                    else
                    {
                        Hours = Hours * 10 + number;
                        ActiveLabel = "Minutes";
                        FirstEntry = true;

                    }
                    break;
                case "Minutes":
                    if (FirstEntry)
                    {
                        FirstEntry = false;
                        Minutes = number;
                    }
                    else
                    {
                        Minutes = Minutes * 10 + number;
                        ActiveLabel = "Days";
                        FirstEntry = true;
                    }
                    break;
            }
        }

        private DelegateCommand<string> onClickLabel;
        public DelegateCommand<string> OnClickLabel =>
            onClickLabel ?? (onClickLabel = new DelegateCommand<string>(ExecuteOnClickLabel));

        /// <summary>
        /// Selecting a field restarts its two-digit entry, so the next digit replaces its value.
        /// </summary>
        void ExecuteOnClickLabel(string label)
        {
            ActiveLabel = label;
            FirstEntry = true;
        }
        #endregion

        #region Constructor
        public IntervalPopUpPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Entry begins on the Days field, and the first digit replaces the loaded value.
            ActiveLabel = "Days";
            FirstEntry = true;

        }
        #endregion

        #region Navigation

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("item"))
            {
                Item = parameters["item"] as SettingsListItem;

                // Example: Value 1590 gives 1590 / 1440 = 1 day, 1590 % 1440 = 150, 150 / 60 = 2
                // hours, 150 % 60 = 30 minutes.
                Days = Item.Value / (24 * 60);
                Hours = (Item.Value % (24 * 60)) / 60;
                Minutes = (Item.Value % (24 * 60)) % 60;
            }
        }
        #endregion
    }
}
