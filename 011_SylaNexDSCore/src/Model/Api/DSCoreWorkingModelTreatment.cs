using System.Collections.Generic;
using System.Runtime.Serialization;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api
{
    /// <summary>
    /// Treatment and position information for a group of single teeth.
    /// </summary>
    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{ToothPositionsFdi} - {Implant != null ? \"Implant analog\" : \"Removable die\"}")]
    public class DSCoreWorkingModelTreatment
    {
        /// <summary>
        /// Representation of an implant analog treatment.
        /// </summary>
        [DataMember(Name = "implant")]
        [AddToNotes(Converter = typeof(WorkingModelTreatmentImplantToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
        public DSCoreTreatmentImplant? Implant { get; set; }

        /// <summary>
        /// Representation of a removable die treatment. These dies are located on single teeth and represent single tooth restorations being removable.
        /// Basically a mark for guided printing. Only needed for systems that support guided printing for removable dies.
        /// </summary>
        [DataMember(Name = "die")]
        [AddToNotes(Converter = typeof(WorkingModelTreatmentDieToNotesConverter), NoteAssignmentMode = NoteAssignmentMode.EachToothIndividually)]
        public DSCoreDie? Die { get; set; }

        /// <summary>
        /// Bit mask representing the position of the indicated tooth. Note: database objects only inherit this flag for welnodor_ThisMyAnatomyPage,
        /// which is definitely the wrong place for it. They should use an object ref if they need it at all anyway.
        /// </summary>
        [DataMember(Name = "toothPositions")]
        public int ToothPositions { get; set; }
            
        /// <summary>
        /// FDI tooth numbers bit mask. Lowest important bit is first 
        /// </summary>
        [DataMember(Name = "toothPositionsFdi")]
        public int ToothPositionsFdi { get; set; }
    }

    /// <summary>
    /// Emits two notes for a die: a "should be removable" remark, then its fit.
    /// </summary>
    public class WorkingModelTreatmentDieToNotesConverter : IPropertyToNotesConverter
    {
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            var result = new List<AddToNotesResult>();
            // Null or any other type yields no notes.
            if (value is not DSCoreDie die)
            {
                return result;
            }

            result.Add(new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Attribute = attribute,
                Message = ConfigBase.Translation["ScanImport06.CaseImport.ToothShouldBeRemovable"]
            });

            // A die without a fit is noted as MID. The fit text becomes the key suffix, so a fit
            // "X" looks up "ScanImport06.Notes.WORKING_MODEL.Fit.Value.X". Each fit the service
            // can send needs its own translation key.
            string fit = die.Fit ?? "MID";
            result.Add(new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Attribute = attribute,
                Message = ConfigBase.Translation.StringFormat(ConfigBase.Translation["ScanImport06.Notes.WORKING_MODEL.Fit"], ConfigBase.Translation["ScanImport06.Notes.WORKING_MODEL.Fit.Value." + fit])
            });

            return result;
        }
    }

    /// <summary>
    /// Uses the same two-note pattern for implants: an implant analog remark, then the lab analog.
    /// </summary>
    public class WorkingModelTreatmentImplantToNotesConverter : IPropertyToNotesConverter
    {
        public List<AddToNotesResult> Convert(string serviceName, string propertyName, object? value, AddToNotesAttribute attribute, List<int> affectedTeeth)
        {
            var result = new List<AddToNotesResult>();
            // Null or any other type yields no notes.
            if (value is not DSCoreTreatmentImplant implant)
            {
                return result;
            }

            result.Add(new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Attribute = attribute,
                Message = ConfigBase.Translation["ScanImport06.CaseImport.ToothShouldBeImplantAnalog"]
            });

            // A missing lab analog is noted as NONE. The value becomes the suffix of the
            // translation key, so each possible value needs its own key.
            string labAnalog = implant.LabAnalog ?? "NONE";
            result.Add(new AddToNotesResult
            {
                AffectedTeeth = affectedTeeth,
                Attribute = attribute,
                Message = ConfigBase.Translation.StringFormat(ConfigBase.Translation["ScanImport06.Notes.WORKING_MODEL.LabAnalog"], ConfigBase.Translation["ScanImport06.Notes.WORKING_MODEL.LabAnalog.Value." + labAnalog])
            });

            return result;
        }
    }
}
