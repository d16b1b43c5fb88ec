/*
 * Builds a WPF image from screenshot bytes through ImageHelper.ConvertToWpfImage. It needs exactly
 * three values in this order: a byte array, a full-size flag and a width. If any value is missing
 * or of the wrong type, it returns null, so the bound image is left empty instead of an exception
 * being thrown.
 */
using DentalConfig;
using System;
using System.Windows.Data;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    internal class WpfImageAndSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 3)
            {
                var data = values[0] as byte[];

                if (data != null)
                {
                    if (values[1] is bool
                        && values[2] is double)
                    {
                        var fullSize = (bool)values[1];
                        var width = (double)values[2];

                        int? _width = null;

                        // Only a reduced-size view passes a width; the cast truncates, so 412.7
                        // becomes 412. Full size passes null to ImageHelper.
                        if (!fullSize)
                        {
                            _width = (int)width;
                        }

                        return ImageHelper.ConvertToWpfImage(data, _width);
                    }
                }               
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
