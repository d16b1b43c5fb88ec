using System.Windows.Controls;

namespace DentalProcessorControls.PrinterPresets;

/// <summary>
/// Interaction logic for PrinterPresetControl.xaml: the printer preset tab, bound to a PrinterPresetViewModel.
/// </summary>
public partial class PrinterPresetControl : UserControl
{
    public PrinterPresetControl()
    {
        InitializeComponent();
    }
}
