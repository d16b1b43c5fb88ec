using DentalConfig;
using DentalData;

namespace DentalProcessors.Models.Interface.Articulator;

/// <summary>
/// Initializes a new instance of the <see cref="AutoArticulatorModel"/>.
/// </summary>
/// <param name="CurrentLibraryPart">Current library part to work with.</param>
/// <param name="AsyncAwaitHelper">Service for progress banners etc.</param>
/// <param name="UsedAutoArticulator">Current auto-articulator instance.</param>
/// <param name="InitialArticulatorDispatched">Indicates whether the processor is running on time 0 of the recording of the movement or the end/within/etc.</param>
/// <param name="ExternalNotPossibleReason">Reason for why recording could not be started. Can be left <see langword="null"/> if it should be handled internally within the processor.</param>
public record AutoArticulatorModel(ToothPart CurrentLibraryPart, AsyncAwaitHelperBase AsyncAwaitHelper, IAutoArticulatorProcessor UsedAutoArticulator, bool InitialArticulatorDispatched, string? ExternalNotPossibleReason = default);
