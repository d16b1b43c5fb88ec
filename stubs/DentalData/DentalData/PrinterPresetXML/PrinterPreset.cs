// Stand-in for the CAD host's DentalData.PrinterPresetXML.PrinterPreset: a printer's material presets, stored as XML.
namespace DentalData.PrinterPresetXML
{
    public class PrinterPreset
    {
        public PrinterPreset()
        {
        }

        public PrinterPreset(List<MaterialPreset> materialPresets)
        {
            MaterialPresets = materialPresets;
        }

        public string Name { get; set; }

        public List<MaterialPreset> MaterialPresets { get; set; } = new List<MaterialPreset>();
    }
}
