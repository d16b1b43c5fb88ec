/*
 * After the base acceptance succeeds, accepting calls UndoAction on the attached processor, if one
 * is set.
 */
using System.Threading.Tasks;
using DentalHelperLib;

namespace DentalProcessorControls {
    public class ModelAlignmentPlaneVisualizerProcessorControl : NonInteractiveProcessorControl {
        public override async Task<bool> AcceptAsync() {
            // A failed base acceptance returns false before any undo.
            if (await base.AcceptAsync() == false) {
                return false;
            }

            ((ProcessorViewBase)this).Processor?.UndoAction();

            // Returns true even when no processor is set and nothing was undone.
            return true;
        }
    }
}
