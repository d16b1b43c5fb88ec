// Stand-in for the CAD host's DentalProcessors.AngleEditInterface, the angle handle shown to edit a direction in the viewer.
namespace DentalProcessors
{
    public class AngleEditInterface
    {
    }
}
