// Stand-in for the CAD host's DentalHelperLib.WizardManager, which keeps the wizard's processor history.
namespace DentalHelperLib;

public class WizardManager
{
    public WizardManager()
    {
        LastCreatedInstance = this;
    }

    public static WizardManager LastCreatedInstance { get; private set; }

    // Processors added to the history without being shown as a step.
    public List<IProcessor> SecretlyAddedProcessors { get; } = new();

    public void SecretlyAddIntoWizardHistory(IProcessor processor) => SecretlyAddedProcessors.Add(processor);
}
