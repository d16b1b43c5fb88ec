// Stand-in for the CAD host's DentalProcessors.MergeFunctor (the merge step a freeform finalization is given).
namespace DentalProcessors
{
    public class MergeFunctor
    {
    }
}
