/*
 * Formats durations and UTC timestamps as display strings. Null input yields a translated
 * "unknown" text.
 */
using DentalConfig;
using DentalGUIHelper;
using System;
using System.Text;

namespace SylaNex.AIFeatures.Utilities;

internal static class DurationDisplay
{
    private static readonly TimeSpanToStringConverter TimeSpanToString = new()
    {
        Granularity = TimeSpanToStringConverter.DisplayGranularity.Minutes,
        ShowAgoOrUntil = false,
    };

    public static string FormatDuration( TimeSpan? duration )
    {
        // Null gives the Unknown text and exactly zero ticks gives the Insignificant text. Any
        // other value goes through the minute-granularity converter with the "SoonInsteadOfNow"
        // parameter and no ago/until wording.
        return duration is TimeSpan d
            ? d.Ticks == 0
                ? ConfigBase.Translation["AIDesign.OperationDuration.Insignificant"]
                : (string)TimeSpanToString.Convert( d, typeof( string ), "SoonInsteadOfNow", System.Globalization.CultureInfo.InvariantCulture )
            : ConfigBase.Translation["AIDesign.OperationDuration.Unknown"];
    }

    public static string FormatTimestamp( DateTime? utcTimestamp )
    {
        // The input is treated as UTC and converted to local time before the configured date-time
        // format is applied.
        return utcTimestamp is DateTime d
            ? string.Format( System.Globalization.CultureInfo.CurrentCulture, Config.ApplicationSettings.DateTimeFormat, d.ToLocalTime() )
            : ConfigBase.Translation["AIDesign.OperationDuration.Unknown"];
    }

    public static string FormatExpectedClockTime( DateTime? utcTimestamp )
    {
        if( utcTimestamp is not DateTime value )
        {
            return ConfigBase.Translation["AIDesign.OperationDuration.Unknown"];
        }

        var local = value.ToLocalTime();
        // A local time that falls on today's date shows only the short time ("t"); any other date
        // shows the short date and time ("g").
        string format = local.Date == DateTime.Now.Date ? "t" : "g";
        return local.ToString( format, System.Globalization.CultureInfo.CurrentCulture );
    }

    public static TimeSpan? RemainingUntil( DateTime? expectedFinishTimeUtc )
    {
        if( expectedFinishTimeUtc is not DateTime value )
        {
            return null;
        }

        TimeSpan remaining = value - DateTime.UtcNow;
        // A finish time that is now or in the past returns null, the same as an unknown finish
        // time.
        return remaining > TimeSpan.Zero ? remaining : null;
    }
}
