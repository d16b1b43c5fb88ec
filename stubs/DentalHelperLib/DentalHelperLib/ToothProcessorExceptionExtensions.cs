// Stand-in for the CAD host's DentalHelperLib.ToothProcessorException.ShowToothProcessorErrorToUser (the exception itself stands in the DentalData stand-in, below part 024).
using System.Windows;
using DentalConfig;

namespace DentalHelperLib
{
    public static class ToothProcessorExceptionExtensions
    {
        public static void ShowToothProcessorErrorToUser(this ToothProcessorException exception, bool isCritical, string headline, string title, bool asNotification)
            => ShowToothProcessorErrorToUser(exception, isCritical, headline, title);

        public static void ShowToothProcessorErrorToUser(this ToothProcessorException exception, bool isCritical, string headline, string title)
        {
            DentalGUIHelper.SolverenNotification.Show(headline + Environment.NewLine + ConfigBase.Translation[exception.Message], title, isCritical ? MessageBoxImage.Error : MessageBoxImage.Warning);
        }
    }
}
