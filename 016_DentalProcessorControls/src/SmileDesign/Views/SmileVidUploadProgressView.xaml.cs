/*
 * Code-behind that only loads this view's XAML content.
 */
using System.Windows;
using System.Windows.Markup;

namespace DentalProcessorControls.SmileDesign.Views;

public partial class SmileVidUploadProgressView
{
    public SmileVidUploadProgressView()
    {
        InitializeComponent();
    }
}
