// Stand-in for the CAD host's ModelAttachmentsDotNet.IMeshController: a handle that edits an attachment mesh.
namespace ModelAttachmentsDotNet;

public interface IMeshController
{
}
