// Stand-in for the CAD host's DentalNesting.MaterialBlockLibraryEntryForBlankSizeCheckOnly: a library entry made from a blank restriction's block, used only to check the size.
namespace DentalNesting
{
    public class MaterialBlockLibraryEntryForBlankSizeCheckOnly : MaterialBlockLibraryEntry
    {
        public MaterialBlockLibraryEntryForBlankSizeCheckOnly(MaterialBlock block, MaterialBlockGeometryType geometryType)
        {
            MaterialDescriptor = block.MaterialDescriptor;
            GeometryType = geometryType;
        }

        public MaterialBlockGeometryType GeometryType { get; }
    }
}
