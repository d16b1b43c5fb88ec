// Stand-in for the CAD host's set of part kinds (SylaNex.DentalObjects.DentalCAD.ToothPartServices.ToothPartTypeCollection).
using SylaNex.DentalObjects.DentalCAD.Model;

namespace SylaNex.DentalObjects.DentalCAD.ToothPartServices
{
    public class ToothPartTypeCollection : HashSet<ToothPartType>
    {
        public ToothPartTypeCollection(IEnumerable<ToothPartType> types) : base(types) { }

        /// <summary>The scans of a jaw with its preparations.</summary>
        public static ToothPartTypeCollection ScanDataOfJawWithPreps { get; } =
            new([ToothPartType.JawScan, ToothPartType.PreparationScan, ToothPartType.InsertPreparation, ToothPartType.InsertObject]);

        public ToothPartTypeCollection Minus(IEnumerable<ToothPartType> types) => new(this.Except(types));
    }
}
