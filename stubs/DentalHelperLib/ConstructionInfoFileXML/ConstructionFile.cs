// Stand-in for the CAD host's ConstructionInfoFileXML.ConstructionFile, one construction file of a construction info file.
using DentalBaseDotNet;

namespace ConstructionInfoFileXML;

public class ConstructionFile
{
    public string FileName { get; set; }
    public List<int> ToothNumbers { get; set; } = new List<int>();
    public Matrix4 ZRotationMatrix { get; set; } = Matrix4.Identity;
    public bool ZRotationMatrixSpecified { get; set; }
    public Matrix4 MatrixToScanDataFiles { get; set; } = Matrix4.Identity;
}
