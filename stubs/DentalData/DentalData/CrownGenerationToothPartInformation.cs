// Stand-in for the CAD host's DentalData.CrownGenerationToothPartInformation: what crown generation stored on a generated
// tooth part (its mesh data): request, style, finish time and the user's acceptance, rating and feedback.
using System.Text;

namespace DentalData;

public class CrownGenerationToothPartInformation
{
    private const string KeyRequestId = "CrownGeneration.ServiceRequestId";
    private const string KeyRequestReason = "CrownGeneration.ServiceRequestReason";
    private const string KeyRequestReasonGuid = "CrownGeneration.ServiceRequestReasonGuid";
    private const string KeyUseCaseId = "CrownGeneration.ServiceUseCaseId";
    private const string KeyStyle = "CrownGeneration.Style";
    private const string KeyConfigSet = "CrownGeneration.ConfigSet";
    private const string KeyFinishTimeUtc = "CrownGeneration.FinishTimeUtc";
    private const string KeyLocked = "CrownGeneration.Locked";
    private const string KeyUserAcceptanceType = "CrownGeneration.UserAcceptanceType";
    private const string KeyUserRating = "CrownGeneration.UserRating";
    private const string KeyUserFeedback = "CrownGeneration.UserFeedback";

    public CrownGenerationToothPartInformation(ToothPart part)
    {
        CloudCrownGenerationServiceRequestId = part.GetMeshData_String(KeyRequestId);
        CloudCrownGenerationServiceRequestReason = part.GetMeshData_String(KeyRequestReason);
        CloudCrownGenerationServiceRequestReasonGuidString = part.GetMeshData_String(KeyRequestReasonGuid);
        CloudCrownGenerationServiceUseCaseId = part.GetMeshData_String(KeyUseCaseId);
        Style = part.GetMeshData_String(KeyStyle);
        ConfigSetString = part.GetMeshData_String(KeyConfigSet);
        CloudCrownGenerationFinishTimeUtcString = part.GetMeshData_String(KeyFinishTimeUtc);
        if (DateTime.TryParse(CloudCrownGenerationFinishTimeUtcString, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var finish))
        {
            CloudCrownGenerationFinishTimeUtc = finish;
        }
        int? acceptance = part.GetMeshData_Int(KeyUserAcceptanceType);
        UserAcceptanceType = acceptance.HasValue ? (AcceptanceType)acceptance.Value : null;
        CrownAcceptanceType = UserAcceptanceType;
        UserRating = part.GetMeshData_Double(KeyUserRating);
        string feedback = part.GetMeshData_String(KeyUserFeedback);
        UserFeedback = feedback == null ? null : feedback.Split('\n').ToList();
    }

    public string CloudCrownGenerationServiceRequestId { get; }
    public string CloudCrownGenerationServiceRequestReason { get; }
    public string CloudCrownGenerationServiceRequestReasonGuidString { get; }
    public string CloudCrownGenerationServiceUseCaseId { get; }
    public string Style { get; }
    public string ConfigSetString { get; }
    public string ConfigSetDisplayStringTranslated => ConfigSetString;
    public string CloudCrownGenerationFinishTimeUtcString { get; }
    public DateTime? CloudCrownGenerationFinishTimeUtc { get; }
    public DateTime? CloudCrownGenerationFinishTimeLocal => CloudCrownGenerationFinishTimeUtc?.ToLocalTime();
    public AcceptanceType? UserAcceptanceType { get; set; }
    public AcceptanceType? CrownAcceptanceType { get; set; }
    public double? UserRating { get; set; }
    public List<string> UserFeedback { get; set; }

    // Style, finish time and config set as one line.
    public string DisplayStringWithAllDetails
        => string.Join(", ", new[] { Style, CloudCrownGenerationFinishTimeLocal?.ToString(), ConfigSetDisplayStringTranslated }.Where(s => !string.IsNullOrEmpty(s)));

    public string GetFeedbackAsJsonBase64()
        => UserFeedback == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(UserFeedback)));

    public static bool IsCrownGenerationToothPart(ToothPart part) => part?.GetMeshData_String(KeyRequestId) != null;

    public static bool? IsLockedCrown(ToothPart part) => IsCrownGenerationToothPart(part) ? part.GetMeshData_Int(KeyLocked) == 1 : null;

    public static bool? IsAcceptedCrown(ToothPart part)
        => IsCrownGenerationToothPart(part) ? (AcceptanceType?)part.GetMeshData_Int(KeyUserAcceptanceType) is AcceptanceType.Accept or AcceptanceType.Accepted : null;

    public static bool? IsRejectedCrown(ToothPart part)
        => IsCrownGenerationToothPart(part) ? (AcceptanceType?)part.GetMeshData_Int(KeyUserAcceptanceType) is AcceptanceType.Reject or AcceptanceType.Rejected or AcceptanceType.SessionRejected : null;

    public static void StoreUserAcceptanceType(ToothPart part, AcceptanceType acceptanceType) => part.SetMeshData_Int(KeyUserAcceptanceType, (int)acceptanceType);

    public static void StoreUserUserRating(ToothPart part, double rating) => part.SetMeshData_Double(KeyUserRating, rating);

    public static void StoreUserUserFeedback(ToothPart part, List<string> feedback)
        => part.SetMeshData_String(KeyUserFeedback, feedback == null ? null : string.Join("\n", feedback));
}
