// Stand-in for the CAD host's DentalProcessors.MultiToothSegmentationProcessor: makes restorative tooth models from segmented teeth.
using DentalData;

namespace DentalProcessors
{
    public class MultiToothSegmentationProcessor
    {
        // A new part of the target type on the tooth, in place of one it had; no mesh is copied (no geometry kernel).
        public static ToothPart GenerateRestorativeToothModelFromSegmentedToothModel(Tooth tooth, ToothPart segmentedPart, ToothPartType targetType, bool orthoPlanningMode, bool backup)
        {
            tooth.RemovePartByType(targetType);
            var part = new ToothPart(targetType) { Name = segmentedPart.Name, IsUpper = segmentedPart.IsUpper, JawType = segmentedPart.JawType };
            part.Teeth.Add(tooth);
            tooth.AddPart(part);
            return part;
        }
    }
}
