/*
 * Empty message type with no payload; only its type carries meaning.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class SmileDesignClosedMessage
    {
    }
}
