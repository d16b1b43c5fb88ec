// Stand-in for the host's treatment (SylaNex.DataAccess.Model.Treatment.Treatment): one order's teeth, parameters, patient and practice, in its project folder.
using SylaNex.Base.WorkParameters.Model;
using SylaNex.DataAccess.Model.Treatment.TreatmentParameters;
using System.IO;
using solverenScanManager;

namespace SylaNex.DataAccess.Model.Treatment
{
    public class Treatment
    {
        public WorkParamsInfo WorkParamsInfo { get; set; }
        public long RecordId { get; set; }
        public string CaseId { get; set; }
        public DateTime Date { get; set; }
        public string ProjectId { get; set; }
        /// <summary>The folder of the project files.</summary>
        public string ProjectFolder { get; set; }
        public bool IsMultiDieTreatment { get; set; }
        public bool TreatmentSaved { get; set; }
        public Guid? ProjectGUID { get; set; }
        public string ImportedOrderId { get; set; }
        public string ImportedCompanyId { get; set; }
        public DateTime DueDate { get; set; }
        public string Notes { get; set; }
        public Patient Patient { get; set; }
        public Practice Practice { get; set; }
        public List<ToothWork> ToothList { get; } = new List<ToothWork>();
        public List<ValuedTextualTreatmentParameter> TreatmentParameterList { get; } = new List<ValuedTextualTreatmentParameter>();

        public string GetProjectId() => ProjectId;

        public string GetProjectAbsolutePath() => ProjectFolder;

        public string GetProjectFullName() => ProjectFolder == null ? ProjectId : Path.Combine(ProjectFolder, ProjectId);

        public IList<ToothWorkReduced> GetAsToothWorkReducedList() =>
            ToothList.Select(x => new ToothWorkReduced { ToothId = x.ToothId, WorkTypeString = x.WorkTypeString }).ToList();

        public bool ContainsToothWork(string toothId) => ToothList.Any(t => t.ToothId == toothId);

        public bool ContainsTreatmentParam(string shortName) => TreatmentParameterList.Any(p => p.ShortName == shortName);

        public bool WorkInBothJaw() => ToothList.Select(t => ToothServices.GetJawForTooth(t.ToothId)).Distinct().Count() == 2;

        // Binds each tooth's work type and material names to the objects of the treatment's material configuration.
        public void UpdateWorkParams()
        {
            var dao = Base.WorkParameters.DAO.DAOFactory.CreateFromWorkParams(WorkParamsInfo);
            foreach (var tooth in ToothList)
            {
                if (tooth.WorkType == null && dao.WorkTypeDAO.GetItem(tooth.WorkTypeString) is { } workType)
                    tooth.WorkType = workType;
                if (tooth.Material == null && dao.MaterialDAO.GetItem(tooth.MaterialString) is { } material)
                    tooth.Material = material;
            }
        }
    }
}
