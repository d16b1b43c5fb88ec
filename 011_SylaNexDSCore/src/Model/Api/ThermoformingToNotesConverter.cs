/*
 * Converts a thermoforming application into at most one note entry. Bleaching with a non-empty
 * tooth list takes precedence and lists those FDI teeth separated by commas. Otherwise a set
 * splint flag produces a splint note. Any other value, including null, yields an empty list.
 */
using DentalConfig;
using SylaNex.DSCore.FormatConversion;
using EnumerableExtensions;

namespace SylaNex.DSCore.Model.Api;

public class ThermoformingToNotesConverter : IPropertyToNotesConverter
{
    public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute attribute, List<int> affectedTeeth)
    {
        var result = new List<AddToNotesResult>();
        if (value is not null && value is DSCoreThermoformingApplication app)
        {
            if (app.Bleaching is not null && !app.Bleaching.TeethFdi.IsNullOrEmpty())
            {
                var bleachingTeeth = string.Join(", ", app.Bleaching.TeethFdi.Select(no => no.ToString()));
                string bleachingDescription = ConfigBase.Translation.StringFormat(
                    "ScanImport06.Notes.THERMOFORMING.Application.Value.Bleaching", bleachingTeeth);
                // The bleaching note targets the bleaching teeth rather than the affectedTeeth
                // passed in; for example, teeth 11 and 21 give the value text "11, 21".
                var notesResult = new AddToNotesResult
                {
                    Message = ConfigBase.Translation.StringFormat("ScanImport06.Notes.THERMOFORMING.Application", bleachingDescription),
                    AffectedTeeth = app.Bleaching.TeethFdi,
                    Attribute = attribute,
                };
                result.Add(notesResult);
            }
            else if (app.Splint)
            {
                // A splint note keeps the caller's affectedTeeth, because the splint has no tooth
                // list of its own.
                var notesResult = new AddToNotesResult
                {
                    Message = ConfigBase.Translation.StringFormat("ScanImport06.Notes.THERMOFORMING.Application",
                        ConfigBase.Translation["ScanImport06.Notes.THERMOFORMING.Application.Value.Splint"]),
                    Attribute = attribute,
                    AffectedTeeth = affectedTeeth,
                };
                result.Add(notesResult);
            }
        }

        return result;
    }
}
