/*
 * Stores two wizard-related flags as booleans under the fixed registry key set in the constructor,
 * through the base class's boolean get and set helpers. A read returns false when no value is
 * stored.
 */
using DentalConfig;

namespace DSCoreConnector.Common;

public class DSCoreRegistryEditor : RegistryEditorBase , IPersistentDSCoreSettings
{
    private const string EnforceNotShowWizardKey = "EnforceNotShowWizard";
    private const string PairingViaWizardFinishedOnceKey = "PairingViaWizardFinishedOnce";

    public DSCoreRegistryEditor()
    {
        MainKey = @"Software\DentalCAD\SylaNex\DSCoreConnector";
    }

    public void SetPairedWithWizardAtLeastOnce(bool value)
    {
        this.SetBoolean(PairingViaWizardFinishedOnceKey, value);
    }

    public bool PairingWithWizardFinishedAtLeastOnce()
    {
        return this.GetBoolean(PairingViaWizardFinishedOnceKey) ?? false;
    }

    public void SetDontStartInWizardMode(bool value)
    {
        this.SetBoolean(EnforceNotShowWizardKey, value);
    }

    public bool IsWizardModeBlocked()
    {
        // Reads the same key that SetDontStartInWizardMode writes.
        return this.GetBoolean(EnforceNotShowWizardKey) ?? false;
    }
}
