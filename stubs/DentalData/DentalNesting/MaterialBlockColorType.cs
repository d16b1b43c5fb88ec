// Stand-in for the CAD host's DentalNesting.MaterialBlockColorType: one color a material block is made in.
namespace DentalNesting
{
    public class MaterialBlockColorType
    {
        public string ColorName { get; set; }
    }
}
// Stand-in for the CAD host's DentalNesting.MaterialBlockColorType: one colour a blank type comes in.
namespace DentalNesting
{
    public class MaterialBlockColorType
    {
    }
}
