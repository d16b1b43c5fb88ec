// Stand-in for the host's kind of a dependent parameter (SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent.DependentParameterKind); callers use both spellings of Textual.
namespace SylaNex.DentalObjects.Model.Treatment.Parameters.Dependent
{
    public enum DependentParameterKind
    {
        Textual,
        Numeric,
        String,
        TEXTUAL = Textual
    }
}
