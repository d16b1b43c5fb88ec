// Stand-in for the CAD host's DentalNesting.MaterialBlockTypeProvider: the list of known material block types.
namespace DentalNesting
{
    public class MaterialBlockTypeProvider
    {
        public List<MaterialBlockTypeDescriptor> MaterialBlockList { get; set; }
    }
}
