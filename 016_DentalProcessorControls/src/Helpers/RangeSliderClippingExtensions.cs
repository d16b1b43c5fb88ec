using System;
using DentalGUIHelper;

namespace DentalProcessorControls.Helpers
{
    /// <summary>
    /// The clipping range sliders of the DICOM views: a clipping bound is a fraction of the scan box, mapped onto the
    /// slider's absolute range and clamped to the slider's limits.
    /// </summary>
    internal static class RangeSliderClippingExtensions
    {
        public static void SetClippingFractions(this RangeSlider slider, double lowerFraction, double upperFraction)
        {
            slider.LowerValue = FractionToSliderValue(slider, lowerFraction);
            slider.UpperValue = FractionToSliderValue(slider, upperFraction);
        }

        private static double FractionToSliderValue(RangeSlider slider, double fraction)
        {
            return Math.Max(Math.Min((fraction * (slider.AbsoluteMax - slider.AbsoluteMin) + slider.AbsoluteMin), slider.MaxSlider), slider.MinSlider);
        }
    }
}
