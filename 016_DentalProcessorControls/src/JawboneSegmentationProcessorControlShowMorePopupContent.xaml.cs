/*
 * WPF user control whose content comes from its paired XAML markup; the code-behind adds no logic
 * of its own.
 */
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for JawboneSegmentationProcessorControlShowMorePopupContent.xaml
    /// </summary>
    public partial class JawboneSegmentationProcessorControlShowMorePopupContent : UserControl
    {
        public JawboneSegmentationProcessorControlShowMorePopupContent()
        {
            // Loads the XAML markup; without this call the control has no content.
            InitializeComponent();
        }
    }
}
