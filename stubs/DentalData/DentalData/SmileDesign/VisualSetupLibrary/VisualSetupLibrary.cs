// Stand-in for the CAD host's DentalData.SmileDesign.VisualSetupLibrary.VisualSetupLibrary: the smile design's display presets by name.
namespace DentalData.SmileDesign.VisualSetupLibrary;

public class VisualSetupLibrary
{
    public List<VisualSetup> Setups { get; } = new List<VisualSetup>();

    // Applies the setup of that name; a name the library does not hold is skipped.
    public void CommitSetupIfExists(string name, Scene scene, Jaw jaw, VisualSetupMetaInterpreter interpreter)
        => Setups.FirstOrDefault(s => s.Name == name)?.commit(scene, jaw, interpreter);

    public VisualSetup GetSetupByAttribute(string attribute) => Setups.FirstOrDefault(s => s.Attributes.Contains(attribute));

    public List<VisualSetup> GetSetupsByAttribute(string attribute) => Setups.Where(s => s.Attributes.Contains(attribute)).ToList();
}
