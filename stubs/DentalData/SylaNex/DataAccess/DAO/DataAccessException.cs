// Stand-in for the CAD host's data access error (SylaNex.DataAccess.DAO.DataAccessException).
namespace SylaNex.DataAccess.DAO
{
    public class DataAccessException : Exception
    {
        public DataAccessException(string message, Exception inner = null) : base(message, inner) { }
    }
}
