// Stand-in for the CAD host's DentalConfig.Converters.MinMultiConverter: the smallest of the bound numbers.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    public class MinMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.OfType<int>().DefaultIfEmpty().Min();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
