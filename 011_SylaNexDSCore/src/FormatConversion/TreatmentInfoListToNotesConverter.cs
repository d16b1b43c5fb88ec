/*
 * List converter in which each element supplies its own tooth numbers through
 * IDSCoreTreatmentInfo, ignoring the parent's teeth.
 */
using SylaNex.DSCore.Model.Api;
using System;

namespace SylaNex.DSCore.FormatConversion
{
    public sealed class TreatmentInfoListToNotesConverter<T> : ListToNotesConverter<T>
    {
        protected override List<int> GetAffectedTeethList(T detail, List<int> parentAffectedTeeth)
        {
            if (detail is IDSCoreTreatmentInfo treatmentInfo) { return treatmentInfo.GetToothNumbers(); }

            // When NotesAttributeParserService calls this converter, the throw lands in its catch
            // block, which logs it and drops the whole property's notes.
            throw new InvalidOperationException("List element is not of type 'IDSCoreTreatmentInfo'.");
        }
    }
}
