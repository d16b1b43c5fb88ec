// Stand-in for the CAD host's DentalNesting.MaterialBlockTypeDescriptor: one material block type.
namespace DentalNesting
{
    public class MaterialBlockTypeDescriptor
    {
        public List<MaterialBlockMultiPreform> MaterialBlockMultiPreforms { get; set; } = new List<MaterialBlockMultiPreform>();

        public string MaterialDescriptor { get; set; }

        public List<MaterialBlockSlot> Slots { get; set; }

        public bool HasMultipleSlots => Slots?.Count > 1;

        public bool HasScaleFactor { get; set; }

        public string HolderConfigurationName { get; set; }

        public string HolderConfigurationNameForDisplay { get; set; }

        public List<string> OtherPossibleHolderConfigurations { get; set; }

        public MaterialBlockSlot GetSlotByName(string id) => Slots?.Find(s => s.ID == id);
    }
}
