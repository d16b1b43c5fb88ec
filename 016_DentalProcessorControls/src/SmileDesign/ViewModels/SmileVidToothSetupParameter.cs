namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// The tooth setup a smile video is generated with: which treatment plan, gingiva and restoratives the uploaded
/// setup shows. The settings view sets them as Initial/Alignment, designed or reduced gingiva and restoratives yes/no;
/// the video generator reads the same values as restorative/orthodontic plans, shown or hidden gingiva and
/// wax-up-only restoratives.
/// </summary>
public class SmileVidToothSetupParameter
{
    public enum TreatmentPlanType
    {
        Initial,
        Alignment,
        RestorativeTreatmentPlan = Initial,
        OrthodonticTreatemntPlan = Alignment
    }

    public enum GingivaType
    {
        Original,
        Reduced,
        Show = Original,
        Hide = Reduced
    }

    public enum RestorativesType
    {
        Yes,
        No,
        WaxupOnly = Yes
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
