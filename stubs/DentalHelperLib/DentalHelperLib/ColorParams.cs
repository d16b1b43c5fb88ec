// Stand-in for the CAD host's DentalHelperLib.ColorParams: named colours of the program.
namespace DentalHelperLib;

public class ColorParams
{
    public Dictionary<string, System.Windows.Media.Color> Colors { get; } = new();

    public System.Windows.Media.Color GetColor(string name) => Colors.TryGetValue(name, out var c) ? c : default;
    public System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string name) => GetColor(name);
}
