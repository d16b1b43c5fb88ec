namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Why a cloud operation failed, stored as int in the operation state.
/// </summary>
public enum CloudOperationFaultCode
{
    None = 0,
    Unspecified,
    ToBeClassified,
    Cancelled,
    StartRaceLost,
    AuthenticationFail,
    InvalidAuthentication,
    InvalidAuthorization,
    InvalidAccessToken,
    UserLoginRequired,
    QuotaExceeded,
    Forbidden,
    ResourceExhausted,
    ServiceUnavailable,
    ClientServerCommunicationError,
}
