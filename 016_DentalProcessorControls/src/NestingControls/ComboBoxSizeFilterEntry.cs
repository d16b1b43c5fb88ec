/*
 * Supplies the display text for one size-filter combo box entry through ToString: Default entries
 * show their size or a translated "All", and other types show the keyword passed to the
 * constructor, translated.
 */
using DentalConfig;

namespace DentalProcessorControls.NestingControls
{
    public class ComboBoxSizeFilterEntry
    {
        public enum SizeType
        {
            Default,
            Reco,
            BestMatch,
        }
        private string SizeFilterTranslationKeyword;
        public double size;
        public SizeType Type;

        public ComboBoxSizeFilterEntry(string sizeFilterTranslationKeyword)
        {
            SizeFilterTranslationKeyword = sizeFilterTranslationKeyword;
        }

        public override string ToString()
        {
            if (Type == SizeType.Default)
            {
                // Positive sizes print with no decimals, for example 12.6 shows "13"; zero or
                // negative sizes mean no limit.
                if (!(size <= 0))
                {
                    return size.ToString("F0");
                }
                return ConfigBase.Translation["All"];
            }

            // Reco and BestMatch entries ignore size.
            return ConfigBase.Translation[SizeFilterTranslationKeyword];
        }
    }
}
