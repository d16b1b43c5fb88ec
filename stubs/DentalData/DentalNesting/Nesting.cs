// Stand-in for the CAD host's nesting engine (DentalNesting.Nesting): holds the shared material block type provider.
namespace DentalNesting
{
    public class Nesting
    {
        public static MaterialBlockTypeProvider MaterialBlockTypeProvider { get; set; }
    }
}
