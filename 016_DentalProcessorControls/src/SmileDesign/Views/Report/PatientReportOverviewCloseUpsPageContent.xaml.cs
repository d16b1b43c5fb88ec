/*
 * WPF user control whose content is defined entirely in its XAML markup.
 */
namespace DentalProcessorControls.SmileDesign.Views.Report
{
    /// <summary>
    /// Lógica de interacción para PatientReportOverviewCloseUpsPageContent.xaml
    /// </summary>
    public partial class PatientReportOverviewCloseUpsPageContent : System.Windows.Controls.UserControl
    {
        public PatientReportOverviewCloseUpsPageContent()
        {
            // Loads the elements declared in the markup; without this call the control shows
            // nothing.
            this.InitializeComponent();
        }
    }
}
