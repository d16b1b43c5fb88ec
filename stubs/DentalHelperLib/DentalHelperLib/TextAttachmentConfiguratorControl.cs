// Stand-in for the CAD host's DentalHelperLib.TextAttachmentConfiguratorControl: the panel configuring a text attachment on the given parts.
using DentalData;

namespace DentalHelperLib
{
    public class TextAttachmentConfiguratorControl : System.Windows.Controls.UserControl
    {
        public TextAttachmentConfiguratorControl(System.Windows.Window owner, Scene scene, Jaw jaw, List<ToothPart> applicableParts, bool withBackplate, bool previewMode)
        {
            Scene = scene;
            Jaw = jaw;
            ApplicableParts = applicableParts;
        }

        public Scene Scene { get; }

        public Jaw Jaw { get; }

        public List<ToothPart> ApplicableParts { get; }

        public TextAttachment Attachement { get; set; } = new TextAttachment();
    }
}
