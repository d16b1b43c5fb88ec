// Stand-in for the CAD host's DentalGUIHelper.IncognitoBlur: the attached flag that blurs patient data in incognito mode (held, no blur drawn).
using System.Windows;

namespace DentalGUIHelper
{
    public static class IncognitoBlur
    {
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(IncognitoBlur), new PropertyMetadata(false));

        public static bool GetActive(DependencyObject element) => (bool)element.GetValue(ActiveProperty);

        public static void SetActive(DependencyObject element, bool value) => element.SetValue(ActiveProperty, value);
    }
}
