// Stand-in for the host's DAO factory over a material configuration (SylaNex.Base.WorkParameters.DAO.DAOFactory): lookups by short name in what the WorkParamsInfo holds.
using SylaNex.Base.WorkParameters.Model;
using SylaNex.Base.WorkParameters.Model.Materials;
using SylaNex.Base.WorkParameters.Model.Treatment;

namespace SylaNex.Base.WorkParameters.DAO
{
    public class DAOFactory : IWorkTypeDAO, IMaterialDAO, ITreatmentParameterDAO
    {
        private DAOFactory(WorkParamsInfo workParamsInfo) => WorkParamsInfo = workParamsInfo;

        public static DAOFactory CreateFromWorkParams(WorkParamsInfo workParamsInfo) => new DAOFactory(workParamsInfo);

        public WorkParamsInfo WorkParamsInfo { get; }
        public IWorkTypeDAO WorkTypeDAO => this;
        public IMaterialDAO MaterialDAO => this;
        public ITreatmentParameterDAO TreatmentParameterDAO => this;

        WorkType IWorkTypeDAO.GetItem(string shortName) => WorkParamsInfo.WorkTypes.FirstOrDefault(w => w.ShortName == shortName);
        Material IMaterialDAO.GetItem(string shortName) => WorkParamsInfo.Materials.FirstOrDefault(m => m.ShortName == shortName);
        IEnumerable<TextualTreatmentParameter> ITreatmentParameterDAO.GetItems() => WorkParamsInfo.TreatmentParameters;
    }
}
