using DentalProcessors.Models.Interface;

namespace DentalProcessors.Models.Jobs.Models.Interface;

/// <summary>
/// The abutment marker processor as the command line jobs know it.
/// </summary>
public interface IAbutmentMarkerProcessor : IIProcessor
{
}
