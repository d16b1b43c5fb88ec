// Stand-in for the CAD host's DentalProcessors.OrthoArchAnimationProcessor: the ortho arch animation step (host processor).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoArchAnimationProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoArchAnimationProcessorControl";

        // Works out the animation frames of the teeth on the model: host mesh work, nothing is computed here.
        public void CalculateAnimation(List<ToothPart> teeth, ToothPart model) { }

        // Puts the teeth at the given animation position: host mesh work, nothing is moved here.
        public void ShowFrameAt(List<ToothPart> teeth, ToothPart model, double position) { }
    }
}
