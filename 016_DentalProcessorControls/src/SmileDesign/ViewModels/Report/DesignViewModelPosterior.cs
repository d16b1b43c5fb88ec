/*
 * Two report page view models with only settable properties and empty constructors: one holds Q3
 * and Q4 outline images, a header and a measurement grid; the other adds nothing to its base.
 */
using DentalData;
using System.Windows.Resources;

namespace DentalProcessorControls.SmileDesign.ViewModels.Report
{
    public class DesignViewModelPosterior : PageContentViewModel
    {
        public System.Windows.Media.ImageSource OutlinePosteriorQ3 { get; set; }
        public System.Windows.Media.ImageSource OutlinePosteriorQ4 { get; set; }

        public string HeaderText { get; set; }
        /// <summary>
        /// Rectangular string grid; nothing here sets its size, so it stays null until assigned.
        /// </summary>
        public string[,] MeasurementsTable { get; set; }

        public DesignViewModelPosterior()
        {
        }
    }

    public class BeforeAfterWithModelPage2ContentViewModel : BeforeAfterWithModelContentViewModel
    {
        public BeforeAfterWithModelPage2ContentViewModel()
        {
        }
    }


}
