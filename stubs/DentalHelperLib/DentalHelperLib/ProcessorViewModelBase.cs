// Stand-in for the CAD host's DentalHelperLib.ProcessorViewModelBase<T>, the base of a processor's view model (the MVVM counterpart of IProcessorControl).
using DentalData;
using DentalProcessors.Models.Interface;

namespace DentalHelperLib;

public class ProcessorViewModelBase<T> : ViewModel, IDisposable where T : class, IIProcessor
{
    protected T m_processor;

    public ProcessorViewModelBase(T processor)
    {
        m_processor = processor;
    }

    public IIProcessor Processor
    {
        get => m_processor;
        set => m_processor = (T)value;
    }

    public virtual bool AcceptEnabled { get; set; } = true;

    public bool IsInsideWizard { get; set; }

    public AsyncAwaitHelper AsyncAwaitHelper { get; set; } = new AsyncAwaitHelper(null);

    public virtual bool ImplementsAnyAsync => false;

    public virtual Scene GetScene() => Processor?.GetScene();

    public virtual Jaw GetJaw() => Processor?.GetJaw();

    public virtual void PrepareControlAction()
    {
    }

    public virtual Task PrepareControlActionAsync()
    {
        PrepareControlAction();
        return Task.CompletedTask;
    }

    public virtual void ReattachExistingProcessor(IProcessor processor)
    {
        Processor = processor;
    }

    public virtual Task ReattachExistingProcessorAsync(IProcessor processor)
    {
        ReattachExistingProcessor(processor);
        return Task.CompletedTask;
    }

    public virtual bool Accept()
    {
        return true;
    }

    public virtual Task<bool> AcceptAsync()
    {
        return Task.FromResult(Accept());
    }

    public virtual bool Reject()
    {
        return true;
    }

    public virtual Task<bool> RejectAsync()
    {
        return Task.FromResult(Reject());
    }

    // Whether accepting writes files; null when the user cancels the question.
    public virtual bool? DoesControlWriteDataToHardDiscOnAccept(bool askUserQuestion)
    {
        return false;
    }

    // The host asks the user before saving the parts; no one is asked here, so saving is not confirmed.
    protected bool? ShowAskSaveModifiedPartsToOutputFilesQuestion(List<ToothPart> parts)
    {
        return null;
    }

    // The host asks whether to reject; no dialog can be shown here, so the reject goes ahead (as for the controls).
    protected bool ShowAskForRejectQuestionNow()
    {
        return true;
    }

    // Called when the host saves the scene while this step is open; false refuses, with a reason.
    protected virtual bool OnSaveSceneInvocation(ref string optionalCancelReason)
    {
        return true;
    }

    // Saving scenes to the project folder is the host's; nothing is saved here.
    public Task<bool> AutoSaveSceneToProjectDirForProcessorAsync()
    {
        return Task.FromResult(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
