/*
 * Declares tilting a jaw's project by a matrix, either as an undoable preview or as a final tilt
 * with a reason, optionally transforming the view too. Its metadata keys record the world matrix
 * before and after a tilt.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ITiltProjectService
{
    #region Metadata keys

    /// <summary>
    /// The before and after keys form a pair; changing either string stops matching metadata
    /// already written under it.
    /// </summary>
    public const string TiltProjectAppliedMatrixToWorldBeforeMetadataKey = "TiltProjectAppliedMatrixToWorldBefore";
    public const string TiltProjectAppliedMatrixToWorldAfterMetadataKey = "TiltProjectAppliedMatrixToWorldAfter";

    #endregion

    void PreviewTiltProject(IJaw jaw, bool transformView, Matrix4 matrix, bool undoPreviousPreviewTilt, bool keepTransformationsThatHappenedAfterPreviewTilt = false);

    void TiltProject(IJaw jaw, bool transformView, Matrix4 matrix, string reason, bool keepTransformationsThatHappenedAfterPreviewTilt = false);

    void UndoPreviewTiltProject(IJaw jaw, bool keepTransformationsThatHappenedAfterPreviewTilt = false);
}
