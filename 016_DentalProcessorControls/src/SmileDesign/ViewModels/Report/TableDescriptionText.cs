namespace DentalProcessorControls.SmileDesign.ViewModels.Report
{
    /// <summary>
    /// The text style of a report table cell (<see cref="TableContentViewModel.Cell.ViewModel"/>): the description text of a table row.
    /// </summary>
    public class TableDescriptionText
    {
    }
}
