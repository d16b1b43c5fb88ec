/*
 * Value converter that maps a tooth integrity value to its configured icon for one-way WPF
 * bindings. Each known state looks up its own icon key. Null, values of any other type and
 * unlisted enum values all give null, so nothing is shown.
 */
using System.Globalization;
using System.Windows.Data;
using DentalConfig;
using DentalData.SolverenOrtho.Model;

namespace DentalProcessorControls.Ortho.RxForm
{
    public class ToothIntegrityToImageConverter: IValueConverter
    {
        #region IValueConverter implementation

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not ToothIntegrity toothIntegrity)
            {
                return null;
            }

            return toothIntegrity switch
            {
                ToothIntegrity.ReplacementPlanned =>
                    ConfigBase.Icon["Ortho.RxForm.ToothIntegrity.ReplacementPlanned"],

                ToothIntegrity.Residual =>
                    ConfigBase.Icon["Ortho.RxForm.ToothIntegrity.Residual"],

                ToothIntegrity.MissingOmit =>
                    ConfigBase.Icon["Ortho.RxForm.ToothIntegrity.MissingOmit"],

                ToothIntegrity.RestorativePlanned =>
                    ConfigBase.Icon["Ortho.RxForm.ToothIntegrity.RestorativePlanned"],

                ToothIntegrity.PreviouslyReconstructed =>
                    ConfigBase.Icon["Ortho.RxForm.ToothIntegrity.PreviouslyReconstructed"],

                _ => null
            };
        }


        /// <summary>
        /// Icons cannot be mapped back to an integrity value, so only one-way bindings can use this
        /// converter.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
