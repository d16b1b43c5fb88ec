/*
 * Defines the shared model for one jaw's denture and two concrete subclasses that fix the jaw as
 * upper or lower. Most properties are free strings tagged for the notes builder in the
 * treatment-info group, several with translated values. The Other fields carry custom text for
 * their enum-like siblings. Tooth numbers are derived from the subclass's jaw and the parsed tooth
 * range, and the type reports itself as a jaw-based DENTURE_SET restoration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model.Api;
using SylaNex.DSCore.Utils;
using EnumerableExtensions;

namespace SylaNex.DSCore.Model.Api
{
    [DataContract]
    public abstract class DSCoreDenture : IDSCoreTreatmentInfo
    {
        [DataMember(Name = "type")]
        [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string Type { get; set; }

        /// <summary>
        /// Supplied only by subclasses; this class has no serialized jaw member, so the concrete
        /// type chosen at deserialization decides the jaw.
        /// </summary>
        public abstract Jaw Jaw { get; }

        [DataMember(Name = "productionOptions")]
        [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string ProductionOptions { get; set; }

        [DataMember(Name = "productionUnit")]
        [AddToNotes(TranslateValue = true, TranslationKey = "ScanImport06.Notes.FINAL_RESTORATION.ProductionUnit", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string ProductionUnit { get; set; }

        [DataMember(Name = "aestheticsCategory")]
        [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string AestheticsCategory { get; set; }

        [DataMember(Name = "gingivaShade")]
        [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string GingivaShade { get; set; }

        [DataMember(Name = "gingivaShadeOther")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string CustomGingivaShade { get; set; }

        /// <summary>
        /// Besides the key for its translated value, this property sets a separate key for its
        /// description in the note.
        /// </summary>
        [DataMember(Name = "material")]
        [AddToNotes(TranslateValue = true, TranslationKey= "ScanImport06.Notes.MaterialNames", NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslationKeyForDescription = "ScanImport06.Notes.DENTURE_SET.Material")]
        public string MaterialName { get; set; }

        [DataMember(Name = "materialOther")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string MaterialOther { get; set; }

        [DataMember(Name = "measurements")]
        [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string Measurements { get; set; }

        [DataMember(Name = "occlusion")]
        [AddToNotes(TranslateValue = true, NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string Occlusion { get; set; }

        [DataMember(Name = "occlusionOther")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string CustomOcclusionDescription { get; set; }

        /// <summary>
        /// Routed through ToothShadesToNotesConverter instead of the default attribute formatting.
        /// </summary>
        [DataMember(Name = "shade")]
        [AddToNotes(Converter = typeof(ToothShadesToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string Shade { get; set; }

        [DataMember(Name = "shadeOther")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup)]
        public string CustomToothShade { get; set; }

        [DataMember(Name = "toothRange")]
        public string ToothRangeString { get; set; }

        /// <summary>
        /// Parsed case-insensitively on each read; null, empty or unknown text gives
        /// ToothRange.Unknown, which is then passed on to ToothHelper.
        /// </summary>
        public ToothRange ToothRange
        {
            get
            {
                if (Enum.TryParse(ToothRangeString, true, out ToothRange result))
                {
                    return result;
                }

                return ToothRange.Unknown;
            }
        }

        public string GetServiceName()
        {
            return "DENTURE_SET";
        }

        public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
        {
            return Array.Empty<IDSCoreTreatmentInfo>();
        }

        public List<int> GetToothNumbers()
        {
            // Combines the subclass's fixed jaw with the parsed range, so the same range text
            // yields different teeth for upper and lower dentures.
            return ToothHelper.GetToothNumbersForJaw(Jaw, ToothRange);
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

    /// <summary>
    /// Concrete upper-jaw variant; DSCoreDentureSet deserializes its upperJawDenture member into
    /// this type.
    /// </summary>
    public class DSCoreUpperJawDenture : DSCoreDenture
    {
        public override Jaw Jaw => Jaw.Upper;
    }

    /// <summary>
    /// Lower-jaw counterpart, used for the set's lowerJawDenture member.
    /// </summary>
    public class DSCoreLowerJawDenture : DSCoreDenture
    {
        public override Jaw Jaw => Jaw.Lower;
    }
}
