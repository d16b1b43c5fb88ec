// Stand-in for the CAD host's translation of a key string (DentalConfig's string.Translate()).
namespace DentalConfig
{
    public static class TranslationStringExtensions
    {
        // The text of the key in the current language.
        public static string Translate(this string key) => ConfigBase.Translation[key];
    }
}
