// Stand-in for the CAD host's DentalRequest.BasicFocus: the jaw the chain mode works on.
namespace DentalRequest
{
    public enum BasicFocus
    {
        UpperJaw,
        LowerFocus
    }
}
