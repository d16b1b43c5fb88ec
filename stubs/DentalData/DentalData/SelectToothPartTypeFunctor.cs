// Stand-in for the CAD host's DentalData.SelectToothPartTypeFunctor: gives the part type a processor looks at.
namespace DentalData
{
    public delegate ToothPartType SelectToothPartTypeFunctor();
}
