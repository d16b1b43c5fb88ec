using System.Windows.Controls;

namespace DentalProcessorControls.AdjustingOcclusions
{
    /// <summary>
    /// The adaptation panel of the freeform control (static/dynamic occlusal, approximal and
    /// basal adaptation); it draws attention to a pending adaptation by flashing its border.
    /// </summary>
    public class AdjustingOcclusionsControl : UserControl
    {
    }
}
