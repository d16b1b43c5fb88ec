using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.DataAccess;

internal interface ITreatmentDao
{
    Task<Treatment> Load(long id, bool backgroundPriority, CancellationToken cancellationToken);

    /// <summary>
    /// Treatments arrive one by one as an async stream, not as one list.
    /// </summary>
    IAsyncEnumerable<Treatment> LoadMultiple(IList<long> ids, bool backgroundPriority, CancellationToken cancellationToken = default);

    Task<IList<ToothWorkReduced>> GetToothWorkReducedList(long treatmentId, CancellationToken cancellationToken);
}
