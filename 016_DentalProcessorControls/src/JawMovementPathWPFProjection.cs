using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalData;
using Color = System.Drawing.Color;

namespace DentalProcessorControls
{
    /// <summary>
    /// The path overview's view of a jaw movement: the tracks of the tracked points of the lower jaw, seen from the
    /// front (x to the right, z up), and the color of each tracked point, shared with the 3D markers.
    /// </summary>
    public static class JawMovementPathWPFProjection
    {
        private static readonly Color[] Palette =
        {
            Color.Red, Color.RoyalBlue, Color.ForestGreen, Color.DarkOrange, Color.MediumVioletRed, Color.DarkCyan, Color.SaddleBrown, Color.SlateBlue,
        };

        /// <summary>
        /// The same name always gets the same color, in every scene and session.
        /// </summary>
        public static Color GetColorForName(string name, Scene scene)
        {
            int hash = 0;
            foreach (char c in name ?? "")
            {
                hash = unchecked(hash * 31 + c);
            }
            return Palette[(int)((uint)hash % Palette.Length)];
        }

        /// <summary>
        /// Per tracked point of the lower jaw, its location at every step of the path. Points that are not finite are
        /// left out.
        /// </summary>
        public static Dictionary<string, List<Vec3>> GetTracks(JawMovementPath path)
        {
            var tracks = new Dictionary<string, List<Vec3>>();
            if (path?.TrackedPointsLower == null || path.Steps == null)
            {
                return tracks;
            }
            foreach (var pair in path.TrackedPointsLower.Where(p => !p.Value.isNaN_Or_Infinity))
            {
                tracks[pair.Key] = Enumerable.Range(0, path.Steps.Count).Select(i => path.GetTransformationAbsolute(i, true, false) * pair.Value).ToList();
            }
            return tracks;
        }

        /// <summary>
        /// A mapping of front-view points into an area of the given size: the bounds of all points are scaled
        /// uniformly to fit inside the margin and centered; z grows upwards, the area's y downwards.
        /// </summary>
        public static Func<Vec3, (double X, double Y)> FitIntoArea(IEnumerable<Vec3> points, double width, double height, double margin)
        {
            var list = points.ToList();
            if (list.Count == 0)
            {
                return p => (width / 2, height / 2);
            }
            double minX = list.Min(p => p.X), maxX = list.Max(p => p.X);
            double minZ = list.Min(p => p.Z), maxZ = list.Max(p => p.Z);
            double spanX = Math.Max(maxX - minX, 1e-9), spanZ = Math.Max(maxZ - minZ, 1e-9);
            double scale = Math.Max(0, Math.Min((width - 2 * margin) / spanX, (height - 2 * margin) / spanZ));
            double centerX = (minX + maxX) / 2, centerZ = (minZ + maxZ) / 2;
            return p => (width / 2 + (p.X - centerX) * scale, height / 2 - (p.Z - centerZ) * scale);
        }
    }
}
