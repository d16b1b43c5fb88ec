/*
 * Base for converters whose property holds one nested object. When the value is a T, a new
 * NotesAttributeParserService parses its own AddToNotes properties, using the teeth the subclass
 * chooses. Any other value, including null, yields no notes.
 */
using DentalConfig;
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Base class for converters that handle a single sub-element of a reconstruction.
    /// </summary>
    public abstract class SubElementToNotesConverter<T> : IPropertyToNotesConverter
    {
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            List<AddToNotesResult> results = new List<AddToNotesResult>();

            if (value is not T detail) { return results; }

            NotesAttributeParserService notesParser = new NotesAttributeParserService(ConfigBase.Translation);
            List<AddToNotesResult> detailResults = notesParser.GetNotes(detail, serviceName, GetAffectedTeethList(detail, affectedTeeth));
            results.AddRange(detailResults);

            return results;
        }

        protected abstract List<int> GetAffectedTeethList(T detail, List<int> parentAffectedTeeth);
    }
}
