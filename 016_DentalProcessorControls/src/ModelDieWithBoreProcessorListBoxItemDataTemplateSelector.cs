/*
 * Chooses a list box item template for a gingiva mask, depending on whether the mask is flagged
 * invalid.
 */
using DentalProcessors;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
	public class ModelDieWithBoreProcessorListBoxItemDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate InvalidMarginDataTemplate { get; set; }

		public DataTemplate ValidMarginDataTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			ModelDieWithBoreProcessor.GingivaMask gingivaMask = item as ModelDieWithBoreProcessor.GingivaMask;
			FrameworkElement frameworkElement = container as FrameworkElement;

			if (gingivaMask.IsInvalid)
			{
				// The template is looked up by resource key from the container, so it resolves
				// through that element's resource scope.
				return frameworkElement.FindResource("InvalidMarginDataTemplate") as DataTemplate;
			}

			return frameworkElement.FindResource("ValidMarginDataTemplate") as DataTemplate;
		}
	}
}
