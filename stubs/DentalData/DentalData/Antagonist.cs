// Stand-in for the CAD host's DentalData.Antagonist: the opposing tooth side of a tooth. Removing intercollisions is
// geometry work; nothing is computed here.
namespace DentalData;

public class Antagonist
{
    public void RemoveIntercollision()
    {
    }
}
