// Stand-in for the host's material selection dialog (SylaNex.Import.Common.MaterialSelectionHelper): there is no dialog here, so no selection is made (null, as when the user cancels).
using SylaNex.Base.WorkParameters.Model;
using SylaNex.DentalObjects.Model.Constructions;

namespace SylaNex.Import.Common
{
    public class MaterialSelectionHelper : IMaterialSelectionHelper
    {
        public MaterialSelectionHelper(WorkParamsInfo workParamsInfo)
        {
        }

        public IMaterialSelection SelectMaterials(ConstructionContainer constructions, bool isMaterialFilterRequired, string preferredFilter, string title) => null;
    }
}
