// Stand-in for the host's patient record (SylaNex.DataAccess.Model.Patient).
namespace SylaNex.DataAccess.Model
{
    public class Patient
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public Guid? PatientGuid { get; set; }
    }
}
