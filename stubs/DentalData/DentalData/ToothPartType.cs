// Stand-in for the CAD host's DentalData.ToothPartType: the kind of a tooth part (members are added as callers come into the build).
namespace DentalData
{
    [Flags]
    public enum ToothPartType : long
    {
        None,
        WorkPrep = 1L << 1,
        GapTissue = 1L << 2,
        Modification = 1L << 3,
        JawScan = 1L << 4,
        ScanData = 1L << 5,
        TOTAL_PROSTHESIS_BASE_BOTTOM = 1L << 6,
        FREEFORM_MODIFICATION_OF_PART = 1L << 7,
        MILLING_OBJECT_3D = 1L << 8,
        MILLING_OBJECT_Z_OCCLUSION = 1L << 9,
        SegmentedTooth = 1L << 26,
        ExtractSurgicalGuideBottomDualScanMesh = 1L << 20,
        Pontic = 1L << 10,
        ImplantAxis = 1L << 11,
        ImplantPosition = 1L << 12,
        ImplantTypeSelectionIntern0 = 1L << 13,
        ImplantTypeSelectionIntern1 = 1L << 14,
        ImplantTypeSelectionIntern34567 = 1L << 15,
        ImplantTypeSelectionIntern12 = 1L << 16,
        ImplantTypeSelectionIntern2 = 1L << 17,
        ImplantTypeSelectionIntern227AndIT2 = 1L << 18,
        ImplantTypeSelectionIntern7 = 1L << 19,
        ImplantTypeSelectionIntern68IT13IT34 = 1L << 25,
        ImplantTypeSelectionIntern68IT13IT34IT238 = 1L << 21,
        Crown = 1L << 22,
        Preparation = 1L << 23,
        CrownBottom = 1L << 24
    }
}
