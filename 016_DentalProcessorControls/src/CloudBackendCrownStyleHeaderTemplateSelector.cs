using DentalConfig;
using DentalHelperLib;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;


namespace DentalProcessorControls
{
    /// <summary>
    /// Ist ein personalisierte <see cref="DataTemplateSelector"/>. Enthält 2 Templates ein für die Hauptgruppenansicht mit ein paar mehr Informationen und ein für alle anderen Gruppenansichten.
    /// </summary>
    public class CloudBackendCrownStyleHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TopGroupTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// Only the first item of a group decides: a group whose first crown style has
        /// SortingGroupID 0 gets TopGroupTemplate. Empty groups, non-group items and any other ID
        /// get DefaultTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
            => item is CollectionViewGroup groupvm
                && groupvm.Items.FirstOrDefault() is CloudBackendCrownGenerationProcessorControl.CrownStyle style
                && style.SortingGroupID == 0
                ? TopGroupTemplate
                : DefaultTemplate;
    }
}
