/*
 * Checks that DispatcherTimerWithStopEvent raises OnStop when stopped through its own Stop. Also
 * checks how the crown generation EULA handling builds its per-user answer key and when branding
 * skips the EULA. The EULA tests change static state, the error-reporting metadata and the
 * customer ID, which other tests can see.
 */
using System.Security.Cryptography;
using System.Text;
using DentalConfig;
using DentalData;
using DentalProcessorControls;

namespace DentalProcessorControls.Tests;

// DispatcherTimer's members are reached dynamically: at compile time WindowsBase is only the framework's facade,
// at run time it is the stand-in (stubs/WindowsBase).
public class TimerStopEventAndCrownGenerationEulaTests
{
    [Fact]
    public void TimerStopRaisesOnStopOnceAfterStoppingAndNotForRemovedHandlers()
    {
        var timer = new DispatcherTimerWithStopEvent();
        var seenEnabled = new List<bool>();
        DispatcherTimerWithStopEvent.EventHandler removed = (s, e) => seenEnabled.Add(true);
        // The handler records IsEnabled, so the single expected false shows that OnStop runs after
        // the timer is off.
        timer.OnStop += (s, e) => seenEnabled.Add(((dynamic)s).IsEnabled);
        timer.OnStop += removed;
        // A handler removed before Stop must not run.
        timer.OnStop -= removed;
        ((dynamic)timer).Start();

        ((dynamic)timer).Stop();

        Assert.Equal(new[] { false }, seenEnabled);
    }

    [Fact]
    public void TimerStopThroughTheBaseTypeRaisesNoOnStop()
    {
        var timer = new DispatcherTimerWithStopEvent();
        int stops = 0;
        timer.OnStop += (s, e) => stops++;
        ((dynamic)timer).Start();

        // Calling the base type's Stop through reflection skips the derived Stop. OnStop therefore
        // stays silent while the timer still stops.
        typeof(DispatcherTimerWithStopEvent).BaseType.GetMethod("Stop").Invoke(timer, null);

        Assert.Equal(0, stops);
        Assert.False(((dynamic)timer).IsEnabled);
    }

    [Fact]
    public void EulaAnswerKeyIsPerLoggedInUserAndPerText()
    {
        // The logged-in user is read from this error-reporting metadata entry.
        ErrorReporting.AddMetaData("WebPortalClient.LoginUserHash", "user1");
        string key = CloudBackendCrownGenerationEulaHandling.GenerateSoftwareEULAInformationHash("Terms v1");

        // The key is the prefix, then the user hash, then the lowercase hex SHA-256 of the UTF-8
        // text. A new user or a new text therefore yields a new key.
        Assert.Equal("SoftwareEULAInformation_CrownGeneration_user1" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("Terms v1"))), key);
        Assert.NotEqual(key, CloudBackendCrownGenerationEulaHandling.GenerateSoftwareEULAInformationHash("Terms v2"));
        ErrorReporting.AddMetaData("WebPortalClient.LoginUserHash", "user2");
        Assert.NotEqual(key, CloudBackendCrownGenerationEulaHandling.GenerateSoftwareEULAInformationHash("Terms v1"));
    }

    [Fact]
    public void EulaIsNotRequiredOnlyForTheBrandedCustomer()
    {
        try
        {
            // Only this customer ID is expected to skip the EULA; the neighbouring ID does not.
            ApplicationSettingsProviderCAD.CustomerID = 225;
            Assert.True(CloudBackendCrownGenerationEulaHandling.SoftwareEULAInformationNotRequiredDueToBranding());
            ApplicationSettingsProviderCAD.CustomerID = 224;
            Assert.False(CloudBackendCrownGenerationEulaHandling.SoftwareEULAInformationNotRequiredDueToBranding());
        }
        finally
        {
            // Resets the static customer ID so later tests start from zero.
            ApplicationSettingsProviderCAD.CustomerID = 0;
        }
    }
}
