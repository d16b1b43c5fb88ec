namespace DentalProcessors.Models.Interface;

/// <summary>
/// Adds no members to IIProcessor; it only gives this processor its own type.
/// </summary>
public interface ISetScrewChannelProcessor : IIProcessor
{
}
