/*
 * Empty message type; only its type carries meaning.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class NextStepMessage
    {
    }
}
