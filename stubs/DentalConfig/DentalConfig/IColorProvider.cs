// Stand-in for the CAD host's DentalConfig.IColorProvider, the configured colours by key.
namespace DentalConfig;

public interface IColorProvider
{
    bool TryGetColor(string key, ref System.Drawing.Color? color);
}
