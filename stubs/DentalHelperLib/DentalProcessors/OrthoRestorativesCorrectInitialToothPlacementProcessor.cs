// Stand-in for the CAD host's DentalProcessors.OrthoRestorativesCorrectInitialToothPlacementProcessor: the placement of the restorative tooth models before an ortho plan.
namespace DentalProcessors
{
    public class OrthoRestorativesCorrectInitialToothPlacementProcessor : CorrectPlacementProcessorNew
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoRestorativesCorrectPlacementProcessorControl";

        // Whether the applicable teeth need ortho restorative models; null until decided.
        public bool? ApplicableTeethRequireOrthoRestoratives { get; set; }
    }
}
