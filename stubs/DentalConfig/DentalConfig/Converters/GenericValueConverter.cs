// Stand-in for the CAD host's value converter made of a function (DentalConfig.Converters.GenericValueConverter).
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    public class GenericValueConverter : IValueConverter
    {
        private readonly Func<object, Type, object, CultureInfo, object> _convert;

        public GenericValueConverter(Func<object, Type, object, CultureInfo, object> convert) => _convert = convert;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
