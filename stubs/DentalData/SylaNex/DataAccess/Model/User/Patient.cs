// Stand-in for the CAD host's patient record (SylaNex.DataAccess.Model.User.Patient).
namespace SylaNex.DataAccess.Model.User
{
    public class Patient
    {
        public Guid? PatientGuid { get; set; }
    }
}
