/*
 * Declares a disposable helper that attaches rotation widgets to a library tooth part. It tracks
 * the current invasive part with its implant config and the viewer objects it created. It can also
 * move the widgets by a matrix, remove them, or reset the controls.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ILibraryPartRotationHelper : IDisposable
{
    /// <summary>
    /// Members take implicit values 0 to 11 in declaration order, so inserting one shifts every
    /// later value.
    /// </summary>
    public enum RotationMode
    {
        Mesial,
        Axial,
        MesialOrth,
        AxialOrth,
        CrossSection2D,
        Axial2D,
        Top,
        Bottom,
        AxialProsthetic,
        TopProsthetic,
        CrossSection2D2,
        Both
    }

    ToothPart? CurrentInvasivePart { get; }

    ImplantConfig? CurrentInvasivePartConfig { get; }

    List<ViewerObject> HelperObjects { get; }

    ToothPartTypeCollection InvasiveParts { get; }

    /// <summary>
    /// These three widget lists are nullable while HelperObjects is not, so callers must null-check
    /// them before use.
    /// </summary>
    List<ViewerObject>? RotationWidgets { get; }

    List<ViewerObject>? Rotators2D { get; }

    List<ViewerObject>? TopRotator { get; }

    bool RotationOngoing { get; }

    /// <summary>
    /// Callers that omit the mode get Axial. Since a default value is compiled into each call site,
    /// changing it here affects callers only after they are rebuilt.
    /// </summary>
    void AddRotationWidget(ToothPart toothPart, ImplantConfig config, ILibraryPartRotationHelper.RotationMode rotationMode = ILibraryPartRotationHelper.RotationMode.Axial);

    void MoveWidgets(Matrix4 transform);

    void RemoveRotationWidgets();
    void ResetRotationControls();
}
