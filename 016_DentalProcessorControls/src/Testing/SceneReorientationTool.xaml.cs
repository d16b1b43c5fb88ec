/*
 * User control for the scene reorientation tool; it loads its XAML content only while the
 * application setting enabling that tool is on.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.Testing
{
    /// <summary>
    /// Interaction logic for SceneReorientationTool.xaml
    /// </summary>
    public partial class SceneReorientationTool : UserControl
    {
        public SceneReorientationTool()
        {
            if (!DentalData.Config.ApplicationSettings.SceneReorientationToolEnabled)
            {
                // Returning here skips InitializeComponent, so a disabled tool renders as an empty
                // control.
                return;
            }
            
            InitializeComponent();
        }
    }
}
