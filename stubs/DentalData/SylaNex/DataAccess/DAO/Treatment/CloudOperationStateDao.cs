// Stand-in for the CAD host's cloud operation state table access (SylaNex.DataAccess.DAO.Treatment.CloudOperationStateDao): rows live in memory, shared by all instances like one database.
using System.Collections.Concurrent;
using SylaNex.DataAccess.Model.Treatment;

using SylaNex.DataAccess.DAO;

namespace SylaNex.DataAccess.DAO.Treatment
{
    public class CloudOperationStateDao
    {
        private static readonly ConcurrentDictionary<int, CloudOperationState> _rows = new ConcurrentDictionary<int, CloudOperationState>();
        private static readonly object _lock = new object();
        private static int _lastId;

        /// <summary>Inserts the row and sets its Id; one row per treatment and operation.</summary>
        public Task Create(CloudOperationState state, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                if (Find(state.TreatmentRecordId, state.OperationId) != null)
                    throw new DataAccessException($"cloud operation state {state.OperationId} of treatment {state.TreatmentRecordId} exists");
                state.Id = ++_lastId;
                _rows[state.Id] = state.Copy();
            }
            return Task.CompletedTask;
        }

        public CloudOperationState Get(long treatmentId, string operationId, bool backgroundPriority)
        {
            lock (_lock)
                return Find(treatmentId, operationId)?.Copy();
        }

        public Task<CloudOperationState> GetAsync(int id, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
                return Task.FromResult(_rows.TryGetValue(id, out var row) ? row.Copy() : null);
        }

        public Task<CloudOperationState> GetAsync(long treatmentId, string operationId, bool backgroundPriority, CancellationToken cancellationToken) =>
            Task.FromResult(Get(treatmentId, operationId, backgroundPriority));

        public Task<IList<long>> GetTreatmentIdsWithJobStatusAsync(IReadOnlyCollection<int> jobStatuses, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
                return Task.FromResult<IList<long>>(_rows.Values.Where(x => jobStatuses.Contains(x.JobStatus)).Select(x => x.TreatmentRecordId).Distinct().ToList());
        }

        /// <summary>Forgets the availability check of the row when it was made for another scene hash.</summary>
        public Task ResetOperationAvailabilityAsync(long treatmentId, string operationId, string sceneHash, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                var row = Find(treatmentId, operationId);
                if (row != null && row.AvailabilityCheckHash != sceneHash)
                {
                    row.AvailabilityCheckHash = null;
                    row.AvailabilityCheckTime = null;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>Writes the row only while its stored job status is the expected one.</summary>
        public Task<bool> UpdateAsync(CloudOperationState state, int expectedJobStatus, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                if (!_rows.TryGetValue(state.Id, out var row))
                    throw new NHibernate.ObjectNotFoundException(state.Id, typeof(CloudOperationState));
                if (row.JobStatus != expectedJobStatus)
                    return Task.FromResult(false);
                _rows[state.Id] = state.Copy();
                return Task.FromResult(true);
            }
        }

        public Task ReloadAsync(CloudOperationState state, bool backgroundPriority, CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                if (!_rows.TryGetValue(state.Id, out var row))
                    throw new NHibernate.ObjectNotFoundException(state.Id, typeof(CloudOperationState));
                state.CopyFrom(row);
            }
            return Task.CompletedTask;
        }

        private static CloudOperationState Find(long treatmentId, string operationId) =>
            _rows.Values.FirstOrDefault(x => x.TreatmentRecordId == treatmentId && x.OperationId == operationId);
    }
}
