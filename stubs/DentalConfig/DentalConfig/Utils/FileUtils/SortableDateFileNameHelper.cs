// Stand-in for the CAD host's sortable date file names (DentalConfig.Utils.FileUtils.SortableDateFileNameHelper).
using System.Globalization;
using System.Text.RegularExpressions;

namespace DentalConfig.Utils.FileUtils
{
    public static class SortableDateFileNameHelper
    {
        private const string Format = "yyyyMMdd'T'HHmmssfffffff";

        public static string GetDateAsSortableString(this DateTime date) => date.ToString(Format, CultureInfo.InvariantCulture);

        public static bool TryExtractCreationDate(string fileName, out DateTime creationDate)
        {
            var match = Regex.Match(fileName ?? string.Empty, @"\d{8}T\d{13}");
            return DateTime.TryParseExact(match.Value, Format, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out creationDate);
        }
    }
}
