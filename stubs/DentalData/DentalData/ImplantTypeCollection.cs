// Stand-in for the CAD host's DentalData.ImplantTypeCollection.
namespace DentalData;

public class ImplantTypeCollection : List<ImplantType>
{
    public ImplantTypeCollection(params ImplantType[] types) : base(types) { }
}
