/*
 * Collects the key/value pairs sent with cloud requests. Each constructor chains to the simpler
 * one and adds its entry only when the value is non-empty, so enumeration yields only filled
 * headers.
 */
using System.Collections;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures;

/// <summary>
/// Metadata sent with each cloud request (as HTTP headers or gRPC metadata): the use case id that
/// ties the requests of one operation together, the project and the client product.
/// </summary>
internal sealed class RequestMetadata : IEnumerable<KeyValuePair<string, string>>
{
    /// <summary>
    /// Created once when the type is initialized, so every request using Default shares one use
    /// case id.
    /// </summary>
    public static readonly RequestMetadata Default = new(NewUseCaseId());

    private readonly Dictionary<string, string> _entries = [];

    public RequestMetadata(string? useCaseId)
    {
        UseCaseId = useCaseId;
        // A null or empty id is still kept in UseCaseId but adds no header.
        if (!string.IsNullOrEmpty(useCaseId))
            _entries["x-use-case-id"] = useCaseId;
    }

    public RequestMetadata(string? useCaseId, IAITreatment? treatment) : this(useCaseId)
    {
        if (!string.IsNullOrEmpty(treatment?.ProjectId))
            _entries["x-project-id"] = treatment.ProjectId;
    }

    public RequestMetadata(string? useCaseId, Treatment? treatment) : this(useCaseId, treatment?.AsAITreatment())
    {
    }

    public RequestMetadata(string? useCaseId, Treatment? treatment, ApplicationSettingsDB settings) : this(useCaseId, treatment)
    {
        // With a null version the interpolation ends in a space, and Trim drops it, so only the
        // product name is sent.
        if (!string.IsNullOrEmpty(settings?.VendorProductName))
            _entries["x-client-product"] = $"{settings.VendorProductName} {settings.VendorProductVersion}".Trim();
    }

    public string? UseCaseId { get; }

    /// <summary>
    /// Without an operation id this is 32 hex digits; with one, it is the id, a hyphen, then those
    /// digits.
    /// </summary>
    public static string NewUseCaseId(string? operationId = null) =>
        string.IsNullOrEmpty(operationId) ? Guid.NewGuid().ToString("N") : $"{operationId}-{Guid.NewGuid():N}";

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
