// Stand-in for the CAD host's DentalHelperLib.Processor.ParentModel, a processor's link to the model it belongs to.
namespace DentalHelperLib.Processor
{
    public class ParentModel
    {
        public Model Model { get; set; }
    }
}
