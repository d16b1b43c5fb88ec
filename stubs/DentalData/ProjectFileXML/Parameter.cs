// Stand-in for the CAD host's ProjectFileXML.Parameter, a construction parameter entry of a settings file: its value and range.
namespace ProjectFileXML;

public class Parameter
{
    public double Value { get; set; } = double.NaN;
    public double MinValue { get; set; } = double.NaN;
    public double MaxValue { get; set; } = double.NaN;
}
