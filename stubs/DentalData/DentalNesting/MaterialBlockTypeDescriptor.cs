// Stand-in for the CAD host's DentalNesting.MaterialBlockTypeDescriptor: one material block type.
namespace DentalNesting
{
    public class MaterialBlockTypeDescriptor
    {
        public List<MaterialBlockMultiPreform> MaterialBlockMultiPreforms { get; set; } = new List<MaterialBlockMultiPreform>();
    }
}
