// Stand-in for the CAD host's DentalHelperLib.ToothProcessorException: a processor error whose message key is shown to the user.
using System.Windows;
using DentalConfig;

namespace DentalHelperLib
{
    public class ToothProcessorException : Exception
    {
        public ToothProcessorException(string message) : base(message)
        {
        }

        public void ShowToothProcessorErrorToUser(bool isCritical, string headline, string title)
        {
            DentalGUIHelper.SolverenNotification.Show(headline + Environment.NewLine + ConfigBase.Translation[Message], title, isCritical ? MessageBoxImage.Error : MessageBoxImage.Warning);
        }
    }
}
