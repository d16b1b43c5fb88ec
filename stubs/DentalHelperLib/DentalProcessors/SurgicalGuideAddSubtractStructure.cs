// Stand-in for the CAD host's DentalProcessors.SurgicalGuideAddSubtractStructure: a structure part added to or cut from a surgical guide.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class SurgicalGuideAddSubtractStructure : ToothPart
    {
        public SurgicalGuideAddSubtractStructure(StructureSettings settings)
        {
            Settings = settings;
        }

        public StructureSettings Settings { get; }

        // Structures with two handle positions can be placed by dragging their handles.
        public bool IsEnabledToPlaceByHandles { get; set; }

        public Vec3 HandlePosition01 { get; set; } = Vec3.NaN;

        public Vec3 HandlePosition02 { get; set; } = Vec3.NaN;

        public bool HasValidHandlePositions => !HandlePosition01.isNaN_Or_Infinity && !HandlePosition02.isNaN_Or_Infinity;

        // Set while the structure follows its handles as a preview.
        public bool IsPlacedByHandlesPreview { get; set; }

        public bool IsOnlyUsedForFixationGuide { get; set; }

        public bool IsAlsoUsedForFixationGuide { get; set; }

        // The host rebuilds the structure's render data; nothing is drawn here.
        public void Refresh()
        {
        }
    }
}
