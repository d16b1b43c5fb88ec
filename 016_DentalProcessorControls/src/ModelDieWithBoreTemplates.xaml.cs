/*
 * Picks a list item template for a model die processor's gingiva mask, using the invalid-margin
 * template when the mask's IsInvalid flag is set and the valid-margin one otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using DentalProcessors;

namespace DentalProcessorControls
{
    public class ModelDieWithBoreProcessorListBoxItemDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public System.Windows.DataTemplate InvalidMarginDataTemplate
        {
            get;
            set;
        }
        public System.Windows.DataTemplate ValidMarginDataTemplate
        {
            get;
            set;
        }
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Both casts are used without null checks, so the item must be a GingivaMask and the
            // container a FrameworkElement.
            var gingivaMask = item as DentalProcessors.ModelDieWithBoreProcessor.GingivaMask;
            var element = container as FrameworkElement;
            if ((gingivaMask).IsInvalid)
            {
                // FindResource looks this key up from the container outward through its ancestors'
                // and the application's resources.
                return element.FindResource("InvalidMarginDataTemplate") as DataTemplate;
            }
            return element.FindResource("ValidMarginDataTemplate") as DataTemplate;
        }
    }


}
