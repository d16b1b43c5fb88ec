// Stand-in for the CAD host's stored state of a treatment's cloud operation (SylaNex.DataAccess.Model.Treatment.CloudOperationState).
namespace SylaNex.DataAccess.Model.Treatment
{
    public class CloudOperationState
    {
        public int Id { get; set; }
        public string OperationId { get; set; }
        public long TreatmentRecordId { get; set; }
        public int JobStatus { get; set; }
        public DateTime? JobStatusTime { get; set; }
        public int JobFaultCode { get; set; }
        public string JobFaultDescription { get; set; }
        public string JobId { get; set; }
        public string UseCaseId { get; set; }
        public string ExtraData { get; set; }
        public string SubmittedByUser { get; set; }
        public DateTime? SubmissionTime { get; set; }
        public long ExpectedDurationInMilliseconds { get; set; }
        public bool IsOperationAvailable { get; set; }
        public double? EstimatedCost { get; set; }
        public string AvailabilityCheckHash { get; set; }
        public DateTime? AvailabilityCheckTime { get; set; }

        public CloudOperationState Copy() => (CloudOperationState)MemberwiseClone();

        public void CopyFrom(CloudOperationState other)
        {
            foreach (var property in typeof(CloudOperationState).GetProperties())
                property.SetValue(this, property.GetValue(other));
        }
    }
}
