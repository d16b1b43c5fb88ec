// Stand-in for the CAD host's DentalBaseDotNet.FreeformSettings: how a freeform brush stroke changes a mesh.
namespace DentalBaseDotNet
{
    public struct FreeformSettings
    {
        public FreeformType type;
        public FreeformDirectionType DirectionType;
        public bool AdaptiveTriangulation;
        public int PassiveDeformationEnabled;
        public FeatureLabel MarkModifiedVerticesWithFeatureLabel;
        public WeightFunction wfnc;
        public int TextureId;
        public FreeformBrushType brushType;
        public int DeformationWeightBrushLevelCount;
        public FreeformCenterPointType CenterPointType;
        // The direction a translating stroke moves along.
        public Vec3 Direction;
        public bool UseFreeformMovementGroupIds;
        // The point a rotation turns about (CenterPointType Point).
        public Vec3 CenterPoint;
        // Moves, rotates or scales all freeformable objects together.
        public bool MoveRotateScaleAll;
        public bool DisableFreeformAutoBackup;

        public bool FixedToFirstObject { get; set; }

        public static FreeformSettings GetDefaultSettings()
        {
            return new FreeformSettings();
        }
        public FeatureLabel DoNotMoveTheseFeatureLabels;
        public FeatureLabel DoNotMoveTheseFeatureLabelsActivlyButAllowToMoveThemIndirectlyOrPostProcessThem;
        public double? EdgeLengthMaximum;
        public double? EdgeLengthMinimum;
        public double PassiveDeformationLowerWeightBound;
        public double PassiveDeformationUpperWeightBound;
    }
}
