// Stand-in for the CAD host's DentalNesting.MaterialBlockColorType: one color a material block is made in.
namespace DentalNesting
{
    public class MaterialBlockColorType
    {
        public string ColorName { get; set; }
    }
}
