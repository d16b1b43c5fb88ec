/*
 * Event data pairing a construction parameter with its new, possibly null, value.
 */
using System;
using DentalData;

namespace DentalProcessorControls.Abutment
{
    public class OnManualSliderBoundValueChangedEventArgs : EventArgs
    {
        public ConstructionParam Param;
        public double? Value;
    }
}
