// Stand-in for the CAD host's ConstructionInfoFileXML.Tooth, a tooth of a construction info file with its implant data.
using DentalBaseDotNet;

namespace ConstructionInfoFileXML;

public class Tooth
{
    public int Number { get; set; }
    public string ImplantLibraryEntryDescriptor { get; set; }
    public bool ImplantLibraryEntryDescriptorSpecified { get; set; }
    public Matrix4? MatrixImplantGeometry { get; set; }
    public bool MatrixImplantGeometrySpecified { get; set; }
    public Matrix4 ZRotationMatrixAbutment { get; set; } = Matrix4.Identity;
    public bool ZRotationMatrixAbutmentSpecified { get; set; }
    public Vec3 AxisImplant { get; set; }
    public Vec3 AxisImplantAsymetric { get; set; }
    public Vec3 ImplantReferencePointForAbutmentLimits { get; set; }
    public bool ImplantReferencePointForAbutmentLimitsSpecified { get; set; }
}
