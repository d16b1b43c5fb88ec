using System.Security.Cryptography;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.DentalObjects.Utils;
using EnumerableExtensions;

namespace SylaNex.AIFeatures.ViewModels;

using PreviewLink = AIDesignPreviewViewModel.PreviewLink;

/// <summary>
/// Turns design previews into the links the user sees, with one link per bridge whose teeth all
/// share one URL.
/// </summary>
internal static class AIDesignPreviewsExtensions
{
    internal static IReadOnlyCollection<PreviewLink> Combine(this IReadOnlyCollection<AIDesignPreview> previews, Treatment treatment)
    {
        if (previews.Count == 0)
        {
            return Array.Empty<PreviewLink>();
        }

        // Grouping ignores case. If every preview has the same URL, one unlabeled link is returned
        // and bridges are never looked up.
        var urlGroups = previews.GroupBy(x => x.Url, StringComparer.OrdinalIgnoreCase).ToList();
        if (urlGroups.Count == 1)
        {
            IReadOnlyCollection<PreviewLink> res =
            [
                new PreviewLink(urlGroups[0].Key, "", false)
            ];
            return res;
        }

        // The bridge lookup is passed as a delegate, so the treatment is only scanned when the
        // previews have more than one URL.
        return previews.CombineCore(coreProvider);
        
        IReadOnlyCollection<(IReadOnlyCollection<string> FdiToothIds, string? PreviewLabel)> coreProvider() =>
            BridgeHelper.GetBridgesInTreatment(treatment)
                .Select(bridge =>
                {
                    List<string> toothFdiIds = [];
                    toothFdiIds.AddRange(bridge.Select(tooth => tooth.ToothId));
                    return (toothFdiIds: (IReadOnlyCollection<string>)toothFdiIds, previewLabel: bridge.GetBridgeIdLocalized(false));
                })
                .ToList();
    }
    
    internal static IReadOnlyCollection<PreviewLink> CombineCore(this IReadOnlyCollection<AIDesignPreview> previews, Func<IReadOnlyCollection<(IReadOnlyCollection<string> FdiToothIds, string PreviewLabel)>> bridgesProvider)
    {
        if (previews.Count == 0)
        {
            return Array.Empty<PreviewLink>();
        }

        List<PreviewLink> previewLinks = new List<PreviewLink>();

        // Each FDI tooth number may appear only once. A duplicate makes ToDictionary throw an
        // ArgumentException.
        var fdiUrls = previews
            .ToDictionary(
                x => x.ToothNumberFdi.ToString(),
                x => x.Url);
    
        var bridges = bridgesProvider.Invoke();

        foreach (var bridge in bridges)
        {
            //
            // if all teeth of the bridge are in the preview, then add a preview link for the bridge, and remove the teeth from the fdi urls
            //
            string? bridgeUrl = null;
            // The first tooth sets bridgeUrl, and every later tooth must match it exactly, with
            // case. For example, teeth 14, 15 and 16 all on URL A give one bridge link. If 16 is
            // on URL B, all three stay single links.
            if (bridge.FdiToothIds.All(toothId => fdiUrls.TryGetValue(toothId, out var url) 
                                                  && (bridgeUrl == null || url == bridgeUrl)
                                                  && (bridgeUrl ??= url) != null))
            {
                // the urls are the same, so group the teeth together
                previewLinks.Add(new PreviewLink(bridgeUrl!, bridge.PreviewLabel, true));
                // Removing the teeth keeps them from also being listed singly. A tooth shared by
                // two bridges can only join the first bridge that matches.
                bridge.FdiToothIds.ForEach(toothId => fdiUrls.Remove(toothId));
            }
        }

        // Bridge links come first, in bridge order. Each leftover tooth then gets its own link
        // labeled with its number.
        if (previewLinks.Count > 0)
        {
            // No point in trying to group together both single-tooth and bridges urls that are the same
            // because the simple urls that have the same urls will be grouped already too

            //
            // Add preview links for all remaining not grouped single tooth urls
            //
            previewLinks.AddRange(fdiUrls
                .Select(x => new PreviewLink(x.Value, x.Key, false)));
        }
        else
        {
            // This grouping uses the default case-sensitive comparer, unlike Combine.
            if (previews.GroupBy(x => x.Url).Count() == 1)
            {
                //
                // Gather teeth from the same preview without explicit numbers, when the previews share a single url and do not belong to a bridge
                //
                previewLinks.Add(new PreviewLink(previews.First().Url, "", false));
            }
            else
            {
                //
                // Create separate links for all teeth.
                //
                previewLinks.AddRange(previews
                        .Select(x =>
                                new PreviewLink(x.Url, x.ToothNumberFdi.ToString(), false))
                );
            }
        }

        return previewLinks;
    }



}
