using System.Windows;
using System.Windows.Markup;

namespace DentalProcessorControls.SmileDesign.Views
{
    /// <summary>
    /// Interaction logic for SmileVidUploadStatusTextView.xaml
    /// </summary>
    public partial class SmileVidUploadStatusTextView
    {
        public SmileVidUploadStatusTextView()
        {
            InitializeComponent();
        }
    }
}
