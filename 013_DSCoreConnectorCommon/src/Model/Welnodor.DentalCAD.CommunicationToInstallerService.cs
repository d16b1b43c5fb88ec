/*
 * Wizard exit codes: Default is 0, DontAskAgain 1, PairingSucceeded 2.
 */
namespace DSCoreConnector.Common.Model
{
    public enum WizardExitCode {
        
        Default,
        
        DontAskAgain,
        
        PairingSucceeded,
    }
}
