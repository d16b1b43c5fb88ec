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

        public SelfTestDataToken()
        {
        }

        public int TestScenarioID { get; set; }

        // Whether the log entry of the test records a failure.
        public bool LogEntryFailureCondition { get; set; }

        // A token for another control's part of the same test run: the same scenario.
        public SelfTestDataToken(SelfTestDataToken other) : this(other.Id)
        {
            TestScenarioID = other.TestScenarioID;
        }
    }
}
