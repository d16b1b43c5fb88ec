// Stand-in for the CAD host's DentalConfig.SolverenMessageBoxWindow (the message box window); only its icon keyword lookup.
using System.Windows;

namespace DentalConfig
{
    public static class SolverenMessageBoxWindow
    {
        // The keyword of the icon shown for a message box image: the image's name.
        public static string MessageBoxImageToIconKeyword(MessageBoxImage image)
        {
            return image.ToString();
        }
    }
}
