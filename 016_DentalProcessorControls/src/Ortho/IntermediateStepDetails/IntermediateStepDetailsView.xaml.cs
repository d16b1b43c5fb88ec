/*
 * Code-behind for the step details view. It sets the view model as DataContext before building the
 * XAML, and disposes InterdentalDistances when it is disposed.
 */
using System;
using System.Windows.Controls;
#pragma warning disable CA1001, we need this to tell the user that the objects must be disposed

namespace DentalProcessorControls.Ortho.IntermediateStepDetails;

public partial class IntermediateStepDetailsView : IDisposable {
    public IntermediateStepDetailsView(IntermediateStepDetailsViewModel viewModel) {
        DataContext = viewModel;
        InitializeComponent();
    }
    
    

    public void Dispose() {
        InterdentalDistances?.Dispose();
    }
}
