using System;

namespace DentalProcessorControls.Helpers
{
    /// <summary>
    /// Converts between the DICOM window (a density interval) and the relative brightness and contrast values (0..1)
    /// of the DICOM viewer's sliders. A lower window center gives a brighter image, a narrower window a higher contrast.
    /// </summary>
    public class DicomBrightnessContrastHelper
    {
        public int RelativeValueDecimals => 2;

        public double RelativeValueSmallChange => 0.01;

        public double GetRelativeBrightness(double windowMin, double windowMax, double fullMin, double fullMax)
        {
            double fullWidth = fullMax - fullMin;
            if (fullWidth <= 0)
            {
                return 0;
            }
            double center = (windowMin + windowMax) / 2.0;
            return Math.Clamp(1.0 - (center - fullMin) / fullWidth, 0, 1);
        }

        public double GetRelativeContrast(double windowMin, double windowMax, double fullMin, double fullMax)
        {
            double fullWidth = fullMax - fullMin;
            if (fullWidth <= 0)
            {
                return 0;
            }
            return Math.Clamp(1.0 - (windowMax - windowMin) / fullWidth, 0, 1);
        }

        public Tuple<double, double> GetWindow(double brightness, double contrast, double fullMin, double fullMax)
        {
            double fullWidth = fullMax - fullMin;
            double center = fullMin + (1.0 - brightness) * fullWidth;
            double halfWidth = (1.0 - contrast) * fullWidth / 2.0;
            return Tuple.Create(center - halfWidth, center + halfWidth);
        }
    }
}
