// Stand-in for the CAD host's DentalHelperLib.Ortho.IntermediateStep: one step of an ortho virtual setup.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib.Ortho;

public class IntermediateStep
{
    // The names the host gives its generated steps (the display translates them).
    public const string InitialStepNameKeyword = "InitialStep";
    public const string ImportedFilesStepNameKeyword = "ImportedFilesStep";
    public const string OrthoFiposGeneratorStepNameKeyword = "OrthoFiposGeneratorStep";
    public const string OrthoFiposGeneratorIgnoringRestorativesStepNameKeyword = "OrthoFiposGeneratorIgnoringRestorativesStep";

    private readonly Dictionary<ViewerObject, Matrix4> _positions = new();

    public DateTime? CreationTime { get; set; }

    public DateTime? LastModifiedTime { get; set; }

    public string DaliVersion { get; set; }

    public int? MinStageCount { get; set; }

    public List<ConstraintInfo> Constraints { get; set; } = new();

    public List<DentalServices.InterdentalDistance> InterdentalDistances { get; set; } = new();

    public Guid Guid { get; set; } = Guid.NewGuid();

    public string Name { get; set; }

    public string NameForDisplay => Name;

    public bool? IsInitialSetup { get; set; }

    public bool? IsReadOnly { get; set; }

    // The step's alignment may be completed as the planning.
    public bool IsReadyForPlanning { get; set; }

    public string FileOrigin { get; set; }

    public string FiPosRequestId { get; set; }

    public string PatientId { get; set; }

    // The stored position of the tooth with this number, if the step holds one.
    public Matrix4? this[int toothNumber] => _positions.Where(p => p.Key is ToothPart tp && tp.Tooth?.ToothNumber == toothNumber).Select(p => (Matrix4?)p.Value).FirstOrDefault();

    public void AddOrUpdateObjectPosition(ViewerObject obj, Matrix4 matrixToWorld) => _positions[obj] = matrixToWorld;

    // Moves the objects (all of the step's when none are given) back to the positions the step holds.
    public void RestorePositions(IEnumerable<ViewerObject> objects = null)
    {
        foreach (var position in _positions)
            if (objects == null || objects.Contains(position.Key))
                position.Key.MatrixToWorld = position.Value;
    }
}
