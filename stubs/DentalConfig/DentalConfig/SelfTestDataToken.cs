// Stand-in for the CAD host's DentalConfig.SelfTestDataToken, the data one run of the host's self test hands to a control.
namespace DentalConfig
{
    public class SelfTestDataToken
    {
        public SelfTestDataToken(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}
