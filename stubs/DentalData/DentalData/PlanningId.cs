// Stand-in for the CAD host's DentalData.PlanningId: the number of a submitted plan of a jaw.
namespace DentalData;

public abstract class PlanningId
{
    protected PlanningId(int value)
    {
        Value = value;
    }

    public int Value { get; }

    public override string ToString() => Value.ToString();
}
