// Stand-in for the CAD host's DentalData.CopyInWizardModeInMultiToothSegmentation: whether the segmentation step offers to copy a tooth's restoration.
namespace DentalData;

public enum CopyInWizardModeInMultiToothSegmentation
{
    AskNewCheckOff,
    AskNewCheckOffForSplints,
    AskNewCheckOn,
    AskNewCheckOnForSplints
}
