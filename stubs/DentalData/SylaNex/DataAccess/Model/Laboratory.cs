// Stand-in for the host's laboratory record (SylaNex.DataAccess.Model.Laboratory) with its practices.
namespace SylaNex.DataAccess.Model
{
    public class Laboratory
    {
        public string Name { get; set; }
        public List<Practice> Practices { get; } = new List<Practice>();
    }
}
