using System.Windows.Controls;
using DentalConfig;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// The patient connection window's content: it names the jaw whose implant positions are
    /// awaited; the positions arrive as parts of that jaw (Jaw.OnToothPartChanged).
    /// </summary>
    public class ConnectionManagerControl : UserControl
    {
        public Jaw Jaw { get; private set; }

        public void SetJaw(Jaw jaw)
        {
            Jaw = jaw;
            Content = new TextBlock { Text = ConfigBase.Translation["WaitingForImplantPositions"] + " " + string.Join(", ", jaw.Teeth.Select(t => t.ToothNumberForDisplay)) };
        }
    }
}
