// Stand-in for the CAD host's DentalHelperLib.INextStepOption: a step control that lets the user choose the next step.
namespace DentalHelperLib
{
    public interface INextStepOption
    {
        NextStepOption NextStep { get; set; }
    }
}
