// Stand-in for the CAD host's DentalProcessors.AbutmentBottomProcessor: the maximum angulation comes from the abutment
// library data, which is absent here, so it is unknown (NaN).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentBottomProcessor : IProcessor
    {
        // The screw channel is built on the implant geometry by the host's kernel; without it there is none (null).
        public static ToothPart CreateScrewChannelOnImplantGeometry(Tooth tooth, bool visible) => null;

        // The angle limits come from the abutment library data, absent here: the given limits stay as they are.
        public static void GetScrewChannelRestrictions(Tooth tooth, ref double minAngle, ref double maxAngle)
        {
        }

        public static double GetMaxAngulationAbutment(Tooth tooth, bool withAdditionalLimit) => double.NaN;

        // Marks the borders of the support segment on the implant geometry; the segmentation is the host's geometry kernel.
        public static void AbutmentSupportSegmentBorders(ToothPart implantGeometry)
        {
        }
}
}
