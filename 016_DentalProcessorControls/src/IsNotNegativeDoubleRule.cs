/*
 * A WPF validation rule that rejects a double below zero, or text that parses to one. Null, empty
 * text, text that does not parse and values of other types all pass. It uses the same type
 * dispatch as the NaN rule and returns the translated IsNegative message.
 */
using System.Globalization;
using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls
{
    public class IsNotNegativeDoubleRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return ValidationResult.ValidResult;
            }

            System.Type inputType = value.GetType();

            if (inputType == typeof(double))
            {
                var doubleValue = (double)value;
                // The test is a strict less-than, so zero and negative zero pass, since -0.0 < 0
                // is false. NaN also passes, because every comparison with NaN is false.
                if (doubleValue < 0)
                {
                    return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
                }
                return ValidationResult.ValidResult;
            }

            if (inputType == typeof(double?))
            {
                var doubleValue = value as double?;
                if ((doubleValue ?? 0) < 0)
                {
                    return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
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

                // For example, "-0.5" parses to -0.5 and fails, and "12" passes. "minus" does not
                // parse and is accepted here, so a separate rule must flag non-numeric text.
                if (double.TryParse(input, out double parsedResult))
                {
                    if (parsedResult < 0)
                    {
                        return new ValidationResult(false, ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.IsNegative"]);
                    }
                }

                return ValidationResult.ValidResult;
            }

            return ValidationResult.ValidResult;
        }
    }
}
