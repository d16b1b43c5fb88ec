/*
 * Loads a Gothic Arch Tracer model for a given jaw through one method.
 */
namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalData;
    using DentalProcessorControls.GothicArchTracer.Models;

    public interface IGothicArchTracerModelLoadingService
    {
        GothicArchTracerModel LoadModel(IJaw jaw);
    }
}
