// Stand-in for the host's database DAO factory (SylaNex.DataAccess.DAOFactory): its treatment DAO keeps treatments in memory; the other DAOs are unset.
using SylaNex.DataAccess.DAO.Treatment;

namespace SylaNex.DataAccess
{
    public static class DAOFactory
    {
        public static object CustomWorkDefinitionDAO { get; set; }

        public static TreatmentDAOHibernate TreatmentDAO { get; } = new TreatmentDAOHibernate();
    }
}
