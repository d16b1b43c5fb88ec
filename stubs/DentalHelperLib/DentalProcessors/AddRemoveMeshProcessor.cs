// Stand-in for the CAD host's DentalProcessors.AddRemoveMeshProcessor, the step that loads and removes meshes (its control is
// DentalProcessorControls.AddRemoveMeshProcessorControl).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AddRemoveMeshProcessor : IProcessor
    {
        private readonly ToothPartTypeCollection modifiedParts = new ToothPartTypeCollection();

        // The add/remove mesh control hosts this step and the steps derived from it (jaw relation, wax-up correction).
        public override string ControlTypeName => "DentalProcessorControls.AddRemoveMeshProcessorControl";

        // Whether the step may run on some teeth of a jaw only (or on multi-die teeth).
        public bool AllowExecuteOnLessThenAllTeethOrMultiDieTeeth { get; set; }

        // The part types the step loads and modifies (held; callers add to it).
        public override ToothPartTypeCollection GetModifiedParts() => modifiedParts;
    }
}
