/*
 * Carries the content of a design page that pairs each outline image with an ortho version. It has
 * two outline pairs, one plain and one with the retracted view, three header strings, and two
 * measurement tables stored as two-dimensional string arrays. A flag decides whether the tables
 * are shown.
 */
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class DesignOrthoViewModel : PageContentViewModel
{
    public ImageSource Outline { get; set; }
    public ImageSource OutlineOrtho { get; set; }
    public ImageSource OutlineWithRetracted { get; set; }
    public ImageSource OutlineWithRetractedOrtho { get; set; }
    public string HeaderText { get; set; }
    public string InitialHeaderText { get; set; }
    public string AlignmentHeaderText { get; set; }
    public string[,] MeasurementsTable { get; set; }
    public string[,] MeasurementsTableOrtho { get; set; }
    public bool ShowMeasurementsTable { get; set; }
}
