using System;

namespace SylaNex.AIFeatures;

/// <summary>
/// A description of the reason of why an online service request was send.
/// Used to identify that request for notification or message target matching for sessions events in our service.
/// </summary>
public class ServiceRequestReason
{
    public string Reason { get; init; }

    /// <summary>
    /// Every new instance gets a fresh GUID; the copy constructors keep the original GUID and
    /// timestamp, so clones still match the same request.
    /// </summary>
    public string GuidString { get; set; } = Guid.NewGuid().ToString();
    public DateTime TimeStampUtc = DateTime.UtcNow;

    public ServiceRequestReason(string reason)
    {
        this.Reason = reason;
    }

    public ServiceRequestReason(ServiceRequestReason serviceRequestOriginal)
    {
        this.Reason = serviceRequestOriginal.Reason;
        this.GuidString = serviceRequestOriginal.GuidString;
        this.TimeStampUtc = serviceRequestOriginal.TimeStampUtc;
    }

    /// <summary>
    /// Clone and add sender reason details.
    /// </summary>
    public ServiceRequestReason(ServiceRequestReason serviceRequestOriginal, string appendReasonDetails) : this(serviceRequestOriginal)
    {
        if (!String.IsNullOrWhiteSpace(appendReasonDetails))
        {
            if (string.IsNullOrWhiteSpace(Reason))
            {
                // An empty or whitespace Reason is replaced outright, with no leading separator.
                Reason = appendReasonDetails;
            }
            else
            {
                // Details already at the end are not appended again. Example: "Sync" plus "Retry"
                // gives "Sync-Retry", and "Sync-" plus "Retry" also gives "Sync-Retry".
                if (!Reason.EndsWith(appendReasonDetails))
                {
                    // Add separator only if needed and none of the given properties has already one.
                    if (!Reason.EndsWith("-") && !appendReasonDetails.StartsWith("-")) Reason += "-";
                    Reason += appendReasonDetails;
                }
            }
        }
    }

    public override string ToString()
    {
        return $"RequestReason(Reason=\"{Reason}\", Guid=\"{GuidString}\")";
    }

    /// <summary>
    /// Toggle between using ToString or this this, if any session events attachments of notification errors sent
    /// may be limited by file size only, or may be shorted as well if we add a modified serialization.
    /// </summary>
    public string ToSessionEventString()
	{
		// Shorter than ToString: no labels or quotes, just the reason and GUID joined by a dash.
		return Reason + "-" + GuidString;
	}
}
