// Stand-in for the CAD host's DentalData.Midas.PlanningId: the id of a jaw's planning in the cloud backend (the number of a
// submitted plan).
namespace DentalData.Midas;

public abstract class PlanningId
{
    protected PlanningId(int value)
    {
        Value = value;
    }

    public int Value { get; }

    public override string ToString() => Value.ToString();
}
