using System.Windows.Controls;

namespace DentalProcessorControls.SurgicalGuide
{
    // The surgical guide design information panel; records whether a gingiva contact surface is to be defined.
    public class SurgicalGuideDesignInformationControl : UserControl
    {
        public bool DefineGingivaContactSurfaceRequested { get; set; }
    }
}
