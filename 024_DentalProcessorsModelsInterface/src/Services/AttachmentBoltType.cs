namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Marks a <see cref="ToothPart"/> as being used as an attachment bolt.
/// </summary>
public enum AttachmentBoltType
{
    /// <summary>
    /// The part is no attachment bolt.
    /// </summary>
    None = 0,

    /// <summary>
    /// A normally placed attachment bolt.
    /// </summary>
    NormalBolt = 1,

    /// <summary>
    /// An attachment bolt which is used by the Bridge Splitter.
    /// </summary>
    BridgeSplitter = 2,

    /// <summary>
    /// An attachment bolt which is used for the <c>ModelDrill</c> processor.
    /// </summary>
    ModelDrill = 5
}
