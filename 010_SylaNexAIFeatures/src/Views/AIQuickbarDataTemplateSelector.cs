/*
 * Chooses the quickbar template. A StartCloudOperationViewModel that has not started gets the
 * start template, and any other item, including null, gets the empty template that hides the view.
 * Both keys are looked up in the container's resources and upward, and FindResource throws if a
 * key is missing. A container that is not a FrameworkElement yields null.
 */
using System.Windows;
using System.Windows.Controls;
using SylaNex.AIFeatures.ViewModels;

namespace SylaNex.AIFeatures.Views
{
    public class AIQuickbarDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement containerElement)
            {
                if (item is StartCloudOperationViewModel startCloudOperationViewModel
                    && startCloudOperationViewModel.OperationStatus == CloudOperations.CloudOperationStatus.NotStarted)
                {
                    return containerElement.FindResource("startCloudOperationDataTemplate") as DataTemplate;
                }
                else
                {
                    return containerElement.FindResource("emptyTemplateToHideView") as DataTemplate;
                }
            }
            return null;
        }
    }
}
