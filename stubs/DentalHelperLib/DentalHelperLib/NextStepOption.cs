// Stand-in for the CAD host's DentalHelperLib.NextStepOption: the choices a processor control offers for the step after it.
namespace DentalHelperLib
{
    public enum NextStepOption
    {
        Operator,
        Expert,
    }
}
