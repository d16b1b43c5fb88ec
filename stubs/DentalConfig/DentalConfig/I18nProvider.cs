// Stand-in for the CAD host's translation provider (DentalConfig.I18nProvider): holds no language file, so each keyword stands for itself.
namespace DentalConfig
{
    public class I18nProvider : ITranslationProvider
    {
        public string this[string keyword] => keyword;
    }
}
