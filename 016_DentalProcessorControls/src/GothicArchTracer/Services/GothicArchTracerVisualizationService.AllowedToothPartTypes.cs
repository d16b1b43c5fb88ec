namespace DentalProcessorControls.GothicArchTracer.Services;

public partial class GothicArchTracerVisualizationService
{
    /// <summary>
    /// The part types a tracer model part may have: the tracer part types, which
    /// RemoveModelFromViewer removes from the jaw again.
    /// </summary>
    private static ToothPartTypeCollection AllowedToothPartTypes => ToothPartTypeCollection.ProstheticGothicArchTracerParts;
}
