// Stand-in for the host's database DAO factory (SylaNex.DataAccess.DAOFactory): no database here, so its DAOs are unset.
namespace SylaNex.DataAccess
{
    public static class DAOFactory
    {
        public static object CustomWorkDefinitionDAO { get; set; }
    }
}
