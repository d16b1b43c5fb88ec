/*
 * Adapts TreatmentDAOHibernate to ITreatmentDao by mapping the interface methods onto the DAO's
 * async methods.
 */
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.DataAccess;

/// <summary>
/// Wrapper to use ITreatmentDao while executing blocking operations in a background task.
/// </summary>
internal class BackgroundTreatmentDao : ITreatmentDao
{
	private readonly TreatmentDAOHibernate _dao;

	public BackgroundTreatmentDao(TreatmentDAOHibernate dao)
	{
		_dao = dao;
	}

	/// <summary>
	/// Forwards the caller's backgroundPriority value instead of fixing it, and maps Load onto
	/// GetItemAsync.
	/// </summary>
	public Task<Treatment> Load(long id, bool backgroundPriority, CancellationToken cancellationToken)
		=> _dao.GetItemAsync(id, backgroundPriority, cancellationToken);

	public IAsyncEnumerable<Treatment> LoadMultiple(IList<long> ids, bool backgroundPriority, CancellationToken cancellationToken = default)
		=> _dao.GetItemsAsync(ids, backgroundPriority, cancellationToken);

	/// <summary>
	/// Unlike Load and LoadMultiple, this always passes backgroundPriority true.
	/// </summary>
	public Task<IList<ToothWorkReduced>> GetToothWorkReducedList(long treatmentId, CancellationToken cancellationToken)
		=> _dao.GetToothWorkReducedListAsync(treatmentId, backgroundPriority: true, cancellationToken);
}
