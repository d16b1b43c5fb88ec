namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalProcessorControls.GothicArchTracer.Models;

    /// <summary>
    /// Manages the manual registration mode for Gothic Arch Tracer models.
    /// </summary>
    internal interface IGothicArchTracerManualRegistrationService
    {
        /// <summary>
        /// Activates manual registration mode.
        /// </summary>
        /// <param name="model">Model containing models to register</param>
        void EnableManualRegistrationMode(GothicArchTracerManualRegistrationModel model);

        /// <summary>
        /// Deactivates manual registration mode.
        /// </summary>
        /// <param name="model">Model containing Gothic Arch Tracer models</param>
        void DisableManualRegistrationMode(GothicArchTracerManualRegistrationModel model);
    }
}
