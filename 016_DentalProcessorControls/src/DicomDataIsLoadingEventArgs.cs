/*
 * Event data that carries one DicomScan in its ds property.
 */
using System;
using DentalData;

namespace DentalProcessorControls
{
    public class DicomDataIsLoadingEventArgs : EventArgs
    {
        /// <summary>
        /// Public get and set; nothing here requires a non-null value.
        /// </summary>
        public DicomScan ds { set; get; }
    }
}
