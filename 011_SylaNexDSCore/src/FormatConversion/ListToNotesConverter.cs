/*
 * Base for note converters whose property value is a list. Each non-null element is run through
 * NotesAttributeParserService, which reads that element's own AddToNotes properties, and the
 * subclass decides which teeth that element's notes apply to. The results of all elements are
 * concatenated in list order.
 */
using DentalConfig;
using SylaNex.DentalObjects.Utils;
using EnumerableExtensions;

namespace SylaNex.DSCore.FormatConversion
{
    /// <summary>
    /// Base class for converters that handle lists of treatment information.
    /// </summary>
    public abstract class ListToNotesConverter<TListElement> : IPropertyToNotesConverter
    {
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            List<AddToNotesResult> results = new List<AddToNotesResult>();

            // A value of another type, a null value or an empty list yields no notes rather than
            // an error.
            if (value is not List<TListElement> list || list.IsNullOrEmpty()) { return results; }

            NotesAttributeParserService notesParser = new NotesAttributeParserService(ConfigBase.Translation);
            foreach (TListElement detail in list)
            {
                if (detail is null) { continue; }

                List<int> affectedTeethList = GetAffectedTeethList(detail, affectedTeeth);

                var detailResults = notesParser.GetNotes(detail, serviceName, affectedTeethList);
                results.AddRange(detailResults);
            }

            return results;
        }

        protected abstract List<int> GetAffectedTeethList(TListElement detail, List<int> parentAffectedTeeth);
    }
}
