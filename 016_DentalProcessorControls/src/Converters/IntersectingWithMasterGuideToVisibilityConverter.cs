using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DentalData;

namespace DentalProcessorControls.Converters
{
    /// <summary>
    /// Values: the row's tooth part, the jaw, and whether any row shows the icon (ToothPartTypeSelector.IsAnyIconIndicatorVisible,
    /// Collapsed while unknown). The icon is visible for a merged guide that intersects its stacked guide; other rows keep
    /// the icon's space (Hidden) while any row shows it, and collapse it when none does.
    /// </summary>
    public class IntersectingWithMasterGuideToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 && IntersectingWithMasterGuide.IsIntersecting(values[0] as ToothPart, values[1] as Jaw))
            {
                return Visibility.Visible;
            }

            return values.Length >= 3 && values[2] is bool anyVisible && anyVisible ? Visibility.Hidden : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The icon's tooltip for the same values: a note for a merged guide that intersects its stacked guide, none otherwise.
    /// </summary>
    public class IntersectingWithMasterGuideToToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 && IntersectingWithMasterGuide.IsIntersecting(values[0] as ToothPart, values[1] as Jaw))
            {
                return ConfigBase.Translation["ToothPartTypeSelector.MergedGuideIntersectingWithStackedGuide.ToolTip"];
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class IntersectingWithMasterGuide
    {
        internal static bool IsIntersecting(ToothPart part, Jaw jaw)
        {
            if (part == null || jaw == null)
            {
                return false;
            }

            var layer = jaw.SurgicalGuideData.GetSurgicalGuideLayerByItsMergedGuideIfExisting(part);
            return layer != null && layer.IsMergedGuideIntersectingWithStackedGuide;
        }
    }
}
