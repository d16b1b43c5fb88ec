/*
 * Makes an image count as hit only where the pixel under the pointer is not nearly transparent, so
 * clicks on see-through areas pass to whatever lies beneath.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace DentalProcessorControls
{
    public class OpaqueClickableImage : Image
    {
        /// <summary>
        /// With no bitmap source there are no pixels to test, so the image is never hit.
        /// </summary>
        protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (Source is not BitmapSource bitmapSource)
            {
                return null;
            }

            // Scales the point from layout size to pixel size, e.g. X 50 of ActualWidth 100 on a
            // 400-pixel-wide bitmap gives x 200.
            int x = (int)(hitTestParameters.HitPoint.X / ActualWidth * bitmapSource.PixelWidth);
            int y = (int)(hitTestParameters.HitPoint.Y / ActualHeight * bitmapSource.PixelHeight);

            var pixels = new byte[4];
            // Clamps to the last row and column because a point on the right or bottom edge scales
            // to PixelWidth or PixelHeight, one past the end; four bytes are read and the fourth
            // is taken as alpha.
            bitmapSource.CopyPixels(new Int32Rect(Math.Min(x, bitmapSource.PixelWidth - 1), Math.Min(y, bitmapSource.PixelHeight - 1), 1, 1), pixels, 4, 0);

            byte alpha = pixels[3];

            if (alpha < 10) // Ignore nearly transparent pixels
            {
                return null;
            }

            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
    }
}
