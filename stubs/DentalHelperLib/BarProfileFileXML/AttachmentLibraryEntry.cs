// Stand-in for the CAD host's BarProfileFileXML.AttachmentLibraryEntry: one entry of the bar attachment library with its
// supplier information (shown as a tool tip; the library's supplier data is absent, so there is none to show).
namespace BarProfileFileXML
{
    public class AttachmentLibraryEntry
    {
        public bool IsSigned { get; set; }

        public object GetToolTip() => null;

        public void ShowToolTipIfRequired(System.Windows.Window owner, double visibilityDuration, bool allowUserClose) { }

        public void ForceCloseToolTip() { }
    }
}
