// Stand-in for the CAD host's DentalHelperLib.Ortho.ConstraintInfo: one constraint of an ortho setup step and its value.
namespace DentalHelperLib.Ortho;

public class ConstraintInfo
{
    public int ConstraintId { get; set; }

    public string ConstraintName { get; set; }

    public double Value { get; set; }

    public (double Min, double Max) Bounds { get; set; }

    public List<int> TeethFdi { get; set; } = new();
}
