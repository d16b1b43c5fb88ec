/*
 * Queries a work type's materials and parameters. The helpers pick the first material short name,
 * check whether a given material is used, and confirm that every mapped parameter exists on the
 * work type.
 */
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment.Parameters;
using SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Utils;

internal static class WorkTypeHelper
{
    public static string? GetFirstAvailableMaterialName(IWorkTypeDAO workTypeDao, string? workTypeName)
    {
        // A null result from GetItem becomes a null material name through the overload below.
        WorkType? workType = workTypeDao.GetItem(workTypeName!);

        return GetFirstAvailableMaterialName(workType);
    }

    public static string? GetFirstAvailableMaterialName(WorkType? workType)
    {
        if (workType == null)
        {
            return null;
        }

        // The first entry of UsedMaterials, in stored order, wins. An empty list or a missing
        // material gives null.
        return workType.UsedMaterials.FirstOrDefault()?.Material?.ShortName;
    }

    public static bool IsMaterialSupportedByWorkType(WorkType workType, string materialName)
    {
        return workType.UsedMaterials.Any(wd => wd.Material.ShortName == materialName);
    }

    /// <summary>
    /// Returns false at the first mapping it cannot find, and an empty mapping list returns true. A
    /// mapping with a named parent must exist as a dependent of the textual parent parameter that
    /// has that short name. Any non-textual parent kind throws.
    /// </summary>
    public static bool HasAllParameters(this WorkType workType, List<ParameterMapping> mappedParameters)
    {
        ArgumentNullException.ThrowIfNull(workType);
        ArgumentNullException.ThrowIfNull(mappedParameters);

        if (mappedParameters.Count == 0)
        {
            return true;
        }

        foreach (var parameter in mappedParameters)
        {
            bool exists;
            if (parameter.Parent != null && !string.IsNullOrEmpty(parameter.Parent.ShortName))
            {
                if (parameter.Parent.Kind == DependentParameterKind.TEXTUAL)
                {
                    var parentWtp = workType.TextualWorkTypeParameters.FirstOrDefault(wtp => wtp.ShortName == parameter.Parent.ShortName);

                    exists = parentWtp != null && parentWtp.FindDependentParamById(parameter.ShortName) != null;
                }
                else
                {
                    throw new NotImplementedException($"Parameter of type '{parameter.Parent.Kind}' is not supported.");
                }
            }
            else if (parameter is TextualParameterMapping)
            {
                // Without a parent, the mapping's own type decides whether the textual or the
                // numeric parameters are searched, matching the short name exactly. Any other
                // mapping type throws NotImplementedException.
                exists = workType.TextualWorkTypeParameters.Any(wtp => wtp.ShortName == parameter.ShortName);
            }
            else if (parameter is NumericParameterMapping)
            {
                exists = workType.NumericWorkTypeParameters.Any(wtp => wtp.ShortName == parameter.ShortName);
            }
            else
            {
                throw new NotImplementedException($"A parameter mapping of type '{parameter.GetType()}' is not supported.");
            }

            if (!exists)
            {
                return false;
            }
        }

        return true;
    }
}
