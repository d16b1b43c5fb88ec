// Stand-in for the CAD host's DentalConfig.Converters.VisibilityToBoolConverter: Visible gives true.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    public class VisibilityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
