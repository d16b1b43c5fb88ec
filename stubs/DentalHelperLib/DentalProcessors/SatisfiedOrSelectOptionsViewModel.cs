// Stand-in for the CAD host's DentalProcessors.SatisfiedOrSelectOptionsViewModel, the view model of the "satisfied or choose options" prompt.
namespace DentalProcessors
{
    public class SatisfiedOrSelectOptionsViewModel
    {
    }
}
