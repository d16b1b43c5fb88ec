/*
 * Maps a nesting queue entry to localized status text by choosing a translation key. Checks run in
 * a fixed order. An entry in use that needs refresh wins over every status. For entries possible
 * but not yet nested, external nesting information is weighed before the in-use and marked flags.
 * Every other listed status maps to a single key.
 */
using DentalData;
using DentalNesting;
using System;
using System.Windows;
using System.Windows.Data;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Translates a NestingQueueEntry to the translated text that describes its nesting status.
    /// </summary>
    [ValueConversion(typeof(NestingQueueEntry), typeof(string))]
    public class NestingQueueEntryView_StatusEnumToImageString : IValueConverter
    {
        public static NestingQueueEntryView_StatusEnumToImageString Instance = new NestingQueueEntryView_StatusEnumToImageString();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a queue entry, including null, yields null rather than text.
            var nestingQueueEntry = value as NestingQueueEntry; if (nestingQueueEntry == null) return null;

            var status = nestingQueueEntry.Status;

            // This is checked before the switch, so it also replaces the removed text, unlike the
            // background converter where removed entries return early.
            if (nestingQueueEntry.IsCurrentlyUsed && nestingQueueEntry.IsCurrentlyUsedButNeedsRefresh)
            {
                return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsCurrentlyUsedButNeedsRefresh"];
            }

            switch (status)
            {
                case NestingQueueEntryStatus.IsPossibleAndNotYetNested:

                    // External nesting information is reported only while the entry is not in use.
                    // An entry in use that has such information falls through to the in-use text
                    // below.
                    if (nestingQueueEntry.HasExternalNestingInformation && !nestingQueueEntry.IsCurrentlyUsed)
                    {
                        if (nestingQueueEntry.IsAutoNestingPossibleUsingExternalNestingInformation)
                        {
                            return DentalConfig.ConfigBase.Translation["NestingQueueEntry.AutoNestingPossibleUsingExternalNestingInformation"];
                        }
                        else
                        {
                            return DentalConfig.ConfigBase.Translation["NestingQueueEntry.HasExternalNestingInformation"];
                        }
                    }

                    if (nestingQueueEntry.IsCurrentlyUsed)
                    {
                        return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsCurrentlyUsed"];
                    }

                    // Only entries neither in use nor carrying external information reach this
                    // point, and the marked flag picks between the possible and impossible texts.
                    if (nestingQueueEntry.IsMarkedAsPossible)
                    {
                        return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsMarkedAsPossible"];
                    }
                    else
                    {
                        return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsMarkedAsImpossible"];
                    }
                case NestingQueueEntryStatus.IsNested:
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsNested"];
                case NestingQueueEntryStatus.IsInCNCFile:
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsInCNCFile"];
                case NestingQueueEntryStatus.IsProduced:
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsProduced"];
                case NestingQueueEntryStatus.IsRemoved:
                    return DentalConfig.ConfigBase.Translation["NestingQueueEntry.IsRemoved"];
            }

            // A status the switch does not list yields an empty string, not null.
            return "";
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Text is never converted back, so the converter suits one-way bindings only.
            return null;
        }
    }
}
