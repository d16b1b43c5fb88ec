// Stand-in for the CAD host's duration text converter (DentalGUIHelper.TimeSpanToStringConverter): whole units down to the granularity, e.g. "1 h 5 min".
using System.Globalization;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class TimeSpanToStringConverter : IValueConverter
    {
        public enum DisplayGranularity
        {
            Seconds,
            Minutes,
            Hours,
        }

        public DisplayGranularity Granularity { get; set; } = DisplayGranularity.Seconds;

        public bool ShowAgoOrUntil { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not TimeSpan span)
                return null;
            var abs = span.Duration();
            var parts = new List<string>();
            if (abs.Days > 0)
                parts.Add($"{abs.Days} d");
            if (abs.Hours > 0)
                parts.Add($"{abs.Hours} h");
            if (Granularity <= DisplayGranularity.Minutes && abs.Minutes > 0)
                parts.Add($"{abs.Minutes} min");
            if (Granularity == DisplayGranularity.Seconds && abs.Seconds > 0)
                parts.Add($"{abs.Seconds} s");
            var text = parts.Count > 0 ? string.Join(" ", parts) : Granularity switch
            {
                DisplayGranularity.Seconds => "0 s",
                DisplayGranularity.Minutes => "< 1 min",
                _ => "< 1 h",
            };
            return ShowAgoOrUntil ? (span < TimeSpan.Zero ? $"{text} ago" : $"in {text}") : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
