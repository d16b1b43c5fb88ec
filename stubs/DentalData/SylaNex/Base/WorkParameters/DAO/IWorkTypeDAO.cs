// Stand-in for the host's work type lookup (SylaNex.Base.WorkParameters.DAO.IWorkTypeDAO).
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.Base.WorkParameters.DAO
{
    public interface IWorkTypeDAO
    {
        WorkType GetItem(string shortName);
    }
}
