using DentalBaseDotNet;
using System.Collections.Generic;
using System.Drawing;

namespace DentalProcessorControls
{
    /// <summary>
    /// One pair of points picked in the registration tool: From lies on the part that is moved, To on
    /// the part it is moved onto. Index numbers the pair as the user placed it.
    /// </summary>
    public class PointAssociation
    {
        public PointAssociation(ObjectPartInfo from, ObjectPartInfo to, int index, Color colorFrom, Color colorTo)
        {
            From = from;
            To = to;
            Index = index;
            ColorFrom = colorFrom;
            ColorTo = colorTo;
        }

        public ObjectPartInfo From { get; }

        public ObjectPartInfo To { get; }

        public int Index { get; }

        public Color ColorFrom { get; }

        public Color ColorTo { get; }

        /// <summary>
        /// The marker objects shown in the scene for this pair.
        /// </summary>
        public List<ViewerObject> Markers { get; } = new List<ViewerObject>();

        /// <summary>
        /// Removes the pair's markers from view; the pair itself keeps its points.
        /// </summary>
        public void ClearMarkers()
        {
            foreach (var marker in Markers)
                marker.Dispose();
            Markers.Clear();
        }
    }
}
