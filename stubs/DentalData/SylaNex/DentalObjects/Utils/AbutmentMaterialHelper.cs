// Stand-in for the host's abutment material lookup (SylaNex.DentalObjects.Utils.AbutmentMaterialHelper): the materials named as values of the dependent "MaterialAbutment" of "ImplantType".
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;

namespace SylaNex.DentalObjects.Utils
{
    public static class AbutmentMaterialHelper
    {
        public static IReadOnlyCollection<Material> GetAbutmentMaterialsFromWorkParamsInfo(DAOFactory daoFactory, WorkParamsInfo workParamsInfo)
        {
            return workParamsInfo.WorkTypes.SelectMany(w => w.TextualWorkTypeParameters).Where(p => p.ShortName == "ImplantType")
                .SelectMany(p => p.Parameter.DependentParameterList).Where(d => d.ShortName == "MaterialAbutment")
                .SelectMany(d => d.Values).Select(v => daoFactory.MaterialDAO.GetItem(v.ShortName))
                .Where(m => m != null).Distinct().ToList();
        }
    }
}
