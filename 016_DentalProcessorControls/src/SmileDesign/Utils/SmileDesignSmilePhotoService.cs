/*
 * Manages the cloud jobs of the smile design photo workflow for each image: checking and recording
 * consent to the legal text, uploading the photo once, and starting, awaiting, cancelling and
 * reporting photo registration, smile line, picture check and realistic rendering jobs. Every job
 * lives in a TaskContainer looked up by image part, so a Spawn method starts a job without
 * awaiting it and a later Await method picks up that same task, optionally behind an hourglass.
 * Each service call gets a callback that reuses the image's upload task. Failures become
 * translated notifications, and results, hashes and consent go into the parts' mesh data.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.SmileDesign.Models;
using DentalServices;
using DentalServices.LegalDoc;
using DentalServices.Remote;
using Solveren.Rpc.Ai.Smilephoto.V1;
using welnodor.Maintenance;
using Welnodor.WebPortalClient;
using Welnodor.WebPortalClient.Models;
using Grpc.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static DentalProcessorControls.SmileDesign.Utils.SmileDesignSmilePhotoService;

namespace DentalProcessorControls.SmileDesign.Utils
{
    /// <summary>
    /// One instance owns the job table for its model. DentalServiceAvailable is shared by the
    /// consent check and by exception handling, so once the service is known to be unavailable,
    /// later non-forced consent checks stop early and repeated not-available notifications are
    /// suppressed. Spawn methods need an Image2DPart key and store hot tasks. Await, Get and Cancel
    /// methods only look them up and return null or do nothing when no container or job exists.
    /// </summary>
    public class SmileDesignSmilePhotoService: IDisposable
    {
        /// <summary>
        /// Keys for values kept in part mesh data. The consent, photo integration failure,
        /// hide-lower-jaw and realistic preview hash keys are read back by this class to make
        /// decisions. The request reason, request time, input shapes, gingiva and ortho keys are
        /// only written here, next to the hash, so that the logs show which input produced a stored
        /// preview.
        /// </summary>
        public const string DataKeyLowerJawTransform = "SmileDesign.LowerJawTransform";
        public const string DataKeyIsHideLowerJaw = "SmileDesign.IsHideLowerJaw";
        public const string DataKeyRealisticPreviewHash = "SmileDesign.RealisticPreviewImage.Hash";
        public const string DataKeyRealisticPreviewCalculationFailedHash = "SmileDesign.RealisticPreviewImage.CalculationFailedHash";
        public const string DataKeyRealisticPreviewServiceRequestReason = "SmileDesign.PhotoIntegrationServiceRequestReason";
        public const string DataKeyRealisticPreviewServiceRequestTimeUtc = "SmileDesign.PhotoIntegrationServiceRequestTimeUtc";
        public const string DataKeyRealisticPreviewServiceInputToothShapes = "SmileDesign.PhotoIntegrationServiceInputToothShapes";
        public const string DataKeyRealisticPreviewServiceInputToothGingiva = "SmileDesign.PhotoIntegrationServiceInputGingiva";
        public const string DataKeyRealisticPreviewServiceInputIncludeOrtho = "SmileDesign.PhotoIntegrationServiceIncludeOrtho";
        public const string DataKeyPhotoIntegrationFailed = "SmileDesign.PhotoIntegrationFailed";
        public const string DataKeyEulaConsent = "SmileDesign.EulaConsent";

        /// <summary>
        /// Bundles a running job with the CancellationTokenSource and Progress it was started with,
        /// plus the title used when its failure is shown. A Spawn method creates the extension
        /// first and then assigns Task, because the job itself is started with this extension's Cts
        /// and Progress.
        /// </summary>
        public class TaskExtension<T>
        {
            public string NotificationTitle { get; }
            public CancellationTokenSource Cts { get; }
            public Progress<string> Progress { get; }
            /// <summary>
            /// Last text reported through Progress. It is kept so that an hourglass opened after
            /// the job has already reported something can show the current step right away instead
            /// of waiting for the next report.
            /// </summary>
            public string ProgressValue { get; set; }
            public Task<T> Task { get; set; }

            public TaskExtension(string notificationTitle, CancellationTokenSource cts = null, Progress<string> progress = null)
            {
                NotificationTitle = notificationTitle;
                // Both defaults guarantee that Cts and Progress are never null. The private
                // Generate and CheckPicture methods rely on this when they call cts.Token and
                // progress.Report without checks.
                Cts = cts ?? new CancellationTokenSource();
                ProgressValue = "";
                Progress = progress ?? new Progress<string>();
                // Progress<string> raises ProgressChanged through the synchronization context
                // captured when it was constructed, so ProgressValue is updated on that context
                // and not on the job's thread.
                Progress.ProgressChanged += (object e, string value) => { ProgressValue = value; };
                _handler = null;
            }

            /// <summary>
            /// The handler that currently forwards progress text to an hourglass. Only one is
            /// attached at a time, so a job that is awaited several times does not keep updating
            /// hourglasses that are already closed.
            /// </summary>
            private EventHandler<string> _handler;

            /// <summary>
            /// Moves progress forwarding to the new hourglass helper and then opens it with the
            /// latest text, prefixed with "@", and the job's Cts, so the hourglass can cancel the
            /// job.
            /// </summary>
            private void ShowHourGlassWithProgress(AsyncAwaitHelper ah, Window window)
            {
                // Detaching the previous handler first keeps the handler count at one. Without it,
                // every await with an hourglass would leave one more subscriber writing into a
                // disposed helper.
                if (_handler != null)
                {
                    Progress.ProgressChanged -= _handler;
                }

                _handler = (object s, string e) => { ah.DisplayString = e; };
                Progress.ProgressChanged += _handler;
                ah.ShowHourGlass(window, true, "@" + ProgressValue, true, true, null, Cts);
            }

            /// <summary>
            /// Awaits the stored task and returns its result, or default when Task was never
            /// assigned. With rethrowException false, any failure also becomes default, so callers
            /// cannot tell a failed job from a job that returned null or default.
            /// </summary>
            public async Task<T> AwaitTask(Window window, bool rethrowException, bool withHourGlass)
            {
                if (Task == null)
                {
                    return default;
                }

                T result = default;

                AsyncAwaitHelper ah = null;

                // No hourglass is shown for a task that has already completed, because the await
                // below returns at once. window is only used on this path, so it may be null when
                // withHourGlass is false or the task is done.
                if (!Task.IsCompleted && withHourGlass)
                {
                    ah = new AsyncAwaitHelper(window.Dispatcher);
                    ShowHourGlassWithProgress(ah, window);
                }

                try
                {
                    result = await Task;
                }
                catch (Exception)
                {
                    if (rethrowException)
                    {
                        throw;
                    }
                }
                finally
                {
                    // The hourglass helper is disposed on success, on failure and on rethrow
                    // alike, so it never stays open after the await ends.
                    ah?.Dispose();
                }

                return result;
            }
        }

        #region Tasks
        /// <summary>
        /// The jobs of one image. UploadImage is a plain task because it is shared by the other
        /// four jobs through GetImageKey. The other four are TaskExtensions so that they can be
        /// cancelled, show progress and be awaited behind an hourglass.
        /// </summary>
        public class TaskContainer
        {
            public Task<string> UploadImage { get; set; }

            public TaskExtension<SmileLines> SmileLines { get; set; }

            public TaskExtension<List<QualityIssue>> CheckPicture { get; set; }

            public TaskExtension<PhotoIntegrationData> PhotoIntegration { get; set; }

            public TaskExtension<GenerateRealisticPreviewImageResult> RealisticRendering { get; set; }
        }
        #endregion

        private readonly SmileDesignModel _model;

        #region TaskContainers

        /// <summary>
        /// Image part to job container. Entries are created by TryGetOrCreateContainer and only
        /// removed when DisposeAsyncCore clears the whole table.
        /// </summary>
        private ConcurrentDictionary<Image2DPart, TaskContainer> TaskContainers { get; }

        /// <summary>
        /// Tri-state availability of the cloud service. null means unknown, false means a failure
        /// was seen, and true is set once the consent check has reached the point of asking the
        /// user.
        /// </summary>
        public bool? DentalServiceAvailable { get; private set; }

        /// <summary>
        /// Sets the state back to unknown. IsEulaAcceptedOrCheck calls it before each online check,
        /// so every outcome of that check starts from null.
        /// </summary>
        public void DentalServiceAvailableResetDueToRestart()
        {
            DentalServiceAvailable = null;
        }

        public SmileDesignSmilePhotoService(SmileDesignModel model)
        {
            _model = model;
            TaskContainers = new ConcurrentDictionary<Image2DPart, TaskContainer>();
        }

        /// <summary>
        /// Follows the usual asynchronous dispose pattern: first await every job, then run the
        /// synchronous part, then suppress finalization.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();

            Dispose(false);
            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // Only the four TaskExtension jobs are awaited here; the shared upload task is not in
            // the list. Every job gets rethrowException false and MessageType.None, so a failed
            // job is handled without a notification and does not stop the others from being
            // awaited.
            if (TaskContainers != null && TaskContainers.Count > 0)
            {
                var r = new ServiceRequestReason("SmileDesignDisposeAsyncCore");

                ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoService.DisposeAsyncCore", includeStackTrace: false, serviceRequestReason: r?.ToSessionEventString());

                // The inner WhenAll groups the four jobs of one image and the outer WhenAll runs
                // all images at once. AwaitTask returns default for a null extension, so missing
                // jobs count as completed.
                await Task.WhenAll(TaskContainers.Values.Select(container => Task.WhenAll(AwaitTask(container.SmileLines, false, MessageType.None, false, r), AwaitTask(container.CheckPicture, false, MessageType.None, false, r), AwaitTask(container.PhotoIntegration, false, MessageType.None, false, r), AwaitTask(container.RealisticRendering, false, MessageType.None, false, r))));

                TaskContainers.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds no work of its own. Dispose does not await or cancel jobs; only DisposeAsync waits
        /// for them and clears the table.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
        /// <summary>
        /// Fetches the consent text for the smile photo feature from the legal document server. It
        /// returns the content of the first document on success and null on cancellation or any
        /// failure. Failures are shown or reported here, so callers only have to check for null.
        /// </summary>
        private async Task<string> GetTextForApproval()
        {
            string URL = "";
            string reason = "SmileDesignPhotoServiceLegalDocumentClient";
            try
            {
                ErrorReporting.AddSessionEvent("SmileDesignPhotoService.GetLicenseDocumentFromServer");
                SolverenAppInfo.StatisticsLogUsage("SmileDesignPhotoService.GetLicenseDocumentFromServer");

                using LegalDocumentServerMgr docServerManager = new LegalDocumentServerMgr(LegalDocUtils.StringToEnum(ApplicationSettings.CloudLegalDocumentEnvironment, LegalDocumentServerMgr.WebServiceEnvironment.REAL));
                // The server URL is recorded before the request so that the error reason added in
                // the catch names it even when the request itself fails.
                URL = docServerManager.LegalDocumentsUrl;

                LegalDocumentRequestParams request = new LegalDocumentRequestParams(config: ConfigBase.ApplicationSettings);
                request.Product = "DentalCAD-SmileDesignIfv";
                request.RequestedDocuments = new List<LegalDocType>(1) { LegalDocType.LEGDOC_SMILE_PHOTO };

                LegalDocumentResponse response = await docServerManager.RequestDocumentsFromServer(request, progress: null);

                // A URL reported by the response replaces the manager's base URL, so the error
                // reason names the address that was actually requested.
                if (!string.IsNullOrWhiteSpace(response.URLOfRequest))
                {
                    URL = response.URLOfRequest;
                }

                // Product and version are added to the reason before the status checks, so every
                // failure below reports them.
                reason += ",Product=" + request.Product + ",ProductVersion=" + request.ProductVersionString;

                if (response?.Exception != null)
                {
                    throw response.Exception;
                }

                // Success alone is not enough: a success without documents also falls through to
                // the LegalDocumentResponseException below.
                if (response.Status == DocumentsResponseStatus.SUCCESS)
                {
                    if (response.LegalDocs != null && response.LegalDocs.Count > 0)
                    {
                        return response.LegalDocs.First().Content;
                    }
                }

                // Thrown inside the try on purpose, so that a bad status goes through the same
                // notification and reporting path as transport errors.
                throw new LegalDocumentResponseException(response.Status);
            }
            catch (Exception e)
            {
                reason += ",URL=" + URL;
                // A cancelled request returns null silently. The caller then treats it like a
                // missing text and marks the service unavailable.
                if (DentalService.IsOperationCancelledExceptionOrSimilarCause(e))
                {
                    return null;
                }
                // If the portal-related notification helper does not handle the exception, it is
                // reported as an error, wrapped with the method name and the request reason.
                if (!SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(e, "SmileDesign.LegalTextMissing", "SmileDesign.UploadingPicture",
                    reason: reason, optionalTitle: null))
                {
                    ErrorReporting.HandleException(new LegalDocumentClientException("SmileDesignPhotoService." + nameof(GetTextForApproval) + ".LegalDocumentFailed", e),
                        true, "RequestReason=" + reason, true);
                }

                return null;
            }
        }

        #region EULA Methods

        /// <summary>
        /// Checks only settings, never the network. The checks run in order: the portal client must
        /// be enabled, the cloud backend must not be forbidden, image alignment must allow cloud
        /// features, the backend must be enabled or the user may be asked to enable it, and the
        /// session must not have turned the feature off.
        /// </summary>
        public static bool IsCloudFeaturesPotentiallyEnabled(bool considerEnabledPerCase)
        {
            if (!ApplicationSettings.PortalClientEnabled)
            {
                return false;
            }

            if (ApplicationSettings.CloudBackendForbidden)
            {
                return false;
            }

            if (!ApplicationSettings.SmileDesignEnableCloudFeaturesAllowEnableInImageAlign)
            {
                return false;
            }

            if (!ApplicationSettings.CloudBackendEnabled && !ApplicationSettings.CloudBackendAllowAskUserToEnable)
            {
                return false;
            }

            // A session value that was never set counts as allowed.
            if (!ApplicationSettings.SmileDesignEnableCloudFeaturesAllowForThisUserSession.GetValueOrDefault(true))
            {
                return false;
            }

            // && binds tighter than ||, so this is the global flag OR (per-case requested AND
            // per-case button allowed). Example: global off, considerEnabledPerCase true and
            // per-case button allowed gives true; the same values with considerEnabledPerCase
            // false give false.
            return ApplicationSettings.SmileDesignEnableCloudFeatures || considerEnabledPerCase && ApplicationSettings.SmileDesignEnableCloudFeaturesAllowEnablePerCaseWithButton;
        }

        /// <summary>
        /// Checks whether the cloud features may be used for the automatic registration of the given image
        /// </summary>
        /// <param name="image">Image under consideration</param>
        /// <param name="considerEnabledPerCase">Include the settings value of per case processing</param>
        public static bool IsCloudFeaturesPotentiallyEnabledForPhotoIntegration(Image2DPart image, bool considerEnabledPerCase = false)
        {
            // The settings check runs first and short-circuits, so the image-based registration
            // check only runs when the settings allow cloud use and the image is not null.
            return IsCloudFeaturesPotentiallyEnabled(considerEnabledPerCase) && image != null && SmileDesignUtils.IsAutomaticImageJawRegistrationPossible(image);
        }

        /// <summary>
        /// Checks whether the cloud features are enabled and the EULA has been accepted, asking the user if needed
        /// </summary>
        /// <param name="part">Part under consideration</param>
        /// <param name="ignore">Ignore this image</param>
        /// <param name="forceEulaCheckIfNotAlready">Is true, if consent is required immediately, shows the notification, even if the consent has been given / declined in this session, and assumes the api is available</param>
        /// <param name="messageType">Control whether to show messagebox or not in tasks</param>
        /// <param name="requestReason">Provide request reason. Can be null in general.</param>
        /// <param name="ignoreIsCloudFeaturesEnabled">Internally, we want to to ignore the global settings</param>
        /// <param name="considerEnabledPerCase">Include the settings value of per case processing. Usually most operations which better also check the part load state for that - otherwise the feature is potentially unusable when registration setting is on, but may not be started yet (because need cloud flag)</param>
        public async Task<bool> IsCloudFeaturesEnabledAndEulaAccepted(ToothPart part = null, Image2DPart ignore = null,
            bool forceEulaCheckIfNotAlready = false, MessageType messageType = MessageType.Notification, string requestReason = null, bool ignoreIsCloudFeaturesEnabled = false, bool considerEnabledPerCase = false)
        {
            // ignoreIsCloudFeaturesEnabled skips only the settings gate. The consent check below
            // still runs, including the login and the question to the user.
            if (!IsCloudFeaturesPotentiallyEnabled(considerEnabledPerCase) && !ignoreIsCloudFeaturesEnabled)
            {
                return false;
            }

            return await IsEulaAcceptedOrCheck(part, ignore, forceEulaCheckIfNotAlready, messageType, requestReason);
        }

        /// <summary>
        /// Check whether the EULA has been accepted or not
        /// </summary>
        /// <param name="part">Tooth for which the EULA should be accepted</param>
        /// <param name="ignore">Helper to quickly ignore an image as the image is not added to the viewer obects list yet</param>
        public bool? IsEulaAccepted(ToothPart part = null, Image2DPart ignore = null)
        {
            // The part's own answer wins. When the part has none, or no part is given, any image
            // part in the scene that carries an answer is used instead.
            int? agreed = null;
            if (part != null)
            {
                agreed = part.GetMeshData_Int(DataKeyEulaConsent);
            }

            // The fallback takes the first IMAGE part, or the first updated-image part whose
            // parent is not ignore, that has a consent value, skipping ignore itself. This way an
            // image that is being replaced cannot answer for itself through its old entry.
            if (!agreed.HasValue)
            {
                // Not consensus in this, but likely just trivial case, it was not called for a specific part, and check any part if eula already given
                ViewerObject other = _model.Scene.ViewerObjects.Where(vo => vo != ignore && ((vo as ToothPart)?.PartType == ToothPartType.IMAGE
                || ((vo as ToothPart)?.PartType == ToothPartType.FIRST_LEVEL_PART_UPDATED_IMAGE && (ignore == null || ((vo as Image2DPart)?.ParentImage != ignore))))).FirstOrDefault(vo => ((ToothPart)vo).GetMeshData_Int(DataKeyEulaConsent).HasValue);

                if (other != null)
                {
                    if (other is ToothPart imageOther)
                    {
                        agreed = imageOther.GetMeshData_Int(DataKeyEulaConsent);
                    }
                }
            }

            // Any stored value other than 1 means declined. SetEULACheck stores 0 for a refusal,
            // so this method returns false for it and null only when no part has an answer at all.
            if (agreed.HasValue)
            {
                return agreed.Value == 1;
            }

            return null;
        }

        /// <summary>
        /// Check whether the EULA has been accepted or not
        /// </summary>
        /// <param name="part">Tooth for which the EULA should be accepted</param>
        /// <param name="ignore">Helper to quickly ignore an image as the image is not added to the viewer obects list yet</param>
        /// <param name="forceEulaCheckIfNotAlready">Is true, if consent is required immediately, shows the notification, even if the consent has been given / declined in this session, and assumes the api is available</param>
        /// <param name="messageType">Control whether to show messagebox or not in tasks</param>
        /// <param name="callerReason">Identify caller funtion where request is processed, always use the function name of caller. Only used for debug log messages</param>
        /// <param name="askForFutureUsageForExampleForUserSettings">This allows to ask the user without that nothing is touched. Required currently for global user settings</param>
        public async Task<bool> IsEulaAcceptedOrCheck(ToothPart part, Image2DPart ignore, bool forceEulaCheckIfNotAlready, MessageType messageType, string callerReason = null, bool askForFutureUsageForExampleForUserSettings = false)
        {
            // The stored answer is only looked up for a given part. Without a part, result stays
            // null and the method continues to the online path.
            var result = part != null ? IsEulaAccepted(part, ignore) : null;
            if (result != null && !askForFutureUsageForExampleForUserSettings) // Due to readd from trigger options force recheck e.g from settings
            {
                // A stored acceptance is always returned. A stored refusal is returned unless the
                // caller forces a check, in which case the user is asked again.
                if (!forceEulaCheckIfNotAlready || result.Value == true)
                {
                    return result.Value;
                }
            }

            // Without a part, only the user-settings path may go online. Other callers get false,
            // because there is nowhere to store the answer.
            if (part == null && !askForFutureUsageForExampleForUserSettings)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(callerReason))
            {
                callerReason = "Unknown";
            }

            // Common prefix for the session events of this check. Example: with no caller reason
            // the events read SmilePhotoIsEulaAcceptedOrCheckOnline(Reason="Unknown",
            // Status=AskingUser) and so on, one per step.
            string sessionPrefix = $"SmilePhotoIsEulaAcceptedOrCheckOnline(Reason=\"{callerReason}\"";

            // Once a failure has marked the service unavailable, non-forced checks stop here
            // without contacting the portal again. A forced check always tries once more.
            if (!forceEulaCheckIfNotAlready && DentalServiceAvailable == false)
            {
                ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=SkippedDueToDentalServiceAvailableIsFalse)");
                return false;
            }

            ErrorReporting.AddSessionEvent($"{sessionPrefix})");

            // From here on, each failure branch sets the state to false, and reaching the question
            // to the user sets it to true. An early return while no portal service exists leaves
            // it at null.
            DentalServiceAvailableResetDueToRestart();

            if (WebPortalService.Current == null)
            {
                return false;
            }

            // For classic offline cases a login is not touched at all here. Ok because that also never works (is no ui option in offline-installations without additional settings for aggressive and preconfigured login)
            // But do check that the cloud feature is available else dead end

            if (!WebPortalService.Current.IsUserLoggedIn())
            {
                ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=UserNotLoggedIn_TryingToLogin)");

                // Tries an interactive login with the active account. If there is no account, null
                // user id and provider are passed.
                IAccount account = WebPortalService.Current.GetActiveAccount();

                if (!await WebPortalService.Current.LoginUserAsync(account?.UserId, account?.IdentityProvider, silentOnly: null, interactiveOnly: true))
                {
                    ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=UserNotLoggedIn_TryingToLoginFailed)");

                    SolverenNotificationWithRelationToOnlinePortals.Show("DentalServices.CloudFeaturesNotLoggedInCorrectly", "SmileDesignSmilePhotoService.CloudNotAvailable.Title", MessageBoxImage.Error, true, $"SmilePhotoIsEulaAcceptedOrCheckOnline_{callerReason}", null, "", "", null, null, false, "");

                    // A failed login marks the service unavailable, so following non-forced checks
                    // end at the early return above.
                    DentalServiceAvailable = false;

                    return false;
                }
            }

            ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=GetTextForApprovalFromLegalServer)");

            // Fetched on every online check, even when a decision is stored. The hash of the text
            // decides below whether that decision still applies.
            string approval = await GetTextForApproval();

            if (string.IsNullOrEmpty(approval))
            {
                ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=GetTextForApprovalFromLegalServerFailed)");

                // GetTextForApproval has already shown or reported its own failure. This extra
                // warning only appears for callers that asked for a message box.
                if (messageType == MessageType.MessageBox)
                {
                    SmileDesignUtils.ShowNotification("SmileDesign.LegalTextMissing", "SmileDesignSmilePhotoService.CloudNotAvailable.Title", MessageBoxImage.Warning, messageType);
                }

                DentalServiceAvailable = false;

                return false;
            }

            ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=GetTextForApprovalFromLegalServerSucceeded)");

            // Try to get existing approval status (one time for all patches if same accepted text)
            if (ApplicationSettings.SmileDesignCloudFeaturesDontShowEULABoxAgain && !askForFutureUsageForExampleForUserSettings)
            {
                // The stored decision is keyed by user and text hash (see
                // GenerateSoftwareEULAInformationHash), so a changed legal text or another
                // logged-in user has no entry and is asked again. A result of 1 means accepted, -1
                // means declined, and anything else means not stored.
                int alreadySeenResult = SolverenAppInfo.GetSoftwareEULAInformationMessageBoxPresented(hash: GenerateSoftwareEULAInformationHash(approval));
                if (alreadySeenResult == 1)
                {
                    SetEULACheck(part, true);

                    return true;
                }

                // A remembered refusal is copied to the part. Only a forced check goes on to ask
                // the user anyway.
                if (alreadySeenResult == -1)
                {
                    SetEULACheck(part, false);

                    if (!forceEulaCheckIfNotAlready)
                    {
                        return false;
                    }
                }
            }

            // Both links must be present, because the consent text embeds them as hyperlinks.
            // Without them the dialog is not shown at all.
            var urlOfTermsAndConditions = SmileDesignUtils.GetLegalDocumentTermsAndConditionsLink();
            var urlOfPrivacyNotice = SmileDesignUtils.GetLegalDocumentPrivacyNoticeLink();
            if (string.IsNullOrEmpty(urlOfTermsAndConditions) || string.IsNullOrEmpty(urlOfPrivacyNotice))
            {
                ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=ErrorWebPortalPrivacyOrTermsRetrievalFailed)");

                // Only the first missing link is named in the notification, terms of use before
                // privacy notice. Neither is shown while the service is already marked
                // unavailable.
                if (DentalServiceAvailable != false && string.IsNullOrWhiteSpace(urlOfTermsAndConditions))
                {
                    SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(null, "SmileDesign.LegalTextMissing", "SmileDesignSmilePhotoService.CloudNotAvailable.Title",
                        reason: $"WebPortalClientLegalDocumentLink_SmilePhotoTermsAndConditionsNotAvailable_{callerReason}");
                }
                else if (DentalServiceAvailable != false && string.IsNullOrWhiteSpace(urlOfPrivacyNotice))
                {
                    SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(null, "SmileDesign.LegalTextMissing", "SmileDesignSmilePhotoService.CloudNotAvailable.Title",
                        reason: $"WebPortalClientLegalDocumentLink_SmilePhotoPrivacyNoticeNotAvailable_{callerReason}");
                }

                if (messageType == MessageType.MessageBox)
                {
                    SmileDesignUtils.ShowNotification("SmileDesignSmilePhotoService.CloudNotAvailable", "SmileDesignSmilePhotoService.CloudNotAvailable.Title", MessageBoxImage.Warning, messageType);
                }

                DentalServiceAvailable = false;

                return false;
            }

            ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=AskingUser)");

            // Set before the dialog. Everything needed to ask has been reached, whatever the user
            // then answers.
            DentalServiceAvailable = true;

            // Ask for approval
            List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>{
                    new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.Confirm"],
                        tooltip: ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.Confirm.ToolTip"],imageSource: ConfigBase.Icon["Ok.Icon"]),

                    new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.Decline"],
                        tooltip: ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.Decline.ToolTip"],imageSource: ConfigBase.Icon["Cancel.Icon"])
                };

            // Receives the formatted pieces of the consent text: plain text and hyperlinks, in
            // display order.
            List<Inline> outStringList = new List<Inline>();

            string texttoshow = approval;

            // The accept placeholder is replaced by the translated caption of the confirm button,
            // so the text refers to the button the user really sees.
            texttoshow = texttoshow.Replace("[Accept]", ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.Confirm"]);

            // Each call takes the remaining text and one placeholder, adds inlines for that part
            // to outStringList, and returns the text that is still left. The second call works on
            // what the first returned, so the placeholders are expected in this order.
            texttoshow = WebBrowserHelper.AddTextBeforeAndHyperlink(texttoshow, "[my.welnodor Terms of Use]", ConfigBase.Translation["SmileDesignSmilePhotoService.TermsAndConditions"], urlOfTermsAndConditions, outStringList);
            texttoshow = WebBrowserHelper.AddTextBeforeAndHyperlink(texttoshow, "[Data Protection Agreement]", ConfigBase.Translation["SmileDesignSmilePhotoService.PrivacyNotice"], urlOfPrivacyNotice, outStringList);

            // Output rest of text
            outStringList.Add(new Run(texttoshow));

            // The text sits in a scroll viewer whose height is limited by a setting, so a long
            // legal text does not make the dialog grow past the screen.
            ScrollViewer detailsContent = new ScrollViewer() { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            TextBlock contentText = new TextBlock();
            contentText.SetResourceReference(TextBlock.FontSizeProperty, "ContentFontSize");
            contentText.TextWrapping = TextWrapping.Wrap;
            contentText.Inlines.Clear();

            foreach (var item in outStringList)
            {
                contentText.Inlines.Add(item);
            }

            detailsContent.Content = contentText;

            detailsContent.MaxHeight = ApplicationSettings.SmileDesignCloudFeaturesEulaMaxHeight;

            MultiMessageBox.AdditionalOptions additionalOptions = new MultiMessageBox.AdditionalOptions();
            additionalOptions.DetailsContent = detailsContent;
            additionalOptions.DetailsTextHeader = ConfigBase.Translation["CloudFeatureTermsAndConditionTitle"];
            additionalOptions.DetailsExpandedByDefault = ApplicationSettings.SmileDesignCloudFeaturesEulaExpanded;
            additionalOptions.DoItForAllCheckBox = false;
            additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault = ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.RememberThisSelection"];
            additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip = ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.RememberThisSelection.ToolTip"];

            // Show returns the index of the pressed button. Index 0 is the confirm button in the
            // list above, so any other result, including closing the dialog, counts as a refusal.
            bool eulaAccepted = MultiMessageBox.Show(ConfigBase.Translation["SmileDesignSmilePhotoService.SmileCreatorCloudFeatures"],
                ConfigBase.Translation["SmileDesignSmilePhotoService.SmileCreatorCloudFeatures.Description"], "", null, buttons, null, additionalOptions) == 0;

            // We are still here, but EULA has been declined, while the Don't ask again is a contradiction. Reask in this case with a message that let user know enough and do not overcomplicate the semantics of this settings flag to be able to decline a finite set of EULA texts independently
            if (additionalOptions.DoItForAllCheckBoxResult.GetValueOrDefault() && !eulaAccepted)
            {
                // Cancel in this confirmation restarts the whole check through recursion: the text
                // is fetched again and the consent dialog shown again. OK keeps the refusal
                // together with the remember choice.
                if (SolverenMessageBox.Show(ConfigBase.Translation["SmileDesignSmilePhotoService.LicenseAgreement.RememberThisSelection.DisabledAsk"], ConfigBase.Translation["SmileDesignSmilePhotoService.SmileCreatorCloudFeatures"], MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return await IsEulaAcceptedOrCheck(part, ignore, forceEulaCheckIfNotAlready, messageType, callerReason, askForFutureUsageForExampleForUserSettings);
                }
            }

            // On the user-settings path nothing is written to any part, because the answer there
            // is about future use only.
            if (part != null && !askForFutureUsageForExampleForUserSettings)
            {
                SetEULACheck(part, eulaAccepted);
            }

            // A remembered answer is stored per user and text hash and turns on the setting that
            // skips the dialog. A remembered refusal also turns off the global cloud feature
            // setting.
            if (additionalOptions.DoItForAllCheckBoxResult.GetValueOrDefault())
            {
                if (eulaAccepted)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmilePhotoService.LicenseAgreement.UserConfirmed.ForAll");

                    ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=AskingUserConfirmedForAll)");
                }
                else
                {
                    SolverenAppInfo.StatisticsLogUsage("SmilePhotoService.LicenseAgreement.UserDeclined.ForAll");

                    ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=AskingUserDeclinedForAll)");
                }

                // user settings by setting args. Declined=-1 Undefined=0 , Accepted=1

                SolverenAppInfo.SetSoftwareEULAInformationMessageBoxPresented(hash: GenerateSoftwareEULAInformationHash(approval), newState: eulaAccepted ? 1 : -1);
                // Applied as if the user had changed the setting, so the skip-dialog flag is kept
                // beyond this session.
                Setting setting = new ("SmileDesignCloudFeaturesDontShowEULABoxAgain");
                setting.CurrentValue = true;
                setting.WasModifiedByUser = true;
                setting.ApplySetting(out _);

                if (!eulaAccepted)
                {
                    Setting settingSmilePhotoAnalysis = new("SmileDesignEnableCloudFeatures");
                    settingSmilePhotoAnalysis.CurrentValue = false;
                    settingSmilePhotoAnalysis.WasModifiedByUser = true;
                    settingSmilePhotoAnalysis.ApplySetting(out _);
                }
            }
            else
            {
                if (eulaAccepted)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmilePhotoService.LicenseAgreement.UserConfirmed");

                    ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=AskingUserConfirmed)");
                }
                else
                {
                    SolverenAppInfo.StatisticsLogUsage("SmilePhotoService.LicenseAgreement.UserDeclined");

                    ErrorReporting.AddSessionEvent($"{sessionPrefix}, Status=AskingUserDeclined)");
                }

                // When the user answers from the settings without remembering, the skip-dialog
                // flag is cleared, so the next case-level check shows the dialog again.
                if (askForFutureUsageForExampleForUserSettings)
                {
                    Setting setting = new("SmileDesignCloudFeaturesDontShowEULABoxAgain");
                    setting.CurrentValue = false;
                    setting.WasModifiedByUser = true;
                    setting.ApplySetting(out _);
                }
            }

            // For a part, this answer has also been stored through SetEULACheck, so later calls
            // for the same part return it without going online unless forced.
            return eulaAccepted;
        }

        /// <summary>
        /// Used by the user settings. It runs the check without a part, forced, with message boxes
        /// and in settings mode, on a temporary service built for the singleton model. The result
        /// is null when the check was cancelled or threw.
        /// </summary>
        public static async Task<bool?> AskEulaAcceptedOrCheckGenerallyForUserSettings()
        {
            try
            {
                var photoService = new SmileDesignSmilePhotoService(SmileDesignModel.Instance);
                var result = await photoService.IsEulaAcceptedOrCheck(null, null, true, MessageType.MessageBox, "SmileDesignEnableCloudFeatures_UserSettings", true);

                return result;
            }
            catch (Exception e)
            {
                if (DentalService.IsOperationCancelledExceptionOrSimilarCause(e))
                {
                    return null;
                }

                // Any other error is reported under a fixed name and turned into null, so the
                // settings page never sees an exception from the check.
                ErrorReporting.HandleException(new Exception("AskEulaAcceptedOrCheckGenerallyForUserSettingsError", e));
                return null;
            }
        }

        /// <summary>
        /// Set the EULA from dialog asnwer
        /// </summary>
        /// <param name="part">Tooth for which the EULA should be accepted</param>
        /// <param name="agreed">true if EULA accepted, false declined</param>
        private void SetEULACheck(ToothPart part, bool agreed)
        {
            // A refusal is stored as 0 and not as -1. IsEulaAccepted only tests for 1, so both
            // mean declined for a part.
            var state = agreed ? 1 : 0;

            if (part != null)
            {
                part.SetMeshData_Int(DataKeyEulaConsent, state);
            }
        }
        #endregion

        /// <summary>
        /// Returns the key of the uploaded photo and starts the upload only when the image has no
        /// usable upload task. Every service call passes this method as a callback, so
        /// registration, smile lines, picture check and rendering for one image share a single
        /// upload.
        /// </summary>
        private async Task<string> GetImageKey(Image2DPart image, ServiceRequestReason serviceRequestReason, 
            CancellationTokenSource cts, KeyValuePair<string, string>[] authentication = null, IProgress<string> progress = null)
        {
            TaskContainer container = TryGetOrCreateContainer(image);

            // A running upload, or one that finished, is reused; a finished upload that produced
            // no key is reused too and gives null again. Only a cancelled or faulted upload is
            // started anew.
            if (container.UploadImage != null && !container.UploadImage.IsCanceled && !container.UploadImage.IsFaulted)
            {
                return await container.UploadImage;
            }

            // Stored before it is awaited, so concurrent callers for the same image find and share
            // this task instead of uploading a second time.
            container.UploadImage = UploadImage(image, serviceRequestReason, cts, authentication, progress);

            return await container.UploadImage;
        }

        /// <summary>
        /// Converts the WPF bitmap of the image and sends it through the photo service, returning
        /// the key the service assigns. It returns null when the service gives no key and throws
        /// when the call fails.
        /// </summary>
        private async Task<string> UploadImage(Image2DPart image, ServiceRequestReason serviceRequestReason, CancellationTokenSource cts,
            KeyValuePair<string, string>[] authentication = null, IProgress<string> progress = null)
        {
            var bitmap = IconProvider.BitmapWPFToBitmap(image.BitmapImage);

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.UploadingPicture");
            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.UploadingPicture", includeStackTrace: false, serviceRequestReason: serviceRequestReason?.ToSessionEventString());

            Exception thrownException = null;
            // Exceptions that the filter classifies as common RPC exceptions leave Invoke
            // directly. Any other exception is captured, the lambda returns null, and the
            // exception is thrown again after Invoke returns and the failure has been logged.
            var imageKey = await DentalServices.DentalService.Invoke(factory => factory.CreateSmilePhotoService(), async service =>
            {
                try
                {
                    return await service.UploadImage(bitmap, authentication, progress);
                }
                catch (Exception e) when (DentalService.IsCommonRpcException(e, service, nameof(service.UploadImage), serviceRequestReason))
                {
                    throw;
                }
                catch (Exception e)
                {
                    thrownException = e;
                }

                return null;
            }, nameof(UploadImage), serviceRequestReason, cts.Token);

            if (thrownException != null)
            {
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.UploadingPicture.FailedWithException");
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.UploadingPicture.FailedWithException", nameof(UploadImage), null, serviceRequestReason?.ToSessionEventString());

                throw thrownException;
            }

            // An empty or whitespace key counts as a failed upload but is returned as null rather
            // than thrown, so the service call that asked for the key decides what happens next.
            if (string.IsNullOrWhiteSpace(imageKey))
            {
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.UploadingPicture.Failed");
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.UploadingPicture.FailedWithException", nameof(UploadImage), null, serviceRequestReason?.ToSessionEventString());

                return null;
            }

            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.UploadedPicture", includeStackTrace: false, serviceRequestReason: serviceRequestReason?.ToSessionEventString());
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.UploadingPicture.Done");

            return imageKey;
        }

        // https://stackoverflow.com/questions/23651818/simple-way-to-determine-if-a-task-will-throw-in-a-continuation
        private async Task<bool> IsTaskRespawnedNeeded(Task task)
        {
            // Obviously needed, wa do not have a respwan yet
            if (task == null)
            {
                return true;
            }

            // Do not respawn, this will lead to double execution error potentially (wait until completed: task is running no respawn needed . task is canceled: respawn is needed, task has exception: respawn of a user png switch is needed but for any other service respawn is not needed)
            if (!task.IsCompleted)
            {
                return false;
            }

            // If a task has been canceled we want to allow respawn
            if (task.IsCanceled)
            {
                return true;
            }

            // We could use "await task.ContinueWith(IsUserCauseOrSimilarUnhandled, TaskContinuationOptions.ExecuteSynchronously)" but the "User Uploads new Image - Callers that use already existing Task in DictionaryList" is relevant for us
            try
            {
                // Rethrows the stored exception of a faulted task so that the catch blocks below
                // can sort it by type.
                await task; // Wait until completed or exception thrown, returns immediately for completed tasks
            }
            catch (TaskCanceledException)
            {
                // Cancellations, an unavailable service and unknown errors all allow a new
                // attempt, just like the general catch at the end.
                return true;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
            catch (RpcException e)
            {
                // An internal RPC status is the one failure that blocks a new attempt. The service
                // has processed the image and rejected it, so sending it again would give the same
                // result.
                if (e.StatusCode == StatusCode.Internal)
                {
                    return false;
                }

                return true;
            }
            catch (DentalServiceNotAvailableException)
            {
                return true;
            }
            catch (Exception)
            {
                return true;
            }

            // The task finished successfully, so its result is still valid and no new task is
            // needed.
            return false;
        }

        #region AutomaticAlignment

        #region PhotoIntegration
        /// <summary>
        /// Returns the running or finished registration task of the image, or null when none was
        /// spawned. It does not start anything.
        /// </summary>
        public Task<PhotoIntegrationData> GetPhotoIntegrationTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                return container.PhotoIntegration?.Task;
            }

            return null;
        }

        /// <summary>
        /// Starts automatic registration of the photo against the jaw unless a valid task exists,
        /// and stores it without awaiting it. Results are collected later with
        /// AwaitPhotoIntegrationTaskWithHourGlass. The optional callbacks let the same service call
        /// also produce the picture check and smile line tasks.
        /// </summary>
        public async Task SpawnPhotoIntegrationTask(Image2DPart image, bool persist, bool spawnCheckPictureTask, bool spawnGenerateHelperLinesTask, ServiceRequestReason serviceRequestReasonOrNull, CancellationTokenSource cts = null, Progress<string> progress = null)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer containerCurrent))
            {
                // A running or successful registration is kept, and so is one that failed with an
                // internal RPC status. In those cases the given cts and progress are not used.
                if (!await IsTaskRespawnedNeeded(containerCurrent.PhotoIntegration?.Task))
                {
                    // Task still ok
                    return;
                }
            }

            // Reset - very important the model matching otherwise wrong call sites take wrong decision
            if (persist)
            {
                // GenerateAutomaticPhotoIntegration stores its result again when it ends, so while
                // the new task runs the model holds no registration data from the previous one.
                _model.StoreAutomaticPhotoIntegrationData(null);
            }

            TaskContainer container = TryGetOrCreateContainer(image);

            // The passed cts and progress may be null; the extension then creates its own. The job
            // below gets the extension's instances so that cancelling through the container really
            // reaches it.
            container.PhotoIntegration = new TaskExtension<PhotoIntegrationData>(ConfigBase.Translation["SmileDesign.AutomaticRegistration.NotificationTitle"], cts, progress);
            container.PhotoIntegration.ProgressValue = ConfigBase.Translation["SmileDesign.UploadingPicture"];

            // Each callback is null when the container already has a valid task of that kind. The
            // service call then produces no second picture check or smile line task.
            var alsoCheckPictureAndReturnResultsInThisActionOrNull = spawnCheckPictureTask ? SpawnCheckPictureTask_CheckPictureAndReturnResultsInThisAction(container) : null;
            var alsoCreateSmileLinesInThisActionOrNull = spawnGenerateHelperLinesTask ? SpawnGenerateHelperSmileLinesTask_ReturnResultsInThisAction(container) : null;

            container.PhotoIntegration.Task = GenerateAutomaticPhotoIntegration(image, persist, alsoCheckPictureAndReturnResultsInThisActionOrNull, alsoCreateSmileLinesInThisActionOrNull, serviceRequestReasonOrNull, container.PhotoIntegration.Cts, container.PhotoIntegration.Progress);
        }

        /// <summary>
        /// Awaits a job and turns any failure into a notification with the job's title before
        /// rethrowing it or returning default. The inner await always rethrows, so the notification
        /// is shown even when the caller asked to suppress the exception.
        /// </summary>
        private async Task<T> AwaitTask<T>(TaskExtension<T> extension, bool rethrowException,
            MessageType messageType, bool withHourGlass, ServiceRequestReason serviceRequestReasonOrNull)
        {
            if (extension == null)
            {
                return default;
            }

            try
            {
                // The model's main window is the owner of the hourglass.
                return await extension.AwaitTask(_model.MainWindow, true, withHourGlass: withHourGlass);
            }
            catch (Exception e)
            {
                // Runs before the rethrow decision, so a failure is shown exactly once here,
                // whatever the caller does with it afterwards.
                HandleException(e, serviceRequestReasonOrNull, extension.NotificationTitle, messageType);

                if (rethrowException)
                {
                    throw;
                }
            }

            return default;
        }

        /// <summary>
        /// Awaits the image's registration job, with error handling, and marks the image as
        /// permanently not registrable when the service rejects it with an internal RPC status. The
        /// result is null when there is no job or when the job failed and rethrowException is
        /// false.
        /// </summary>
        public async Task<PhotoIntegrationData> AwaitPhotoIntegrationTaskWithHourGlass(Image2DPart image,
            bool rethrowException, bool withHourGlass, ServiceRequestReason serviceRequestReasonOrNull, MessageType messageType = MessageType.Notification)
        {
            if (!TaskContainers.TryGetValue(image, out TaskContainer container) || container.PhotoIntegration == null)
            {
                return null;
            }

            PhotoIntegrationData pid = null;

            bool isAutomaticPossible = true;
            try
            {
                // rethrowException is always true here so that the catches below see the
                // exception. Only after classifying it does this method honour the caller's own
                // flag.
                pid = await AwaitTask(container.PhotoIntegration, true, messageType, withHourGlass: withHourGlass, serviceRequestReasonOrNull);
            }
            catch (RpcException e)
            {
                // In case the image could not be aligned we don't want to try it again for each view
                // to not generate unnecessary traffic
                if (e.StatusCode == StatusCode.Internal)
                {
                    isAutomaticPossible = false;
                }

                if (rethrowException)
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellations and other errors leave the image registrable, so a later view may
                // start registration again.
                isAutomaticPossible = true;
                if (rethrowException)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                isAutomaticPossible = true;
                if (rethrowException)
                {
                    throw;
                }
            }

            // The failure flag is stored in mesh data and read through
            // IsImagePhotoIntegrationFailed, so the rejection also holds for later views of this
            // image.
            if (!isAutomaticPossible)
            {
                SetImagePhotoIntegrationFailed(image, true);
            }

            return pid;
        }

        /// <summary>
        /// Cancels through the token source the job was started with. A token source that has
        /// already been disposed makes Cancel throw ObjectDisposedException, which is only logged.
        /// </summary>
        public void CancelPhotoIntegrationTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                try
                {
                    container.PhotoIntegration?.Cts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.CancelFailedAlreadyDisposed");
                }
            }
        }

        /// <summary>
        /// True only when the flag was stored as 1. A missing value or 0 counts as not failed.
        /// </summary>
        public bool IsImagePhotoIntegrationFailed(Image2DPart imagePart)
        {
            return imagePart.GetMeshData_Int(DataKeyPhotoIntegrationFailed) == 1;
        }

        private void SetImagePhotoIntegrationFailed(Image2DPart imagePart, bool failed)
        {
            imagePart.SetMeshData_Int(DataKeyPhotoIntegrationFailed, failed ? 1 : 0);
        }

        /// <summary>
        /// Sends the segmented teeth of the jaw, the two base lines and gingiva parameters to the
        /// service and returns the computed registration. The photo itself is uploaded through the
        /// GetImageKey callback. The result is null when there is no jaw, no segmented tooth or no
        /// service result, and an exception is thrown when the call fails.
        /// </summary>
        private async Task<PhotoIntegrationData> GenerateAutomaticPhotoIntegration(Image2DPart image, bool persist, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPictureAndReturnResultsInThisActionOrNull, Action<Task<SmileLines>, CancellationTokenSource> alsoCreateSmileLinesInThisActionOrNull, ServiceRequestReason serviceRequestReasonOrNull, CancellationTokenSource cts = null, IProgress<string> progress = null)
        {
            // The check is made again below, after logging, so a missing jaw returns null both
            // before and after the start of the request is recorded.
            if (_model == null || _model.Jaw == null)
            {
                return null;
            }

            if (serviceRequestReasonOrNull == null)
            {
                serviceRequestReasonOrNull = new ServiceRequestReason(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateAutomaticPhotoIntegration));
            }

            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateAutomaticPhotoIntegration), includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateAutomaticPhotoIntegration.Starting");

            if (_model == null || _model.Jaw == null)
            {
                return null;
            }

            // progress and cts must not be null. Through SpawnPhotoIntegrationTask they always
            // come from a TaskExtension, which guarantees both.
            progress.Report(ConfigBase.Translation["SmileDesign.AutomaticRegistrationLoadingMessage"]);

            // All segmented teeth lying in the axis
            var teeth = _model.Jaw.AllPartsOfTypes(ToothPartTypeCollection.SegmentedToothPartTypes);

            if (teeth.Count == 0)
            {
                // Nothing to do
                return null;
            }

            // Coordinate here is always reference to y-axis, such that own coordinate system is not needed here, keep it simple
            var initialTransformation = _model.GetRotationFromAxisNasalToAxisY();
            // The model's rotation from the nasal axis to Y, applied to the X axis, gives the
            // rightward axis for the base lines. Without such a rotation the identity matrix is
            // used and the X axis is passed unchanged.
            var (baseLineUpper, baseLineLower) = CreateBaseLine(teeth, initialTransformation.GetValueOrDefault(Matrix4.Identity) * Vec3.AxisX);
            GingivaSurfaceParams gingivaSurfaceParams;

            gingivaSurfaceParams = CreateGingivaSurvaceParams();

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateAutomaticPhotoIntegration.Started");

            // service modifies parts inplace - so clone or transmit data because needed later (already use the move transforms for the parts we want to call it again)
            // For safety, calculate once and opy the full thing because it is used in the cloud (as serialization would happen in later usage anyway)
            var segmentedToothModelsInitial = SmileDesignUtils.GetPartMeshesMappedByToothNumber(teeth);

            // Captures non-RPC failures inside Invoke so that they can be logged and rethrown
            // after the call, the same way as in UploadImage.
            Exception thrownException = null;
            var pid = await DentalServices.DentalService.Invoke(factory => factory.CreateSmilePhotoService(), async service =>
            {
                try
                {
                    // The image key is requested through a callback, so the upload starts only
                    // when the service needs it and passes its authentication data. The two
                    // optional callbacks receive the picture check and smile line tasks that the
                    // same call creates.
                    var result = await service.CreatePhotoIntegration(auth => GetImageKey(image, serviceRequestReasonOrNull, cts, auth, progress), segmentedToothModelsInitial, baseLineUpper, baseLineLower, gingivaSurfaceParams, initialTransformation, alsoCheckPictureAndReturnResultsInThisActionOrNull, alsoCreateSmileLinesInThisActionOrNull, progress);

                    return result;
                }
                catch (Exception e) when (DentalService.IsCommonRpcException(e, service, nameof(service.CreatePhotoIntegration), serviceRequestReasonOrNull))
                {
                    throw;
                }
                catch (Exception e)
                {
                    thrownException = e;
                }

                return null;
            }, nameof(ISmilePhotoService.CreatePhotoIntegration), serviceRequestReasonOrNull, cts.Token);

            // Stored before the failure check, so after a failed call the model holds null,
            // matching the reset done when the job was spawned.
            if (persist)
            {
                _model.StoreAutomaticPhotoIntegrationData(pid);
            }

            if (thrownException != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateAutomaticPhotoIntegration) + ".FailedWithException", nameof(GenerateAutomaticPhotoIntegration), null, serviceRequestReasonOrNull?.ToSessionEventString());

                throw thrownException;
            }

            if (pid == null)
            {
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateAutomaticPhotoIntegration.Failed");
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateAutomaticPhotoIntegration) + ".Failed", nameof(GenerateAutomaticPhotoIntegration), null, serviceRequestReasonOrNull?.ToSessionEventString());

                return null;
            }

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateAutomaticPhotoIntegration.Finished");
            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateAutomaticPhotoIntegration) + ".Succeeded", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            return pid;
        }

        /// <summary>
        /// Builds the upper and lower base lines with the same width and height settings. Only the
        /// upper/lower flag differs between the two calls.
        /// </summary>
        private (List<Vec3>, List<Vec3>) CreateBaseLine(List<ToothPart> toothParts, Vec3 axisRight)
        {
            var baseLineWidth = ApplicationSettings.SmileDesignSmilePhotoServiceBaseLineWidth;
            var baseLineHeight = ApplicationSettings.SmileDesignSmilePhotoServiceBaseLineHeight;

            var upper = SmileDesignRealisticRenderingUtils.CalculateBaseLine(_model.Scene, _model.Jaw, toothParts, axisRight, true, baseLineWidth, baseLineHeight);
            var lower = SmileDesignRealisticRenderingUtils.CalculateBaseLine(_model.Scene, _model.Jaw, toothParts, axisRight, false, baseLineWidth, baseLineHeight);

            return (upper, lower);
        }

        /// <summary>
        /// Reads the gingiva thickness scales and the longitude and latitude resolution from the
        /// settings. Registration and rendering use the same values.
        /// </summary>
        private GingivaSurfaceParams CreateGingivaSurvaceParams()
        {
            var thickness0Scale = ApplicationSettings.SmileDesignSmilePhotoServiceGingivaLowThickness;
            var thickness1Scale = ApplicationSettings.SmileDesignSmilePhotoServiceGingivaHighThickness;

            var longitudeResolution = ApplicationSettings.SmileDesignSmilePhotoServiceGingivaLongitudeResolution;
            var latitudeResolution = ApplicationSettings.SmileDesignSmilePhotoServiceGingivaLatitudeResolution;

            return new GingivaSurfaceParams(thickness0Scale, thickness1Scale, longitudeResolution, latitudeResolution);
        }
        #endregion

        #region PhotoRealisticResult

        /// <summary>
        /// Checks whether the stored preview still matches the current scene. When no hash is
        /// given, it is computed from the current tooth and gingiva shapes using the treatment
        /// options of the key and the hide-lower-jaw flag stored on the image. The result is false
        /// for a null part.
        /// </summary>
        public bool IsImageRealisticPreviewHashMatching(Image2DPart imagePart, string realisticPreviewKey, string realisticPreviewHash = null)
        {
            if (imagePart == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(realisticPreviewHash))
            {
                // Uses the flag from the last stored rendering, so the comparison is made for the
                // same view the stored image was rendered with.
                bool isHideLower = imagePart.GetMeshData_Int(DataKeyIsHideLowerJaw) == 1;

                realisticPreviewHash = GenerateHashStr(isHideLower, nameof(IsImageRealisticPreviewHashMatching), realisticPreviewKey);
            }

            return imagePart.GetMeshData_String(DataKeyRealisticPreviewHash) == realisticPreviewHash;
        }

        /// <summary>
        /// Writes a finished rendering's hash and its input details to the image. The hash must be
        /// present, because it was computed before the request and alone says which scene the image
        /// shows. The other values are only for later analysis of the logs.
        /// </summary>
        public void SetImageRealisticPreviewMeshMetaData(Image2DPart imagePart, GenerateRealisticPreviewImageResult result)
        {
            var photoIntegrationDataString = result?.CurrentHashStringThatDescribesPhotoSceneStatus;

            if (string.IsNullOrWhiteSpace(photoIntegrationDataString))
            {
                throw new ArgumentNullException("hash must be given because it must be created before the data is sent to the backend and then exactly that defines the content of the image (changes afterwards may violate it)");
            }

            imagePart.SetMeshData_String(DataKeyRealisticPreviewHash, photoIntegrationDataString);

            // Extended information for debugging in logs afterwards (cannot make atomic hash so it is not included in the hash itself, but needed for detail analysis what happened on which input, e.g sometimes user reports "Cloud render service says No picture or not taken recently"
            var serviceRequestReason = result?.ServiceRequestReason;
            if (serviceRequestReason != null)
            {
                imagePart.SetMeshData_String(DataKeyRealisticPreviewServiceRequestReason, serviceRequestReason.ToSessionEventString());
                // The time is written in a culture-independent, sortable form,
                // year-month-day-hour-minute-second separated by dashes, so logs from different
                // locales compare the same way.
                imagePart.SetMeshData_String(DataKeyRealisticPreviewServiceRequestTimeUtc, serviceRequestReason.TimeStampUtc.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture));
            }

            // Extra information to have all data in one place when analyzing logs
            imagePart.SetMeshData_Int(DataKeyIsHideLowerJaw, result.IsHideLower.GetValueOrDefault(false) ? 1 : 0);

            if (result.ToothShapesThatHaveBeenRenderedIntoTheImage != null)
            {
                imagePart.SetMeshData_String(DataKeyRealisticPreviewServiceInputToothShapes, ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(result.ToothShapesThatHaveBeenRenderedIntoTheImage));
                imagePart.SetMeshData_String(DataKeyRealisticPreviewServiceInputToothGingiva, ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(result.GingivaShapesThatHaveBeenRenderedIntoTheImage));

                // Ortho input is recorded as 1 when a rendered part is itself an ortho part, as 0
                // when rendered teeth have ortho parts but none of them was rendered, and as the
                // default value when no ortho parts exist at all.
                if (result.ToothShapesThatHaveBeenRenderedIntoTheImage.Any(x => ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan.Contains(x.PartType)))
                {
                    imagePart.SetMeshData_Int(DataKeyRealisticPreviewServiceInputIncludeOrtho, 1);
                }
                else
                {
                    if (result.ToothShapesThatHaveBeenRenderedIntoTheImage.Any(x => x.Tooth != null && x.Tooth.GetAllPartsByType(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan).Any()))
                    {
                        imagePart.SetMeshData_Int(DataKeyRealisticPreviewServiceInputIncludeOrtho, 0);
                    }
                    else
                    {
                        imagePart.SetMeshData_Int(DataKeyRealisticPreviewServiceInputIncludeOrtho, default);
                    }
                }
            }
        }

        /// <summary>
        /// A rendering failure is only remembered for the hash it failed with. Once the scene
        /// changes, the hash differs and a new attempt is allowed.
        /// </summary>
        public bool IsRealisticPreviewCalculationFailed(ToothPart part, string realisticPreviewKey, string currentHash)
        {
            if (part == null)
            {
                return false;
            }

            return part.GetMeshData_String(realisticPreviewKey + ".CalculationFailedHash") == currentHash;
        }

        /// <summary>
        /// The flag key is built from the preview key. Example: key "Front" is stored under
        /// "Front.CalculationFailedHash", so each preview key has its own failure marker.
        /// </summary>
        public void SetRealisticPreviewCalculationFailed(Image2DPart imagePart, string realisticPreviewKey, string currentHash)
        {
            imagePart.SetMeshData_String(realisticPreviewKey + ".CalculationFailedHash", currentHash);
        }

        /// <summary>
        /// Starts a realistic rendering of the image and stores the task without awaiting it.
        /// Unlike the other Spawn methods, it always replaces an existing rendering, because the
        /// scene may have changed since the last one.
        /// </summary>
        public void SpawnGenerateRealisticPreviewImageTask(Image2DPart image, string imageDescriptor, Jaw jaw, PhotoIntegrationData pid, TreatmentPlanOptions to, bool isHideLower, string currentHashStringThatDescribesPhotoSceneStatus, bool spawnCheckPictureTask, ImageSelection imageSelection, ServiceRequestReason serviceRequestReason, CancellationTokenSource cts = null, Progress<string> progress = null)
        {
            var container = TryGetOrCreateContainer(image);

            // After a task might start, the value is lost anyway -> Tasks are not reusable. But the respawn lead to double execute error. Hence forget the previous one
            if (container.RealisticRendering != null && container.RealisticRendering.Task != null)
            {
                // The replaced task keeps running but is handed to Forget with a log key, so any
                // later exception from it is only logged and is not left for anyone to await.
                container.RealisticRendering.Task.Forget("SmileCreator.RealisticImageGeneration.FailedWithException");
            }

            container.RealisticRendering = new TaskExtension<GenerateRealisticPreviewImageResult>(DentalConfig.ConfigBase.Translation["SmileDesign.RealisticImageGeneration.NotificationTitle"], cts, progress);
            container.RealisticRendering.ProgressValue = DentalConfig.ConfigBase.Translation["SmileDesign.UploadingPicture"];

            // May be null when a valid picture check task already exists; the rendering call then
            // creates no second one.
            var alsoCheckPictureAndReturnResultsInThisActionOrNull = spawnCheckPictureTask ? SpawnCheckPictureTask_CheckPictureAndReturnResultsInThisAction(container) : null;

            container.RealisticRendering.Task = GenerateRealisticPreviewImage(image, imageDescriptor, jaw, pid, alsoCheckPictureAndReturnResultsInThisActionOrNull, to, isHideLower, currentHashStringThatDescribesPhotoSceneStatus, imageSelection, serviceRequestReason, container.RealisticRendering.Cts, container.RealisticRendering.Progress);
        }

        /// <summary>
        /// Awaits the image's rendering job and reports whether it counts as a failed calculation.
        /// A failure flag means the original photo should be shown. For internal RPC errors and
        /// invalid operations the failure is also stored against the current hash, so later views
        /// do not request the same rendering again.
        /// </summary>
        public async Task<(GenerateRealisticPreviewImageResult realisticImageResult, bool realisticPreviewCalculationFailed)> 
            AwaitGenerateRealisticPreviewImageTaskWithHourGlass(Image2DPart image, string realisticPreviewKey, bool isHideLowerJaw,
                                                                bool rethrowException, bool withHourGlass, ServiceRequestReason serviceRequestReasonOrNull,
                                                                MessageType messageType = MessageType.Notification)
    {
            if (!TaskContainers.TryGetValue(image, out TaskContainer container) || container.RealisticRendering == null)
            {
                return (null, false);
            }

            GenerateRealisticPreviewImageResult realisticImageResult = null;
            System.Drawing.Image output = null;

            bool realisticPreviewCalculationFailed = false;

            try
            {
                realisticImageResult = await AwaitTask(container.RealisticRendering, true, messageType, withHourGlass, serviceRequestReasonOrNull);

                if (realisticImageResult != null)
                {
                    // Only the first output image is checked. A missing list, an empty list or an
                    // image of width 0 marks the calculation as failed, but, unlike the catches
                    // below, the failure is not stored on the image.
                    output = realisticImageResult.OutputImages != null && realisticImageResult.OutputImages.Count > 0 ? realisticImageResult.OutputImages[0] : null;
                    // In case of 'try again' later we don't want to start that again multiple times
                    // Such that we show the original image, even if it has not any shadow
                    if (output == null || output.Width == 0)
                    {
                        realisticPreviewCalculationFailed = true;
                    }
                }
            }
            catch (RpcException e)
            {
                // In case of error we don't want to try it again for each view
                // to not generate unnecessary traffic
                if (e.StatusCode == StatusCode.Internal)
                {
                    // The failure marker is computed from the current scene with the key's
                    // treatment options, so it matches the hash that
                    // IsRealisticPreviewCalculationFailed is later given for this key.
                    realisticPreviewCalculationFailed = true;

                    SetRealisticPreviewCalculationFailed(image, realisticPreviewKey, GenerateHashStr(isHideLowerJaw, nameof(SetRealisticPreviewCalculationFailed), realisticPreviewKey));
                }

                if (rethrowException)
                {
                    throw;
                }
            }
            catch (InvalidOperationException)
            {
                // An invalid operation is handled like a service-side rejection and stored at
                // once, whatever its status.
                realisticPreviewCalculationFailed = true;

                // In case of 'try again' later we don't want to start that again multiple times
                SetRealisticPreviewCalculationFailed(image, realisticPreviewKey, GenerateHashStr(isHideLowerJaw, nameof(SetRealisticPreviewCalculationFailed), realisticPreviewKey));

                // We don't want to try it again for each view
                // to not generate unnecessary traffic

                if (rethrowException)
                {
                    throw;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellations and unknown errors leave the flag false, so the next view may try
                // the rendering again.
                realisticPreviewCalculationFailed = false;

                if (rethrowException)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                realisticPreviewCalculationFailed = false;

                if (rethrowException)
                {
                    throw;
                }
            }

            return (realisticImageResult, realisticPreviewCalculationFailed);
        }

        /// <summary>
        /// Cancels the rendering through the token source it was started with. The task itself
        /// stays in the container.
        /// </summary>
        public void CancelRealisticPreviewImageTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                container.RealisticRendering?.Cts?.Cancel();
            }
        }

        // Simplify uniqueness as aggregate data string to debug service calculation issues based on hashes
        public static ServiceRequestReason ServiceRequestReasonGetExtendedByImageAndHashInformation(ServiceRequestReason requestReason, string imageDescriptor, string currentHashStringThatDescribesPhotoSceneStatus, bool? includeOrtho)
        {
            // Appends the image descriptor, the scene hash and, when known, the ortho flag to a
            // request reason, so that log entries can be matched to the exact rendering input. The
            // result is null when no reason is given.
            if (requestReason == null)
            {
                return null;
            }

            // Example: descriptor "Front", hash "abc" and includeOrtho true give
            // "-ImageFront-PhotoSceneHashabc-IncludeOrthoTrue". With includeOrtho null the last
            // part is left out.
            string reasonExtension = "-Image" + imageDescriptor + "-PhotoSceneHash" + currentHashStringThatDescribesPhotoSceneStatus;

            if (includeOrtho.HasValue)
            {
                reasonExtension += $"-IncludeOrtho{includeOrtho.Value}";
            }

            // Just a small optimization if already called many times. No failure if someone else uses the same logic embedded in a prefix also
            if (requestReason.Reason != null && requestReason.Reason.Contains(reasonExtension))
            {
                return requestReason;
            }

            // A new reason wraps the given one. Because of the check above, calling this method
            // again with the same inputs does not append the same text a second time.
            return new ServiceRequestReason(requestReason, reasonExtension);
        }

        /// <summary>
        /// Everything a rendering was computed from, kept with its output.
        /// SetImageRealisticPreviewMeshMetaData writes the hash and the input summaries from it to
        /// the image.
        /// </summary>
        public class GenerateRealisticPreviewImageResult
        {
            // Ordered list of parts (stay back lying parts first)
            public List<ToothPart> ToothShapesThatHaveBeenRenderedIntoTheImage;

            public List<ToothPart> ToothShapesThatHaveBeenUsedForSegmentation;

            public List<ToothPart> GingivaShapesThatHaveBeenRenderedIntoTheImage;

            public List<ToothPart> GingivaShapesThatHaveBeenUsedForSegmentation;

            public PhotoIntegrationData pid;

            public ServiceRequestReason ServiceRequestReason;

            public Image2DPart InputImage;

            public string InputImageDescriptor;

            public bool? IsHideLower;

            public string CurrentHashStringThatDescribesPhotoSceneStatus;

            /// <summary>
            /// May be empty or null after a failed call;
            /// AwaitGenerateRealisticPreviewImageTaskWithHourGlass then reports the calculation as
            /// failed.
            /// </summary>
            public List<System.Drawing.Bitmap> OutputImages;
        }

        /// <summary>
        /// Builds the tooth and gingiva models for the service and requests the rendered photo.
        /// Segmented teeth describe the scan as seen in the photo, and restorative parts describe
        /// the design to be drawn in. It returns null when there is nothing to render and throws on
        /// failure or cancellation. Otherwise it returns a result that also carries its inputs.
        /// </summary>
        private async Task<GenerateRealisticPreviewImageResult> GenerateRealisticPreviewImage(Image2DPart image, string imageDescriptor, Jaw jaw, PhotoIntegrationData pid, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPictureAndReturnResultsInThisActionOrNull, TreatmentPlanOptions to, bool isHideLower, string currentHashStringThatDescribesPhotoSceneStatus, ImageSelection imageSelection, ServiceRequestReason serviceRequestReasonOrNull, CancellationTokenSource cts = null, IProgress<string> progress = null)
        {
            // Stops before any logging or model building when the job was cancelled before it
            // started running.
            cts.Token.ThrowIfCancellationRequested();

            if (serviceRequestReasonOrNull == null)
            {
                serviceRequestReasonOrNull = new ServiceRequestReason(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage));
            }

            // The ortho value is null when the jaw or its treatment options are missing, otherwise
            // the session's include-ortho flag with a missing value read as false.
            serviceRequestReasonOrNull = ServiceRequestReasonGetExtendedByImageAndHashInformation(serviceRequestReasonOrNull, imageDescriptor, currentHashStringThatDescribesPhotoSceneStatus, jaw?.TreatmentPlanOptions == null ? null : jaw.TreatmentPlanOptions.InteractiveSessionIncludeOrthoPlans ?? false);

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateRealisticPreviewImage.Starting");
            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".Starting", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            progress.Report(DentalConfig.ConfigBase.Translation["SmileDesign.RealisticImageGenerationLoadingMessage"]);

            var segmentedParts = jaw.AllPartsOfTypes(ToothPartTypeCollection.SegmentedToothPartTypes);

            // isHideLower is passed as true or null, never false, so a visible lower jaw leaves
            // the choice to the helper's default.
            var checkedParts = SmileDesignUtils.GetToothShapeForImageRenderingConsideringTreatmentPlanningOptions(jaw, to, isHideLower: isHideLower ? true : null);

            var segmentedToothModels = segmentedParts.Count > 0 ? SmileDesignUtils.GetPartMeshesMappedByToothNumber(segmentedParts) : null;

            if (segmentedToothModels == null || segmentedToothModels.Count == 0)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".FailedBecauseNoSegmentedToothModels", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

                return null;
            }

            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedPartsUpper(ToothParts=\"" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(segmentedParts.Where(x => x.IsUpper == true).ToList()) + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedPartsLower(ToothParts=\"" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(segmentedParts.Where(x => x.IsLower == true).ToList()) + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".RestorativePartsUpper(ToothParts=\"" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(checkedParts.Where(x => x.IsUpper == true).ToList()) + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            if (!isHideLower)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".RestorativePartsLower(ToothParts=\"" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(checkedParts.Where(x => x.IsLower == true).ToList()) + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else
            {
                // When the lower jaw is hidden, its designed parts are dropped here. Segmented
                // lower teeth can still be added back by the union below.
                checkedParts.RemoveAll(tp => tp.IsLower == true);
            }

            // No real restorations based on points provide in the 3d viewer should replace these information in the cloud that are read from the men model
            // So we just take the union of the segmented part list and the list of already existing restorative parts. This causes that the background model is blurred by the service
            var restorativeParts = new List<ToothPart>(checkedParts);

            // For safety, check for jaws without restorations, or for service internal failures (lost some meshes?)
            foreach (var tp in segmentedParts)
            {
                // Example: designed teeth 11 and 21 and segmented teeth 11, 12, 21 and 22 give 11
                // and 21 from the design plus 12 and 22 from the scan. Each tooth number is
                // rendered once, and the design wins.
                if (restorativeParts.FirstOrDefault(x => x.ToothNumberString == tp.ToothNumberString) == null)
                {
                    restorativeParts.Add(tp);
                }
            }

            if (restorativeParts == null || restorativeParts.Count == 0)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".FailedBecauseNoToothModelsToRender", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

                return null;
            }

            // Uses the same mapping by tooth number as the segmented models, so the service can
            // pair each restorative model with its segmented tooth.
            var restorativeToothModels = restorativeParts.Count > 0 ? SmileDesignUtils.GetPartMeshesMappedByToothNumber(restorativeParts) : null;

            if (restorativeToothModels.Count == 0)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".FailedBecauseNoToothModelsToRenderDictionary", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

                return null;
            }

            // When several gingiva meshes match the upper segmented teeth, the one that belongs to
            // the most teeth is chosen; a single match is used as is. The same rule is applied
            // below to the lower jaw and to the designed gingiva.
            List<ToothPart> gingivaUpperPartsSegmented = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartsForGingivaLine(segmentedParts.Where(x => x.IsUpper == true), isGingivaFromSegmentation: true);
            var gingivaUpperSegmented = gingivaUpperPartsSegmented.FirstOrDefault();
            if (gingivaUpperPartsSegmented.Count > 1)
            {
                gingivaUpperSegmented = gingivaUpperPartsSegmented.MaxBy(x => x.Teeth.Count);

                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + $".SegmentedGingivaUpperAmbiguousWarning(GingivaPart=\"{gingivaUpperPartsSegmented.ToString()}\", GingivaParts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(gingivaUpperPartsSegmented)}\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else if (gingivaUpperSegmented != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedGingivaUpper(GingivaPart=\"" + gingivaUpperPartsSegmented.ToString() + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedGingivaUpperMissingWarning)", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }

            List<ToothPart> gingivaLowerPartsSegmented = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartsForGingivaLine(segmentedParts.Where(x => x.IsLower == true), isGingivaFromSegmentation: true);
            var gingivaLowerSegmented = gingivaLowerPartsSegmented.FirstOrDefault();
            if (gingivaLowerPartsSegmented.Count > 1)
            {
                gingivaLowerSegmented = gingivaLowerPartsSegmented.MaxBy(x => x.Teeth.Count);

                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + $".SegmentedGingivaLowerAmbiguousWarning(GingivaPart=\"{gingivaLowerSegmented.ToString()}\", GingivaParts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(gingivaLowerPartsSegmented)}\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else if (gingivaLowerSegmented != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedGingivaLower(GingivaPart=\"" + gingivaLowerSegmented.ToString() + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".SegmentedGingivaLowerMissingWarning", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }

            // The designed gingiva comes from the checked parts and not from the union with the
            // segmented teeth, so a hidden lower jaw also has no designed lower gingiva.
            List<ToothPart> gingivaUpperParts = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartsForGingivaLine(checkedParts.Where(x => x.IsUpper == true), isGingivaFromSegmentation: false);
            var gingivaUpper = gingivaUpperParts.FirstOrDefault();
            if (gingivaUpperParts.Count > 1)
            {
                gingivaUpper = gingivaUpperParts.MaxBy(x => x.Teeth.Count);

                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + $".DesignedGingivaUpperAmbiguousWarning(GingivaPart=\"{gingivaUpperParts.ToString()}\", GingivaParts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(gingivaUpperParts)}\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else if (gingivaUpper != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".DesignedGingivaUpper(GingivaPart=\"" + gingivaUpperParts.ToString() + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".DesignedGingivaUpperMissingWarning", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }

            List<ToothPart> gingivaLowerParts = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartsForGingivaLine(checkedParts.Where(x => x.IsLower == true), isGingivaFromSegmentation: false);
            var gingivaLower = gingivaLowerParts.FirstOrDefault();
            if (gingivaLowerParts.Count > 1)
            {
                gingivaLower = gingivaLowerParts.MaxBy(x => x.Teeth.Count);

                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + $".DesignedGingivaLowerAmbiguousWarning(GingivaPart=\"{gingivaLower.ToString()}\", GingivaParts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(gingivaLowerParts)}\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else if (gingivaLower != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".DesignedGingivaLower(GingivaPart=\"" + gingivaLower.ToString() + "\")", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".DesignedGingivaLowerMissingWarning", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            }

            var initialTransformation = _model.GetRotationFromAxisNasalToAxisY();

            // The base lines come from the restorative parts, while registration used the
            // segmented teeth. The rendering therefore lines up with what is drawn in.
            var (baseLineUpper, baseLineLower) = CreateBaseLine(restorativeParts, initialTransformation.GetValueOrDefault(Matrix4.Identity) * Vec3.AxisX);
            var gingivaSurfaceParams = CreateGingivaSurvaceParams();

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateRealisticPreviewImage.Started");
            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".Started", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            Exception thrownException = null;

            var resultImage = await DentalService.Invoke(factory => factory.CreateSmilePhotoService(), async service =>
            {
                try
                {
                    // Sends the registration, the segmented and restorative models, both pairs of
                    // gingiva meshes, the occlusal axes, the default view-to-image angle and the
                    // selection, with the upload again requested through GetImageKey. Missing
                    // gingiva meshes are passed as whatever FromToothPart returns for null.
                    var returnImage = await service.CreateSmilePhoto(auth => GetImageKey(image, serviceRequestReasonOrNull, cts, auth, progress), pid, segmentedToothModels, restorativeToothModels, baseLineUpper, baseLineLower, gingivaSurfaceParams, new ToothPartMeshPairUpperLower(ToothPartMesh.FromToothPart(gingivaUpperSegmented), ToothPartMesh.FromToothPart(gingivaLowerSegmented)), new ToothPartMeshPairUpperLower(ToothPartMesh.FromToothPart(gingivaUpper), ToothPartMesh.FromToothPart(gingivaLower)), jaw.AxisOcclusalFromAllPartsUpper, jaw.AxisOcclusalFromAllPartsLower, new float?((float)_model.GetDefaultViewToImageAngle(image)), imageSelection, alsoCheckPictureAndReturnResultsInThisActionOrNull, progress);

                    return returnImage;
                }
                catch (Exception e) when (DentalService.IsCommonRpcException(e, service, nameof(service.CreateSmilePhoto), serviceRequestReasonOrNull))
                {
                    throw;
                }
                catch (Exception e)
                {
                    thrownException = e;
                }

                // After a captured exception the lambda returns an empty list; the exception is
                // rethrown right after Invoke returns.
                return new List<System.Drawing.Bitmap>();
            }, nameof(ISmilePhotoService.CreateSmilePhoto), serviceRequestReasonOrNull, cts.Token );

            if (thrownException != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".FailedWithException", nameof(GenerateRealisticPreviewImage), null, serviceRequestReasonOrNull?.ToSessionEventString());
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateRealisticPreviewImage.FailedWithException");

                throw thrownException;
            }

            // A missing result is only logged. A result object with null output is still returned,
            // and the await method then reports the calculation as failed.
            if (resultImage == null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".Failed", nameof(GenerateRealisticPreviewImage), null, serviceRequestReasonOrNull?.ToSessionEventString());
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateRealisticPreviewImage.Failed");
            }

            ErrorReporting.AddSessionEventForDentalCADRPC(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateRealisticPreviewImage) + ".Finished", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateRealisticPreviewImage.Finished");

            // The inputs are returned with the images so that the stored hash and metadata
            // describe exactly what the service rendered, even if the scene changes while the
            // request is running.
            return new GenerateRealisticPreviewImageResult()
            {
                OutputImages = resultImage,
                ToothShapesThatHaveBeenRenderedIntoTheImage = restorativeParts,
                ToothShapesThatHaveBeenUsedForSegmentation = segmentedParts,
                GingivaShapesThatHaveBeenRenderedIntoTheImage = new List<ToothPart> { gingivaLower, gingivaUpper }.Where(x => x != null).ToList(),
                GingivaShapesThatHaveBeenUsedForSegmentation = new List<ToothPart> { gingivaLowerSegmented, gingivaUpperSegmented }.Where(x => x != null).ToList(),
                InputImage = image,
                InputImageDescriptor = imageDescriptor,
                ServiceRequestReason = serviceRequestReasonOrNull,
                pid = pid,
                IsHideLower = isHideLower,
                CurrentHashStringThatDescribesPhotoSceneStatus = currentHashStringThatDescribesPhotoSceneStatus,
            };
}

        #endregion
        #endregion

        #region SmileLines

        /// <summary>
        /// Returns the image's smile line task, or null when none exists. It does not start
        /// anything.
        /// </summary>
        public Task<SmileLines> GetSmileLinesTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                return container.SmileLines?.Task;
            }

            return null;
        }

        /// <summary>
        /// Returns null when a smile line task is running or has succeeded. Otherwise it returns a
        /// callback through which a registration call hands over the smile line task it creates,
        /// together with its token source.
        /// </summary>
        private static Action<Task<SmileLines>, CancellationTokenSource> SpawnGenerateHelperSmileLinesTask_ReturnResultsInThisAction(TaskContainer container)
        {
            if (container == null)
            {
                return null;
            }

            if (container.SmileLines?.Task == null || container.SmileLines.Task.IsCanceled || container.SmileLines.Task.IsFaulted)
            {
                return (Task<SmileLines> smileLinesTask, System.Threading.CancellationTokenSource cancellationTokenSource) =>
                {

                    // Checked again when the callback runs, because another job may have stored a
                    // valid smile line task since the callback was created. Only an empty,
                    // cancelled or faulted slot is replaced.
                    if (container.SmileLines?.Task == null || container.SmileLines.Task.IsCanceled || container.SmileLines.Task.IsFaulted)
                    {
                        if (container.SmileLines != null && container.SmileLines.Task !=null)
                        {
                            container.SmileLines.Task.Forget("SmileCreator.SmileLineGeneration.FailedWithException");
                        }

                        // The extension is given the token source of the service call that created
                        // the task, so CancelHelperSmileLinesTask cancels that call. No progress
                        // is passed, so a new Progress is created.
                        container.SmileLines = new TaskExtension<SmileLines>(ConfigBase.Translation["SmileDesign.SmileLineGeneration.NotificationTitle"], cancellationTokenSource);
                        container.SmileLines.ProgressValue = ConfigBase.Translation["DentalServiceOperation.SmilePhoto.CreateSmileLinesOngoingInCloud"];
                        container.SmileLines.Task = smileLinesTask;
                    }
                };

            }

            return null;
        }

        /// <summary>
        /// Starts smile line detection for the image unless a valid task exists, and stores it
        /// without awaiting it. A picture check callback may be passed along so the same call also
        /// produces the image's picture check task.
        /// </summary>
        public async Task SpawnGenerateHelperSmileLinesTask(Image2DPart image, ServiceRequestReason serviceRequestReason, bool spawnCheckPictureTask, CancellationTokenSource cts = null, Progress<string> progress = null)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer containerCurrent))
            {
                if (!await IsTaskRespawnedNeeded(containerCurrent.SmileLines?.Task))
                {
                    // Task still ok
                    return;
                }
            }

            var container = TryGetOrCreateContainer(image);

            // The given cts and progress are only used when a new task is started. A still valid
            // task keeps its own.
            container.SmileLines = new TaskExtension<SmileLines>(ConfigBase.Translation["SmileDesign.SmileLineGeneration.NotificationTitle"], cts, progress);
            container.SmileLines.ProgressValue = ConfigBase.Translation["DentalServiceOperation.SmilePhoto.CreateSmileLinesOngoingInCloud"];

            var alsoCheckPictureAndReturnResultsInThisActionOrNull = spawnCheckPictureTask ? SpawnCheckPictureTask_CheckPictureAndReturnResultsInThisAction(container) : null;

            container.SmileLines.Task = GenerateHelperSmileLines(image, alsoCheckPictureAndReturnResultsInThisActionOrNull, serviceRequestReason, container.SmileLines.Cts, container.SmileLines.Progress);
        }

        public async Task<SmileLines> AwaitHelperSmileLinesTaskWithHourGlass(Image2DPart image,
            bool rethrowException, bool withHourGlass, ServiceRequestReason serviceRequestReasonOrNull, MessageType messageType = MessageType.Notification)
        {
            if (!TaskContainers.TryGetValue(image, out TaskContainer container) || container.SmileLines == null)
            {
                return null;
            }

            // Unlike the registration await, the caller's rethrow flag is passed straight on,
            // because no failure state has to be recorded here.
            return await AwaitTask(container.SmileLines, rethrowException, messageType, withHourGlass: withHourGlass, serviceRequestReasonOrNull);
        }

        public void CancelHelperSmileLinesTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                try
                {
                    container.SmileLines?.Cts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.GenerateHelperSmileLines.CancelFailedAlreadyDisposed");
                }

            }
        }

        /// <summary>
        /// Requests smile lines for the uploaded photo and returns them. It returns null when the
        /// service gives no result and throws when the call fails. progress and cts come from the
        /// TaskExtension and are never null.
        /// </summary>
        private async Task<SmileLines> GenerateHelperSmileLines(Image2DPart image, Action<Task<List<QualityIssue>>, CancellationTokenSource> alsoCheckPictureAndReturnResultsInThisActionOrNull, ServiceRequestReason serviceRequestReasonOrNull, CancellationTokenSource cts = null, IProgress<string> progress = null)
        {
            if (serviceRequestReasonOrNull == null)
            {
                serviceRequestReasonOrNull = new ServiceRequestReason(nameof(SmileDesignSmilePhotoService) + "." + nameof(GenerateHelperSmileLines));
            }

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Starting");
            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Starting", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            progress.Report(ConfigBase.Translation["SmileDesign.SmileLineGenerationLoadingMessage"]);

            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Started", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            Exception thrownException = null;
            var resultData = await DentalServices.DentalService.Invoke(factory => factory.CreateSmilePhotoService(), async service =>
            {
                try
                {
                    // The photo is requested through GetImageKey. If the registration for the same
                    // image has already started the upload, that upload is reused.
                    return await service.CreateSmileLines(auth => GetImageKey(image, serviceRequestReasonOrNull, cts, auth, progress), alsoCheckPictureAndReturnResultsInThisActionOrNull, progress);
                }
                catch (Exception e) when (DentalService.IsCommonRpcException(e, service, nameof(service.CreateSmileLines), serviceRequestReasonOrNull))
                {
                    throw;
                }
                catch (Exception e)
                {
                    thrownException = e;
                }

                return null;
            }, nameof(ISmilePhotoService.CreateSmileLines), serviceRequestReasonOrNull, cts.Token);

            if (thrownException != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.FailedWithException", nameof(GenerateHelperSmileLines), null, serviceRequestReasonOrNull?.ToSessionEventString());
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Failed");

                throw thrownException;
            }

            if (resultData == null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Failed", nameof(GenerateHelperSmileLines), null, serviceRequestReasonOrNull?.ToSessionEventString());
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Failed");

                return null;
            }

            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Finished", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.GenerateHelperSmileLines.Finished");

            return resultData;
        }

        #endregion

        #region CheckPicture

        /// <summary>
        /// Works like the smile line variant. It returns null when a picture check is running or
        /// has succeeded, otherwise a callback that stores the check task a registration or
        /// rendering call creates, unless a valid one has appeared in the meantime.
        /// </summary>
        private static Action<Task<List<QualityIssue>>, CancellationTokenSource> SpawnCheckPictureTask_CheckPictureAndReturnResultsInThisAction(TaskContainer container)
        {
            if (container == null)
            {
                return null;
            }

            // A faulted or cancelled check counts as missing, so a new service call may supply a
            // replacement.
            if (container.CheckPicture?.Task == null || container.CheckPicture.Task.IsCanceled || container.CheckPicture.Task.IsFaulted)
            {
                return (Task<List<QualityIssue>> checkPictureTask, System.Threading.CancellationTokenSource cancelTokenSource) => {

                    if (container.CheckPicture?.Task == null || container.CheckPicture.Task.IsCanceled || container.CheckPicture.Task.IsFaulted)
                    {
                        if (container.CheckPicture != null && container.CheckPicture.Task != null)
                        {
                            container.CheckPicture.Task.Forget("SmileCreator.CheckPicture.FailedWithException");
                        }

                        container.CheckPicture = new TaskExtension<List<QualityIssue>>(ConfigBase.Translation["SmileDesign.CheckPicture.NotificationTitle"], cancelTokenSource);
                        container.CheckPicture.ProgressValue = ConfigBase.Translation["DentalServiceOperation.SmilePhoto.CheckPictureOngoingInCloud"];
                        container.CheckPicture.Task = checkPictureTask;
                    }
                };

            }

            return null;
        }

        /// <summary>
        /// Starts a check of the picture's quality unless a valid check task exists, and stores the
        /// task without awaiting it.
        /// </summary>
        public async Task SpawnCheckPictureTask(Image2DPart image, ServiceRequestReason serviceRequestReason, CancellationTokenSource cts = null, Progress<string> progress = null)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer containerCurrent))
            {
                if (!await IsTaskRespawnedNeeded(containerCurrent.CheckPicture?.Task))
                {
                    // Task still ok
                    return;
                }
            }

            var container = TryGetOrCreateContainer(image);

            container.CheckPicture = new TaskExtension<List<QualityIssue>>(ConfigBase.Translation["SmileDesign.CheckPicture.NotificationTitle"], cts, progress);
            container.CheckPicture.ProgressValue = ConfigBase.Translation["DentalServiceOperation.SmilePhoto.CheckPictureOngoingInCloud"];

            container.CheckPicture.Task = CheckPicture(image, serviceRequestReason, container.CheckPicture.Cts, container.CheckPicture.Progress);
        }

        public async Task<List<QualityIssue>> AwaitCheckPictureTaskWithHourGlass(Image2DPart image,
            bool rethrowException, bool withHourGlass, ServiceRequestReason serviceRequestReasonOrNull, MessageType messageType = MessageType.Notification)
        {
            // Unlike the other await methods, this one also checks the task itself. An extension
            // whose task was never assigned returns null at once.
            if (!TaskContainers.TryGetValue(image, out TaskContainer container) || container.CheckPicture == null || container.CheckPicture.Task == null)
            {
                return null;
            }

            return await AwaitTask(container.CheckPicture, rethrowException, messageType, withHourGlass: withHourGlass, serviceRequestReasonOrNull);
        }

        public void CancelCheckPictureTask(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                try
                {
                    container.CheckPicture?.Cts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.CheckPicture.CancelFailedAlreadyDisposed");
                }
            }
        }

        /// <summary>
        /// Asks the service for quality issues of the uploaded photo. It returns the list, null
        /// when the service gives none, or throws when the call fails.
        /// </summary>
        private async Task<List<QualityIssue>> CheckPicture(Image2DPart image, ServiceRequestReason serviceRequestReasonOrNull, CancellationTokenSource cts = null, IProgress<string> progress = null)
        {
            if (serviceRequestReasonOrNull == null)
            {
                serviceRequestReasonOrNull = new ServiceRequestReason(nameof(SmileDesignSmilePhotoService) + "." + nameof(CheckPicture));
            }

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.CheckPicture.Starting");
            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.CheckPicture.Starting", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            progress.Report(ConfigBase.Translation["SmileDesign.CheckPictureLoadingMessage"]);

            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.CheckPicture.Started", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            Exception thrownException = null;
            var issues = await DentalService.Invoke(factory => factory.CreateSmilePhotoService(), async service =>
            {
                try
                {
                    // The check only needs the image key; it uploads the photo itself if no other
                    // job for this image has started the upload.
                    return await service.CheckPicture(auth => GetImageKey(image, serviceRequestReasonOrNull, cts, auth, progress), progress);
                }
                catch (Exception e) when (DentalService.IsCommonRpcException(e, service, nameof(service.CheckPicture), serviceRequestReasonOrNull))
                {
                    throw;
                }
                catch (Exception e)
                {
                    thrownException = e;
                }

                return null;
            }, nameof(ISmilePhotoService.CheckPicture), serviceRequestReasonOrNull, cts.Token);

            if (thrownException != null)
            {
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.CheckPicture.FailedWithException");

                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.CheckPicture.FailedWithException", nameof(CheckPicture), null, serviceRequestReasonOrNull?.ToSessionEventString());

                throw thrownException;
            }

            if (issues == null)
            {
                SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.CheckPicture.Failed");

                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.PhotoIntegrationTasks.CheckPicture.Failed", nameof(CheckPicture), null, serviceRequestReasonOrNull?.ToSessionEventString());

                return null;
            }

            SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks.CheckPicture.Succeeded");
            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks.CheckPicture.Succeeded", includeStackTrace: false, serviceRequestReason: serviceRequestReasonOrNull?.ToSessionEventString());

            return issues;
        }
        #endregion
        #region ExceptionHandling

        /// <summary>
        /// Returns the image's container and creates and registers an empty one on the first use.
        /// Every Spawn method and GetImageKey go through it, so a container only exists once a job
        /// or upload was requested.
        /// </summary>
        private TaskContainer TryGetOrCreateContainer(Image2DPart image)
        {
            if (TaskContainers.TryGetValue(image, out TaskContainer container))
            {
                return container;
            }

            container = new TaskContainer();
            TaskContainers[image] = container;

            return container;
        }

        /// <summary>
        /// Turns an exception into a translated message, title, icon and message type. It returns
        /// null for exceptions it does not recognise, which HandleException then reports as errors.
        /// The order of the checks decides which message wins.
        /// </summary>
        public SmileDesignSmilePhotoInfoData GenerateInfoData(Exception ex, ServiceRequestReason serviceRequestReason, string title = "", MessageType messageType = MessageType.None)
        {
            // A line-around-tooth failure anywhere in the inner exception chain takes priority and
            // names the affected tooth and part, even when it is wrapped in another exception
            // type.
            var lineException = ExceptionHelper.FindInnerExceptionOfType<GenerateLineAroundToothFailedException>(ex);
            if (lineException != null)
            {
                var failed = lineException;

                return new SmileDesignSmilePhotoInfoData(ConfigBase.Translation.StringFormat(nameof(SmileDesignSmilePhotoService) + "." + "CalculationFailedDueToGenerateLineAroundTooth", failed.Tooth?.ToothNumberForDisplay, failed.ToothPartDisplayName, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), title, MessageBoxImage.Error, messageType, ex, false, serviceRequestReason);
            }

            if (ex is RpcException rpcException)
            {
                return GenerateInfoData(rpcException, serviceRequestReason, title, messageType: messageType);
            }
            else if (ex is OperationCanceledException || DentalService.IsOperationCancelledExceptionOrSimilarCause(ex))
            {
                // A cancellation never opens a message box; it is downgraded to a notification
                // with an information icon.
                if (messageType == MessageType.MessageBox)
                {
                    messageType = MessageType.Notification;
                }

                return new SmileDesignSmilePhotoInfoData("SmileDesign.OperationCancelled", title, MessageBoxImage.Information, messageType, ex, false, serviceRequestReason);
            }
            else if (ex is DentalServiceNotAvailableException dentalServiceNotAvailableException)
            {
                // Forbidden and quota-exceeded errors get their own message and id and keep the
                // caller's title. Any other not-available error gets the general unavailable
                // message and title. The operation id is always passed as text.
                var errorMessageId = "";
                string errorMessage;

                if (ex is DentalServiceOperationForbiddenException)
                {
                    errorMessageId = "CloudOperationForbidden";
                    errorMessage = "DentalServices.CloudOperationUserForbidden";
                }
                else if (ex is DentalServiceOperationQuotaExceededException)
                {
                    errorMessageId = "CloudOperationQuotaExceeded";
                    errorMessage = "DentalServices.CloudOperationUserOutOfQuota";
                }
                else
                {
                    title = "SmileDesignSmilePhotoService.CloudNotAvailable.Title";
                    errorMessage = "SmileDesignSmilePhotoService.CloudNotAvailable";
                }

                return new SmileDesignSmilePhotoInfoData(errorMessage, title, MessageBoxImage.Warning, messageType, ex, true, serviceRequestReason, errorMessageId, dentalServiceNotAvailableException.OperationId.Value.ToString());
            }
            else if (ex is DentalServiceException || ex is HttpRequestException)
            {
                // Tested after the not-available branch, so a not-available exception that is also
                // a DentalServiceException still gets its specific message.
                return new SmileDesignSmilePhotoInfoData("SmileDesignSmilePhotoService.CloudNotAvailable", title, MessageBoxImage.Warning, messageType, ex, true, serviceRequestReason);
            }
            else if (ex is InvalidOperationException)
            {
                return new SmileDesignSmilePhotoInfoData(ConfigBase.Translation.StringFormat("SmileDesignSmilePhotoService.CalculationFailedWithException", ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)), title, MessageBoxImage.Error, messageType, ex, false, serviceRequestReason);
            }

            // Unknown exception types produce no message. HandleException then reports them
            // instead of showing them.
            return null;
        }

        /// <summary>
        /// Maps each gRPC status code to a translation key. Most codes show an error, Cancelled is
        /// only informational, and OK produces an empty message with no icon.
        /// </summary>
        public SmileDesignSmilePhotoInfoData GenerateInfoData(RpcException ex, ServiceRequestReason serviceRequestReason, string title, MessageType messageType)
        {
            switch (ex.StatusCode)
            {
                case StatusCode.DeadlineExceeded:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.DeadlineExceeded", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.PermissionDenied:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.PermissionDenied", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.ResourceExhausted:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.ResourceExhausted", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Unimplemented:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.Unimplemented", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Unavailable:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.Unavailable", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.DataLoss:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.DataLoss", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Unauthenticated:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.AuthenticationError", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Aborted:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.OperationAborted", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Cancelled:
                    if (messageType == MessageType.MessageBox)
                    {
                        // As for other cancellations, a requested message box is downgraded to a
                        // notification.
                        messageType = MessageType.Notification;
                    }

                    return new SmileDesignSmilePhotoInfoData("SmileDesign.OperationCancelled", title, MessageBoxImage.Information, messageType, ex, false, serviceRequestReason);

                // Client-side and argument errors all share one generic internal-error message.
                case StatusCode.Unknown:
                case StatusCode.InvalidArgument:
                case StatusCode.NotFound:
                case StatusCode.AlreadyExists:
                case StatusCode.FailedPrecondition:
                case StatusCode.OutOfRange:
                    return new SmileDesignSmilePhotoInfoData("SmileDesign.Internal", title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.Internal:

                    var detailMessage = ex.Status.Detail;
                    var key = "error message: '";
                    if (ex.Status.Detail.Contains(key))
                    {
                        var test = ex.Status.Detail;
                        // Cuts out the text after the marker and drops the last character.
                        // Example: a detail ending in error message: 'Bad integration' gives index
                        // just after the opening quote, and the length minus one removes the
                        // closing quote, leaving Bad integration.
                        int index = test.IndexOf(key) + key.Length;
                        test = test.Substring(index, test.Length - index - 1);

                        detailMessage = test;
                    }
                    
                    // Only the two registration failure texts get a specific message; every other
                    // detail, including the internal service error text, falls back to the general
                    // calculation failure.
                    if (detailMessage == "Can't match photo and 3D model" || detailMessage == "Bad integration")
                    {
                        detailMessage = "SmileDesign.AutomaticRegistrationFailed";
                    }
                    else if (detailMessage == "Internal service error")
                    {
                        detailMessage = ("SmileDesignSmilePhotoService.CalculationFailed");
                    }
                    else
                    {
                        detailMessage = "SmileDesignSmilePhotoService.CalculationFailed";
                    }

                    return new SmileDesignSmilePhotoInfoData(detailMessage, title, MessageBoxImage.Error, messageType, ex, true, serviceRequestReason);

                case StatusCode.OK:
                    return new SmileDesignSmilePhotoInfoData("", "", MessageBoxImage.None, messageType, ex, false, serviceRequestReason);

                // Codes not listed above show a warning whose key contains the status name, for
                // example ...UnknownGrpcStatusCode_ followed by the code.
                default:
                    return new SmileDesignSmilePhotoInfoData("SmileDesignSmilePhotoServiceUnknownGrpcStatusCode_" + ex.StatusCode.ToString(), title, MessageBoxImage.Warning, messageType, ex, true, serviceRequestReason);

            }
        }

        /// <summary>
        /// An explicitly given request reason replaces the one stored in the data, so the
        /// notification can carry the caller's current reason.
        /// </summary>
        public void ShowNotification(SmileDesignSmilePhotoInfoData data, ServiceRequestReason serviceRequestReasonOrNull = null)
        {
            SmileDesignUtils.ShowNotification(data.Message, data.Title, data.MessageBoxImage, data.MessageType, data.Exception, data.IsOnlinePortal, data.RelationToOnlinePortals, data.OperationId, null, serviceRequestReasonOrNull != null ? serviceRequestReasonOrNull : data.ServiceRequestReason);
        }

        /// <summary>
        /// Shows a notification for a failed job, or logs and reports it when GenerateInfoData does
        /// not recognise the exception. Not-available errors are shown only the first time unless a
        /// message box was requested, and they mark the service unavailable.
        /// </summary>
        public void HandleException(Exception ex, ServiceRequestReason serviceRequestReason, string title, MessageType messageType)
        {
            // Be sure that the root cause is extracted alwyays
            if (ex is AggregateException exceptionAggregate && exceptionAggregate.InnerExceptions.Any())
            {
                // Only the first inner exception is handled; any others in the aggregate are
                // neither shown nor reported.
                HandleException(exceptionAggregate.InnerException, serviceRequestReason, title, messageType);

                return;
            }

            // automatic analysis .net or gRpc
            var data = GenerateInfoData(ex, serviceRequestReason: serviceRequestReason, title: title, messageType: messageType);

            if (data != null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC("SmileDesignPhotoServiceHandleException", includeStackTrace: false, serviceRequestReason: serviceRequestReason?.ToSessionEventString());

                if (ex is DentalServiceNotAvailableException)
                {
                    // When the service is already known to be unavailable, a notification is only
                    // shown again for message-box callers. This keeps background jobs from
                    // repeating the same warning.
                    if (DentalServiceAvailable != false || messageType == MessageType.MessageBox)
                    {
                        // Show anyway for explicit tasks
                        ShowNotification(data);
                    }

                    DentalServiceAvailable = false;
                }
                else
                {
                    ShowNotification(data);
                }
            }
            else
            {
                // Cancellations that GenerateInfoData does not recognise are recorded as
                // cancellation events and never reported as errors.
                if (DentalService.IsOperationCancelledExceptionOrSimilarCause(ex))
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCCancellation("SmileDesignPhotoServiceHandleException", serviceRequestReason: serviceRequestReason?.ToSessionEventString());
                }
                else
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC("SmileDesignPhotoServiceHandleExceptionWithoutPhotoInfoDataException", includeStackTrace: false, serviceRequestReason: serviceRequestReason?.ToSessionEventString());
                    ErrorReporting.HandleException(new Exception("SmileDesignPhotoServiceHandleExceptionWithoutPhotoInfoData", ex), informAboutIssue: false, $"ServiceRequestReason={serviceRequestReason?.ToSessionEventString()}", true);
                }
            }
        }

        /// <summary>
        /// Key for the remembered consent decision. It combines a fixed prefix, the logged-in
        /// user's hash from the session metadata and the hash of the legal text, so a new text or
        /// another user gets a new key with no stored decision.
        /// </summary>
        public string GenerateSoftwareEULAInformationHash(string licenseAgreement)
        {
            string keyPrefix = "SoftwareEULAInformation_SmilePhoto_";

            return keyPrefix + ErrorReporting.GetMetaData("WebPortalClient.LoginUserHash") + SmileDesignUtils.HashToString((SmileDesignUtils.GenerateHash(licenseAgreement)));
        }

        #endregion

        #region Helper
        /// <summary>
        /// Computes one scene hash per preview key, each with the treatment options that key maps
        /// to, in the order of the keys given.
        /// </summary>
        public List<string> GenerateHashStrs(bool isHideLower, string reason, List<string> realisticPreviewKeys, bool forceHashLogging = false)
        {
            return realisticPreviewKeys.Select(key => GenerateHashStr(isHideLower, reason, _model.GetTreatmentPlanOptionAccordingToRealisticPreviewKey(key), forceHashLogging)).ToList();
        }

        /// <summary>
        /// Convenience overload that maps a preview key to its treatment options and never forces
        /// hash logging.
        /// </summary>
        public string GenerateHashStr(bool isHideLower, string reason, string realisticPreviewKey)
        {
            return GenerateHashStr(isHideLower, reason, _model.GetTreatmentPlanOptionAccordingToRealisticPreviewKey(realisticPreviewKey), forceHashLogging: false);
        }

        /// <summary>
        /// Hashes the tooth shapes and gingivas that a rendering with these options would use,
        /// returning null when the model has no jaw. Any change to those parts gives a new hash,
        /// which is what makes stored previews and failure markers outdated.
        /// </summary>
        public string GenerateHashStr(bool isHideLower, string reason, TreatmentPlanOptions to, bool forceHashLogging = false)
        {
            var jaw = _model?.Jaw;

            if (jaw == null)
            {
                return null;
            }

            // As in rendering, true or null is passed for the lower jaw, so the hash covers the
            // same parts GenerateRealisticPreviewImage would send.
            var toothShapes = SmileDesignUtils.GetToothShapesAndGingivasForImageRenderingConsideringTreatmentPlanningOptions(jaw, isHideLower ? true : null, to);

            using BenchmarkToken tracker = new BenchmarkToken($"SmileDesignPhotoService.{nameof(GenerateHashStr)}(Reason={reason}, IsHideLower={isHideLower}, Parts={ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(toothShapes)})");

            // The benchmark token is disposed at the end of the method, so its measurement covers
            // the hashing and the session event that follows.
            var hash = SmileDesignUtils.HashToString(SmileDesignUtils.GenerateHash(toothShapes, forceHashLogging: forceHashLogging, reason: reason));

            ErrorReporting.AddSessionEvent($"SmileDesignPhotoService.GeneratedHashString(Reason=\"{reason}\", IsHideLower={isHideLower}, Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(toothShapes)}\", Hash=\"{hash}\"");

            return hash;
        }
        #endregion
    }
}
