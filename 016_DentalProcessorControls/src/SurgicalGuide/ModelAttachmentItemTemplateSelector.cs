/*
 * Chooses a ComboBox item's template by where it is shown. Walking up the TemplatedParent chain
 * from the container, finding a ComboBoxItem means the item is in the open drop-down list;
 * otherwise it is in the closed selection box.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SurgicalGuide
{
    public class ModelAttachmentItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }
        public DataTemplate SelectionBoxTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            for (var el = container as FrameworkElement; el != null; el = el.TemplatedParent as FrameworkElement)
            {
                if (el is ComboBoxItem)
                {
                    return DropDownTemplate;
                }
            }
            return SelectionBoxTemplate;
        }
    }
}
