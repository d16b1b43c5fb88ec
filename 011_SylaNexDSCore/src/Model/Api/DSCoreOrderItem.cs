/*
 * Deserialized order line that carries a type string, a detail object, SKU, quantity and unit
 * price, and forwards treatment-info queries to whichever member of Detail its type selects.
 * GetTreatmentInfo maps the type to one Detail property. Tooth numbers, the jaw-based flag and the
 * affected jaw are read from that result, falling back to an empty list, false or Jaw.None when
 * nothing matches. Subgroups are always empty, and the service name is the raw type string.
 */
using System.Runtime.Serialization;
using SylaNex.DSCore.FormatConversion;

namespace SylaNex.DSCore.Model.Api;

[DataContract]
public class DSCoreOrderItem : IDSCoreTreatmentInfo
{
	[DataMember(Name = "type")]
	public string? Type { get; set; }

	[DataMember(Name = "detail")]
	public DSCoreOrderDetail? Detail { get; set; }

	[DataMember(Name = "sku")]
	public string? Sku { get; set; }

	[DataMember(Name = "quantity")]
	public int Quantity { get; set; }

	[DataMember(Name = "unitPrice")]
	public float UnitPrice { get; set; }

	/// <summary>
	/// Compares Type case-insensitively against a fixed list of names, in order, and returns the
	/// matching Detail property; for example "final_restoration" yields Detail.FinalRestoration.
	/// Even on a match the result is null when Detail or that property is null.
	/// </summary>
	public IDSCoreTreatmentInfo? GetTreatmentInfo()
	{
		if (string.IsNullOrEmpty(Type))
			return null;

		if ("RESTORATION".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.CustomAbutment;
		if ("CUSTOM_IMPRESSION_TRAY".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.CustomImpressionTray;
		if ("STOCK_ITEM".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.StockOrderItem;
		if ("IMPLANT_PLANNING".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.ImplantPlanning;
		if ("NIGHT_GUARD".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.NightGuard;
		if ("WORKING_MODEL".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.WorkingModel;
		if ("TEMPORARY_RESTORATION".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.TemporaryRestoration;
		if ("FINAL_RESTORATION".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.FinalRestoration;
		if ("RESTORATION_SET".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.RestorationSet;
		if ("DENTURE_SET".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.DentureSet;
		if ("COPY_REFERENCE_DENTURE".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.CopyReferenceDenture;
		if ("THERMOFORMING".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.Thermoforming;
		if ("PARTIAL_FRAMEWORK".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.PartialFramework;
		if ("PARTIAL_DENTURE_SET".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.PartialDentureSet;
		if ("CUSTOM".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.CustomIndication;
		if ("IMPLANT_BRIDGE".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.ImplantBridge;
		if ("ALIGNER_TREATMENT".Equals(Type, StringComparison.OrdinalIgnoreCase))
			return Detail?.AlignerTreatment;
		// Unrecognised type names fall through to null, so the forwarding methods below return
		// their defaults.
		return null;
	}

	/// <summary>
	/// Each forwarding method repeats the type lookup on every call rather than caching the
	/// selected detail.
	/// </summary>
	public List<int> GetToothNumbers() => GetTreatmentInfo()?.GetToothNumbers() ?? [];

	public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups() => [];

	/// <summary>
	/// Returns the type exactly as received, without case normalisation, so "restoration" and
	/// "RESTORATION" give different service names even though both select the same detail.
	/// </summary>
	public string GetServiceName() => Type ?? string.Empty;

	public bool IsJawBasedRestoration() => GetTreatmentInfo()?.IsJawBasedRestoration() ?? false;

	public Jaw GetAffectedJaw() => GetTreatmentInfo()?.GetAffectedJaw() ?? Jaw.None;
}
