// Stand-in for the CAD host's DentalProcessors.FreeformAnatomicToothProcessor: the processor that freeforms anatomic teeth (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformAnatomicToothProcessor : FreeformProcessor
    {
        // Fits the reduced part of the tooth into its anatomic shape; the geometry is the host's.
        public static void DeformReducedPartToFitIntoAnatomicShape(DentalData.Tooth tooth, DentalData.ToothPart part)
        {
        }
    }
}
