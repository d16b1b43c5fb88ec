// Stand-in for the CAD host's DentalNesting.CNCStrategyParameter: one value of a CAM strategy parameter.
namespace DentalNesting
{
    public class CNCStrategyParameter
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }
}
