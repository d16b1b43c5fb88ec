// Stand-in for the CAD host's BarProfileFileXML.AttachmentLibraryEntry: one entry of the bar attachment library with its
// supplier information (shown as a tool tip; nothing is shown here).
namespace BarProfileFileXML
{
    public class AttachmentLibraryEntry
    {
        public bool IsSigned { get; set; }
        public object ToolTip { get; set; }

        public object GetToolTip() => ToolTip;

        public void ShowToolTipIfRequired(System.Windows.Window owner, double visibilityDuration, bool allowUserClose) { }

        public void ForceCloseToolTip() { }
    }
}
