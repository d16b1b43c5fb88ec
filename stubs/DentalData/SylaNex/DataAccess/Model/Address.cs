// Stand-in for the host's postal address (SylaNex.DataAccess.Model.Address).
namespace SylaNex.DataAccess.Model
{
    public class Address
    {
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }
}
