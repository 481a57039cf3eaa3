/*
 * Edits a seconds value on a SettingsListItem with a number pad that takes up to three digits. The
 * current value is loaded on navigation. OK with the save flag writes the seconds and text back to
 * the item. It then sends the input/output configuration for the AHU start delay, or the alarm
 * configuration for any other item type. The popup closes either way.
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
    public class MaxTimePopupPageViewModel : ViewModelBase
    {
        #region Public Properties 

        private SettingsListItem item;
        public SettingsListItem Item
        {
            get { return item; }
            set { SetProperty(ref item, value); }
        }

        private int seconds;
        public int Seconds
        {
            get { return seconds; }
            set { SetProperty(ref seconds, value); }
        }
        /// <summary>
        /// Position within the three-digit entry: 0 means the next digit replaces the value, and 1
        /// or more means it is appended.
        /// </summary>
        private int numberEntry;

        public int NumberEntry
        {
            get { return numberEntry; }
            set { SetProperty(ref numberEntry, value); }
        }
        #endregion 

        #region Public Commands
        private DelegateCommand<string> okClicked;
        public DelegateCommand<string> OkClicked =>
            okClicked ?? (okClicked = new DelegateCommand<string>(ExecuteOkClicked));

        async void ExecuteOkClicked(string saveValue)
        {
            
            // bool.ToString gives "True", so only that exact parameter saves.
            if (saveValue == true.ToString())
            {
                
                Item.TextValue = Seconds + " Seconds";
                Item.Value = Seconds;
                // The item type decides which configuration block is sent, so an AHU start delay
                // goes out with the input/output settings.
                if (Item.Type == ConfigType.AHU_START_DELAY)
                {
                    BLEService.SetInputOutputConfig();
                }
                else
                {
                    BLEService.SetAlarmConfig();
                }
            }
            await NavigationService.ClearPopupStackAsync(); 
            
        }

        private DelegateCommand<string> onNumberClicked;
        public DelegateCommand<string> OnNumberClicked =>
            onNumberClicked ?? (onNumberClicked = new DelegateCommand<string>(ExecuteOnNumberClicked));

        /// <summary>
        /// Example: pressing 1, 2, 0 gives 1, then 12, then 120, and NumberEntry returns to 0, so a
        /// fourth press starts a new number. Values therefore range from 0 to 999.
        /// </summary>
        void ExecuteOnNumberClicked(string n)
        {
            int number = Convert.ToInt32(n);
            switch (NumberEntry)
            {
                case 0:
                    Seconds = number;
                    NumberEntry = 1;
                    break;
                case 1:
                    Seconds = Seconds * 10 +number;
                    NumberEntry = 2;
                    break;
                default:
                    Seconds = Seconds * 10 + number;
                    NumberEntry = 0;
                    break;
            }
        }

        #endregion

        #region Constructor
        public MaxTimePopupPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            NumberEntry = 0;
        }
        #endregion

        #region Navigation

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("item"))
            {
                Item = parameters["item"] as SettingsListItem;
                // NumberEntry is not changed here, so from a fresh view model the first digit
                // pressed replaces the loaded value.
                Seconds = Item.Value;
            }
        }
        #endregion
    }
}
