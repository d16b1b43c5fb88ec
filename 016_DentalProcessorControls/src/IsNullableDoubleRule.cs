/*
 * A WPF validation rule that accepts null, any double, and any text that is empty or parses as a
 * double. It rejects everything else with a translated message.
 */
using System.Globalization;
using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls
{
    public class IsNullableDoubleRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return ValidationResult.ValidResult;
            }

            // The dispatch compares the exact runtime type, so a boxed int or float is not treated
            // as a double and ends at the InvalidType result.
            System.Type inputType = value.GetType();

            if (inputType == typeof(double))
            {
                return ValidationResult.ValidResult;
            }
            else if (inputType == typeof(string))
            {
                var input = value as string;
                if (string.IsNullOrEmpty(input))
                {
                    return ValidationResult.ValidResult;
                }
                // Text such as "abc" does not parse and yields NotANumber. Parsing uses the
                // current culture rather than the cultureInfo argument, and the parsed value
                // itself is discarded.
                if (!double.TryParse(input, out double parsedResult))
                {
                    return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotANumber"]);
                }

                return ValidationResult.ValidResult;
            }

            // Any type other than string or double fails here.
            return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.InvalidType"]);
        }
    }
}
