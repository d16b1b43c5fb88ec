// Stand-in for the CAD host's translation service interface (DentalConfig.ITranslationProvider).
namespace DentalConfig
{
    public interface ITranslationProvider
    {
        string this[string keyword] { get; }
    }
}
