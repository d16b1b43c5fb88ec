// Stand-in for the CAD host's DentalData.SmileDesign.VisualSetupLibrary.VisualSetupMetaInterpreter: handles a meta entry of a visual setup that the setup cannot apply itself.
namespace DentalData.SmileDesign.VisualSetupLibrary;

public delegate void VisualSetupMetaInterpreter(string meta, Scene scene, Jaw jaw);
