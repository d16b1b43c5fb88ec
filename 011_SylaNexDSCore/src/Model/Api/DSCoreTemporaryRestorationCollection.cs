using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api;

/// <summary>
/// Data model for a temporary restoration set.
/// </summary>
[DataContract]
[Obsolete("FinalRestoration and TemporaryRestoration will be merged into RestorationSet and are only kept for backwards compatibility.")]
public class DSCoreTemporaryRestorationCollection : DSCoreRestorationCollection
{
	/// <summary>
	/// Same layout as the base class. Only the service name differs, so notes and mappings are
	/// keyed as TEMPORARY_RESTORATION.
	/// </summary>
	public override string GetServiceName() => "TEMPORARY_RESTORATION";
}

/// <summary>
/// Data model for a final restoration set.
/// </summary>
[DataContract]
[Obsolete("FinalRestoration and TemporaryRestoration will be merged into RestorationSet and are only kept for backwards compatibility.")]
public class DSCoreFinalRestorationCollection : DSCoreRestorationCollection
{
	/// <summary>
	/// Same layout as the base class, keyed as FINAL_RESTORATION.
	/// </summary>
	public override string GetServiceName() => "FINAL_RESTORATION";
}
