/*
 * Maps a nesting queue entry to a solid background brush for its status. It starts from a
 * configured base color made nearly transparent. Each status then swaps in a built-in color that
 * configuration may override. Removed entries get black at once, and an in-use entry that needs
 * refresh overrides the status color last. Conversion runs one way only.
 */
using DentalData;
using DentalNesting;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Translates a NestingQueueEntry to the background brush that reflects its nesting status.
    /// </summary>
    [ValueConversion(typeof(NestingQueueEntry), typeof(Brush))]
    public class NestingQueueEntryView_ImageBackBrushTranslator : IValueConverter
    {
        public static NestingQueueEntryView_ImageBackBrushTranslator Instance = new NestingQueueEntryView_ImageBackBrushTranslator();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a queue entry, including null, yields null rather than a
            // brush.
            var nestingQueueEntry = value as NestingQueueEntry; if (nestingQueueEntry == null) return null;

            Color resultColor = Colors.Transparent;

            // The color assigned just before each lookup is handed in by ref, so it serves as the
            // default for that key.
            DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor", ref resultColor);
            // Alpha 20 of 255 makes the base tint faint. It only shows for entries that keep the
            // base color, which are marked-possible entries and any status the switch does not
            // list, because other branches replace the whole color.
            resultColor.A = 20;

            switch (nestingQueueEntry.Status)
            {
                case NestingQueueEntryStatus.IsPossibleAndNotYetNested:
                    if (nestingQueueEntry.IsCurrentlyUsed)
                    {
                        resultColor = Colors.LightGreen;
                        DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_CurrentlyUsed", ref resultColor);
                    }
                    else if (nestingQueueEntry.IsMarkedAsPossible)
                    {
                        DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_MarkedPossible", ref resultColor);
                    }
                    else
                    {
                        resultColor = Colors.Red;
                        DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_MarkedImpossible", ref resultColor);
                    }
                    break;

                case NestingQueueEntryStatus.IsNested:
                    resultColor = Colors.YellowGreen;
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_Nested", ref resultColor);
                    break;

                case NestingQueueEntryStatus.IsInCNCFile:
                    resultColor = Colors.Yellow;
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_InCNCFile", ref resultColor);
                    break;

                case NestingQueueEntryStatus.IsProduced:
                    resultColor = Colors.Orange;
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_Produced", ref resultColor);
                    break;

                case NestingQueueEntryStatus.IsRemoved:
                    // Removed entries return here, so neither the base color nor the refresh
                    // override below touches them.
                    return new SolidColorBrush(Colors.Black);
            }

            // This runs after the status switch, so an entry in use that needs refresh shows this
            // color whatever its status, apart from removed entries.
            if (nestingQueueEntry.IsCurrentlyUsed && nestingQueueEntry.IsCurrentlyUsedButNeedsRefresh)
            {
                resultColor = Colors.LightYellow;
                DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_IsCurrentlyUsedButNeedsRefresh", ref resultColor);
            }

            return new SolidColorBrush(resultColor);
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Brushes are never converted back to entries, so the converter suits one-way bindings
            // only.
            return null;
        }
    }
}
