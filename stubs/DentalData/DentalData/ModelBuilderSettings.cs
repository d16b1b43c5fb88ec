// Stand-in for the CAD host's DentalData.ModelBuilderSettings, the settings of a model builder project.
using DentalBaseDotNet;

namespace DentalData;

public class ModelBuilderSettings
{
    public class DrillInfo
    {
        public Vec3 Start { get; set; }
        public Vec3 End { get; set; }
    }

    public struct GingivaMarginPoint
    {
        public Vec3 point;
        public Vec3 direction;
    }

    public class GingivaMargin
    {
        public List<GingivaMarginPoint> margin { get; set; } = new();
    }

    public struct DieInfo
    {
        public int toothno;
        public bool extradie;
    }

    // The teeth with dies of older projects; TeethWithDiesExt replaces it.
    public List<int> TeethWithDies { get; set; }
    public Dictionary<int, DieInfo> TeethWithDiesExt { get; set; }

    public ModelType ModelType { get; set; }
    public Matrix4? PostAlignmentTransform { get; set; }
    public Vec3? SkewDirectionUpper { get; set; }
    public Vec3? SkewDirectionLower { get; set; }
    public List<DrillInfo> DrillInfoList { get; set; }
    public List<GingivaMargin> lower_gingiva_margins { get; set; }
    public List<GingivaMargin> upper_gingiva_margins { get; set; }
}
