/*
 * Combines a fault code and optional detail text into the message shown to the user. A translated
 * base message is looked up by the enum member's name. For the Unspecified code, the detail
 * replaces the base message. For other codes, the detail is appended to it, and without detail the
 * base message is shown alone.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations;

namespace SylaNex.AIFeatures.Views
{
    internal class OperationFaultTranslationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                // Exactly two bound values are expected: the fault code first, then the detail. A
                // null detail counts as empty. A non-string detail or a first value that is not a
                // fault code yields an empty string.
                if (values[0] is CloudOperationFaultCode faultType && (values[1] ?? string.Empty) is string faultData)
                {
                    // Renaming an enum member changes the translation key, and therefore which
                    // text is found.
                    var baseFaultMessage = ConfigBase.Translation[$"AIDesign.CloudOperationFaultCode.{faultType}"];
                    if (faultType == CloudOperationFaultCode.Unspecified)
                    {
                        //Don't show 4-digit error code to user. Instead show the message from the backend, which already contains the error code within the message. 
                        if (string.IsNullOrEmpty(faultData))
                        {
                            return baseFaultMessage;
                        }
                        return faultData;
                    }
                    if (!string.IsNullOrEmpty(faultData))
                    {
                        // For a known code with detail, the result is the base message, one space,
                        // then the detail.
                        return $"{baseFaultMessage} {faultData}";
                    }
                    else
                    {
                        return baseFaultMessage;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The conversion is one-way; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
