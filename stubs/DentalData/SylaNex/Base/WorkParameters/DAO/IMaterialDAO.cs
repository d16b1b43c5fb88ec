// Stand-in for the host's material lookup (SylaNex.Base.WorkParameters.DAO.IMaterialDAO).
using SylaNex.Base.WorkParameters.Model.Materials;

namespace SylaNex.Base.WorkParameters.DAO
{
    public interface IMaterialDAO
    {
        Material GetItem(string shortName);
    }
}
