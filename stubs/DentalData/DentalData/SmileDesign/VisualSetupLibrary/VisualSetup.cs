// Stand-in for the CAD host's DentalData.SmileDesign.VisualSetupLibrary.VisualSetup: a named display preset of the smile design scene.
namespace DentalData.SmileDesign.VisualSetupLibrary;

public class VisualSetup
{
    public string Name { get; set; }

    public List<string> Attributes { get; } = new List<string>();

    // The entries the setup hands to the interpreter when it is applied.
    public List<string> Meta { get; } = new List<string>();

    // Applies the setup: its meta entries go to the interpreter; the display settings are the host's renderer.
    public void commit(Scene scene, Jaw jaw, VisualSetupMetaInterpreter interpreter)
    {
        foreach (string meta in Meta)
            interpreter?.Invoke(meta, scene, jaw);
    }

    public override string ToString() => Name;
}
