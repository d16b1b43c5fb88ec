// Stand-in for the CAD host's DentalProcessors.IAngleEditToothPartCreator, the mark of a control that creates angle-edit parts.
namespace DentalProcessors
{
    public interface IAngleEditToothPartCreator
    {
    }
}
