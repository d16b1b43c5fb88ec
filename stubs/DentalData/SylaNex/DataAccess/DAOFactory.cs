// Stand-in for the CAD host's data access factory (SylaNex.DataAccess.DAOFactory).
using SylaNex.DataAccess.DAO.Treatment;

namespace SylaNex.DataAccess
{
    public static class DAOFactory
    {
        public static TreatmentDAOHibernate TreatmentDAO { get; } = new TreatmentDAOHibernate();
    }
}
