// Stand-in for the CAD host's DentalBaseDotNet.PrismEditInterface: the mesh controller that edits a prism attachment.
namespace DentalBaseDotNet;

public class PrismEditInterface : ModelAttachmentsDotNet.IMeshController
{
    public double Length { get; set; }
}
