// Stand-in for the CAD host's DentalProcessors.ProvisionalCrownTopProcessor: generates the top of a provisional crown.
namespace DentalProcessors
{
    public class ProvisionalCrownTopProcessor : ToothSegmentationProcessor
    {
        // Whether the insertion direction control is shown in the scene.
        public bool DirectionControlShown { get; private set; } = true;

        public void RemoveDirectionControl()
        {
            DirectionControlShown = false;
        }
    }
}
