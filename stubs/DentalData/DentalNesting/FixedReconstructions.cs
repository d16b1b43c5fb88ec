// Stand-in for the CAD host's DentalNesting.FixedReconstructions: the reconstructions a blank file holds, fixed at their place.
namespace DentalNesting
{
    public class FixedReconstructions : Reconstruction
    {
        public enum BlockType
        {
            Standard,
            Preform,
        }

        public BlockType BlockFlavor { get; set; }

        // The host reads the blank file's reconstructions and blank; without its reader none are read.
        public static List<Reconstruction> ImportReconstructionsFromMaterialBlockFile(Nesting nesting, bool addToNesting, string fileName, out MaterialBlock materialBlock,
            bool readOnly, bool keepPositions, bool loadMaterialBlock, object progress, MachineDescriptor machine, object filter, List<Reconstruction> reconstructionsToDelete)
        {
            materialBlock = null;
            return new List<Reconstruction>();
        }
    }
}
