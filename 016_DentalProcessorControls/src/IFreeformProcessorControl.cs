/*
 * Exposes a freeform processor control: its processor, async helper and async settings, a button
 * panel, and termination and overwrite-prompt flags. It also offers a preform visualization lock
 * counter with increment and decrement calls, a preform update that can be forced, undo/redo and
 * executed-once notifications, and an asynchronous scene auto-save returning a nullable bool.
 */
namespace DentalProcessorControls
{
    using DentalHelperLib;
    using DentalProcessors;
    using System.Threading.Tasks;

    public interface IFreeformProcessorControl
    {
        IProcessor Processor { get; }
        IFreeformProcessor IFreeformProcessor { get; }
        AsyncAwaitHelper AsyncAwaitHelper { get; }
        IProcessor.ProcessorAsyncSettings ProcessorAsyncSettings { get; }
        object AdaptAllButtonPanel { get; }
        bool Terminated { get; set; }
        bool? SmileDesignFreeformAcceptAskUserToOverwrite { get; set; }
        int IncrementDisablePreformVisualizationLockCount();
        int DecrementDisablePreformVisualizationLockCount();
        void UpdatePreformVisualuzationIfPossible(bool enforceNow);
        void m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo);
        void RaiseExecutedOnceChanged();
        Task<bool?> AutoSaveSceneToProjectDirForProcessorAsync(bool overwriteUsingProcessorTypeTags = false, bool useAwait = true, string AutoSaveScenePostfixOrNullForNone = null);
    }
}
