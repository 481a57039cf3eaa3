/*
 * Turns a BLE state into a boolean for Xamarin.Forms bindings, giving true only when the value
 * equals CONNECTED.
 */
using System;
using System.Globalization;
using PBV8015.Services;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class StateToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to int throws if value is null, or is neither an int nor an int-based enum.
            if((int)value == (int)BLEState.CONNECTED)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every reverse conversion gives false, whatever the input.
            return false;
        }
    }
}
