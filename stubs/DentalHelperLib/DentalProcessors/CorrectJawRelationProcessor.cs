// Stand-in for the CAD host's DentalProcessors.CorrectJawRelationProcessor, which moves one jaw against the other.
using DentalData;

namespace DentalProcessors
{
    public class CorrectJawRelationProcessor : AddRemoveMeshProcessor
    {
        private readonly List<ToothPart> virtualGingivaWithToothDeformers = new List<ToothPart>();

        public CorrectJawRelationMode Mode { get; set; }

        // The part types found in both jaws that move with the corrected jaw.
        public List<ToothPartType> PartTypesWhatAreSimultaneouslyLocatedLnBothJawsToAccept { get; set; } = new List<ToothPartType>();

        // The jaw part being corrected.
        public ToothPart CurrentlySelectedJawPart { get; set; }

        // The corrected jaw starts again from the first part to modify.
        public void ResetCurrentlySelectedJaw() => CurrentlySelectedJawPart = GetAllPartsToModify(false).FirstOrDefault();

        // The designed parts and those reconstructed from the antagonist that move with the jaw (held; empty until set).
        public List<ToothPart> ProcessorSpecificPartsToModify { get; } = new List<ToothPart>();

        public List<ToothPart> ProcessorSpecificPartsToModifyReconstructionsOnlyFromAntagonist { get; } = new List<ToothPart>();

        public List<ToothPart> GetProcessorSpecificPartsToModify() => ProcessorSpecificPartsToModify;

        public List<ToothPart> GetProcessorSpecificPartsToModifyReconstructionsOnlyFromAntagonist() => ProcessorSpecificPartsToModifyReconstructionsOnlyFromAntagonist;

        // Stores a backup of every part to modify before it is moved.
        public void BackupMeshParts() => GetAllPartsToModify(false).ForEach(p => p.Backup_StoreData());

        // The gingiva deformers that follow the moved teeth.
        public bool VirtualGingivaWithToothDeformerEnabled { get; private set; }

        public IReadOnlyList<ToothPart> VirtualGingivaWithToothDeformers => virtualGingivaWithToothDeformers;

        public void VirtualGingivaWithToothDeformerInitialize(bool enable) => VirtualGingivaWithToothDeformerEnabled = enable;

        public void VirtualGingivaWithToothDeformerSet(ToothPart deformer)
        {
            if (deformer != null && !virtualGingivaWithToothDeformers.Contains(deformer))
                virtualGingivaWithToothDeformers.Add(deformer);
        }

        public void VirtualGingivaWithToothDeformerClearAll() => virtualGingivaWithToothDeformers.Clear();
    }
}
