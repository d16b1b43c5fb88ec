// Stand-in for the CAD host's DentalProcessors.IAngleEditToothPartCreator, the mark of a control that creates angle-edit parts.
namespace DentalProcessors
{
    public interface IAngleEditToothPartCreator
    {
        // Another creator takes over the tooth: the part of this creator is taken off its teeth.
        void Destroy(AngleEditToothPart part, IAngleEditToothPartCreator newCreator)
        {
            part.RemovePart();
        }
    }
}
