/*
 * Defines the length units a face scan can be measured in, and maps each unit to its display label
 * from the shared translation table.
 */
namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
public enum FaceScanUnitType
    {
        Undefined,
        MM,
        CM,
        M,
        Inch,
        Custom
    }

    public static class FaceScanUnitTypeExtension
    {
        public static string GetTranslation(this FaceScanUnitType unit)
        {
            switch (unit)
            {
                case FaceScanUnitType.MM:
                    return DentalConfig.ConfigBase.Translation["SmileDesign.Millimeter"];
                case FaceScanUnitType.CM:
                    return DentalConfig.ConfigBase.Translation["SmileDesign.Centimeter"];
                case FaceScanUnitType.M:
                    return DentalConfig.ConfigBase.Translation["SmileDesign.Meter"];

                case FaceScanUnitType.Inch:
                    return DentalConfig.ConfigBase.Translation["SmileDesign.Inch"];

                case FaceScanUnitType.Custom:
                    // Custom takes its label from the unit-deviation dialog's key group rather
                    // than the plain unit-name keys used above.
                    return DentalConfig.ConfigBase.Translation["SmileDesign.UnitDeviationDialog.Custom"];

                // Undefined, or any integer cast to the enum outside the declared values, gets an
                // empty string instead of a lookup or an exception.
                default:
                    return "";
            }
        }
    }
}
