// Stand-in for the CAD host's DentalData.Config.IColorProviderCAD.
namespace DentalData.Config;

public interface IColorProviderCAD
{
}
