// Stand-in for the CAD host's DentalHelperLib.OrthoCreateOrderHelper: places an aligner order of the jaw's plan with the
// ortho backend. No backend takes orders here: no order is placed.
using DentalData;

namespace DentalHelperLib
{
    public static class OrthoCreateOrderHelper
    {
        public static Task<bool> CreateOrder(Jaw jaw, string reason) => Task.FromResult(false);
    }
}
