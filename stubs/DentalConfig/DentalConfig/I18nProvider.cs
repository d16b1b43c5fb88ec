// Stand-in for the CAD host's translation provider (DentalConfig.I18nProvider): a language file holds <Text Key="...">format</Text> entries.
using System.Xml.Linq;

namespace DentalConfig
{
    public class I18nProvider : ITranslationProvider
    {
        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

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

        public static string GetToothNumberForDisplay(int toothNumber) => toothNumber.ToString();
    }
}
