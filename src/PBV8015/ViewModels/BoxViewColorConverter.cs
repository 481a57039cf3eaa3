using System;
using System.Globalization;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class BoxViewColorConverter : IValueConverter
    {
        // Bar N (the parameter, 1 to 5) is lit when the signal is at least N of 5:
        // one bar for every 10 dBm above -100 dBm.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int signal = Math.Min(5, Math.Max(0, ((int)value + 100) / 10));
            if (signal >= System.Convert.ToInt32(parameter))
            {
                return Color.FromHex("#004E61");
            }
            return Color.LightGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
