/*
 * Hosts the status filter and exposes a plain style property for its check boxes, which XAML can
 * set; StyleTypedProperty declares that the style targets CheckBox.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    [StyleTypedProperty(Property = "StatusSelectionCheckBoxStyle", StyleTargetType = typeof(CheckBox))]
    public partial class AIDesignOperationStatusFilterView : UserControl
    {
        public AIDesignOperationStatusFilterView()
        {
            InitializeComponent();
        }

        [Bindable(true)]
        public Style StatusSelectionCheckBoxStyle { get; set; }
    }
}
