// Stand-in for the CAD host's DentalProcessors.AsyncWarpSurgicalGuide: warps the prosthetics out of the surgical guides' invasive area (the warping is the host's geometry kernel).
using DentalData;

namespace DentalProcessors
{
    public static class AsyncWarpSurgicalGuide
    {
        // The parts warped and saved; nothing is warped here.
        public static List<ToothPart> Warp(List<DentalData.SurgicalGuideData.SurgicalGuideData> surgicalGuidesData, bool save) => new List<ToothPart>();
    }
}
