// Stand-in for the host's laboratory data model (SylaNex.DentalObjects.LabModel): stores practices with their laboratory.
using SylaNex.DataAccess.Model;

namespace SylaNex.DentalObjects
{
    public class LabModel
    {
        public const string DateTimeFormat = "{0:yyyy-MM-dd HH:mm}";

        public void AddPractice(Laboratory lab, Practice practice, out string errorMessage)
        {
            errorMessage = null;
            lab.Practices.Add(practice);
        }
    }
}
