// Stand-in for the CAD host's DentalData.LibraryServices.ILibraryMeshService.
using DentalBaseDotNet;

namespace DentalData.LibraryServices;

public interface ILibraryMeshService
{
    Matrix4? GetTransformationAppliedToLibraryPartSinceLoaded(ToothPart part);
    bool? VerifyThatToothPartBelongsToLibrary(ToothPart part, ImplantConfig config);
}
