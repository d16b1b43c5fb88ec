/*
 * Holds the content of a design report page: outline images, a close-up of the retracted mouth
 * with its outline, and a mouth preview. It also carries header texts and a two-dimensional
 * measurement table, with two flags that switch the close-up and the table on or off.
 */
using System.Windows.Media;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report;

public class DesignViewModel : PageContentViewModel
{
    public ImageSource Outline { get; set; }
    public ImageSource OutlineWithRetracted { get; set; }
    public string HeaderText { get; set; }
    public string OutlinedImageSubHeaderText { get; set; }
    public string[,] MeasurementsTable { get; set; }
    public ImageSource MouthRetractedWithOutline { get; set; }
    public ImageSource MouthPreview { get; set; }
    public bool ShowCloseUp { get; set; }
    public bool ShowMeasurementsTable { get; set; }
}
