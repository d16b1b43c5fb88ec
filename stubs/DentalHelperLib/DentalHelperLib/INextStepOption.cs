// Stand-in for the CAD host's DentalHelperLib.INextStepOption: a processor control whose user chooses the next step.
namespace DentalHelperLib
{
    public interface INextStepOption
    {
        NextStepOption NextStep { get; set; }
    }
}
