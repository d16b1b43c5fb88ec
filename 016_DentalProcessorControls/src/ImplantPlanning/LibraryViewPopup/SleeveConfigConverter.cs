#nullable enable

using System;
using System.Globalization;
using System.Windows.Data;
using DentalData;
using DentalData.SurgicalGuide;

namespace DentalProcessorControls.ImplantPlanning.LibraryViewPopup
{
    /// <summary>
    /// Converts a sleeve or a kit to a string representation for display in the UI.
    /// </summary>
    [ValueConversion(typeof(ILibraryGeneralData), typeof(string))]  
    public class SleeveConfigConverter : IValueConverter
    {

        /// <summary>
        /// Shows a sleeve by the third entry of its keyword and display list, and a kit by its
        /// single keyword and display value; any other value shows nothing.
        /// </summary>
        public object? Convert (
            object? value, 
            Type targetType, 
            object? parameter, 
            CultureInfo culture)
        {
            // check if the value is a sleeve or a kit
            if (value is Sleeve sleeve)
            {
                // return the third keyword and display information of the sleeve
                return sleeve.KeywordAndDisplayInformations?[2]?.ToString();
            }
            else if (value is Kit kit)
            {
                // return the keyword and display information of the kit
                return kit.KeywordAndDisplayInformation;
            }

            return null; // return null if the value is neither a sleeve nor a kit
        }
        
        public object? ConvertBack (object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Returning null makes this converter suitable only for one-way bindings.
            return null;
        }  
    }
}
