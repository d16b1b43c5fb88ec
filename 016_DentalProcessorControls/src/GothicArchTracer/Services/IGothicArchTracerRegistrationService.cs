namespace DentalProcessorControls.GothicArchTracer.Services
{
    using DentalBaseDotNet;
    using DentalProcessorControls.GothicArchTracer.Models;
    using DentalProcessorControls.GothicArchTracer.ViewModels;

    /// <summary>
    /// Orchestrates the complete auto-registration pipeline: initial alignment followed by penalty-minimizing refinement.
    /// This service coordinates the workflow between initial registration, optimization loops,
    /// and model transformation.
    ///
    /// Registration Workflow:
    /// 1. PerformInitialRegistration: Calculate initial transform using point correspondences and apply preliminary shift
    /// 2. Optimization Loop: Iteratively refine registration by testing translations and rotations
    /// 3. applyTransformation: Transform both models to their new positions
    /// </summary>
    public interface IGothicArchTracerRegistrationService
    {
        /// <summary>
        /// Calculates initial 4x4 registration matrix from user-specified point pairs using Procrustes analysis.
        /// Supports both 3-point and 4-point registration modes.
        /// </summary>
        /// <param name="model">Gothic Arch Tracer auto-registration model</param>
        /// <returns>4x4 registration matrix</returns>
        Matrix4 CalculateInitialRegistrationMatrix(GothicArchTracerAutoRegistrationModel model);

        /// <summary>
        /// Calculates current pareto penalty metric for the given transformation.
        /// </summary>
        /// <param name="registerMatrix">Current 4x4 registration matrix</param>
        /// <param name="model">Gothic Arch Tracer auto-registration model</param>
        /// <param name="watchDog">Async operation watchdog for cooperative cancellation</param>
        /// <returns>Current penalty</returns>
        double OptimizeRegistration(
            ref Matrix4 registerMatrix,
            GothicArchTracerAutoRegistrationModel model,
            AsyncOperationWatchDog watchDog);
        /// <summary>
        /// Step 3: moves both models by the given matrix. Call it after optimization so the final
        /// matrix is applied.
        /// </summary>
        void ApplyTransformation(
            GothicArchTracerAutoRegistrationModel model,
            Matrix4 registerMatrix);
        /// <summary>
        /// Step 1: needs the user's point correspondences to be set before it runs.
        /// </summary>
        void PerformInitialRegistration(GothicArchTracerAutoRegistrationModel model);
        /// <summary>
        /// Runs the whole pipeline. The watchdog allows cooperative cancellation, and the bool
        /// reports the outcome.
        /// </summary>
        bool PerformAutoRegistration(GothicArchTracerAutoRegistrationModel model, AsyncOperationWatchDog watchdog);
        /// <summary>
        /// Clears the user-set point pairs, so they must be set again before initial registration.
        /// </summary>
        void ClearCorrespondeces(GothicArchTracerAutoRegistrationModel model);
        /// <summary>
        /// Tells which of Left, Right, Middle or Correction the user should set next.
        /// </summary>
        GothicArchTracerRegistrationSelectionMode GetNextCorrespondenceToSet(GothicArchTracerModel model);
    }
}
