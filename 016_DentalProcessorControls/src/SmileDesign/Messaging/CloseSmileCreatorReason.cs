/*
 * Why the smile creator closed, defaulting to Unknown.
 */
namespace DentalProcessorControls.SmileDesign.Messaging;

public enum CloseSmileCreatorReason
{
    Unknown,
    StartSmileSegmentation,
}
