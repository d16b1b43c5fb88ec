using System.Windows.Controls;


namespace DentalProcessorControls.NestingControls.PrintReport
{
    /// <summary>
    /// Interaction logic for PageFooter.xaml
    /// </summary>
    public partial class PageFooter : UserControl
    {
        /// <summary>
        /// All layout lives in the XAML, with no code-behind logic.
        /// </summary>
        public PageFooter()
        {
            InitializeComponent();
        }
    }
}
