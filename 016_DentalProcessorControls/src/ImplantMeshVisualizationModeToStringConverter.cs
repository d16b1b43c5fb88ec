/*
 * Turns an ImplantMeshVisualizationMode into display text by looking up a fixed translation key
 * per mode in ConfigBase.Translation. Any other value, including null, converts to null, and the
 * converter is one-way since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DentalData;
using DentalConfig;

namespace DentalProcessorControls
{
    public class ImplantMeshVisualizationModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test also rejects null and boxed values of other enums.
            if (value is ImplantMeshVisualizationMode)
            {
                var mode = (ImplantMeshVisualizationMode)value;

                string result;

                switch (mode)
                {
                    case ImplantMeshVisualizationMode.Standard:
                        result = ConfigBase.Translation["ImplantPositioningProcessor_ImplantMeshVisualizationMode_Standard"];
                        break;
                    case ImplantMeshVisualizationMode.NaturalTexturing:
                        result = ConfigBase.Translation["ImplantPositioningProcessor_ImplantMeshVisualizationMode_NaturalTexturing"];
                        break;
                    case ImplantMeshVisualizationMode.ThresholdVisualization:
                        result = ConfigBase.Translation["ImplantPositioningProcessor_ImplantMeshVisualizationMode_ThresholdVisualization"];
                        break;
                    // A mode value with no case throws when a debugger is attached; without one
                    // the raw enum name is shown untranslated, so an undefined value 7 shows as
                    // "7".
                    default:
                        if (System.Diagnostics.Debugger.IsAttached)
                        {
                            throw new Exception("Unknown ImplantMeshVisualizationMode while converting to string.");
                        }
                        result = mode.ToString();
                        break;
                }

                
                return result;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
