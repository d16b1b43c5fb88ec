// Stand-in for the CAD host's DentalNesting.MaterialBlock: the blank a nesting is milled from, with its labels and sizes.
using DentalBaseDotNet;

namespace DentalNesting
{
    public class MaterialBlock : ViewerObject
    {
        public MaterialBlock()
        {
        }

        public MaterialBlock(Nesting nesting, ViewerObject metaData, bool loadMesh, bool addToScene, bool readOnly)
        {
            Nesting = nesting;
        }

        public string MaterialDescriptor { get; set; }
        public string MachineLongDescriptorNameOnWrite { get; set; }
        public MaterialBlockTypeDescriptor MaterialDescriptorInstance { get; set; }
        public Nesting Nesting { get; set; }
        public bool HasWidthAndLength { get; set; }
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        public string MaterialBlockID { get; set; }
        public string MaterialBlockIDForDisplay { get; set; }
        public string PremillAbutmentImplantLibraryDisplayInformation { get; set; }
        public string PremillAbutmentImplantLibraryCAMDescriptor { get; set; }
        public string MaterialBlockLabelSN { get; set; }
        public string MaterialBlockCustomUserInformation { get; set; }
        public string MaterialDescriptorForDisplay { get; set; }
        public string MaterialBlockLotNr { get; set; }
        public string MaterialColor { get; set; }
        public string CNCFileNameIfExists { get; set; }
        public string MaterialBlockSlotID { get; set; }
        public MachineDescriptor MachineDescriptorOnWrite { get; set; }
        public NestingScaleFactorDisplayType ScaleFactorDisplayType { get; set; }
        public double ScaleFactor { get; set; } = 1;
        public MaterialBlock(Nesting nesting, double width, double height, double length, bool addToScene, MaterialBlockGeometryType geometryType)
        {
            Nesting = nesting;
            Width = width;
            Height = height;
            Length = length;
            GeometryType = geometryType;
        }

        public MaterialBlockGeometryType GeometryType { get; set; }
        public MaterialBlockSlot MaterialBlockSlot { get; set; }
        public MaterialBlockColorType MaterialColorType { get; set; }
        public DentalBaseDotNet.Matrix4? MatrixGenericMaterialBlankToMachineCoordinateSystem { get; set; }
        public double ScaleFactorCurrently => ScaleFactor;
        public double MaterialEmptySpace { get; private set; } = double.NaN;
        public double MaterialEmptySpaceBottom { get; private set; }

        public void SetMaterialEmptySpace(double distance, double bottomDistance)
        {
            MaterialEmptySpace = distance;
            MaterialEmptySpaceBottom = bottomDistance;
        }

        // A blank read from its file (the host reads the mesh and labels).
        public MaterialBlock(Nesting nesting, string fileName, bool loadMesh, bool addToScene, object reserved)
        {
            Nesting = nesting;
            FileName = fileName;
        }

        public string MaterialBlockProductCode { get; set; }

        public bool MaterialColorTypeIsConfigurable { get; set; }

        public bool PreformPlacementUsed { get; set; }

        public DentalData.Scene Scene { get; set; }

        // The host reads the blank file's header; without it no file is known as a blank file.
        public static bool QueryMaterialBlockFile(string fileName, out bool preformNestingConfirmed, out bool isPreformNesting)
        {
            preformNestingConfirmed = false;
            isPreformNesting = false;
            return false;
        }
    }
}
