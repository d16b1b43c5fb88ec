/*
 * Data-contract model for an implant bridge order item, holding a scanner value and two optional
 * lists of abutment and suprastructure indications. GetSubgroups merges both lists into one
 * collection of treatment infos and skips null entries. GetToothNumbers collects the tooth numbers
 * of those subgroups. The nested implant-bridge types return this class's ServiceName, so every
 * level reports the same service name.
 */
using SylaNex.DSCore.FormatConversion;
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreImplantBridge : IDSCoreTreatmentInfo
  {
    /// <summary>
    /// Internal constant that every nested implant-bridge type returns from GetServiceName.
    /// </summary>
    internal const string ServiceName = "IMPLANT_BRIDGE";

    [DataMember(Name = "scanner")]
    public string? Scanner { get; set; }

    [DataMember(Name = "abutmentIndications")]
    public List<DSCoreImplantBridgeAbutmentIndication>? AbutmentIndications { get; set; }

    [DataMember(Name = "suprastructureIndications")]
    public List<DSCoreImplantBridgeSuprastructureIndication>? SuprastructureIndications { get; set; }

    public string GetServiceName()
    {
      return ServiceName;
    }

    public List<int> GetToothNumbers()
    {
      var toothNumbers = new List<int>();
      foreach (var subItem in GetSubgroups())
      {
        toothNumbers.AddRange(subItem.GetToothNumbers());
      }
      // Distinct keeps first-occurrence order, so subgroups with [14,15] and [15,16] yield
      // [14,15,16].
      return [.. toothNumbers.Distinct()];
    }

    public IReadOnlyCollection<IDSCoreTreatmentInfo> GetSubgroups()
    {
      var subgroups = new List<IDSCoreTreatmentInfo>();

      // A null list is skipped, so an item with neither list has no subgroups and an empty tooth
      // list.
      if (AbutmentIndications != null)
      {
        // Abutment indications are added before suprastructure ones, and that order carries into
        // GetToothNumbers.
        subgroups.AddRange(AbutmentIndications.Where((indication) => indication is not null).Select((indication) => indication));
      }

      if (SuprastructureIndications != null)
      {
        subgroups.AddRange(SuprastructureIndications.Where((indication) => indication is not null).Select((indication) => indication));
      }
      return subgroups;
    }
  }
}
