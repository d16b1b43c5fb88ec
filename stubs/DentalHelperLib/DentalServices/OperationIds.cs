// Stand-in for the CAD host's DentalServices.OperationIds, the online operations of the cloud backend.
namespace DentalServices;

public enum OperationIds
{
    SmileVidUploadVideo,
    SmileVidGenerateVideo,
    CrownGenerationGenerateCrown,
    SmilePhotoCreateSmilePhoto
}
