/*
 * Declares clearing the visualizations on any number of viewer objects and showing distances
 * between a scan object and a marker object, bounded by a maximum distance.
 */
using DentalBaseDotNet;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services
{
    public interface IMatchingVisualizationService
    {
        /// <summary>
        /// A params array, so callers may list objects inline or pass none.
        /// </summary>
        void ResetVisualizations(params ViewerObject[] parts);

        void VisualizeDistancesOnScanAndMarker(double maximumDistance, ViewerObject scanPart, ViewerObject markerPart);
    }
}
