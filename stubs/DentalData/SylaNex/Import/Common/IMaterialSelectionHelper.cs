// Stand-in for the host's material selection dialog service (SylaNex.Import.Common.IMaterialSelectionHelper).
using SylaNex.DentalObjects.Model.Constructions;

namespace SylaNex.Import.Common
{
    public interface IMaterialSelectionHelper
    {
        IMaterialSelection SelectMaterials(ConstructionContainer constructions, bool isMaterialFilterRequired, string preferredFilter, string title);
    }
}
