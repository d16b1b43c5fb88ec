// Stand-in for the CAD host's DentalConfig translation extension: TryTranslate with an out text.
namespace DentalConfig
{
    public static class TranslationProviderExtensions
    {
        public static bool TryTranslate(this ITranslationProvider provider, string keyword, out string text)
        {
            text = null;
            return provider.TryTranslate(keyword, ref text);
        }
    }
}
