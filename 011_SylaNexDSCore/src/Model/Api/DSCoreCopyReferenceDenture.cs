using SylaNex.DSCore.FormatConversion;
using SylaNex.DSCore.Utils;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// A copy reference denture represents a restoration that consists of one jaw which should be filled in the jaw where this objects is located.
/// Teeth which already exist should be kept; missing teeth should be virtually restored with the missing teeth
/// by either generating them from scratch or by borrowing it from the jaw to which it belongs (if this information
/// is provided).
/// </summary>
[DataContract]
public class DSCoreCopyReferenceDenture : IDSCoreTreatmentInfo
{
    /// <summary>
    /// These note entries set no per-tooth assignment mode, unlike those on crowns and abutments.
    /// </summary>
    [DataMember(Name = "kind")]
    [AddToNotes(TranslateValue = true)]
    public string? Kind { get; set; }

    [DataMember(Name = "productionOptions")]
    [AddToNotes(
        TranslationKey = $"{nameof(ScanImport06)}.Notes.General.ProductionOptions",
        TranslateValue = true)]
    public string? ProductionOptions { get; set; }

    [DataMember(Name = "jaw")]
    public string? JawString { get; set; }

    /// <summary>
    /// Parsing ignores case. Null or unrecognized text gives Jaw.Unknown instead of throwing.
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

    [DataMember(Name = "baseShade")]
    [AddToNotes(TranslateValue = true)]
    public string? BaseShade { get; set; }

    /// <summary>
    /// Not written to the notes, unlike BaseShade.
    /// </summary>
    [DataMember(Name = "shade")]
    public string? Shade { get; set; }

    [DataMember(Name = "occlusion")]
    [AddToNotes(TranslateValue = true)]
    public string? Occlusion { get; set; }

    [DataMember(Name = "esthetics")]
    [AddToNotes(TranslateValue = true)]
    public string? Esthetics { get; set; }

    public string GetServiceName() => "COPY_REFERENCE_DENTURE";

    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

    /// <summary>
    /// Third molars are always excluded; this treatment has no range field to change that.
    /// </summary>
    public List<int> GetToothNumbers() => ToothHelper.GetToothNumbersForJaw(Jaw, ToothRange.EXCLUDE_THIRD_MOLARS);

    /// <summary>
    /// Counts as a whole-jaw restoration, so the tooth list comes from the jaw alone.
    /// </summary>
    public bool IsJawBasedRestoration() => true;

    public Jaw GetAffectedJaw() => Jaw;
}
