// Stand-in for the CAD host's static configuration root (DentalConfig.ConfigBase).
namespace DentalConfig
{
    public class ConfigBase
    {
        public static ITranslationProvider Translation { get; set; } = new I18nProvider();
    }
}
