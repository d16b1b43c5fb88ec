// Stand-in for the CAD host's DentalNesting.MaterialBlockGeometryType: the shape of a material block (a blank restriction's type minus one).
namespace DentalNesting
{
    public enum MaterialBlockGeometryType
    {
    }
}
