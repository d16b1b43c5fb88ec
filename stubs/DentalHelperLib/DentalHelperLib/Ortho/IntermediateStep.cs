// Stand-in for the CAD host's DentalHelperLib.Ortho.IntermediateStep: one step of an ortho virtual setup.
namespace DentalHelperLib.Ortho;

public class IntermediateStep
{
    public DateTime? CreationTime { get; set; }

    public string DaliVersion { get; set; }

    public int? MinStageCount { get; set; }

    public List<ConstraintInfo> Constraints { get; set; } = new();

    public List<DentalServices.InterdentalDistance> InterdentalDistances { get; set; } = new();
}
