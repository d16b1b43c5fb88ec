/*
 * Message carrying a close reason, set at construction and still writable afterwards.
 */
namespace DentalProcessorControls.SmileDesign.Messaging
{
    public class CloseSmileCreatorMessage
    {
        public CloseSmileCreatorMessage(CloseSmileCreatorReason reason)
        {
            Reason = reason;
        }

        public CloseSmileCreatorReason Reason { get; set; }
    }
}
