// Stand-in for the CAD host's DentalServices.OperationIds, the online operations of the cloud backend (each with its id).
namespace DentalServices;

public class OperationIds
{
    public static readonly OperationIds SmileVidUploadVideo = new(nameof(SmileVidUploadVideo));
    public static readonly OperationIds SmileVidGenerateVideo = new(nameof(SmileVidGenerateVideo));
    public static readonly OperationIds CrownGenerationGenerateCrown = new(nameof(CrownGenerationGenerateCrown));
    public static readonly OperationIds SmilePhotoCreateSmilePhoto = new(nameof(SmilePhotoCreateSmilePhoto));

    private OperationIds(string value) => Value = value;

    public string Value { get; }

    public override string ToString() => Value;
}
