using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace PBV8015.ViewModels
{
    public class IdConverter : IValueConverter
    {
        // The device's Id holds its address in its last six bytes: shown as AA:BB:CC:DD:EE:FF.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string hex = ((Guid)value).ToString("N").Substring(20).ToUpperInvariant();
            return string.Join(":", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 2, 2)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Guid.Empty;
        }
    }
}
