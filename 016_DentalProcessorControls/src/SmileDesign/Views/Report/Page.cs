using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.Views.Report
{
    /// <summary>
    /// One printed report page; its DataContext is the page's PageViewModel.
    /// </summary>
    public class Page : UserControl
    {
    }
}
