using System;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// The jaws the smile design's virtual gingiva is generated for.
    /// </summary>
    [Flags]
    public enum GingivaGenerationMode
    {
        Upper = 1,
        Lower = 2,
        Both = Upper | Lower,
    }
}
