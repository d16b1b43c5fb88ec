using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IMarkerMatchingService
    {
        /// <summary>
        /// All matching methods return Matrix4?, so callers must handle a null result.
        /// </summary>
        Matrix4? PerformFullMatching(ToothPart markerPart, ToothPart scanPart, float cutRatio);

        Matrix4? PerformRoughMatching(MarkerClickModel clickModel, Vec3 axisOcclusal);

        Matrix4? PerformImplantReferenceMatching(Tooth tooth, ToothPart markerPart, ToothPart scanPart);

        /// <summary>
        /// Allows a tooth to be tested before PerformImplantReferenceMatching is called.
        /// </summary>
        bool CanPerformImplantReferenceMatchingForTooth(Tooth tooth);

        bool WasImplantReferenceMatchingDoneForTooth(Tooth tooth, ToothPart scanPart);

        /// <summary>
        /// Pairs with RetrieveClickModelFrom, which reads the click model back from the same tooth.
        /// </summary>
        void PersistClickModelTo(Tooth tooth, MarkerClickModel clickModel);

        MarkerClickModel RetrieveClickModelFrom(Tooth tooth);

        /// <summary>
        /// Returns the support-mesh-file-to-current-position transformation stored at the "AbutmentBottom" part of the <paramref name="tooth"/>,
        /// if such a part exists.
        /// </summary>
        Matrix4? GetSupportMeshFileToCurrentPositionTransformationIfAbutmentBottomExists(Tooth tooth);

        /// <summary>
        /// Checks whether the support transformation of an existing AbutmentBottom can be reused for the
        /// <see cref="MarkerMatchingForToothModel.SelectedImplantConfig"/> of the model.
        /// </summary>
        bool CanExistingAbutmentBottomSupportTransformationBeReused(MarkerMatchingForToothModel model);

        /// <summary>
        /// Returns the same result as <see cref="CanExistingAbutmentBottomSupportTransformationBeReused"/> but ignores the orientation of the selected config.
        /// </summary>
        bool CouldExistingAbutmentBottomSupportTransformationBeReusedIfSelectedImplantConfigOrientationWereNotCompatible(MarkerMatchingForToothModel model);

        /// <summary>
        /// Gets the matrix to apply to the newly loaded analog and marker parts. May return null if we cannot and/or do not want to reuse the transformation.
        /// </summary>
        Matrix4? GetMatrixToApplyToNewlyLoadedParts(MarkerMatchingForToothModel model);
    }
}
