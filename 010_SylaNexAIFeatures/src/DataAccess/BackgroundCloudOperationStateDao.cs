/*
 * Wraps a concrete cloud-operation-state DAO behind ICloudOperationStateDao by forwarding each
 * call and adding a fixed backgroundPriority argument. Every asynchronous member passes true and
 * forwards the caller's cancellation token unchanged. The synchronous Get passes false. No state
 * is kept apart from the wrapped DAO.
 */
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;
using NHibernate;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.DataAccess;

/// <summary>
/// Wrapper to use ICloudOperationStateDao while executing blocking operations in a background task.
/// </summary>
internal class BackgroundCloudOperationStateDao : ICloudOperationStateDao
{
	/// <summary>
	/// The wrapped concrete DAO. Its methods take the extra backgroundPriority flag that the
	/// interface methods do not expose.
	/// </summary>
	private readonly CloudOperationStateDao _dao;

	/// <summary>
	/// The instance is stored as given, and the constructor does no null check.
	/// </summary>
	public BackgroundCloudOperationStateDao(CloudOperationStateDao dao)
	{
		_dao = dao;
	}

	public Task Create(CloudOperationState cloudOperationState, CancellationToken cancellationToken)
		=> _dao.Create(cloudOperationState, backgroundPriority: true, cancellationToken);

	public CloudOperationState? Get(long treatmentId, string operationId)
		=> _dao.Get(treatmentId, operationId, backgroundPriority: false);

	public Task<CloudOperationState?> GetAsync(int id, CancellationToken cancellationToken)
		=> _dao.GetAsync(id, backgroundPriority: true, cancellationToken);

	public Task<CloudOperationState?> GetAsync(long treatmentId, string operationId, CancellationToken cancellationToken)
		=> _dao.GetAsync(treatmentId, operationId, backgroundPriority: true, cancellationToken);

	public Task<IList<long>> GetTreatmentIdsWithJobStatusAsync(IReadOnlyCollection<int> jobStatuses, CancellationToken cancellationToken)
		=> _dao.GetTreatmentIdsWithJobStatusAsync(jobStatuses, backgroundPriority: true, cancellationToken);

	public Task ResetOperationAvailabilityAsync(long treatmentId, string operationId, string sceneHash, CancellationToken cancellationToken)
		=> _dao.ResetOperationAvailabilityAsync(treatmentId, operationId, sceneHash, backgroundPriority: true, cancellationToken);

	/// <summary>
	/// Passes expectedJobStatus through unchanged. The boolean that comes back is produced by the
	/// wrapped DAO.
	/// </summary>
	public Task<bool> UpdateAsync(CloudOperationState cloudOperationState, int expectedJobStatus, CancellationToken cancellationToken)
		=> _dao.UpdateAsync(cloudOperationState, expectedJobStatus, backgroundPriority: true, cancellationToken);

	public Task ReloadAsync(CloudOperationState cloudOperationState, CancellationToken cancellationToken)
		=> _dao.ReloadAsync(cloudOperationState, backgroundPriority: true, cancellationToken);
}
