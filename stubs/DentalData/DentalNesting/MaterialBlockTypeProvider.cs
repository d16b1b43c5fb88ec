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

        public MaterialBlockTypeDescriptor CreateMaterialDescriptorInstance(MachineDescriptor machine, string materialDescriptor, string slotId, bool expectedSlotIsMissingAllowMismatch = false)
        {
            return CreateMaterialDescriptorInstance(machine, materialDescriptor);
        }


        // The real blank type a CAD nesting proxy stands for, by its sizes (those not given match any).
        public MaterialBlockTypeDescriptor GetMaterialDescriptorFromNestingInCADAsProxy(string proxyFor, double? height, double? width, double? length, MachineDescriptor machine)
        {
            return MaterialBlockList?.Find(d => d.MaterialDescriptor == proxyFor && (height == null || d.Height == height) && (width == null || d.Width == width) && (length == null || d.Length == length));
        }
    }
}
