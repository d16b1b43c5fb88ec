// Stand-in for the CAD host's DentalData.Config.IColorProviderCAD.
namespace DentalData.Config;

public interface IColorProviderCAD
{
    System.Drawing.Color GetColor(string name);
    double GetOpacity(ToothPartType type);
    ColorDefinition GetColorDefinition(string key);
}
