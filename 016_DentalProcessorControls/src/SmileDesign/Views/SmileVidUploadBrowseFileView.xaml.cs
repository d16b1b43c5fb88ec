/*
 * Code-behind that builds this user control's content from its XAML markup through
 * InitializeComponent and keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalHelperLib;
using Control = System.Windows.Controls.Control;
using DragEventArgs = System.Windows.DragEventArgs;

namespace DentalProcessorControls.SmileDesign.Views;

public partial class SmileVidUploadBrowseFileView : UserControl
{
    public SmileVidUploadBrowseFileView()
    {
        InitializeComponent();
    }

    private void SmileVidUploadBrowseFileView_OnPreviewDragOver(object sender, DragEventArgs e)
    {
    }

    private void SmileVidUploadBrowseFileView_OnPreviewDragLeave(object sender, DragEventArgs e)
    {
    }
}
