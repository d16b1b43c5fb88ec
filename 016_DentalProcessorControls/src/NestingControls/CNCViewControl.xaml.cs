namespace DentalProcessorControls.NestingControls
{
    using System.Windows.Controls;

    /// <summary>
    /// The view of a CNC file shown in the nesting GUI.
    /// </summary>
    public partial class CNCViewControl : UserControl
    {
        public CNCViewControl()
        {
            InitializeComponent();
        }
    }
}
