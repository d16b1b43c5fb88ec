/*
 * Maps an aligner treatment request and exposes it through IDSCoreTreatmentInfo. It reports itself
 * as a jaw-based treatment named ALIGNER_TREATMENT with no subgroups. The jaw and jaw range arrive
 * as strings and are parsed on every read, so an unparsable value gives Unknown instead of an
 * exception. The tooth numbers are then derived from both parsed values through ToothHelper.
 */
using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// An aligner treatment represents a restoration that consists of one jaw which is treated with clear aligner.
/// </summary>
[DataContract]
public class DSCoreAlignerTreatment : IDSCoreTreatmentInfo
{
    [DataMember(Name = "jaw")]
    public string? JawString { get; set; }

    /// <summary>
    /// JawString is parsed case-insensitively on each access, so "upper" and "UPPER" give the same
    /// result. Null, empty or any text that TryParse rejects yields Jaw.Unknown.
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

    [DataMember(Name = "jawRange")]
    public string? JawRangeString { get; set; }

    /// <summary>
    /// Follows the same parse-on-read rule as Jaw and falls back to JawRange.Unknown.
    /// </summary>
    public JawRange JawRange
    {
        get
        {
            if (Enum.TryParse(JawRangeString, true, out JawRange result))
            {
                return result;
            }

            return JawRange.Unknown;
        }
    }

    [DataMember(Name = "allowAttachments")]
    public bool AllowAttachments { get; set; }

    [DataMember(Name = "keepPlacedAttachments")]
    public bool KeepPlacedAttachments { get; set; }

    [DataMember(Name = "allowIpr")]
    public bool AllowIpr { get; set; }

    [DataMember(Name = "allowElastics")]
    public bool AllowElastics { get; set; }

    [DataMember(Name = "midline")]
    public string? Midline { get; set; }

    [DataMember(Name = "archform")]
    public string? Archform { get; set; }

    [DataMember(Name = "overjet")]
    public string? Overjet { get; set; }

    [DataMember(Name = "biteType")]
    public string? BiteType { get; set; }

    [DataMember(Name = "notes")]
    public string? Notes { get; set; }

    [DataMember(Name = "dentalExam")]
    public string? DentalExam { get; set; }

    public string GetServiceName() => "ALIGNER_TREATMENT";

    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

    /// <summary>
    /// Both parsed values go to ToothHelper, so an Unknown jaw or range is resolved there, not in
    /// this class.
    /// </summary>
    public List<int> GetToothNumbers() => ToothHelper.GetToothNumbersForJaw(Jaw, JawRange);

    public bool IsJawBasedRestoration() => true;

    public Jaw GetAffectedJaw() => Jaw;
}
