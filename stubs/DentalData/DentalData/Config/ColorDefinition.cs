// Stand-in for the CAD host's DentalData.Config.ColorDefinition, the configured colour and opacity of a kind of object.
namespace DentalData.Config;

public class ColorDefinition
{
    public System.Drawing.Color TypeColor { get; set; }
    // The emission color as configured (empty: none), and that color.
    public string ColorEmission { get; set; }
    public System.Drawing.Color TypeColorEmission { get; set; }
    public double Opacity { get; set; } = 1.0;
}
