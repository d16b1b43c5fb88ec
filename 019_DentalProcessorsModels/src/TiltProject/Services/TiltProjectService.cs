/*
 * Tilts the top-level parts of a jaw as a reversible preview, undoes that preview, or commits a
 * tilt through jaw.TiltProject. Preview state lives in each part's mesh data under two keys: the
 * inverse world matrix from before the first preview and the one after the latest preview. The
 * "before" key also marks a preview as active. A commit first undoes any preview, so the final
 * tilt starts from the original placement. Drawing is suppressed while the matrices change.
 */
using DentalData;
using DentalConfig;
using DentalProcessors.Models.Interface.Services;
using DentalBaseDotNet;

namespace DentalProcessors.Models.TiltProject.Services;

internal class TiltProjectService : ITiltProjectService
{
    private readonly IErrorReportingService _errorReportingService;

    public TiltProjectService(IErrorReportingService _errorReportingService)
    {
        this._errorReportingService = _errorReportingService;
    }

    public void PreviewTiltProject(IJaw jaw, bool transformView, Matrix4 matrix, bool undoPreviousPreviewTilt, bool keepTransformationsThatHappenedAfterPreviewTilt = false)
    {
        // A jaw whose first part has no scene makes this throw.
        Scene jawScene = jaw.SceneOfFirstPart ?? throw new ArgumentNullException();

        // The lock lasts until the method returns, covering the undo, the part updates and the
        // view change.
        using var suppress = jawScene.GetSuppressDrawLock();

        if (undoPreviousPreviewTilt)
        {
            UndoPreviewTiltProject(jaw, keepTransformationsThatHappenedAfterPreviewTilt);
        }

        foreach (ToothPart toothPart in jaw.AllParts)
        {
            // Parts with a ChildObjectParent are neither moved nor given preview keys.
            if (toothPart.ChildObjectParent == null)
            {
                // "Before" is written only on the first preview, so chained previews without an
                // undo still return to the original placement.
                if (!PreviewTiltActive(toothPart))
                {
                    toothPart.SetMeshData_Matrix4("TiltProjectAppliedMatrixToWorldBefore", toothPart.MatrixToWorld.Inverse());
                }
                // The tilt is multiplied onto the current world matrix, and its inverse is saved
                // as "after".
                Matrix4 newWorldMatrix = toothPart.MatrixToWorld * matrix;
                toothPart.SetMeshData_Matrix4("TiltProjectAppliedMatrixToWorldAfter", newWorldMatrix.Inverse());
                toothPart.MatrixToWorld *= matrix;
            }
        }

        if (transformView)
        {
            // The inverse tilt is multiplied onto the view matrix.
            jawScene.ViewMatrix = matrix.Inverse() * jawScene.ViewMatrix;
        }

        _errorReportingService.AddSessionEvent("PreviewTiltProject: applied a tiltproject matrix to some but not all parts.");
    }

    public void UndoPreviewTiltProject(IJaw jaw, bool keepTransformationsThatHappenedAfterPreviewTilt = false)
    {
        foreach (ToothPart toothPart in jaw.AllParts)
        {
            // Child parts were never moved by the preview, so they are skipped here too.
            if (toothPart.ChildObjectParent != null)
            {
                continue;
            }
            if (toothPart.GetMeshData_Matrix4("TiltProjectAppliedMatrixToWorldBefore") is Matrix4 oldTransform
                    && toothPart.GetMeshData_Matrix4("TiltProjectAppliedMatrixToWorldAfter") is Matrix4 newTransform)
            {
                if (!keepTransformationsThatHappenedAfterPreviewTilt)
                {
                    // A plain undo restores the matrix that was saved as an inverse, dropping any
                    // later moves.
                    toothPart.MatrixToWorld = oldTransform.Inverse();
                }
                else
                {
                    // newTransform becomes the stored "after" inverse times the current world
                    // matrix, which is identity when the part has not moved since the preview. In
                    // that case oldTransform equals the "before" inverse and the original world
                    // matrix is restored.
                    newTransform = newTransform * toothPart.MatrixToWorld;
                    oldTransform = oldTransform * newTransform;
                    // If the part was moved after the preview, this is logged and the composite
                    // below is assigned instead.
                    if (!newTransform.isAlmostEqual_SinglePrecision(Matrix4.Identity))
                    {
                        _errorReportingService.AddSessionEvent("UndoPreviewTiltProject: preview tilted object was transformed before undoing the preview tilt.");
                        var temp = oldTransform * toothPart.MatrixToWorld * newTransform;
                        toothPart.MatrixToWorld = oldTransform.Inverse() * (temp * newTransform * temp.Inverse()) * newTransform;
                    }
                    else
                    {
                        toothPart.MatrixToWorld = oldTransform.Inverse() * newTransform;
                    }
                }
            }
        }
        // The keys are cleared on every part, children included, so no preview stays marked
        // active.
        foreach (var toothPart in jaw.AllParts)
        {
            toothPart.ClearMeshData("TiltProjectAppliedMatrixToWorldBefore");
            toothPart.ClearMeshData("TiltProjectAppliedMatrixToWorldAfter");
        }
        _errorReportingService.AddSessionEvent("UndoPreviewTiltProject: Undone Preview tilt project matrix.");
    }

    public void TiltProject(IJaw jaw, bool transformView, Matrix4 matrix, string reason, bool keepTransformationsThatHappenedAfterPreviewTilt = false)
    {
        Scene jawScene = jaw.SceneOfFirstPart ?? throw new ArgumentNullException();

        using var suppress = jawScene.GetSuppressDrawLock();

        // Undoing first makes the committed tilt start from the placement the parts had before any
        // preview.
        UndoPreviewTiltProject(jaw, keepTransformationsThatHappenedAfterPreviewTilt);

        // The jaw applies the final tilt itself, along with the reason.
        jaw.TiltProject(matrix, reason);

        if (transformView)
        {
            jawScene.ViewMatrix = matrix.Inverse() * jawScene.ViewMatrix;
        }
    }

    /// <summary>
    /// The "before" key alone marks an active preview.
    /// </summary>
    private static bool PreviewTiltActive(ToothPart p)
    {
        return p.GetMeshData_Matrix4("TiltProjectAppliedMatrixToWorldBefore") != null;
    }
}
