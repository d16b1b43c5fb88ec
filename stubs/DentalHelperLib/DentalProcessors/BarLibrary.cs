// Stand-in for the CAD host's DentalProcessors.BarLibrary: the library of bar attachments, bolts, retentions and
// visualizers. Reading the element's mesh is the host's; the part returned holds the type and file it was loaded from.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class BarLibrary
    {
        public ToothPart GetAttachment(Scene scene, string fileName, ToothPartType type, out Vec3 dockPoint, out BarProfileFileXML.AttachmentLibraryEntry entry)
        {
            dockPoint = Vec3.NaN;
            entry = null;
            return new ToothPart(type) { FileName = fileName, Scene = scene };
        }
        // The library entry of an attachment file; the host's library is absent, so none is found and nothing asks to cancel.
        public static BarProfileFileXML.AttachmentLibraryEntry GetAttachmentInfos(string fileName, bool showUnsignedWarnings, out bool askToCancel)
        {
            askToCancel = false;
            return null;
        }
    }
}
