/*
 * WPF binding converters for the implant positioning view. One gives a visibility from text; the
 * others pick a highlight, corner shape or brush for the currently selected tooth or anchor pin.
 * Selection is judged by comparing tooth numbers or pin indices, not references, so equal entries
 * that are separate objects still match. All of them are one-way: most ConvertBack methods throw
 * NotSupportedException, while the background converter returns null.
 */
using DentalData;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning.LibraryViewPopup;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalProcessorControls
{
    #region Converters

    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only null or an exactly empty string collapses the element; whitespace such as " "
            // stays visible.
            if (value == null || value.ToString() == string.Empty)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Used to check if given ToothEntry belongs to the SelectedTooth even if they are equal but not the same reference
    /// </summary>
    public class IsCurrentToothConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var toothEntry1 = values[0] as ImplantPositioningProcessorControlToothEntry;
            var toothEntry2 = values[1] as ImplantPositioningProcessorControlToothEntry;

            var toothNumber1 = toothEntry1?.Tooth?.ToothNumber;
            var toothNumber2 = toothEntry2?.Tooth?.ToothNumber;

            // The nullable tooth numbers compare as equal when both are null, so two entries that
            // are missing or not tooth entries count as current.
            return toothNumber1 == toothNumber2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Used to check if given AnchorPinEntry belongs to the SelectedAnchorPin even if they are equal but not the same reference
    /// </summary>
    public class IsCurrentAnchorPinConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var pinEntry1 = values[0] as ImplantPositioningProcessorControlAnchorPinEntry;
            var pinEntry2 = values[1] as ImplantPositioningProcessorControlAnchorPinEntry;

            // Unlike the tooth converter, this returns false when there is no selected pin. A null
            // first entry gives null against an int index, which is also false.
            return pinEntry2 != null && pinEntry1?.PinIndex == pinEntry2.PinIndex;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsCurrentToothCornerRadiusConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var toothEntry1 = values[0] as ImplantPositioningProcessorControlToothEntry;
            var toothEntry2 = values[1] as ImplantPositioningProcessorControlToothEntry;

            var toothNumber1 = toothEntry1?.Tooth?.ToothNumber;
            var toothNumber2 = toothEntry2?.Tooth?.ToothNumber;

            // The current tooth gets rounded top corners with a flat bottom, (3,3,0,0); any other
            // tooth gets a radius of 3 on every corner.
            return toothNumber1 == toothNumber2 ? new CornerRadius(3, 3, 0, 0) : new CornerRadius(3);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsCurrentAnchorPinCornerRadiusConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var pinEntry1 = values[0] as ImplantPositioningProcessorControlAnchorPinEntry;
            var pinEntry2 = values[1] as ImplantPositioningProcessorControlAnchorPinEntry;

            // CornerRadius takes topLeft, topRight, bottomRight, bottomLeft. The selected pin
            // keeps its 3 and 5 top corners but gets a flat bottom.
            if (pinEntry2 != null && pinEntry1?.PinIndex == pinEntry2.PinIndex)
                return new CornerRadius(3, 5, 0, 0);

            return new CornerRadius(3, 5, 3, 3);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IsCurrentToothToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly four values are expected, with a Tooth first and a library popup third;
            // anything else produces no brush.
            if (!(values.Length == 4 && values[0] is Tooth && values[2] is LibraryViewPopupNew))
                return null;

            var tooth1 = (Tooth) values[0];
            var tooth2 = (Tooth) values[1];

            SolidColorBrush brush;
            if (tooth1?.ToothNumber == tooth2?.ToothNumber)
            {
                var popup = (LibraryViewPopupNew)values[2];
                var editMode = (bool) values[3];

                var useBrush = false;
                // Outside edit mode only the "t" parameter gets the accent brush. In edit mode,
                // "i", "s" or "p" must match the popup subtype: implants, sleeves or prosthetics
                // respectively.
                if (!editMode)
                {
                    if (parameter.Equals("t"))
                        useBrush = true;
                }
                else
                {
                    if (parameter.Equals("i") && popup is LibraryViewPopupImplants || 
                        (parameter.Equals("s") && popup is LibraryViewPopupSleeves ||
                        (parameter.Equals("p") && popup is LibraryViewPopupProsthetics)))
                    {
                        useBrush = true;
                    }
                }

                if (useBrush)
                {
                    // The accent brush is returned as the shared resource itself; if the lookup
                    // fails, the code falls through to the default brush.
                    brush = Application.Current?.TryFindResource("SecondaryAccentBrush") as SolidColorBrush;
                    if (brush != null)
                        return brush;
                }
            }
            
            // The default is a new brush in the primary color at opacity 0.8, so the shared
            // resource brush is never modified. The result is null when there is no application or
            // the resource is missing.
            brush = Application.Current?.TryFindResource("PrimaryHueMidBrush") as SolidColorBrush;
            if (brush != null)
            {
                var result = new SolidColorBrush(brush.Color)
                {
                    Opacity = 0.8
                };

                return result;
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null instead of throwing, unlike the other converters.
            return null;
        }
    }

    #endregion
}
