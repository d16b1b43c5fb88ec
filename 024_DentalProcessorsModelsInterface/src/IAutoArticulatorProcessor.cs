namespace DentalProcessors.Models.Interface;

/// <summary>
/// The articulator processor run in auto-articulator mode.
/// </summary>
public interface IAutoArticulatorProcessor : IArticulatorProcessor
{
}
