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

        public double Width { get; set; } = double.NaN;

        public double Length { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public bool IsSupportHolderMaterial { get; set; }

        public string MaterialColor { get; set; }

        public List<MaterialBlockColorType> MaterialColorList { get; set; } = new List<MaterialBlockColorType>();

        // The first colour of the list is the main one.
        public MaterialBlockColorType MaterialColorTypeMain => MaterialColorList.Count > 0 ? MaterialColorList[0] : null;

        // The descriptor of the real blank this one stands for in a CAD nesting (null: none).
        public string UseForNestingInCADAsProxyFor { get; set; }

        public MaterialBlockColorType FindColorByColorName(string colorName) => string.IsNullOrEmpty(colorName) ? null : MaterialColorList.Find(c => c.ColorName == colorName);
    }
}
