namespace DentalProcessorControls.ManualPlanning3D.ViewModels
{
    /// <summary>
    /// The data context of the smile design secondary view (its debug view shares it).
    /// </summary>
    public class SmileDesignSecondaryViewModel
    {
    }
}
