// Stand-in for the CAD host's DentalData.CopyInWizardMode: how a wizard copies a tooth's existing restoration.
namespace DentalData;

public enum CopyInWizardMode
{
    Copy,
    ModifyWithMask
}
