/*
 * Turns a registration object into display text for WPF bindings by taking the short name of its
 * primary-view object. It supports only one-way bindings.
 */
using DentalData.ImplantPlanning;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace DentalProcessorControls
{
    public class RegistrationObjectToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = string.Empty;
            RegisterDicomProcessorRegistrationObject registerDicomProcessorRegistrationObject = value as RegisterDicomProcessorRegistrationObject;
            // Each link in the chain is null-checked, so a missing object or an empty short name
            // falls through to the empty default instead of throwing.
            if (registerDicomProcessorRegistrationObject != null && registerDicomProcessorRegistrationObject.RegistrationObjectInPrimaryView != null && registerDicomProcessorRegistrationObject.RegistrationObjectInPrimaryView.NameShort != null && registerDicomProcessorRegistrationObject.RegistrationObjectInPrimaryView.NameShort.Length > 0)
            {
                text = registerDicomProcessorRegistrationObject.RegistrationObjectInPrimaryView.NameShort;
            }
            // An empty result throws only while a debugger is attached, which makes missing names
            // stand out during debugging. At runtime it shows as an empty string.
            if (string.IsNullOrEmpty(text) && Debugger.IsAttached)
            {
                throw new Exception("Error converting RegistrationObject into string.");
            }
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that tries to write back through this converter throws.
            throw new NotImplementedException();
        }
    }
}
