// Stand-in for the CAD host's DentalData.ToothPartTypeCollection: a list of part types.
namespace DentalData
{
    public class ToothPartTypeCollection : List<ToothPartType>
    {
        public ToothPartTypeCollection(params ToothPartType[] types) : base(types)
        {
        }
    }
}
