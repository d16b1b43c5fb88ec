using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace DentalProcessorControls
{
    /// <summary>
    /// Lines are drawn in pairs: points[0]–points[1], points[2]–points[3]. With an odd count, the
    /// last point is ignored.
    /// </summary>
    public static class SnapDrawingExtensions
    {
        /// <summary>
        /// This function will find the nearest points which should be a line to the nearest whole
        /// number. If the line is horizontal (e.g. between two points with the same Y-coord), it will snap to
        /// a whole pixel. If the line is vertical (e.g. between two points with the same X-coord), it will snap
        /// to whole pixel.
        /// Example points is [point1.x, point1.y, point2.x, point2.y], [point3.x, point3.y, point4.x, point4.y].
        /// </summary>
        /// <param name="dc">The Drawingcontext that is used in OnRender.</param>
        /// <param name="pen">The pen.</param>
        /// <param name="lineThickness">The thickness of the line being drawn.</param>
        /// <param name="points">An even number of points which are the beginning and end of the lines.</param>
        public static void DrawSnappedLinesBetweenPoints(this DrawingContext dc, Pen pen, double lineThickness, params Point[] points)
        {
            // Create the guidelines
            var guidelines = new GuidelineSet();

            // Populate it with the points
            foreach (var point in points)
            {
                // Guidelines are taken from the unshifted points. The line drawn half a thickness
                // further along is then snapped against these guidelines.
                guidelines.GuidelinesX.Add(point.X);
                guidelines.GuidelinesY.Add(point.Y);
            }

            // Get half the pen's thickness so we can move the line and draw it so it renders exactly
            // one between pixel boundaries
            double half = lineThickness / 2;

            // Move the points by half width/height (for horizontal and vertical lines)
            points = points.Select(p => new Point(p.X + half, p.Y + half)).ToArray();

            // Push the guidelines into the context
            dc.PushGuidelineSet(guidelines);

            // Draw the lines between each set of points
            for (int a = 0; a < points.Length - 1; a += 2) {
                // Each pair gets a separate DrawLine call; lines are not chained through shared
                // points.
                dc.DrawLine(pen, points[a], points[a + 1]);
            }

            // Return the context back to its original state
            dc.Pop();
        }
    }
}
