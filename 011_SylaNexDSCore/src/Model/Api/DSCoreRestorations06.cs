/*
 * Models a custom-abutment order as a list of per-tooth restorations under the RESTORATION
 * service, and turns that list into grouped notes. Tooth numbers are gathered from the FDI
 * position of each restoration. The Restorations attribute sends the list to
 * CustomAbutmentRestorationListToNotesConverter. For each restoration with an abutment, that
 * converter emits an abutment note group and then either a crown note group or a no-crown message,
 * all assigned to the project group and tied to that single tooth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using EnumerableExtensions;
using DentalConfig;
using SylaNex.DSCore.Model.Api;
using SylaNex.DSCore.Utils;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public class DSCoreCustomAbutment : IDSCoreTreatmentInfo
    {
        [DataMember(Name = "restorations")]
        [AddToNotes(Converter = typeof(CustomAbutmentRestorationListToNotesConverter))]
        public List<DSCoreCustomAbutmentRestoration> Restorations { get; set; }

        public string GetServiceName()
        {
            return "RESTORATION";
        }

        public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
        {
            return Array.Empty<IDSCoreTreatmentInfo>();
        }

        /// <summary>
        /// Null or empty lists and null entries give no teeth; positions are concatenated in list
        /// order without removing duplicates, so restorations at 11 and 21 give [11, 21].
        /// </summary>
        public List<int> GetToothNumbers()
        {
            var toothNumbers = new List<int>();

            if (Restorations.IsNullOrEmpty())
            {
                return toothNumbers;
            }

            foreach (var restoration in Restorations)
            {
                if (restoration == null)
                {
                    continue;
                }

                toothNumbers.AddRange(restoration.GetToothNumbers());
            }

            return toothNumbers;
        }
    }

    public sealed class CustomAbutmentRestorationListToNotesConverter : IPropertyToNotesConverter
    {
        /// <summary>
        /// Used by GetGroupedNotes to read the annotated notes of each abutment and crown.
        /// </summary>
        private readonly NotesAttributeParserService _parser = new NotesAttributeParserService(ConfigBase.Translation);
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            var notes = new List<AddToNotesResult>();
            if (value is not List<DSCoreCustomAbutmentRestoration> o)
            {
                return notes;
            }
            var translation = ConfigBase.Translation;
            var parser = new NotesAttributeParserService(translation);
            foreach (var restoration in o)
            {
                // Restorations without an abutment are skipped entirely, even if they carry a
                // crown.
                if (restoration?.Abutment == null)
                {
                    continue;
                }

                var teeth = new List<int> { restoration.ToothPositionFdi };
                // Each restoration that is kept yields exactly two results: the abutment group
                // first, then a crown group or a no-crown message.
                var customAbutmentNotes = GetGroupedNotes(restoration.Abutment, serviceName, translation.StringFormat("ScanImport06.CaseImport.CustomAbutmentNotesForTooth", restoration.ToothPositionFdi), teeth);
                notes.Add(customAbutmentNotes);

                if (restoration.Crown != null)
                {
                    var crownNotes = GetGroupedNotes(restoration.Crown, serviceName, translation.StringFormat("ScanImport06.CaseImport.CrownOnToothWithCustomAbutment", restoration.ToothPositionFdi), teeth);
                    notes.Add(crownNotes);
                }
                else
                {
                    // A single translated line stating that the tooth has no crown, placed in the
                    // project group like the grouped notes.
                    var noCrownNotes = new AddToNotesResult
                    {
                        AffectedTeeth = teeth,
                        Message = translation.StringFormat("ScanImport06.CaseImport.NoCrownOnToothWithCustomAbutment", restoration.ToothPositionFdi),
                        Attribute = new AddToNotesAttribute
                        {
                            NoteAssignmentMode = NoteAssignmentMode.ProjectGroup
                        }
                    };
                    notes.Add(noCrownNotes);
                }
            }

            return notes;
        }

        /// <summary>
        /// Runs the attribute parser on the element, puts the title at the front and joins all
        /// lines with newlines. Null messages are not filtered here, so they join as empty lines.
        /// The attribute is always a fresh project-group one.
        /// </summary>
        private AddToNotesResult GetGroupedNotes(object element, string serviceName, string groupTitle, List<int> affectedTeeth)
        {
            var noteStrings = _parser.GetNotes(element, serviceName, affectedTeeth).Select(note => note.Message).ToList();
            noteStrings.Insert(0, groupTitle);
            var notesString = string.Join(Environment.NewLine, noteStrings);
            return new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Message = notesString,
                Attribute = new AddToNotesAttribute
                {
                    NoteAssignmentMode = NoteAssignmentMode.ProjectGroup
                }
            };
        }
    }
}
