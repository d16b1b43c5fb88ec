// Stand-in for the CAD host's translation lookup with a fallback text (SylaNex.Resources.Language).
using DentalConfig;

namespace SylaNex.Resources
{
    public static class Language
    {
        public static string Translate(string keyword, string fallback)
        {
            ConfigBase.Translation.TryTranslate(keyword, ref fallback);
            return fallback;
        }
    }
}
