// Stand-in for the host's bar material lookup (SylaNex.DentalObjects.Utils.BarMaterialHelper): the values of the dependent "MaterialBar" offered under the given "BarDesignMode" value.
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;

namespace SylaNex.DentalObjects.Utils
{
    public static class BarMaterialHelper
    {
        public static IReadOnlyCollection<string> GetBarMaterialShortNames(DAOFactory daoFactory, string barDesignMode)
        {
            return daoFactory.WorkParamsInfo.WorkTypes.SelectMany(w => w.UsedMaterials).SelectMany(wd => wd.GetNumericEnumParams())
                .Where(p => p.ShortName == "BarDesignMode").SelectMany(p => p.Parameter.DependentParameters)
                .Where(d => d.ShortName == "MaterialBar")
                .SelectMany(d => d.GetDependentValuesFromObject(new DoubleEnumValue { Value = double.Parse(barDesignMode) }))
                .Select(v => v.ShortName).Distinct().ToList();
        }
    }
}
