/*
 * Data contract for a working-model order, plus a converter for its treatment list. The model
 * reports itself as the WORKING_MODEL service and as a jaw-based restoration with no subgroups. It
 * derives its teeth from the parsed jaw over the full range. Several properties carry AddToNotes
 * attributes so their values can be written into notes, and the treatment list goes through the
 * converter defined below.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreWorkingModel : IDSCoreTreatmentInfo
{
    [DataMember(Name = "productionOptions")]
    [AddToNotes(TranslationKey = "ScanImport06.Notes.General.ProductionOptions", TranslateValue = true)]
    public string? ProductionOptions { get; set; }

    /// <summary>
    /// The general jaw "validity mask" set in ARTICULATED or SINGLE.
    /// </summary>
    [DataMember(Name = "jaw")]
    public string? JawString { get; set; }

    public Jaw Jaw
    {
        get
        {
            // Parsing ignores case, so "upper" and "UPPER" give the same value; a null or
            // unrecognised string yields Jaw.Unknown instead of throwing.
            if (Enum.TryParse(JawString, true, out Jaw parsedEnumVal))
            {
                return parsedEnumVal;
            }
            return Jaw.Unknown;
        }
    }

    /// <summary>
    /// Connector type of the working model. Can range from NONE to MOD-2.
    /// </summary>
    [DataMember(Name = "connector")]
    [AddToNotes(TranslateValue = true, HideIfValueIsNull = false, FallbackTranslationKeyForValueIfNull = "ScanImport06.Notes.WORKING_MODEL.Connector.Value.NONE")]
    public string? Connector { get; set; }

    [DataMember(Name = "modelTitle")]
    [AddToNotes]
    public string? ModelTitle { get; set; }

    /// <summary>
    /// Treatments applied to this group of single teeth, e.g. implant, removable, etc.
    /// </summary>
    [DataMember(Name = "treatments")]
    [AddToNotes(Converter = typeof(WorkingModelTreatmentListToNotesConverter))]
    public List<DSCoreWorkingModelTreatment> Treatments { get; set; } = null!;

    public string GetServiceName()
    {
        return "WORKING_MODEL";
    }
        
    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
    {
        return [];
    }

    /// <summary>
    /// The teeth come from the parsed Jaw property, so an unparsable jaw string reaches ToothHelper
    /// as Jaw.Unknown.
    /// </summary>
    public List<int> GetToothNumbers()
    {
        return ToothHelper.GetToothNumbersForJaw(Jaw, JawRange.Full);
    }

    public bool IsJawBasedRestoration() => true;

    public Jaw GetAffectedJaw() => Jaw;
}

public sealed class WorkingModelTreatmentListToNotesConverter : ListToNotesConverter<DSCoreWorkingModelTreatment>
{
    /// <summary>
    /// Each treatment's notes target only its own ToothPositionsFdi value, and the parent's
    /// affected teeth are ignored.
    /// </summary>
    protected override List<int> GetAffectedTeethList(DSCoreWorkingModelTreatment detail, List<int> parentAffectedTeeth)
    {
        return new List<int> { detail.ToothPositionsFdi };
    }
}
