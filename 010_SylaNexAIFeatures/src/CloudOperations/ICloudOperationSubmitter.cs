using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

internal interface ICloudOperationSubmitter
{
    /// <summary>
    /// promptForConfirmation is optional; when given, it takes two doubles and answers with a bool.
    /// </summary>
    Task<bool> SubmitAsync(Treatment treatment, ICloudOperation operation, Func<double, double, bool>? promptForConfirmation, CancellationToken cancellationToken = default);
}
