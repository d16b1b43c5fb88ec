// Stand-in for the CAD host's DentalProcessors.OrthoVirtualSetupFiposServiceProcessor: the virtual setup that only
// takes the FIPOS service's tooth alignment (no manual tooth movement).
namespace DentalProcessors
{
    public class OrthoVirtualSetupFiposServiceProcessor : OrthoVirtualSetupProcessor
    {
    }
}
