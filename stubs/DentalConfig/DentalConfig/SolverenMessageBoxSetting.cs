// Stand-in for the CAD host's DentalConfig.SolverenMessageBoxSetting: options of a styled message box; held only.
namespace DentalConfig
{
    public class SolverenMessageBoxSetting
    {
        public bool IsOkButtonRaised { get; set; }
        public bool DisableOkButtonOnValidationError { get; set; }
    }
}
