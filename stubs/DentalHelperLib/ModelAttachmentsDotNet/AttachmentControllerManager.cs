// Stand-in for the CAD host's ModelAttachmentsDotNet.AttachmentControllerManager: the mesh controllers of the placed attachments.
namespace ModelAttachmentsDotNet;

public class AttachmentControllerManager
{
    public IMeshController FocusedController { get; set; }

    public IMeshController GetFocusedController() => FocusedController;
}
