/*
 * WPF user control that only builds its XAML-defined layout and adds no logic in code.
 */
namespace DentalProcessorControls.SmileDesign.Views.Report
{
    /// <summary>
    /// Lógica de interacción para PatientReportOverviewPageContent.xaml
    /// </summary>
    public partial class PatientReportOverviewPageContent : System.Windows.Controls.UserControl
    {
        public PatientReportOverviewPageContent()
        {
            // Builds the elements declared in the XAML before the control is shown.
            this.InitializeComponent();
        }
    }
}
