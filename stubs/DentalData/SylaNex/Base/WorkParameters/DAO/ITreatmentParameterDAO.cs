// Stand-in for the host's treatment parameter lookup (SylaNex.Base.WorkParameters.DAO.ITreatmentParameterDAO).
using SylaNex.Base.WorkParameters.Model.Treatment;

namespace SylaNex.Base.WorkParameters.DAO
{
    public interface ITreatmentParameterDAO
    {
        IEnumerable<TextualTreatmentParameter> GetItems();
    }
}
