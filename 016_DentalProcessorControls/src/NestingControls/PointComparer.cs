using System.Collections.Generic;
using System.Windows;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Orders image points by column (X), then by row (Y), so the preview lists file names from left to right.
    /// </summary>
    public class PointComparer : IComparer<Point>
    {
        public int Compare(Point a, Point b)
        {
            int c = a.X.CompareTo(b.X);
            return c != 0 ? c : a.Y.CompareTo(b.Y);
        }
    }
}
