/*
 * Models a custom impression tray order as a treatment info for one jaw, and turns its per-implant
 * details into grouped notes. The jaw arrives as a string and is parsed on each read, and the
 * tooth numbers are the full range of that jaw. AddToNotes attributes drive note generation: the
 * ImplantDetails attribute sends the list to ImplantDetailsToNotesConverter. That converter runs
 * the attribute parser over each implant's own annotated properties and puts a per-implant heading
 * in front.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SylaNex.DSCore.Model.Api;
using SylaNex.DSCore.Utils;
using EnumerableExtensions;
using DentalConfig;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreCustomImpressionTray : IDSCoreTreatmentInfo
    {
        [DataMember(Name = "productionOptions")]
        [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true)]
        public string ProductionOptions { get; set; }

        [DataMember(Name = "jaw")]
        public string JawString { get; set; }

        /// <summary>
        /// Parsed case-insensitively on every read, so "upper" and "UPPER" give the same value; a
        /// null, empty or unrecognized string yields Jaw.Unknown instead of throwing.
        /// </summary>
        public Jaw Jaw
        {
            get
            {
                if (Enum.TryParse(JawString, true, out Jaw result))
                {
                    return result;
                }

                return Jaw.Unknown;
            }
        }

        /// <summary>
        /// With HideIfValueIsNull set to false, a missing application still produces a note, worded
        /// by the fallback translation key.
        /// </summary>
        [DataMember(Name = "application")]
        [AddToNotes(TranslateValue = true, HideIfValueIsNull = false, FallbackTranslationKeyForValueIfNull = "ScanImport06.Notes.CUSTOM_IMPRESSION_TRAY.Application.Value.NONE")]
        public string Application { get; set; }

        [DataMember(Name = "implantDetails")]
        [AddToNotes(Converter = typeof(ImplantDetailsToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.ProjectGroup)]
        public List<DSCoreCustomImpressionTrayImplant> ImplantDetails { get; set; }

        [DataMember(Name = "denturesDetails")]
        public List<DSCoreDenturesDetail> DenturesDetails { get; set; }

        public string GetServiceName()
        {
            return "CUSTOM_IMPRESSION_TRAY";
        }

        public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
        {
            return Array.Empty<IDSCoreTreatmentInfo>();
        }

        public List<int> GetToothNumbers()
        {
            // Always the full range for the parsed jaw; when the jaw is Jaw.Unknown, the result
            // depends on ToothHelper.
            return ToothHelper.GetToothNumbersForJaw(Jaw, JawRange.Full);
        }

        public bool IsJawBasedRestoration()
        {
            return true;
        }

        public Jaw GetAffectedJaw()
        {
            return Jaw;
        }
    }

    public sealed class ImplantDetailsToNotesConverter : IPropertyToNotesConverter
    {
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            var noteResults = new List<AddToNotesResult>();
            // Anything other than the expected list, including null, yields no notes rather than
            // an error.
            if (value is not List<DSCoreCustomImpressionTrayImplant> implants)
            {
                return noteResults;
            }

            var parser = new NotesAttributeParserService(ConfigBase.Translation);
            foreach (var implant in implants)
            {
                // Implants without FDI positions are dropped, since both the heading and the
                // note's affected teeth come from that list.
                if (implant.ImplantPositionsFdi.IsNullOrEmpty())
                {
                    continue;
                }

                var singleImplantNotes = parser.GetNotes(implant, serviceName, implant.ImplantPositionsFdi);
                // The heading comes first; for positions 36 and 37 it is formatted with "36, 37".
                List<string> notes = [ConfigBase.Translation.StringFormat("ScanImport06.CaseImport.PlaceCustomImpressionTrayImplantOnTooth", string.Join(", ", implant.ImplantPositionsFdi))];
                // Parser results with a null message are dropped so they don't add empty lines.
                notes.AddRange(singleImplantNotes.Where(implant => implant.Message != null).Select(implant => implant.Message));
                // One result per implant: the heading and detail lines joined by newlines, tied to
                // that implant's teeth and to the incoming attribute.
                var singleNotes = new AddToNotesResult
                {
                    Message = string.Join(Environment.NewLine, notes),
                    AffectedTeeth = implant.ImplantPositionsFdi,
                    Attribute = attribute
                };
                noteResults.Add(singleNotes);
            }

            return noteResults;
        }
    }

    [DataContract]
    public class DSCoreCustomImpressionTrayImplant
    {
        [DataMember(Name = "implantPositions")]
        public List<int> ImplantPositions { get; set; }

        [DataMember(Name = "impressionType")]
        [AddToNotes(TranslateValue = true)]
        public string ImpressionType { get; set; }

        [DataMember(Name = "coverage")]
        [AddToNotes(TranslateValue = true)]
        public string Coverage { get; set; }

        [DataMember(Name = "excessImpressionHoles")]
        [AddToNotes(TranslateValue = true)]
        public bool ExcessImpressionHoles { get; set; }

        [DataMember(Name = "implantPositionsFdi")]
        public List<int> ImplantPositionsFdi { get; set; }
    }
}
