// Stand-in for the CAD host's DentalProcessors.OrthoCorrectPlacementProcessor: the placement of the tooth models after an
// ortho setup.
namespace DentalProcessors
{
    public class OrthoCorrectPlacementProcessor : CorrectPlacementProcessorNew
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoCorrectPlacementProcessorControl";
    }
}
