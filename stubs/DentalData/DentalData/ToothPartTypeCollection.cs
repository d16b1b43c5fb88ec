// Stand-in for the CAD host's DentalData.ToothPartTypeCollection: a list of part types.
namespace DentalData
{
    public class ToothPartTypeCollection : List<ToothPartType>
    {
        public ToothPartTypeCollection(params ToothPartType[] types) : base(types)
        {
        }

        public static ToothPartTypeCollection All => new ToothPartTypeCollection(Enum.GetValues<ToothPartType>());

        public ToothPartTypeCollection Minus(ToothPartTypeCollection other)
        {
            return new ToothPartTypeCollection(this.Except(other).ToArray());
        }

        public static ToothPartTypeCollection ScanDataOfJaw => new ToothPartTypeCollection(ToothPartType.JawScan, ToothPartType.ScanData);

        public ToothPartTypeCollection Join(ToothPartTypeCollection other)
        {
            return new ToothPartTypeCollection(this.Union(other).ToArray());
        }
    }
}
