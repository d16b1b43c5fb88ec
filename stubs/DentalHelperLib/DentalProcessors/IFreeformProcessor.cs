// Stand-in for the CAD host's DentalProcessors.IFreeformProcessor, the freeform processor interface.
namespace DentalProcessors
{
    public interface IFreeformProcessor
    {
    }
}
