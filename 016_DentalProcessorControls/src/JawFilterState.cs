/*
 * Int-backed jaw filter: both jaws, upper only, or lower only (values 0 to 2).
 */
namespace DentalProcessorControls
{
    public enum JawFilterState : int
    {
        ShowBothJaws,
        ShowUpperJaw,
        ShowLowerJaw
    }
}
