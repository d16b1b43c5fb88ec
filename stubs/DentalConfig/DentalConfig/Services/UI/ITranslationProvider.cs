// Stand-in for the CAD host's DentalConfig.Services.UI.ITranslationProvider.
namespace DentalConfig.Services.UI;

public interface ITranslationProvider
{
    string this[string key] { get; }
    string StringFormat(string key, params object[] args);
}
