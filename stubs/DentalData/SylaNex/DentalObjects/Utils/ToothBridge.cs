// Stand-in for the host's bridge of teeth (SylaNex.DentalObjects.Utils.ToothBridge).
using SylaNex.Base.WorkParameters.DAO;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.DentalObjects.Utils
{
    public class ToothBridge
    {
        public ToothBridge(List<ToothWork> teeth, IWorkTypeDAO workTypeDAO)
        {
            Teeth = teeth;
            WorkTypeDAO = workTypeDAO;
        }

        public List<ToothWork> Teeth { get; }
        public IWorkTypeDAO WorkTypeDAO { get; }
    }
}
