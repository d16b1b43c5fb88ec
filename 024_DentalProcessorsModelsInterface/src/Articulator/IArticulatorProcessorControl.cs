/*
 * Declares a disposable control around an articulator processor. It exposes the processor, an
 * async helper and an initialization flag, plus async prepare, run and selection-update calls.
 */
namespace DentalProcessors.Models.Interface.Articulator;

public interface IArticulatorProcessorControl : IDisposable
{
    IArticulatorProcessor IArticulatorProcessor { get; }

    AsyncAwaitHelperBase AsyncAwaitHelperBase { get; }

    bool isInitialized { get; }

    bool AutoDisposeProcessorOnControlDispose { get; set; }

    Task PrepareControlActionAsync();

    bool Accept();

    Task Run();

    /// <summary>
    /// The first flag is a nullable bool that defaults to null, so an implementation can tell an
    /// omitted value apart from an explicit false.
    /// </summary>
    Task UpdateArticulatorFromSelection(object sender, bool? in_OnlyResetArticulatorToDefaultStateWithoutStartingIt = null, bool restoreLastSetArtiSettings = false);
}
