/*
 * Message carrying scale settings, set once in the constructor and read-only afterwards.
 */
using DentalBaseDotNet;

namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class ScaleSettingsChangedMessage
    {
        public ScaleSettings Settings { get; }

        public ScaleSettingsChangedMessage(ScaleSettings settings)
        {
            Settings = settings;
        }
    }
}
