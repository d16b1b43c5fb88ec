/*
 * Adds a Gothic Arch Tracer model to a scene for a jaw, optionally as a registration step, and
 * removes it again.
 */
namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalData;
    using DentalProcessorControls.GothicArchTracer.Models;

    public interface IGothicArchTracerVisualizationService
    {
        void AddModelToViewer(GothicArchTracerModel model, IScene scene, IJaw jaw, bool isRegistrationStep = false);
        void RemoveModelFromViewer(GothicArchTracerModel model, IScene scene, IJaw jaw);
    }
}
