using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;

/// <summary>
/// The standard answers to a reload of an implant part.
/// </summary>
public interface IReloadImplantPartStandardHandlerService : IReloadImplantPartHandler
{
}
