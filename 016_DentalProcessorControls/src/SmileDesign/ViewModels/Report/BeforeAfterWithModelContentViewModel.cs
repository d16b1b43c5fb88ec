/*
 * Holds what a before-and-after report page shows: two header strings, a before and an after
 * image, and front, left and right jaw-scan views, each with and without the model. These are
 * plain auto-properties with no change notification, so they are filled in before the page binds
 * to them.
 */
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class BeforeAfterWithModelContentViewModel : PageContentViewModel
{
    public string HeaderText { get; set; }
    public string AlignmentHeaderText { get; set; }
    public ImageSource Before { get; set; }
    public ImageSource After { get; set; }

    public ImageSource JawScanFront { get; set; }
    public ImageSource JawScanLeft { get; set; }
    public ImageSource JawScanRight { get; set; }
    public ImageSource JawScanWithModelFront { get; set; }
    public ImageSource JawScanWithModelLeft { get; set; }
    public ImageSource JawScanWithModelRight { get; set; }

    bool IsRestorationsAvailable { get; set; }
}
