// Stand-in for the CAD host's treatment record (SylaNex.DataAccess.Model.Treatment.Treatment): a project with its folder and tooth works.
using System.IO;
using SylaNex.DataAccess.Model.User;

namespace SylaNex.DataAccess.Model.Treatment
{
    public class Treatment
    {
        public long RecordId { get; set; }
        public string CaseId { get; set; }
        public DateTime Date { get; set; }
        public string ProjectId { get; set; }
        /// <summary>The folder of the project files.</summary>
        public string ProjectFolder { get; set; }
        public Guid? ProjectGUID { get; set; }
        public string ImportedOrderId { get; set; }
        public bool IsMultiDieTreatment { get; set; }
        public bool TreatmentSaved { get; set; }
        public Patient Patient { get; set; }
        public List<ToothWork> ToothList { get; set; } = [];

        public string GetProjectId() => ProjectId;

        public string GetProjectAbsolutePath() => ProjectFolder;

        public string GetProjectFullName() => ProjectFolder == null ? ProjectId : Path.Combine(ProjectFolder, ProjectId);

        public IList<ToothWorkReduced> GetAsToothWorkReducedList() =>
            ToothList.Select(x => new ToothWorkReduced { ToothId = x.ToothId, WorkTypeString = x.WorkTypeString }).ToList();
    }
}
