// Stand-in for the CAD host's BarProfileFileXML.IBarLibraryService.
namespace BarProfileFileXML;

public interface IBarLibraryService
{
    BarLibraryEntry GetAttachmentInfos(string fileName, bool loadMesh);
}
