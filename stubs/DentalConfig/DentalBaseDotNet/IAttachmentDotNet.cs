// Stand-in for the CAD host's DentalBaseDotNet.IAttachmentDotNet, the geometry kernel's attachment meta data handling.
namespace DentalBaseDotNet;

public interface IAttachmentDotNet
{
    void StoreMergedAttachmentInformationIntoMetaData(ViewerObject bridgePart, ViewerObject attachment, bool includeNonMergedInformation, bool includeNonMergedInformationWasSubtract);
    void RemoveMergedAttachmentInformationFromMetaDataThatAreTooFarAway(ViewerObject part);
    void UpdateSubObjectMetaDataAfterRemoval(ViewerObject part);
}
