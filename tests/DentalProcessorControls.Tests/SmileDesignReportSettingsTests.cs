/*
 * Tests that the smile design report settings written by one SmileDesignUserSettingsContext are
 * read back by a new context with the same name. The settings point at a fresh temporary folder
 * for the test and are restored afterwards, because the storage folder is a global value. Save
 * writes the file, and a later context must call Load before its getters return the stored values.
 */
using DentalData.Config;
using DentalProcessorControls.SmileDesign.Models;

namespace DentalProcessorControls.Tests
{
    // The user settings folder is a global setting other tests set too: these tests run alone.
    [CollectionDefinition(nameof(SmileDesignReportSettingsTests), DisableParallelization = true)]
    public class SmileDesignReportSettingsTestsCollection
    {
    }

    [Collection(nameof(SmileDesignReportSettingsTests))]
    public class SmileDesignReportSettingsTests
    {
        [Fact]
        public void ReportSettings_AreReadBackByTheNextReport_AndAMissingValueReadsAsUnset()
        {
            // Saves the global folder so the finally block can put it back even when an assertion
            // fails.
            string previousDir = ApplicationSettings.UserSettingsStorageDir;
            // A new GUID makes the folder unique, so no settings file exists yet and
            // HasConfigurationFile starts false.
            ApplicationSettings.UserSettingsStorageDir = Path.Combine(Path.GetTempPath(), "SmileDesignReportSettingsTests-" + Guid.NewGuid());
            try
            {
                var saved = new SmileDesignUserSettingsContext("usersettings-smiledesign-report");
                Assert.False(saved.HasConfigurationFile);
                // The list is stored as one value joined with ';', and GetStringEnumerable splits
                // it back in order.
                saved.Set("SelectedContentItems", new List<string> { "SmileCreatorReport.Overview", "SmileCreatorReport.Design" }, ';');
                saved.Set("SelectedPaperSizeIndex", 2);
                // A null nullable bool is stored and reads back as null, distinct from false.
                saved.Set("IsSmileCreatorReportSelected", (bool?)null);
                saved.Set("ShowImagesOnOverview", false);
                saved.Save();

                // A new context with the same name finds the file written by Save.
                var loaded = new SmileDesignUserSettingsContext("usersettings-smiledesign-report");
                Assert.True(loaded.HasConfigurationFile);
                loaded.Load();

                Assert.Equal(new[] { "SmileCreatorReport.Overview", "SmileCreatorReport.Design" }, loaded.GetStringEnumerable("SelectedContentItems"));
                Assert.Equal(2, loaded.GetInt("SelectedPaperSizeIndex"));
                Assert.Null(loaded.GetNullableBool("IsSmileCreatorReportSelected"));
                Assert.False(loaded.GetNullableBool("ShowImagesOnOverview"));
                // Keys never stored: no items, index 0, no flag, so the report keeps its defaults.
                Assert.Null(loaded.GetStringEnumerable("SelectedContentOrthoPatientItems"));
                Assert.Equal(0, loaded.GetInt("LogoHeight"));
                Assert.Null(loaded.GetNullableBool("ShowTMLStatisticsVeneers"));
            }
            finally
            {
                ApplicationSettings.UserSettingsStorageDir = previousDir;
            }
        }
    }
}
