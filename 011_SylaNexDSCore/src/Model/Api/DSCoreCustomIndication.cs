/*
 * Models a custom, free-form order as a treatment info under the CUSTOM service. Procedure type,
 * instructions and category are each written to the treatment-info group of notes even when
 * absent, using fallback keys. The affected teeth are taken directly from the FDI list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Model.Api;

namespace SylaNex.DSCore.Model.Api
{
        [DataContract]
    public class DSCoreCustomIndication : IDSCoreTreatmentInfo
    {
        /// <summary>
        /// With HideIfValueIsNull set to false, a null value still yields a note built from the
        /// fallback key.
        /// </summary>
        [DataMember(Name = "procedureType")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, HideIfValueIsNull = false, FallbackTranslationKeyForValueIfNull = "ScanImport06.CaseImport.NoProcedureTypeForCustomOrderProvided")]
        public string ProcedureType { get; set; }

        [DataMember(Name = "instructions")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, HideIfValueIsNull = false, FallbackTranslationKeyForValueIfNull = "ScanImport06.CaseImport.NoInstructionsForCustomOrderProvided")]
        public string Instructions { get; set; }

        [DataMember(Name = "toothPositionsFdi")]
        public List<int> ToothPositionsFdi { get; set; }

        [DataMember(Name ="category")]
        [AddToNotes(NoteAssignmentMode = NoteAssignmentMode.TreatmentInfoGroup, TranslateValue = true, HideIfValueIsNull = false, FallbackTranslationKeyForValueIfNull = "ScanImport06.CaseImport.NoCategoryForCustomOrderProvided")]
        public string Category { get; set; }

        public string GetServiceName()
        {
            return "CUSTOM";
        }

        public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
        {
            return Array.Empty<IDSCoreTreatmentInfo>();
        }

        public List<int> GetToothNumbers()
        {
            // A null list becomes a new empty list; otherwise the model's own list is returned, so
            // changes made by the caller change the model.
            return ToothPositionsFdi ?? new List<int>();
        }
    }
}
