// Stand-in for the CAD host's DentalHelperLib.Processor.Model, the dental model a processor belongs to.
namespace DentalHelperLib.Processor
{
    public class Model
    {
    }
}
