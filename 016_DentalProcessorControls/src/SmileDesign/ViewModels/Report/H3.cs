namespace DentalProcessorControls.SmileDesign.ViewModels.Report
{
    /// <summary>
    /// The text style of a report table cell (<see cref="TableContentViewModel.Cell.ViewModel"/>): a third-level heading.
    /// </summary>
    public class H3
    {
    }
}
