// Stand-in for the CAD host's DentalProcessors.OrthoSelectNextStepProcessor: the ortho form of the step that asks what comes next.
namespace DentalProcessors
{
    public class OrthoSelectNextStepProcessor : SelectNextStepProcessor
    {
    }
}
