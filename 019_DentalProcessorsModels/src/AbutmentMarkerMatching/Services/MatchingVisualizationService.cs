/*
 * Paints false colors for distances between a scan and a marker into a dedicated texture slot, and
 * turns that slot off again on reset. Opacity and visibility are changed only after the control
 * has saved the part's current flag.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
#pragma warning disable IDE0130 // Restore compatibility, do not change namespace
namespace DentalProcessors.Models.AbutmentMarkerMatching.Services;
public class MatchingVisualizationService : IMatchingVisualizationService
{
    private const int FalseColorTextureIndex = 2;

    public void VisualizeDistancesOnScanAndMarker(double maximumDistance, ViewerObject scanPart, ViewerObject markerPart)
    {
        // Distances are shown in both directions, so each mesh is colored by its distance to the
        // other.
        using (new HourGlassHolder())
        {
            ViewerObject.VisualizeDistancesWithFalseColorsInTexture(scanPart, markerPart, FalseColorTextureIndex, maximumDistance);
            ViewerObject.VisualizeDistancesWithFalseColorsInTexture(markerPart, scanPart, FalseColorTextureIndex, maximumDistance);
        }
    }

    public void SetPartsOpacityWithBackup(double opacity, ToothPart part, IProcessorControl control)
    {
        ((ProcessorViewBase)control).SaveTransparencyFlag(part, false);
        part.Opacity = opacity;
    }

    public void SetPartsVisibilityWithBackup(bool visible, ToothPart part, IProcessorControl control)
    {
        ((ProcessorViewBase)control).SaveVisibilityFlag(part, false);
        part.Visible = visible;
    }

    public void ResetVisualizations(params ViewerObject?[] parts)
    {
        // Null entries are skipped, so callers can pass parts that may not exist.
        foreach (var part in parts)
        {
            if (part is not null)
            {
                // Disables only the false-color slot and leaves other textures unchanged.
                part.SetTexture(FalseColorTextureIndex, false);
            }
        }
    }
}
