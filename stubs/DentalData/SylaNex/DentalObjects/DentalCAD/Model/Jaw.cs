// Stand-in for the CAD host's imported jaws of a project (SylaNex.DentalObjects.DentalCAD.Model.Jaw).
using SylaNex.DentalObjects.DentalCAD.ToothPartServices;

namespace SylaNex.DentalObjects.DentalCAD.Model
{
    public class Jaw
    {
        public List<Tooth> Parts { get; } = [];

        /// <summary>Parts the project expects whose mesh files are missing, per kind.</summary>
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsLowerjaw { get; } = [];
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsUpperjaw { get; } = [];

        public IEnumerable<Tooth> AllPartsOfTypes(ToothPartTypeCollection types, JawType jawType) =>
            Parts.Where(x => x.Jaw == jawType && types.Contains(x.PartType));
    }
}
