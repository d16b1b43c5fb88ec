// Stand-in for the CAD host's translation provider (DentalConfig.I18nProvider): a language file holds <Text Key="...">format</Text> entries.
using System.Xml.Linq;

namespace DentalConfig
{
    public class I18nProvider : ITranslationProvider
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        // Language setting (language folder name) to .NET culture name; filled by the host.
        public static Dictionary<string, string> CultureNameForLanguageSetting { get; } = new Dictionary<string, string>();

        public void Load(string fileName)
        {
            foreach (var text in XDocument.Load(fileName).Root.Elements("Text"))
                _texts[(string)text.Attribute("Key")] = text.Value;
        }

        // An untranslated keyword is returned as it is.
        public string StringFormat(string keyword, params object[] args)
        {
            return _texts.TryGetValue(keyword, out var format) ? string.Format(format, args) : keyword;
        }

        public string this[string keyword] => _texts.TryGetValue(keyword, out var text) ? text : keyword;

        public bool TryTranslate(string keyword, ref string text)
        {
            if (!_texts.TryGetValue(keyword, out var translated))
                return false;
            text = translated;
            return true;
        }

        // The first keyword that has a translation gives it; otherwise the last keyword itself.
        public string GetBestTranslationOrLast(params string[] keywords)
        {
            foreach (var keyword in keywords)
                if (_texts.TryGetValue(keyword, out var translated))
                    return translated;
            return keywords.LastOrDefault();
        }

        public void SetTranslationKeyword(string keyword, string text) => _texts[keyword] = text;

        public static string GetToothNumberForDisplay(int toothNumber) => toothNumber.ToString();

        // Universal numbers 1-32 run from 18 to 11, 21 to 28, 38 to 31 and 41 to 48; anything else has no FDI number.
        public static int? GetToothNumberFDI(int universalToothNumber)
        {
            if (universalToothNumber < 1 || universalToothNumber > 32)
                return null;
            int quadrant = (universalToothNumber - 1) / 8 + 1;
            int index = (universalToothNumber - 1) % 8;
            return quadrant * 10 + (quadrant % 2 == 1 ? 8 - index : index + 1);
        }

        public static string GetToothNumberForDisplay(int fdiToothNumber, DentalNotation notation)
        {
            int universal = Enumerable.Range(1, 32).FirstOrDefault(u => GetToothNumberFDI(u) == fdiToothNumber);
            return notation == DentalNotation.Universal && universal > 0 ? universal.ToString() : fdiToothNumber.ToString();
        }
    }
}
