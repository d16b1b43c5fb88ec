// Stand-in for the CAD host's ProjectFileXML.TreatmentImages, the XML file of a treatment image set (images, helpers and
// smile design settings).
using DentalBaseDotNet;

namespace ProjectFileXML;

public class TreatmentImages
{
    public List<Image> Images { get; set; } = new List<Image>();
    public List<Helper> Helpers { get; set; } = new List<Helper>();
    public ToothColorSmileDesign ToothColorSmileDesign { get; set; }
    public bool ToothColorSmileDesignSpecified { get; set; }
    public double? DistanceToCamera { get; set; }
    public double? FovFrontDepth { get; set; }
    public double? FovReferenceValue { get; set; }
    public double? FovReferenceWidth { get; set; }
    public Vec3? FovFocalPoint { get; set; }
    public Vec3? RotationCenter { get; set; }
    public string MouthShadingAmbientColorName { get; set; }
    public bool? MouthShadingCompensateFovOffset { get; set; }
    public double? MouthShadingFalloffDistance { get; set; }
    public double? MouthShadingGingivaSpecular { get; set; }
    public double? MouthShadingMaxDarkening { get; set; }
    public double? MouthShadingStartOffset { get; set; }
    public double? Shininess { get; set; }
}
