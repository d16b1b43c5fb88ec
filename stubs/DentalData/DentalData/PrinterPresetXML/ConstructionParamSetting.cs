// Stand-in for the CAD host's DentalData.PrinterPresetXML.ConstructionParamSetting: one construction parameter of a preset with its range.
namespace DentalData.PrinterPresetXML
{
    public class ConstructionParamSetting
    {
        public ConstructionParamSetting()
        {
        }

        public ConstructionParamSetting(ConstructionParam param, double value, double min, double max)
        {
            Param = param;
            Value = value;
            Min = min;
            Max = max;
        }

        public ConstructionParam Param { get; set; }

        public double Value { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }
    }
}
