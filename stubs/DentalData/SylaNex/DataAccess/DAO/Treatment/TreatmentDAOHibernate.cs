// Stand-in for the CAD host's treatment table access (SylaNex.DataAccess.DAO.Treatment.TreatmentDAOHibernate): treatments live in memory, shared by all instances like one database.
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SylaNex.DataAccess.Model.Treatment;
using TreatmentRecord = SylaNex.DataAccess.Model.Treatment.Treatment;

namespace SylaNex.DataAccess.DAO.Treatment
{
    public class TreatmentDAOHibernate
    {
        private static readonly ConcurrentDictionary<long, TreatmentRecord> _rows = new ConcurrentDictionary<long, TreatmentRecord>();

        public void SaveItem(TreatmentRecord treatment) => _rows[treatment.RecordId] = treatment;

        /// <summary>The treatment of the id; an unknown id throws NHibernate's ObjectNotFoundException.</summary>
        public TreatmentRecord GetItem(long id) =>
            _rows.TryGetValue(id, out var treatment) ? treatment : throw new NHibernate.ObjectNotFoundException(id, typeof(TreatmentRecord));

        public Task<TreatmentRecord> GetItemAsync(long id, bool backgroundPriority, CancellationToken cancellationToken) => Task.FromResult(GetItem(id));

        public async IAsyncEnumerable<TreatmentRecord> GetItemsAsync(IList<long> ids, bool backgroundPriority, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            foreach (var id in ids)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return await GetItemAsync(id, backgroundPriority, cancellationToken);
            }
        }

        public Task<IList<ToothWorkReduced>> GetToothWorkReducedListAsync(long treatmentId, bool backgroundPriority, CancellationToken cancellationToken) =>
            Task.FromResult(GetItem(treatmentId).GetAsToothWorkReducedList());
    }
}
