using DentalData;
using System.Linq;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// SmileVid needs to know, which gingiva types are used, when uploading.
/// There is a priority of defined gingiva types (higher than preprocess gingiva type).
/// This provider calculates upper and lower gingiva type accordingly.
/// </summary>
public class SmileVidGingivaProvider
{
    /// <summary>
    /// Order is priority: the first type found in the jaw wins, so InitialPreprocessGingiva beats
    /// AdvancedPreprocessGingiva when both are present.
    /// </summary>
    private static readonly List<ToothPartType> GingivaPriorities = [ToothPartType.InitialPreprocessGingiva, ToothPartType.AdvancedPreprocessGingiva];

    /// <summary>
    /// In the ortho list, FalseColorGingivaOrtho takes precedence over AdvancedPreprocessGingiva.
    /// </summary>
    private static readonly List<ToothPartType> GingivaPrioritiesOrtho = [ToothPartType.FalseColorGingivaOrtho, ToothPartType.AdvancedPreprocessGingiva];

    public (ToothPartType upper, ToothPartType lower) GetTypesToUploadWithoutOrtho(IJaw jaw)
    {
        return (GetGingivaType(jaw.UpperTeeth, GingivaPriorities), GetGingivaType(jaw.LowerTeeth, GingivaPriorities));
    }
    public (ToothPartType upper, ToothPartType lower) GetTypesToUploadWithOrtho(IJaw jaw)
    {
        return (GetGingivaType(jaw.UpperTeeth, GingivaPrioritiesOrtho), GetGingivaType(jaw.LowerTeeth, GingivaPrioritiesOrtho));
    }

    private static ToothPartType GetGingivaType(IEnumerable<Tooth> teeth, List<ToothPartType> priorityList)
    {
        // Types are pooled over all teeth, so one tooth with a type is enough; no teeth or no
        // match gives Undefined.
        var toothPartTypes = teeth.SelectMany(static tooth => tooth.ToothPartTypes).ToHashSet();
        foreach (var toothPartType in priorityList)
        {
            if (toothPartTypes.Contains(toothPartType))
            {
                return toothPartType;
            }
        }

        return ToothPartType.Undefined;
    }
}
