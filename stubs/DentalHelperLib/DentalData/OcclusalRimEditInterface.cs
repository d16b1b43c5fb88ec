// Stand-in for the CAD host's DentalData.OcclusalRimEditInterface, the editor of an occlusal rim (a mouse edit interface, so it sits with
// BasicEditInterface in DentalHelperLib). No geometry kernel: the rim shape is not built, only the editor's settings are kept.
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalData;

public class OcclusalRimEditInterface : BasicEditInterface
{
    public OcclusalRimEditInterface(Scene scene, ToothPart occlusalRim, ToothPart basePlateTop, ToothPart modelAnalysisMesh) : base(scene)
    {
        OcclusalRim = occlusalRim;
        BasePlateTop = basePlateTop;
        ModelAnalysisMesh = modelAnalysisMesh;
    }

    public ToothPart OcclusalRim { get; }
    public ToothPart BasePlateTop { get; }
    public ToothPart ModelAnalysisMesh { get; }

    public float HeightOffset { get; set; }
    public float WallAngle { get; set; }
    public float HeightFactor { get; set; }
    public bool SnapToBottom { get; set; }
    public System.Drawing.Color RimTopOutlineColor { get; private set; }

    public void CreateFromGothicArchTracer(GothicArchTracerPlacement placement, ToothPart biteRimSupport) { }

    public void CreateFromPriorRun(ToothPart biteTemplateTop) { }

    public void CreateFromOppositeRim(OcclusalRimEditInterface opposite) { }

    public void CreateFromModelAnalysis(bool isUpper, float? wallAngle)
    {
        if (wallAngle.HasValue)
            WallAngle = wallAngle.Value;
    }

    public void TransformTo(Matrix4 transformation) => MatrixToWorld = transformation;

    // No rim mesh is built here, so nothing is merged into the part.
    public void MergeParts(ToothPart mergedPart, float smoothingWeight) { }

    // No placement is computed: the support keeps its transformation.
    public GothicArchTracerPlacement PlaceGothicArchTracerBiteRimSupport(bool isUpper, ToothPart biteRimSupport)
        => new GothicArchTracerPlacement { IsUpper = isUpper, Transformation = biteRimSupport.MatrixToWorld };

    public void Backup_StoreData(bool persistent) { }

    public void SetRimTopOutlineColor(System.Drawing.Color color) => RimTopOutlineColor = color;

    public bool IsOppositeFrom(OcclusalRimEditInterface other) => OcclusalRim.IsUpper != other.OcclusalRim.IsUpper;
}
