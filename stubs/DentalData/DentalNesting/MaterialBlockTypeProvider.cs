// Stand-in for the CAD host's DentalNesting.MaterialBlockTypeProvider: the list of known material block types.
namespace DentalNesting
{
    public class MaterialBlockTypeProvider
    {
        public List<MaterialBlockTypeDescriptor> MaterialBlockList { get; set; }

        // The stand-in knows no per-machine variants: the type of that descriptor in the list.
        public MaterialBlockTypeDescriptor CreateMaterialDescriptorInstance(MachineDescriptor machine, string materialDescriptor)
        {
            return MaterialBlockList?.Find(d => d.MaterialDescriptor == materialDescriptor);
        }

        public MaterialBlockTypeDescriptor CreateMaterialDescriptorInstance(MachineDescriptor machine, string materialDescriptor, string holderConfigurationName, bool throwIfMissing, bool includeDisabled, bool useCache)
        {
            return CreateMaterialDescriptorInstance(machine, materialDescriptor);
        }
        public MaterialBlockTypeDescriptor GetMaterialDescriptorByName(string materialDescriptor) => MaterialBlockList?.Find(d => d.MaterialDescriptor == materialDescriptor);
        public MaterialBlockTypeDescriptor CreateMaterialDescriptorInstance(MachineDescriptor machine, string materialDescriptor, string holderConfigurationName, bool throwIfMissing, bool includeDisabled, bool useCache, List<MaterialBlockSlot> slots)
        {
            return CreateMaterialDescriptorInstance(machine, materialDescriptor);
        }
    }
}
