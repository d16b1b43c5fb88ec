/*
 * Processor view model with a label and a command for rotating scan data by a settable angle.
 */
using System.Windows.Input;

namespace DentalProcessors.ViewModels.Interface;

public interface IMVVMProcessorViewModel
{
    string Label { get; }
    ICommand RotateScandataCommand { get; }
    double RotationAngle { get; set; }
}
