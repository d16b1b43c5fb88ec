// Stand-in for the CAD host's DentalGUIHelper.ThemeHelper: applies a style the settings name to an element.
using System.Windows;

namespace DentalGUIHelper
{
    public static class ThemeHelper
    {
        // Sets the style found under the key; an empty key or a key with no style leaves the element as it is.
        public static bool TryApplyCustomStyle(string styleKey, FrameworkElement element)
        {
            if (string.IsNullOrWhiteSpace(styleKey) || element == null)
                return false;
            if (element.TryFindResource(styleKey) is not Style style)
                return false;
            element.Style = style;
            return true;
        }
    }
}
