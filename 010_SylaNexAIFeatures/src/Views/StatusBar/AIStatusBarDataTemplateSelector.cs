/*
 * Picks a status bar template from the item's runtime type and finds it by resource key, starting
 * at the container element. A start operation gets the start template while starting, the restart
 * template once completed or failed, and the empty hiding template in any other status. Track,
 * pending and watch view models each get their own template, and any other item, null included,
 * gets the empty template.
 */
using System.Windows;
using System.Windows.Controls;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.ViewModels;

namespace SylaNex.AIFeatures.Views.StatusBar;

public class AIStatusBarDataTemplateSelector : DataTemplateSelector {
    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
        // Resources can only be looked up from a FrameworkElement, so any other container returns
        // null.
        if (container is FrameworkElement element) {
            DataTemplate template;

            switch (item) {
                case StartCloudOperationViewModel startOperation:
                    switch (startOperation.OperationStatus) {
                        case CloudOperationStatus.Starting:
                            // FindResource throws if no resource has this key. The as cast gives
                            // null if the resource found is not a DataTemplate.
                            template = element.FindResource("startCloudOperationDataTemplate") as DataTemplate;
                            break;
                        case CloudOperationStatus.Completed:
                        case CloudOperationStatus.Failed:
                            template = element.FindResource("restartCloudOperationDataTemplate") as DataTemplate;
                            break;
                        default:
                            template = element.FindResource("emptyTemplateToHideView") as DataTemplate;
                            break;
                    }
                    break;
                case TrackCloudOperationViewModel:
                    template = element.FindResource("trackCloudOperationDataTemplate") as DataTemplate;
                    break;
                case PendingCloudOperationViewModel:
                    template = element.FindResource("pendingCloudOperationDataTemplate") as DataTemplate;
                    break;
                case WatchCloudOperationViewModel:
                    template = element.FindResource("watchCloudOperationDataTemplate") as DataTemplate;
                    break;
                default:
                    template = element.FindResource("emptyTemplateToHideView") as DataTemplate;
                    break;
            }

            return template;
        }

        return null;
    }
}
