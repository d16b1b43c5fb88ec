using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Jobs.Models.Interface;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.Models.Interface
{
    /// <summary>
    /// The processor implementation of the abutment marker matching feature. 
    /// Behaves like the regular abutment marker processor but is split into a fixed flow of steps: 
    /// 1. copy the abutment marker into the restoration that is to be matched to the abutment
    /// 2. showcase the matching
    /// 3. finish the matching and apply everything 
    /// 
    /// The processor only opens a window that is controlled by the MarkerMatchingStepsModel. 
    /// </summary>
    [ProcessorExistsInCLIWithDifferentInterface(typeof(IAbutmentMarkerProcessor))]
    public interface IAbutmentMarkerProcessorNew : IAbutmentMarkerProcessor, IIProcessor
    {
        /// <summary>
        /// Access the matching step model, to e.g. cancel the processor.
        /// </summary>
        public MarkerMatchingMainModel MainModel { get; set; }
    }
}
