// Stand-in for the CAD host's DentalProcessors.LoadToothmodelProcessor: here only whether a tooth is a pontic.
using DentalData;

namespace DentalProcessors
{
    public class LoadToothmodelProcessor
    {
        public static bool IsPontic(Tooth tooth, bool checkReconstructionType)
        {
            return tooth[ToothPartType.Pontic] != null || (checkReconstructionType && ReconstructionTypeCollection.PonticsOrWaxupPontic.Contains(tooth.ReconstructionType));
        }
    }
}
