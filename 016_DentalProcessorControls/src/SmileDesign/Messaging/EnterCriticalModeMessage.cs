/*
 * Message listing control names to disable, with a please-wait flag defaulting to false.
 */
using System.Collections.Generic;

namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class EnterCriticalModeMessage
    {
        public bool DisplayPleaseWait { get; set; } = false;

        public IEnumerable<string> ControlNamesToBeDisabled { get; set; }
    }
}
