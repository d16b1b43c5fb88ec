using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticToothPlacementProcessorControl.xaml
    /// </summary>
    public partial class ProstheticToothPlacementProcessorControl : IProcessorControl
    {
        #region Download More

        private async Task BtnDownloadMore(string desiredLibraryFilterForPresets)
        {
            // The using scope spans the awaited download and the cache refresh, so the backup is
            // disposed only after both finish, including when an exception escapes.
            using (var settingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor)) // Crash protection
            {
                // Only UserBreakException is swallowed, so a cancel ends quietly. Any other
                // exception still propagates once the backup is disposed.
                try
                {
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("FullDentureToothPlacementDownloadMoreLibraries");

                    DentalConfig.ErrorReporting.AddSessionEvent("FullDentureToothPlacementDownloadMoreLibraries");

                    // Disable render, disable done button
                    ProcessorAsyncSettings.RenderCopiesForModifiedParts = false;
                    ProcessorAsyncSettings.EnableCancel = true;
                    ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;

                    // Replace our controls while we run
                    if (NoCompatibleLibrariesAvailable)
                    {
                        // Problem, there are none available, the group with the tooth selection control is disabled in that case
                        // We need to replace the download more GUI in that case
                        ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = btnDownloadMore;
                    }
                    else
                    {
                        // There are some libraries, replace the tooth selection to avoid them changing stuff after filters are frozen
                        ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = GroupBoxToothSetSelection;
                    }

                    // Works on a local copy so DownloadMoreURL itself is never changed by the
                    // postfix.
                    string downloadURL = DownloadMoreURL;
                    string appendParamsForShowOnlyCategories = null;
                    if (SelectedScalableLibraryFilter == ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyScalable)
                    {
                        // The postfix is appended only when both the base URL and the postfix are
                        // non-blank. The category parameter is set either way.
                        if (!string.IsNullOrWhiteSpace(downloadURL) && !string.IsNullOrWhiteSpace(DentalData.Config.ApplicationSettings.ProstheticToothDownloadURLScalablePostfix))
                        {
                            downloadURL += DentalData.Config.ApplicationSettings.ProstheticToothDownloadURLScalablePostfix;
                        }

                        appendParamsForShowOnlyCategories = "ProstheticToothShowOnlyScalable";
                    }
                    else if (SelectedScalableLibraryFilter == ProstheticToothPlacementProcessor.ScalableLibraryFilter.ShowOnlyNonScalable)
                    {
                        if (!string.IsNullOrWhiteSpace(downloadURL) && !string.IsNullOrWhiteSpace(DentalData.Config.ApplicationSettings.ProstheticToothDownloadURLNonScalablePostfix))
                        {
                            downloadURL += DentalData.Config.ApplicationSettings.ProstheticToothDownloadURLNonScalablePostfix;
                        }

                        appendParamsForShowOnlyCategories = "ProstheticToothShowOnlyNonScalable";
                    }

                    // If we have a desired library filter, pass that along
                    if (!string.IsNullOrWhiteSpace(desiredLibraryFilterForPresets))
                    {
                        // Builds a semicolon-separated list, e.g. ShowOnlyScalable with preset "X"
                        // gives "ProstheticToothShowOnlyScalable;X", and no scalable filter gives
                        // just "X". With neither, the value stays null.
                        if (appendParamsForShowOnlyCategories == null)
                        {
                            appendParamsForShowOnlyCategories = "";
                        }

                        // If category had an existing filter option we need to add a semicolon there
                        if (!string.IsNullOrWhiteSpace(appendParamsForShowOnlyCategories) && !appendParamsForShowOnlyCategories.EndsWith(";"))
                        {
                            appendParamsForShowOnlyCategories += ";";
                        }

                        appendParamsForShowOnlyCategories += desiredLibraryFilterForPresets;
                    }

                    // Receives null extra parameters when no scalable filter and no preset filter
                    // apply.
                    await DownloadLibrariesService.ShowDownloadManagerOrWebsite(downloadURL, "ProstheticToothLibrary", System.Windows.Application.Current.MainWindow as DentalCADWindow, AsyncAwaitHelper, DentalData.Config.ApplicationSettings.ProstheticToothLibraryManagerAllowStartExe, appendParamsForShowOnlyCategories);

                    // We maybe got some new things, reload our cache 
                    if (DentalData.Config.ApplicationSettings.ProstheticToothDownloadTriggerLocalCacheRefreshAfterwards && m_processor != null)
                    {
                        // Clearing the cache alone does not update the panel. The FilterChanged
                        // call below re-runs the filters so new libraries can show up.
                        ProstheticToothSet.ClearLibraryCache();

                        // Force reload of our filters, so that they at least refresh on a change
                        FilterChanged(this, null);
                    }
                }
                catch (UserBreakException)
                {
                    // Do nothing
                }
            }
        }

        #endregion

    }
}
