// Stand-in for the CAD host's DentalNesting.NestingMode: what a mouse drag in the nesting does.
namespace DentalNesting
{
    public enum NestingMode
    {
        Arrange,
        Support,
        DefineHolderClampOpenArea,
    }
}
