namespace DentalProcessorControls.GothicArchTracer.Services;

/// <summary>
/// Service to enable or disable manual registration mode for gothic arch tracer scenes.
/// </summary>
public class GothicArchTracerManualRegistrationService : IGothicArchTracerManualRegistrationService
{
    /// <summary>
    /// All parts share this one group id, so a drag moves upper and lower parts together as one
    /// group.
    /// </summary>
    private const int _freeformMovementGroupId = 349; // grouping parts of upper and lower jaw together because a lower and upper tooth part shouldn't be movable freely

    /// <summary>
    /// Enables manual registration mode for the gothic arch tracer model.
    /// </summary>
    /// <param name="model">The gothic arch tracer registration model.</param>
    public void EnableManualRegistrationMode(GothicArchTracerManualRegistrationModel model)
    {
        // A null model or a model without a scene is a no-op. Nothing is changed and nothing is
        // redrawn.
        IScene scene = model?.Scene;

        if (scene is null)
        {
            return;
        }

        scene.SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically = true;

        using (new HourGlassHolder())
        {
            scene.FreeformButtons = ViewerMouseButtons.Left;
            FreeformSettings freeformSettings = scene.FreeformSettings;
            freeformSettings.UseFreeformMovementGroupIds = true;

            // MoveRotateAny gives unrestricted movement with a zero direction. MoveXY (sagittal translation
            // toward the condyle) moves in increments along Z. MoveZ moves directly
            // along Z.
            freeformSettings.DirectionType =
                model.RegistrationSelectionMode == GothicArchTracerManualRegistrationSelectionMode.MoveRotateAny ? FreeformDirectionType.NoRestriction
                    : model.RegistrationSelectionMode == GothicArchTracerManualRegistrationSelectionMode.MoveXY ? FreeformDirectionType.Incremental
                    : FreeformDirectionType.Direct;

            freeformSettings.Direction =
                model.RegistrationSelectionMode == GothicArchTracerManualRegistrationSelectionMode.MoveRotateAny ? Vec3.Zero
                    : Vec3.AxisZ;

            freeformSettings.type = FreeformType.FreeformRelativeToMovementGroup;
            scene.FreeformSettings = freeformSettings;

            foreach (ToothPart part in model.PartToModifyIncludingGetModifiedPartsIndirectly)
            {
                part.FreeformingAllowed = true;
                part.FreeformMovementGroupId = _freeformMovementGroupId;
            }

            scene.EnforceDrawNow();
        }
    }

    /// <summary>
    /// Disables manual registration mode for the gothic arch tracer model.
    /// </summary>
    /// <param name="model">The gothic arch tracer registration model.</param>
    public void DisableManualRegistrationMode(GothicArchTracerManualRegistrationModel model)
    {
        IScene scene = model?.Scene;

        if (scene is null)
        {
            return;
        }

        scene.SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically = false;
        // Automatic updates are turned off before clearing, which keeps the description empty.
        scene.ClearTouchScreenButtonDescription(false);
        scene.FreeformButtons = ViewerMouseButtons.None;
        FreeformSettings settings = scene.FreeformSettings;
        settings.UseFreeformMovementGroupIds = false;
        settings.type = FreeformType.JustMove;
        scene.FreeformSettings = settings;

        foreach (ToothPart part in model.PartToModifyIncludingGetModifiedPartsIndirectly)
        {
            part.FreeformingAllowed = false;
            // Group id 0 and no freeforming undo exactly what enabling set on the same parts.
            part.FreeformMovementGroupId = 0;
        }

        scene.EnforceDrawNow();
    }
}
