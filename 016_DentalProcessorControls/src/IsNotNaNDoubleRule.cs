/*
 * A WPF validation rule that rejects a value only when it is not-a-number (NaN), either directly
 * or after parsing its text. Null, empty text, text that does not parse and values of other types
 * all pass, so format checks belong to other rules. A failure carries a message that is looked up
 * by key in ConfigBase.Translation.
 */
using System.Globalization;
using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls
{
    public class IsNotNaNDoubleRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A cleared binding source arrives as null and is accepted, so an optional field can
            // stay blank.
            if (value == null)
            {
                return ValidationResult.ValidResult;
            }

            System.Type inputType = value.GetType();

            if (inputType == typeof(double))
            {
                var doubleValue = (double)value;
                if (double.IsNaN(doubleValue))
                {
                    return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
                }
                return ValidationResult.ValidResult;
            }

            if (inputType == typeof(double?))
            {
                var doubleValue = value as double?;
                if (double.IsNaN(doubleValue ?? 0))
                {
                    return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
                }
                return ValidationResult.ValidResult;
            }

            if (inputType == typeof(string))
            {
                var input = value as string;
                if (string.IsNullOrEmpty(input))
                {
                    return ValidationResult.ValidResult;
                }

                // This parse uses the current culture, not the cultureInfo argument. Text such as
                // "abc" does not parse and falls through to valid, while text that parses to NaN
                // is rejected.
                if (double.TryParse(input, out double parsedResult))
                {
                    if (double.IsNaN(parsedResult))
                    {
                        return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
                    }
                }

                return ValidationResult.ValidResult;
            }

            // Values of any other runtime type, such as a boxed int, are not checked and pass.
            return ValidationResult.ValidResult;
        }
    }
}
