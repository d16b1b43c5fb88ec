using DentalConfig;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalProcessorControls.SurgicalGuide
{
    public class AttachmentGroupNameToIndicatorTranslationConverter : IValueConverter
    {
        /// <summary>
        /// The suffix match is ordinal, so the current culture cannot change which keys get
        /// swapped.
        /// </summary>
        private const string groupNameSuffix = ".GroupName";
        private const string indicatorNameSuffix = ".IndicatorName";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = value as string;
            // Null, empty and non-string values are returned unchanged rather than being looked
            // up.
            if (String.IsNullOrEmpty(key)) return value;

            // Attempt to use the "indicator name" translation for the attachment group name,
            // falling back to standard translation using the group name directly.
            // e.g. "als.attachment.type.ball.GroupName" -> "als.attachment.type.ball.IndicatorName" ("Ball")
            // e.g. "als.attachment.type.replace.GroupName" -> "als.attachment.type.replace.GroupName" ("Replace att.blocker")
            if (key.EndsWith(groupNameSuffix, StringComparison.Ordinal))
            {
                // Only the trailing ".GroupName" is replaced, so ".GroupName" appearing earlier in
                // the key is left intact.
                string possibleIndicatorKey = key.Substring(0, key.Length - groupNameSuffix.Length) + indicatorNameSuffix;
                string possibleIndicatorText = null;
                if (ConfigBase.Translation.TryTranslate(possibleIndicatorKey, ref possibleIndicatorText))
                {
                    return possibleIndicatorText;
                }
            }
            // Reached when the key lacks the suffix or the indicator key has no translation; the
            // full original key is translated instead.
            return ConfigBase.Translation[key];
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
