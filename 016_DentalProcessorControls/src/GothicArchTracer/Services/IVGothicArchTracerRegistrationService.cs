/*
 * Registers the gothic arch tracer parts onto the jaw in two stages. The initial stage builds one
 * local frame from the user's left, right and additional picks and another from the model's
 * reference points in world space, then applies the matrix that relates the two. The automatic
 * stage starts from identity and runs a best-fit registration between the LOWER part and a part
 * found through LOWERALLPTREE. It then applies the inverse of the fitted matrix unless the fit
 * score is NaN. Applying a matrix moves every part the processor reports as modified, directly or
 * indirectly, along with the pick markers.
 */
using System;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.ViewModels;
using DentalProcessors;
using DentalData.Services;

namespace DentalProcessorControls.GothicArchTracer.Services;

internal class IVGothicArchTracerRegistrationService : IGothicArchTracerRegistrationService
{
    /// <summary>
    /// Collaborators are settable properties with default instances, so they can be swapped without
    /// changing the constructor.
    /// </summary>
    internal IEstimatedForwardAxisMetaDataService EstimatedForwardAxisMetaDataServiceInstance { get; set; } =
        EstimatedForwardAxisMetaDataService.DefaultInstance;
    internal IRegistration3DService Registration3DService { get; set; } = new Registration3DService();
    internal IRegistration3DSettingsFactoryService Registration3DSettingsFactoryService { get; set; } = new Registration3DSettingsFactoryService();
    internal IGothicArchTracerRegistrationConfigService GothicArchTracerRegistrationConfigServiceInstance { get; set; } = GothicArchTracerRegistrationConfigService.DefaultInstance;

    public Matrix4 CalculateInitialRegistrationMatrix(GothicArchTracerAutoRegistrationModel model)
    {
        // The Left and Right picks are mandatory in every mode; the additional pick is checked
        // only when it is not approximated.
        ArgumentNullException.ThrowIfNull(model?.GothicArchTracerModel?.RegistrationPoints?.LeftUserSelected?.Position);
        ArgumentNullException.ThrowIfNull(model?.GothicArchTracerModel?.RegistrationPoints?.RightUserSelected?.Position);

        Vec3 middleUserPos;
        if (GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault)
        {
            middleUserPos = this.CalculateAdditionalPoint(model.Jaw,
                                                     model.GothicArchTracerModel.RegistrationPoints.LeftUserSelected.Position,
                                                     model.GothicArchTracerModel.RegistrationPoints.RightUserSelected.Position);
        }
        else
        {
            ArgumentNullException.ThrowIfNull(model?.GothicArchTracerModel?.RegistrationPoints?.AdditionalUserSelected?.Position);
            middleUserPos = model.GothicArchTracerModel.RegistrationPoints.AdditionalUserSelected.Position;
        }

        var cLocalToWorld = CalculateInitialLocalCoordinateSystem(model.GothicArchTracerModel.RegistrationPoints.LeftUserSelected.Position,
                                                    model.GothicArchTracerModel.RegistrationPoints.RightUserSelected.Position,
                                                    middleUserPos);

        // The model's stored points are in model space, so MatrixToWorld moves them into world
        // space before the reference frame is built.
        var cOrigialLocalToWorld = CalculateInitialLocalCoordinateSystem(model.GothicArchTracerModel.MatrixToWorld * model.GothicArchTracerModel.RegistrationPoints.Left,
                                                       model.GothicArchTracerModel.MatrixToWorld * model.GothicArchTracerModel.RegistrationPoints.Right,
                                                       model.GothicArchTracerModel.MatrixToWorld * model.GothicArchTracerModel.RegistrationPoints.Additional);

        return CalculateRegistrationMatrix(cLocalToWorld, cOrigialLocalToWorld);
    }

    public double OptimizeRegistration(ref Matrix4 registerMatrix, GothicArchTracerAutoRegistrationModel model, AsyncOperationWatchDog watchDog)
    {
        // The first LOWER part and the first part matched through LOWERALLPTREE are passed as the
        // two surfaces to fit; either may be null if the jaw lacks it.
        var lowerJaw = model.Jaw.AllPartsOfType((ToothPartType)DentalData.EntityType.LOWER).FirstOrDefault();

        var opposingJaw = model.Jaw.AllPartsOfType(ToothPartTypeCollection.LOWERALLPTREE, true).FirstOrDefault();

        // The fit settings are built fresh from the config on each call.
        var registration3DSetting = this.Registration3DSettingsFactoryService.CreateRegistration3DSettings(GothicArchTracerRegistrationConfigServiceInstance.Registration3DSettingsConfiguration);
        return Registration3DService.BestFitRegistration(lowerJaw, opposingJaw, ref registerMatrix, registration3DSetting, watchDog);
    }

    public void PerformInitialRegistration(GothicArchTracerAutoRegistrationModel model)
    {
        var registerMatrix = CalculateInitialRegistrationMatrix(model);
        ApplyTransformation(model, registerMatrix);
    }

    public bool PerformAutoRegistration(GothicArchTracerAutoRegistrationModel model, AsyncOperationWatchDog watchdog)
    {
        var result = Matrix4.Identity;
        // A NaN score means the fit failed; nothing is applied and false is returned.
        if (double.IsNaN(OptimizeRegistration(ref result, model, watchdog)))
            return false;

        result = result.Inverse();
        ApplyTransformation(model, result);

        return true;
    }

    public void ApplyTransformation(GothicArchTracerAutoRegistrationModel model, Matrix4 registerMatrix)
    {
        // Right-multiplies each affected part's MatrixToWorld by the matrix, while UpdateMarkers
        // left-multiplies the markers' positions by it.
        model?.Processor.GetAllPartsToModifyIncludingGetModifiedPartsIndirectly().ForEach(tp => tp.MatrixToWorld *= registerMatrix);
        model?.GothicArchTracerModel.RegistrationPoints?.UpdateMarkers(registerMatrix);
    }

    public void ClearCorrespondeces(GothicArchTracerAutoRegistrationModel model)
    {
        model?.GothicArchTracerModel?.RegistrationPoints?.ClearCorrespondeces();
    }

    /// <summary>
    /// Picks are requested in the order Left, Right, then Middle; Middle is asked for only when
    /// ApplicationSettings disables approximation, and once all are set Left is returned again.
    /// </summary>
    public GothicArchTracerRegistrationSelectionMode GetNextCorrespondenceToSet(GothicArchTracerModel model)
    {
        if (model?.RegistrationPoints == null)
        {
            throw new ArgumentNullException("GothicArchTracerModel is null in IVGothicArchTracerRegistrationService");
        }

        if (model.RegistrationPoints.LeftUserSelected == null)
        {
            return GothicArchTracerRegistrationSelectionMode.Left;
        }

        if (model.RegistrationPoints.RightUserSelected == null)
        {
            return GothicArchTracerRegistrationSelectionMode.Right;
        }

        // This reads ApplicationSettings directly rather than the injected config service used
        // elsewhere in this class.
        if (ApplicationSettings.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault == false &&
           model.RegistrationPoints.AdditionalUserSelected == null)
        {
            return GothicArchTracerRegistrationSelectionMode.Middle;
        }

        return GothicArchTracerRegistrationSelectionMode.Left;
    }

    /// <summary>
    /// Places a point one unit from the midpoint of left and right, along the cross product of the
    /// lower jaw's stored UpAxis and the left-to-right direction; without metadata the axis is +Z.
    /// Example: left (-1,0,0), right (1,0,0) and axis (0,0,1) give midpoint (0,0,0), direction
    /// (1,0,0), cross (0,1,0) and result (0,1,0).
    /// </summary>
    private Vec3 CalculateAdditionalPoint(IJaw Jaw, Vec3 left, Vec3 right)
    {
        var lowerJaw = Jaw.AllPartsOfType((ToothPartType)DentalData.EntityType.LOWER)?.FirstOrDefault();

        Vec3 estimatedForwardAxis = EstimatedForwardAxisMetaDataServiceInstance.Load(lowerJaw)?.UpAxis ?? new Vec3(0.0, 0.0, 1.0);
        estimatedForwardAxis.Normalize();

        Vec3 leftRightMiddle = (left + right) * 0.5;
        Vec3 jawShortLeftRightAxis = right - left;
        jawShortLeftRightAxis.Normalize();
        Vec3 jawAdditionalRegistrationDirection = estimatedForwardAxis.Cross(jawShortLeftRightAxis);
        jawAdditionalRegistrationDirection.Normalize();
        return leftRightMiddle + jawAdditionalRegistrationDirection;
    }

    private static Matrix4 CalculateRegistrationMatrix(Matrix4 initialOcclusalPlaneLocalCoordinateSystem,
                                                       Matrix4 referencePlaneLocalCoordinateSystem)
    {
        return initialOcclusalPlaneLocalCoordinateSystem.Inverse() * referencePlaneLocalCoordinateSystem;
    }

    /// <summary>
    /// Builds an orthonormal frame at the midpoint. The x axis runs from left to right, z is x
    /// crossed with the direction to the additional point, and y is recomputed as z cross x. The
    /// additional point therefore only fixes which side y points to and need not be perpendicular.
    /// Left, right and additional must not be collinear, or the cross product has no direction to
    /// normalize.
    /// </summary>
    private static Matrix4 CalculateInitialLocalCoordinateSystem(Vec3 left, Vec3 right, Vec3 additional)
    {
        var middle = (left + right) * 0.5;

        var lateralSurgeShortAxis = right - left;  // x axis
        lateralSurgeShortAxis.Normalize();

        var sagittalHeaveLongAxis = additional - middle;     // y axis
        sagittalHeaveLongAxis.Normalize();

        var axisUp = lateralSurgeShortAxis.Cross(sagittalHeaveLongAxis);    // z axis
        axisUp.Normalize();

        var axisMiddle = axisUp.Cross(lateralSurgeShortAxis);    // y axis based on x and z (surge)
        axisMiddle.Normalize();

        return Matrix4.TransformationToCoordinateSystem(lateralSurgeShortAxis, axisMiddle, axisUp, middle);
    }
}
