using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// Geometry the realistic smile photo is built from.
    /// </summary>
    public static class SmileDesignRealisticRenderingUtils
    {
        /// <summary>
        /// The base line of the upper or lower teeth: a line of the given width along the right axis, through the
        /// centre of those teeth, moved by the height along the jaw's occlusal axis. Empty without such teeth.
        /// </summary>
        public static List<Vec3> CalculateBaseLine(Scene scene, Jaw jaw, List<ToothPart> toothParts, Vec3 axisRight, bool upper, double width, double height)
        {
            List<Vec3> corners = toothParts
                .Where(p => (upper ? p.IsUpper == true : p.IsLower == true) && p.BoundingBox != null && !p.BoundingBox.IsEmpty)
                .SelectMany(p => Enumerable.Range(0, 8).Select(p.BoundingBox.GetCorner)).ToList();
            if (corners.Count == 0)
                return new List<Vec3>();
            Vec3 center = new OBox3(corners).Center;
            Vec3 occlusal = (upper ? jaw.AxisOcclusalFromAllPartsUpper : jaw.AxisOcclusalFromAllPartsLower).GetNormalized();
            Vec3 right = axisRight.GetNormalized();
            Vec3 middle = center + occlusal * height;
            return new List<Vec3> { middle - right * (width / 2), middle + right * (width / 2) };
        }
    }
}
