// Stand-in for the CAD host's ProjectFileXML.ToothColorSmileDesign, the smile design colours of a treatment image set.
namespace ProjectFileXML;

public class ToothColorSmileDesign
{
    public List<ColorWithKeyword> SmileDesignColors { get; set; } = new List<ColorWithKeyword>();
}
