// Stand-in for the CAD host's DentalGUIHelper.SliderService: moves a slider's thumb to a mouse position on it.
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public static class SliderService
    {
        public static void HandleMove(Slider slider, Point positionOnSlider)
        {
            if (slider.ActualWidth <= 0) return;
            var fraction = Math.Clamp(positionOnSlider.X / slider.ActualWidth, 0, 1);
            slider.Value = slider.Minimum + fraction * (slider.Maximum - slider.Minimum);
        }
    }
}
