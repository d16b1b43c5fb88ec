using System.Threading.Tasks;

namespace DentalProcessorControls
{
    public partial class CloudBackendCrownGenerationEulaHandling
    {
        /// <summary>
        /// Puts back the default wizard profile before the step is left; true when the step may be left. The EULA
        /// handling changes no wizard profile (a decline only sets the session's
        /// CloudBackendCrownGenerationProcessorForbiddenInWizard), so there is nothing to put back.
        /// </summary>
        public static Task<bool?> RestoreDefaultWizardProfileReturningIfOverwritingIsRequired()
        {
            return Task.FromResult<bool?>(true);
        }
    }
}
