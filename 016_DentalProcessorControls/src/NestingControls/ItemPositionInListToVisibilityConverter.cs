using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// values[0] is the item and values[1] the list. The result is Collapsed only for the last
    /// item; any other input shape gives Visible.
    /// </summary>
    public class ItemPositionInListToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return Visibility.Visible;
            if (values.Length != 2)
                return Visibility.Visible;

            var element = values[0];                       // each element in the list
            var colllection = values[1] as IList; // The whole collection: if the item is the last in collection return "collapsed"
            if (colllection == null)
                return Visibility.Visible;

            // IndexOf finds the first match. An item not in the list gives -1 + 1 = 0, so it is
            // collapsed only when the list is empty.
            if (colllection.Count == colllection.IndexOf(element) + 1) //Item is the last item of the queue!
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
