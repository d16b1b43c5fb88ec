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

        public List<MaterialBlockTypeDescriptor> OtherPossibleHolderConfigurations { get; set; }

        public MaterialBlockSlot GetSlotByName(string id) => Slots?.Find(s => s.ID == id);
        public string MaterialType { get; set; }
        public MaterialBlockGeometryType GeometryType { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Length { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MaterialBlockRenderEffectOpacity { get; set; } = double.NaN;
        public double? ProductionBlankOverrideAllowedBlankDistance { get; set; }
        public double SupportHolderReconstructionRotationAngleBridges { get; set; } = double.NaN;
        public double SupportHolderReconstructionRotationAngleSingleCrowns { get; set; } = double.NaN;
        public double SupportHolderReconstructionRotationAngleSingleVeneers { get; set; } = double.NaN;
        public string SupportConnector { get; set; }
        public double SupportConnectorSize { get; set; } = double.NaN;
        public bool IsPremillAbutment { get; set; }

        // The color of that name; null when the descriptor has none of that name.
        public MaterialBlockColorType GetMaterialColorType(string colorName, bool ignoreCase) =>
            MaterialColorList?.Find(c => string.Equals(c.ColorName, colorName, ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal));
        public double ScaleFactorDefault { get; set; } = double.NaN;

        // The slot of that id, else the first slot.
        public MaterialBlockSlot GetDefaultSlot(string preferredSlotId) => Slots?.Find(s => s.ID == preferredSlotId) ?? Slots?.FirstOrDefault();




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
