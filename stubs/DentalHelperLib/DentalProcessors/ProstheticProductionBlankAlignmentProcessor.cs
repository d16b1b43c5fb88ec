// Stand-in for the CAD host's DentalProcessors.ProstheticProductionBlankAlignmentProcessor: aligns denture parts in their production blank.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticProductionBlankAlignmentProcessor : IProcessor
    {
        // The parts of the applicable teeth.
        public List<ToothPart> GetAllPartsToModify(bool onlyVisible)
        {
            return ApplicableTeeth.SelectMany(t => t.Parts).Where(p => !onlyVisible || p.Visible).Distinct().ToList();
        }

        // The alignment is computed by the host's nesting engine; the stand-in keeps the parts where they are.
        public void RestoreInitialPresetProductionBlankAlignment()
        {
        }
    }
}
