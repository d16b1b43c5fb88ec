using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// The view of the nesting queue that NestingGUI shows (no file declares it; its members come in with the
    /// NestingGUI rests that call them).
    /// </summary>
    public class NestingQueueView : UserControl
    {
    }
}
