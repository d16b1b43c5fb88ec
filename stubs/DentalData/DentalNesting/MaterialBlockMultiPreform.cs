// Stand-in for the CAD host's DentalNesting.MaterialBlockMultiPreform: one preform slot of a material block type.
namespace DentalNesting
{
    public class MaterialBlockMultiPreform
    {
        public string BlankHolderIdentifier { get; set; }

        public string BlankHolderIdentifierForDisplay { get; set; }
    }
}
