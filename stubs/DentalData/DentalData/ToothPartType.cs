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
        ExtractSurgicalGuideBottomDualScanMesh = 1L << 20
    }
}
