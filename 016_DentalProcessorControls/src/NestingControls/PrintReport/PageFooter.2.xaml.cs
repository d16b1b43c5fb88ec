/*
 * Code-behind for a print-report footer control that only loads its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls.PrintReport
{
    /// <summary>
    /// Interaction logic for PageFooter.xaml
    /// </summary>
    public partial class PageFooter : UserControl
    {
        public PageFooter()
        {
            InitializeComponent();
        }
    }
}
