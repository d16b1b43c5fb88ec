namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// The tooth setup a smile video is generated with: which treatment plan, gingiva and restoratives the uploaded
/// setup shows. The settings view offers Initial/Alignment, designed or reduced gingiva and restoratives yes/no; the
/// video generator reads restorative/orthodontic plans, shown or hidden gingiva and wax-up-only restoratives.
/// </summary>
public class SmileVidToothSetupParameter
{
    public enum TreatmentPlanType
    {
        Initial,
        Alignment,
        RestorativeTreatmentPlan,
        OrthodonticTreatemntPlan
    }

    public enum GingivaType
    {
        Original,
        Reduced,
        Show,
        Hide
    }

    public enum RestorativesType
    {
        Yes,
        No,
        WaxupOnly
    }

    public enum TeethWithoutRestorativesType
    {
        Show,
        Hide
    }

    public TreatmentPlanType TreatmentPlan { get; set; }

    public GingivaType Gingiva { get; set; }

    public RestorativesType Restoratives { get; set; }

    public TeethWithoutRestorativesType TeethWithoutRestoratives { get; set; }
}
