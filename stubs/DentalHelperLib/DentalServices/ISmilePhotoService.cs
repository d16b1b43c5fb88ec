// Stand-in for the CAD host's DentalServices.ISmilePhotoService: the online smile photo service (upload, photo integration,
// realistic smile photo, smile lines, picture check). The image is given by a function that uploads it with the service's
// authentication and returns its key.
using DentalBaseDotNet;
using DentalData.SmileDesign;
using Solveren.Rpc.Ai.Smilephoto.V1;

namespace DentalServices;

public interface ISmilePhotoService
{
    Task<string> UploadImage(System.Drawing.Bitmap image, KeyValuePair<string, string>[] authentication, IProgress<string> progress);

    Task<PhotoIntegrationData> CreatePhotoIntegration(Func<KeyValuePair<string, string>[], Task<string>> imageKey, Dictionary<int, ToothPartMesh> segmentedToothModels, List<Vec3> baseLineUpper, List<Vec3> baseLineLower, GingivaSurfaceParams gingivaSurfaceParams, Matrix4? initialTransformation, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPicture, Action<Task<SmileLines>, CancellationTokenSource> alsoCreateSmileLines, IProgress<string> progress);

    Task<List<System.Drawing.Bitmap>> CreateSmilePhoto(Func<KeyValuePair<string, string>[], Task<string>> imageKey, PhotoIntegrationData photoIntegration, Dictionary<int, ToothPartMesh> segmentedToothModels, Dictionary<int, ToothPartMesh> restorativeToothModels, List<Vec3> baseLineUpper, List<Vec3> baseLineLower, GingivaSurfaceParams gingivaSurfaceParams, ToothPartMeshPairUpperLower gingivaSegmented, ToothPartMeshPairUpperLower gingiva, Vec3 axisOcclusalUpper, Vec3 axisOcclusalLower, float? viewToImageAngle, ImageSelection imageSelection, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPicture, IProgress<string> progress);

    Task<SmileLines> CreateSmileLines(Func<KeyValuePair<string, string>[], Task<string>> imageKey, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPicture, IProgress<string> progress);

    Task<List<QualityIssue>> CheckPicture(Func<KeyValuePair<string, string>[], Task<string>> imageKey, IProgress<string> progress);
}
