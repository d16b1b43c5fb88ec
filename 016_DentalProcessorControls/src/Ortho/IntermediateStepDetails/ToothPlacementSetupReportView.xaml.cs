/*
 * Code-behind that only builds the XAML-defined placement report view.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails;

public partial class ToothPlacementSetupReportView : UserControl {
    public ToothPlacementSetupReportView() {
        InitializeComponent();
    }
}
