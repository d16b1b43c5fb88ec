namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

/// <summary>
/// Calculation result with details about tooth reduction for veneers and crowns
/// </summary>
internal struct ToothReductionInformation
{
    /// <summary>
    /// A struct with public fields: copies are independent, and a default instance holds all zeros
    /// and false.
    /// </summary>
    public double TotalInitialToothVolume;
    public double TotalTmlOrthoVeneers;
    public double TotalTmlRestoVeneers;
    public double TotalTmlOrthoCrowns;
    public double TotalTmlRestoCrowns;
    public bool HasVeneers;
    public bool HasCrowns;
}
