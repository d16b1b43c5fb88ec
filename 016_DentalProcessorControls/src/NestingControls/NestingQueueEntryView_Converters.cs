/*
 * Two one-way WPF converters turn a NestingQueueEntry into the look of its queue row: one gives a
 * background brush and the other a translated status text. Both choose a case from Status first
 * and then from entry flags such as IsCurrentlyUsed and IsMarkedAsPossible. Both return null when
 * the input is not an entry. Brush colors start from hard-coded values that
 * DentalData.Config.ColorParams may replace per key, and texts come from
 * DentalConfig.ConfigBase.Translation. Each class keeps no state and exposes one shared static
 * Instance.
 */
using DentalNesting;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;


namespace DentalProcessorControls.NestingControls
{
    [ValueConversion(typeof(NestingQueueEntry), typeof(Brush))]
    public class NestingQueueEntryView_ImageBackBrushTranslator : IValueConverter
    {
        /// <summary>
        /// One shared instance is enough because Convert reads nothing but its arguments and
        /// configuration.
        /// </summary>
        public static NestingQueueEntryView_ImageBackBrushTranslator Instance = new NestingQueueEntryView_ImageBackBrushTranslator();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entry = value as NestingQueueEntry;
            if (entry == null)
                return null;

            // Each hard-coded color in this method is assigned first and then passed by ref to
            // TryGetColor, which may replace it with the configured value for that key.
            Color backColor = Colors.Transparent;
            DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor", ref backColor);
            // Alpha is set after the lookup, so even a configured default is drawn at 20 of 255.
            // The branches below assign fresh opaque colors, so this faint tint survives only for
            // statuses not listed here and for a possible-marked scanned entry whose own key
            // supplies no color.
            backColor.A = 20;

            var status = entry.Status;
            // Scanned entries are split by use: in use, marked possible, or otherwise shown as
            // impossible in red.
            if (status == NestingQueueEntryStatus.Scanned)
            {
                if (entry.IsCurrentlyUsed)
                {
                    backColor = Colors.LightGreen;
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_CurrentlyUsed", ref backColor);
                }
                else if (entry.IsMarkedAsPossible)
                {
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_MarkedPossible", ref backColor);
                }
                else
                {
                    backColor = Colors.Red;
                    DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_MarkedImpossible", ref backColor);
                }
            }
            else if (status == NestingQueueEntryStatus.Nested)
            {
                backColor = Colors.YellowGreen;
                DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_Nested", ref backColor);
            }
            else if (status == NestingQueueEntryStatus.InCncFile)
            {
                backColor = Colors.Yellow;
                DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_InCNCFile", ref backColor);
            }
            else if (status == NestingQueueEntryStatus.Produced)
            {
                backColor = Colors.Orange;
                DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_Produced", ref backColor);
            }
            else if (status == NestingQueueEntryStatus.Removed)
            {
                // Removed returns before the refresh check below, so a removed entry is always
                // black.
                return new SolidColorBrush(Colors.Black);
            }

            // This runs after the status colors, so an in-use entry that still needs a refresh is
            // light yellow whatever its status, except Removed.
            if (entry.IsCurrentlyUsed && entry.IsCurrentlyUsedButNeedsRefresh)           // could not be refreshed (i.e. due to collisions!)
            {
                backColor = Colors.LightYellow;
                DentalData.Config.ColorParams.TryGetColor("Nesting.NestingQueueEntryBackColor_IsCurrentlyUsedButNeedsRefresh", ref backColor);
            }

            // A new brush is made on every call; nothing is cached between rows.
            SolidColorBrush backBrush = new SolidColorBrush(backColor);
            return backBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }


    /// <summary>
    /// Returns the translated label for the entry's state, picked by status and flags much like the
    /// brush converter, with the differences noted below.
    /// </summary>
    [ValueConversion(typeof(NestingQueueEntry), typeof(string))]
    public class NestingQueueEntryView_StatusEnumToImageString : IValueConverter
    {
        public static NestingQueueEntryView_StatusEnumToImageString Instance = new NestingQueueEntryView_StatusEnumToImageString();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entry = value as NestingQueueEntry;
            if (entry == null)
                return null;

            var status = entry.Status;

            // This is checked before Status, so this text wins even for Removed entries, unlike
            // the brush converter where Removed returns black first.
            if (entry.IsCurrentlyUsed && entry.IsCurrentlyUsedButNeedsRefresh)           // could not be refreshed (i.e. due to collisions!)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsCurrentlyUsedButNeedsRefresh"];
            }

            if (status == NestingQueueEntryStatus.Scanned)
            {
                // External nesting information changes the text only when the entry is not in use;
                // an in-use entry with such information falls through to the IsCurrentlyUsed text.
                if (entry.HasExternalNestingInformation && !entry.IsCurrentlyUsed)
                {
                    if (entry.IsAutoNestingPossibleUsingExternalNestingInformation)
                    {
                        return DentalConfig.ConfigBase.Translation["NestingQueueEntry.AutoNestingPossibleUsingExternalNestingInformation"];
                    }
                    else
                    {
                        return DentalConfig.ConfigBase.Translation["NestingQueueEntry.HasExternalNestingInformation"];
                    }
                }
                else if (entry.IsCurrentlyUsed)
                {
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsCurrentlyUsed"];
                }
                else if (entry.IsMarkedAsPossible)
                {
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsMarkedAsPossible"];
                }
                else
                {
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsMarkedAsImpossible"];
                }
            }
            else if (status == NestingQueueEntryStatus.Nested)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsNested"];
            }
            else if (status == NestingQueueEntryStatus.InCncFile)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsInCNCFile"];
            }
            else if (status == NestingQueueEntryStatus.Produced)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsProduced"];
            }
            else if (status == NestingQueueEntryStatus.Removed)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsRemoved"];
            }

            // Any status not listed above gets an empty string rather than null.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
