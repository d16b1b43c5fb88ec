// Stand-in for the CAD host's DentalConfig.ISelfTest, the marker of a control the host's self test can run.
namespace DentalConfig
{
    public interface ISelfTest
    {
        // Runs the control's part of a self test run; a control with no scenario of its own passes none.
        Task<bool> SelfTestRunScenario(SelfTestDataToken s) => Task.FromResult(false);
    }
}
