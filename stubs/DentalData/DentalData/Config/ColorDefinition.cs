// Stand-in for the CAD host's DentalData.Config.ColorDefinition, the configured colour and opacity of a kind of object.
namespace DentalData.Config;

public class ColorDefinition
{
    public System.Drawing.Color TypeColor { get; set; }
    public double Opacity { get; set; } = 1.0;
}
