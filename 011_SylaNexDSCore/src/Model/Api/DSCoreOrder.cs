/*
 * Data contract for a whole order: identifiers, patient, account, user, performing lab, pricing,
 * files, shipping, items, external errors and a parent-order link. Four timestamps are serialized
 * as private strings. They are exposed as DateTime properties that parse the string on each read
 * and write round-trip text on set. ClinicId is derived from the account URI and is not
 * serialized.
 */
using System.Runtime.Serialization;

namespace SylaNex.DSCore.Model.Api
{
  [DataContract]
  public class DSCoreOrder
  {
    [DataMember(Name = "name")]
    public string? Name { get; set; }

    /// <summary>
    /// The Obsolete attributes only raise compiler warnings where code uses these properties; they
    /// are still serialized and deserialized.
    /// </summary>
    [Obsolete("Deprecated: Use ExternalIds (field 26) for external system identification. For backward compatibility, ExternalSourceId (field 22) is also available but deprecated.")]
    [DataMember(Name = "externalId")]
    public DSCoreExternalOrderId? ExternalId { get; set; }

    [Obsolete("Deprecated: Use ExternalIds instead for supporting multiple external IDs per order. ")]
    [DataMember(Name = "externalSourceId")]
    public DSCoreExternalSourceId? ExternalSourceId { get; set; }

    /// <summary>
    /// Current list of external identifiers, which allows several per order.
    /// </summary>
    [DataMember(Name = "externalIds")]
    public List<DSCoreExternalOrderIdV2>? ExternalIds { get; set; }
    [DataMember(Name = "readableId")]
    public string? ReadableId { get; set; }

    [DataMember(Name = "type")]
    public string? Type { get; set; }

    [DataMember(Name = "instanceId")]
    public string? InstanceId { get; set; }

    [DataMember(Name = "patient")]
    public DSCorePatient? Patient { get; set; }

    [DataMember(Name = "account")]
    public DSCoreAccountReference? Account { get; set; }

    [DataMember(Name = "user")]
    public DSCoreUser? User { get; set; }

    // We use a string to export into XML because .NET does not implement its own DateTime XML serialization from the Schema
    [DataMember(Name = "dueTime")] private string? _dueTimeStr;
    /// <summary>
    /// An absent or empty string reads as DateTime.MinValue. Malformed text makes DateTime.Parse
    /// throw a FormatException. Text ending in Z is parsed into a local-time value. The setter's
    /// "o" format keeps the Kind and the fractional seconds.
    /// </summary>
    public DateTime DueTime { get => !string.IsNullOrEmpty(_dueTimeStr) ? DateTime.Parse(_dueTimeStr) : DateTime.MinValue; set => _dueTimeStr = value.ToString("o"); }
    /// <summary>
    /// Same string-backed pattern as DueTime. Only the private fields carry DataMember, so the
    /// DateTime properties themselves are never serialized.
    /// </summary>
    [DataMember(Name = "createTime")] private string? _createTimeStr;
    public DateTime CreateTime { get => !string.IsNullOrEmpty(_createTimeStr) ? DateTime.Parse(_createTimeStr) : DateTime.MinValue; set => _createTimeStr = value.ToString("o"); }
    [DataMember(Name = "updateTime")] private string? _updateTimeStr;
    public DateTime UpdateTime { get => !string.IsNullOrEmpty(_updateTimeStr) ? DateTime.Parse(_updateTimeStr) : DateTime.MinValue; set => _updateTimeStr = value.ToString("o"); }
    [DataMember(Name = "completeTime")] private string? _completeTimeStr;
    public DateTime CompleteTime { get => !string.IsNullOrEmpty(_completeTimeStr) ? DateTime.Parse(_completeTimeStr) : DateTime.MinValue; set => _completeTimeStr = value.ToString("o"); }

    [DataMember(Name = "state")]
    public string? State { get; set; }

    [DataMember(Name = "placementRemark")]
    public string? PlacementRemark { get; set; }

    [DataMember(Name = "performingLab")]
    public DSCoreAccountReference? PerformingLab { get; set; }

    [DataMember(Name = "currencyCode")]
    public string? CurrencyCode { get; set; }

    [DataMember(Name = "tax")]
    public double? Tax { get; set; }

    [DataMember(Name = "files")]
    public List<DSCoreFileEntry>? Files { get; set; }

    [DataMember(Name = "shipping")]
    public DSCoreShippingInfo? Shipping { get; set; }

    [DataMember(Name = "items")]
    public List<DSCoreOrderItem>? Items { get; set; }

    [DataMember(Name = "externalFiles")]
    public List<DSCoreExternalFileLink>? ExternalFiles { get; set; }

    [DataMember(Name = "serviceType")]
    public string? ServiceType { get; set; }
    /// <summary>
    /// Null or empty Account.Uri gives an empty string. Otherwise every "accounts/" is removed, so
    /// "accounts/abc" becomes "abc".
    /// </summary>
    public string ClinicId
    {
      get
      {
        if (string.IsNullOrEmpty(Account?.Uri))
        {
          return string.Empty;
        }
        // Account is non-null here because the IsNullOrEmpty check on Account?.Uri returned false.
        return Account.Uri.Replace("accounts/", "");
      }
    }

    [DataMember(Name = "externalErrors")]
    public List<DSCoreExternalError>? ExternalErrors { get; set; }

    [DataMember(Name = "parentOrder")]
    public DSCoreParentOrderLink? ParentOrder { get; set; }
  }
}
