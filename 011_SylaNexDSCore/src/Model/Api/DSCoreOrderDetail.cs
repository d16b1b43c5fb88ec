/*
 * Order detail with one optional slot per treatment type, each a nullable data member keyed by its
 * serialized name. Deserialization fills whichever slots appear in the payload, and nothing here
 * limits an order to one slot. TemporaryRestoration and FinalRestoration are marked obsolete in
 * favour of RestorationSet, so code that reads them gets compiler warnings, but they still
 * deserialize.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreOrderDetail
  {
    [DataMember(Name = "customAbutment")]
    public DSCoreCustomAbutment? CustomAbutment { get; set; }

    /// <summary>
    /// A jaw-based item whose tooth numbers come from its FDI implant positions.
    /// </summary>
    [DataMember(Name = "implantPlanning")]
    public DSCoreImplantPlanning? ImplantPlanning { get; set; }

    [DataMember(Name = "alignerTreatment")]
    public DSCoreAlignerTreatment? AlignerTreatment { get; set; }

    [DataMember(Name = "stockOrderItem")]
    public DSCoreStockOrderItem? StockOrderItem { get; set; }

    [DataMember(Name = "customImpressionTray")]
    public DSCoreCustomImpressionTray? CustomImpressionTray { get; set; }

    /// <summary>
    /// A jaw-based item whose tooth numbers cover the full parsed jaw.
    /// </summary>
    [DataMember(Name = "nightGuard")]
    public DSCoreNightGuard? NightGuard { get; set; }

    [DataMember(Name = "workingModel")]
    public DSCoreWorkingModel? WorkingModel { get; set; }

    [Obsolete("FinalRestoration and TemporaryRestoration will be merged into RestorationSet and are only kept for backwards compatibility.")]
    [DataMember(Name = "temporaryRestoration")]
    public DSCoreTemporaryRestorationCollection? TemporaryRestoration { get; set; }

    [DataMember(Name = "thermoforming")]
    public DSCoreThermoforming? Thermoforming { get; set; }

    [Obsolete("FinalRestoration and TemporaryRestoration will be merged into RestorationSet and are only kept for backwards compatibility.")]
    [DataMember(Name = "finalRestoration")]
    public DSCoreFinalRestorationCollection? FinalRestoration { get; set; }

    [DataMember(Name = "copyReferenceDenture")]
    public DSCoreCopyReferenceDenture? CopyReferenceDenture { get; set; }
    [DataMember(Name = "dentureSet")]
    public DSCoreDentureSet? DentureSet { get; set; }

    [DataMember(Name = "partialFramework")]
    public DSCorePartialFramework? PartialFramework { get; set; }

    /// <summary>
    /// The property name differs from its data member name, so the serialized key stays "custom".
    /// </summary>
    [DataMember(Name = "custom")]
    public DSCoreCustomIndication? CustomIndication { get; set; }

    [DataMember(Name = "partialDentureSet")]
    public DSCorePartialDentureSet? PartialDentureSet { get; set; }

    [DataMember(Name = "restorationSet")]
    public DSCoreRestorationCollection? RestorationSet { get; set; }

    /// <summary>
    /// Its GetSubgroups splits the item into abutment indications followed by suprastructure
    /// indications.
    /// </summary>
    [DataMember(Name = "implantBridge")]
    public DSCoreImplantBridge? ImplantBridge { get; set; }
  }
}
