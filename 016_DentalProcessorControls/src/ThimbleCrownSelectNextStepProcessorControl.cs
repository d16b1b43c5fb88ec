using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// The thimble crown next step choices other steps offer.
    /// </summary>
    public partial class ThimbleCrownSelectNextStepProcessorControl
    {
        /// <summary>
        /// Whether the gingiva is adapted to the thimble crowns: asked where the thimble crown step runs; merging adapts
        /// nothing.
        /// </summary>
        public static void AskThimbleCrownGingivaAdaptToCrownsQuestionAnswer(IProcessorControl ctrl)
        {
        }

        /// <summary>
        /// Accepting with the thimble crowns to be designed now: the wizard goes on (true).
        /// </summary>
        public static bool HandleAcceptWithDesignThimbleNowCase(IProcessorControl ctrl) => true;
    }
}
