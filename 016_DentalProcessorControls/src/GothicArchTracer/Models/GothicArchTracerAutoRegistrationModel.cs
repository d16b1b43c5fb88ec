/*
 * Gathers what auto-registration needs into one object: the processor, the jaw it returns, that
 * jaw's scene and the tracer model.
 */
using EnumerableExtensions;
using DentalData;
using DentalProcessors;

namespace DentalProcessorControls.GothicArchTracer.Models;

public class GothicArchTracerAutoRegistrationModel
{
    public GothicArchTracerAutoRegistrationModel(GothicArchTracerRegistrationProcessor processor, GothicArchTracerModel gothicArchTracerModel)
    {
        Processor = processor;
        Jaw = processor?.GetJaw();
        // The scene is taken from the jaw's first part; it stays null when the processor, the jaw
        // or its part list is null or empty.
        Scene = (Jaw?.AllParts).IsNullOrEmpty() ? null : Jaw.AllParts[0].Scene;
        GothicArchTracerModel = gothicArchTracerModel;
    }

    public IJaw Jaw { get; }
    public IScene Scene { get; }
    public GothicArchTracerRegistrationProcessor Processor { get; }
    public GothicArchTracerModel GothicArchTracerModel { get; }
}
