// Stand-in for the CAD host's DentalProcessors.LoadAttachmentProcessor: loads attachment elements; the library meta data
// it writes to a loaded element is the host's.
using DentalData;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessors
{
    public class LoadAttachmentProcessor : IProcessor
    {
        // The host's cache of loaded attachment library elements.
        public class Cache
        {
        }

        public static void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart attachment, IProcessor processor) { }
        // The topology check of a loaded attachment mesh is the host's geometry kernel; nothing is checked here.
        public static RetVal CheckAttachmentFileForWrongTopologyVertices(ViewerObject attachment, bool repair) => RetVal.NOT_INITIALIZED;

        public static string CheckAttachmentFileForWrongTopologyVertices_ThrowsException(ViewerObject attachment) => null;

        // Whether the part is an attachment bolt.
        public static bool IsAttachmentBoltType(ToothPart part) => part.PartType == ToothPartType.AttachmentBolt;
    }
}
