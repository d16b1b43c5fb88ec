// Stand-in for the CAD host's DentalConfig.Utils.FileNameValidationRule: a text must be usable as a file name.
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace DentalConfig.Utils
{
    public class FileNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text) || text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return new ValidationResult(false, null);
            return ValidationResult.ValidResult;
        }
    }
}
