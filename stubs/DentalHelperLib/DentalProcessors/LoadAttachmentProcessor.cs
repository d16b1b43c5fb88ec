// Stand-in for the CAD host's DentalProcessors.LoadAttachmentProcessor: loads attachment elements; the library meta data
// it writes to a loaded element is the host's.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class LoadAttachmentProcessor : IProcessor
    {
        public static void AttachmentInitCurrentLoadedLibraryAttachmentMetaData(ToothPart attachment, IProcessor processor) { }
    }
}
