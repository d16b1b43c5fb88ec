/*
 * Turns a bound width into the height of a 16:9 area, so 320 becomes 180; the value must be a
 * boxed double, and the converter works one way only.
 */
using System;
using System.Windows.Data;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    internal class RelativeScreenshotImageHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 16:9 relative
            return ((double)value) / 16 * 9;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
