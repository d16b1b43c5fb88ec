/*
 * WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.Views.Report
{
    public partial class DesignOrthoPage : UserControl
    {
        public DesignOrthoPage()
        {
            InitializeComponent();
        }
    }


}
