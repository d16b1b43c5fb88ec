/*
 * Read and write access to the persisted wizard-mode and pairing flags.
 */
namespace DSCoreConnector.Common;

public interface IPersistentDSCoreSettings
{
    bool IsWizardModeBlocked();
    void SetDontStartInWizardMode(bool value);
    bool PairingWithWizardFinishedAtLeastOnce();
    void SetPairedWithWizardAtLeastOnce(bool value);
}
