// Stand-in for the CAD host's DentalConfig.FrameworkElementExtensions: visual tree lookups from an element.
using System.Windows;

namespace DentalConfig
{
    public static class FrameworkElementExtensions
    {
        // The nearest parent (at most maxLevels up) of one of the types, or null.
        public static FrameworkElement GetParentOfType(this FrameworkElement element, List<Type> types, int maxLevels)
            => VisualTreeConfigurator.GetParentOfType(element, types, maxLevels) as FrameworkElement;
    }
}
