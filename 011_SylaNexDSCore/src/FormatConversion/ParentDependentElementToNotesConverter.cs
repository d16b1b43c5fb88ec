/*
 * Sub-element note converter that accepts any non-null value and gives its notes the parent's
 * affected teeth unchanged.
 */
namespace SylaNex.DSCore.FormatConversion
{
    public sealed class ParentDependentElementToNotesConverter : SubElementToNotesConverter<object>
    {
        protected override List<int> GetAffectedTeethList(object detail, List<int> parentAffectedTeeth)
        {
            return parentAffectedTeeth;
        }
    }
}
