// Stand-in for the CAD host's DentalBaseDotNet.IAttachmentDotNet.
namespace DentalBaseDotNet;

public interface IAttachmentDotNet
{
}
