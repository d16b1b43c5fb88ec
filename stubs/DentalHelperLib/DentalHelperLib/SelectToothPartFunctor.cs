// Stand-in for the CAD host's DentalHelperLib.SelectToothPartFunctor: picks the part of a tooth a check looks at.
using DentalData;

namespace DentalHelperLib
{
    public delegate ToothPart SelectToothPartFunctor(Tooth t);
}
