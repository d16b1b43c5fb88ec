/*
 * Decides whether the user must confirm the crown-generation license agreement, fetches its text
 * from a legal-document server and shows it in a confirmation dialog.
 * AskUserToAcceptEULAWhenRequired checks the session-wide static flag and a branding exemption,
 * makes sure the web portal user is logged in, gets the text from GetEulaTextForApproval, then
 * reads a stored answer keyed by GenerateSoftwareEULAInformationHash. Stored values are ±1 for a
 * one-time answer and ±2 for a remembered one, and only +2 lets the dialog be skipped. The key
 * joins a per-user login hash with a SHA-256 of the text, so new text or another user is asked
 * again. ShowPleaseReviewResultMessage separately shows a review hint as a dialog or a
 * notification, and either can turn it off through a user setting.
 */
#nullable enable

using DentalConfig;
using static DentalConfig.MultiMessageBox;
using DentalConfig.Utils;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalData.Utils;
using DentalGUIHelper;
using DentalServices;
using DentalServices.LegalDoc;
using welnodor.Maintenance;
using Welnodor.WebPortalClient;
using Welnodor.WebPortalClient.Models;
using DentalProcessorControls.SmileDesign.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    public partial class CloudBackendCrownGenerationEulaHandling
    {
        /// <summary>
        /// Session-wide answer. Null means not asked yet this session. Only true makes later calls
        /// return at once. A stored false (declined) does not short-circuit, so the dialog is shown
        /// again on the next call.
        /// </summary>
        public static bool? SoftwareEULAInformationMessageBoxPresentedInThisSession = null;

        /// <summary>
        /// True if it's not required to confirm the EULA. Currently true for one branded customer ID.
        /// </summary>
        public static bool SoftwareEULAInformationNotRequiredDueToBranding()
        {
            // Only this exact customer ID skips the agreement; every other value goes through the
            // full check.
            if (ApplicationSettingsProviderCAD.CustomerID == 225)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Anfragen des Legal Documents von Server an den Nutzer
        /// </summary>
        public static async Task<bool?> AskUserToAcceptEULAWhenRequired(string callerReason, bool forceAskNow, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard)
        {
            // Clearing the session flag here stops the shortcut below from skipping the dialog.
            // forceAskNow also blocks the remembered-acceptance shortcut further down.
            if (forceAskNow)
            {
                SoftwareEULAInformationMessageBoxPresentedInThisSession = null;
            }

            // Only an earlier acceptance short-circuits; null or false falls through to the full
            // check.
            if (SoftwareEULAInformationMessageBoxPresentedInThisSession == true)
            {
                return true;
            }

            // The branding exemption does not set the session flag, so it is checked again on
            // every call.
            if (SoftwareEULAInformationNotRequiredDueToBranding())
            {
                ErrorReporting.AddSessionEvent($"CrownGenAskUserToAcceptEULANotRequiredDueToBranding(CallerReason=\"{callerReason}\")");
                return true;
            }

            // Any failure in this block ends up in the catches below: cancellation returns false
            // silently, other exceptions are reported and also return false.
            try
            {
                ErrorReporting.AddSessionEvent($"CrownGenAskUserToAcceptEULAWhenRequired(CallerReason=\"{callerReason}\")");

                // Check if WebPortalService is initialized
                if (WebPortalService.Current == null)
                {
                    // Thrown on purpose so the general catch reports it and the method returns
                    // false.
                    throw new Exception("Welnodor.WebPortalClient.WebPortalService.Current==null");
                }

                ILegalDocumentLinks? links;

                // Null is returned when the login fails, after a notification. Callers can tell
                // "could not ask" (null) from "declined" (false).
                if (!WebPortalService.Current.IsUserLoggedIn())
                {
                    bool IsLogin = await WebPortalService.Current.LoginUserAsync();
                    if (!IsLogin)
                    {
                        SolverenNotificationWithRelationToOnlinePortals.Show("DentalServices.CloudFeaturesNotLoggedInCorrectly", "DentalServices.CrownGeneration.Title", MessageBoxImage.Error, true, "CrownGenAskUserToAcceptEULAWhenRequired_" + callerReason);
                        return null;
                    }
                }
                // GetEulaTextForApproval has already notified or reported any failure and returns
                // null, so this method only has to stop. Empty text is treated the same as null.
                string? legalDocText = await GetEulaTextForApproval(callerReason);

                if (string.IsNullOrEmpty(legalDocText))
                {
                    return null;
                }

                // ask
                try
                {
                    // The stored state is keyed by the text hash and may be null. In C#,
                    // comparisons with a null int? are false, so a null state passes both checks
                    // below and the dialog is shown.
                    int? SoftwareEULAInformationMessageBoxPresentedState = SolverenAppInfo.GetSoftwareEULAInformationMessageBoxPresented(null,GenerateSoftwareEULAInformationHash(legalDocText));
                    // A remembered answer (±2) is downgraded when remembering is turned off or a
                    // fresh ask is forced. For example, a stored 2 becomes 1 and a stored -2
                    // becomes -1, and the change is written back so later calls also ask again.
                    if ((SoftwareEULAInformationMessageBoxPresentedState <= -2) || (SoftwareEULAInformationMessageBoxPresentedState >= 2))
                    {
                        // Either condition alone triggers the downgrade; both operands are plain
                        // bools.
                        if ((!ApplicationSettings.CloudBackendCrownGenerationAllowRememberEULA) | forceAskNow)
                        {
                            SoftwareEULAInformationMessageBoxPresentedState = (SoftwareEULAInformationMessageBoxPresentedState < 0) ? -1 : 1;
                            SolverenAppInfo.SetSoftwareEULAInformationMessageBoxPresented(null, SoftwareEULAInformationMessageBoxPresentedState, GenerateSoftwareEULAInformationHash(legalDocText));
                        }
                    }

                    // Only a remembered acceptance (2) skips the dialog. A remembered decline (-2)
                    // still shows it, so the user can change their mind.
                    if ((SoftwareEULAInformationMessageBoxPresentedState > 1) && (!forceAskNow) && (ApplicationSettings.CloudBackendCrownGenerationAllowRememberEULA))
                    {
                        // Setting the flag lets later calls in this session return at the first
                        // check without reading the store again.
                        SoftwareEULAInformationMessageBoxPresentedInThisSession = true;
                        return true;
                    }

                }
                catch (Exception ex)
                {
                    // A failure while reading or writing the stored state is reported and then
                    // falls through to showing the dialog.
                    ErrorReporting.HandleException(new Exception("GetSoftwareEULAInformationMessageBoxPresentedCrash", ex), true);
                }

                // Links
                string? PrivacyNoticeLink = null;
                // The links object may be null. Each link below first tries the crown-generation
                // entry and then the smile-design fallback.
                links = WebPortalService.Current.GetLegalDocumentLinks();
                if ((links != null) && (links.CrownGenerationPrivacyNotice != null))
                {
                    // The URI is turned into a string and passed through
                    // UriHelper.CreateLanguageUri only when the string is non-empty.
                    PrivacyNoticeLink = links.CrownGenerationPrivacyNotice?.ToString();
                    if (string.IsNullOrEmpty(PrivacyNoticeLink) == false)
                    {
                        PrivacyNoticeLink = UriHelper.CreateLanguageUri(PrivacyNoticeLink);
                    }
                }
                // If the portal gives no privacy link, the smile-design link is used. If that is
                // also empty, the user is notified but the dialog is still built and shown.
                if (string.IsNullOrWhiteSpace(PrivacyNoticeLink))
                {
                    PrivacyNoticeLink = SmileDesignUtils.GetLegalDocumentPrivacyNoticeLink();
                    if (string.IsNullOrWhiteSpace(PrivacyNoticeLink))
                    {
                        SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(null,
                            "CrownGenService.LegalTextMissing", "DentalServices.CrownGeneration.Title",
                            "WebPortalClientLegalDocumentLink_CrownGenerationPrivacyNoticeNotAvailable_" + callerReason);
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("WebPortalClientLegalDocumentLink_CrownGenerationPrivacyNoticeNotAvailable_Fallback_To_SmileDesignPrivacyLinks");
                    }
                }
                // The terms link follows the same portal-then-fallback steps as the privacy link
                // above.
                string? TermsAndConditionsLink = null;
                if ((links != null) && (links.CrownGenerationTermsAndConditions != null))
                {
                    TermsAndConditionsLink = links.CrownGenerationTermsAndConditions?.ToString();
                    if (string.IsNullOrEmpty(TermsAndConditionsLink) == false)
                    {
                        TermsAndConditionsLink = UriHelper.CreateLanguageUri(TermsAndConditionsLink);
                    }
                }
                // An empty terms link notifies the user without stopping the dialog. A link found
                // only through the fallback is logged as a session event.
                if (string.IsNullOrWhiteSpace(TermsAndConditionsLink))
                {
                    TermsAndConditionsLink = SmileDesignUtils.GetLegalDocumentTermsAndConditionsLink();
                    if (string.IsNullOrWhiteSpace(TermsAndConditionsLink))
                    {
                        SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(null,
                            "CrownGenService.LegalTextMissing", "DentalServices.CrownGeneration.Title",
                            "WebPortalClientLegalDocumentLink_CrownGenerationTermsAndConditionsNotAvailable_" + callerReason);
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("WebPortalClientLegalDocumentLink_CrownGenerationTermsAndConditionsNotAvailable_Fallback_To_SmileDesignTermsAndConditions");
                    }
                }
                // Options 
                List<MultiMessageBoxItemData> Options = new List<MultiMessageBoxItemData>()
                {
                    new MultiMessageBoxItemData(ConfigBase.Translation["CrownGenService.LicenseAgreement.Confirm"],
                                                ConfigBase.Translation["CrownGenService.LicenseAgreement.Confirm.ToolTip"],
                                                (ImageSource)(ConfigBase.Icon["Ok.Icon"])),
                    new MultiMessageBoxItemData(ConfigBase.Translation["CrownGenService.LicenseAgreement.Decline"],
                                                ConfigBase.Translation["CrownGenService.LicenseAgreement.Decline.ToolTip"],
                                                (ImageSource)(ConfigBase.Icon["Cancel.Icon"]))
                };

                // The two helper calls below fill this list with inlines for the text before each
                // placeholder and its hyperlink. Each call returns a string, which is carried on
                // to the next step.
                List<Inline> EULATextInlines = new List<Inline>();

                // build legal text
                string EulaText;
                EulaText = legalDocText;
                // The [Accept] placeholder is replaced with the same translated label used on the
                // confirm button, so the text names the button the user actually sees.
                EulaText = EulaText.Replace("[Accept]", ConfigBase.Translation["CrownGenService.LicenseAgreement.Confirm"]);
                EulaText = WebBrowserHelper.AddTextBeforeAndHyperlink(EulaText, "[my.welnodor Terms of Use]", ConfigBase.Translation["CrownGenService.TermsAndConditions"], TermsAndConditionsLink, EULATextInlines);
                EulaText = WebBrowserHelper.AddTextBeforeAndHyperlink(EulaText, "[Data Protection Agreement]", ConfigBase.Translation["CrownGenService.PrivacyNotice"], PrivacyNoticeLink, EULATextInlines);

                // The leftover text after the last placeholder is appended last, keeping the
                // reading order of the document.
                EULATextInlines.Add(new Run(EulaText));

                // populate labeled scroll viewer that holds the html viewer
                ScrollViewer ExpanderContent = new ScrollViewer()
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                };
                // populate html text viewer (better to first populate its parent so that language binding is correct)
                TextBlock EULATextBlock = new TextBlock();
                // A resource reference is used instead of a fixed value, so the font size follows
                // the "ContentFontSize" resource if it changes.
                EULATextBlock.SetResourceReference(TextBlock.FontSizeProperty, "ContentFontSize");
                EULATextBlock.TextWrapping = TextWrapping.Wrap;
                EULATextBlock.Inlines.Clear();
                foreach (Inline inline in EULATextInlines)
                {
                    EULATextBlock.Inlines.Add(inline);
                }
                // add it to parent
                ExpanderContent.Content = EULATextBlock;

                // restrict height of labeled scroll viewer to a certain max height
                ExpanderContent.MaxHeight = ApplicationSettings.SmileDesignCloudFeaturesEulaMaxHeight;

                // Options 
                AdditionalOptions MessageBoxParamsAdditionalOptions =
                    new AdditionalOptions()
                    {
                        DetailsContent = ExpanderContent,
                        DetailsTextHeader = ConfigBase.Translation["CloudFeatureTermsAndConditionTitle"],
                        DetailsExpandedByDefault = ApplicationSettings.SmileDesignCloudFeaturesEulaExpanded,
                    };
                // The remember checkbox starts as false only when remembering is allowed;
                // otherwise null is passed. Remembered values are downgraded anyway on the next
                // call when remembering is off.
                if (ApplicationSettings.CloudBackendCrownGenerationAllowRememberEULA)
                {
                    MessageBoxParamsAdditionalOptions.DoItForAllCheckBox = false;
                }
                else
                {
                    MessageBoxParamsAdditionalOptions.DoItForAllCheckBox = null;
                }
                // Text and tooltip of the remember checkbox; these are set whether or not
                // remembering is allowed.
                MessageBoxParamsAdditionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault = ConfigBase.Translation["CrownGenService.LicenseAgreement.RememberThisSelection"];
                MessageBoxParamsAdditionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip = ConfigBase.Translation["CrownGenService.LicenseAgreement.RememberThisSelection.ToolTip"];

                // Show message box that asks for permission
                bool Accepted = MultiMessageBox.Show(ConfigBase.Translation["CrownGenService.LicenseAgreement.MessageTitle"],
                    ConfigBase.Translation["CrownGenService.LicenseAgreement.MessageDescription"],
                    "",
                    null,
                    Options,
                    null,
                    MessageBoxParamsAdditionalOptions) == 0;

                // Accepted is true only when the dialog returned index 0, the confirm option
                // listed first, so the option order matters. A remembered decline gets one more
                // confirmation. Cancel restarts the whole flow with forceAskNow true, and each
                // further cancel nests one more call.
                if ((MessageBoxParamsAdditionalOptions.DoItForAllCheckBoxResult ?? false) && (!Accepted))
                {
                    if (SolverenMessageBox.Show(ConfigBase.Translation["CrownGenService.LicenseAgreement.RememberThisSelection.DisabledAsk"], ConfigBase.Translation["CrownGenService.LicenseAgreement.MessageTitle"], MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        // forceAskNow true clears the session flag and skips the stored-answer
                        // shortcut, so the dialog appears again. The caller's wizard flag is
                        // passed on unchanged.
                        return await AskUserToAcceptEULAWhenRequired(callerReason,true, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard);
                    }
                }

                // Storing false here does not shortcut later calls; only true does.
                SoftwareEULAInformationMessageBoxPresentedInThisSession = Accepted;

                if (Accepted)
                {
                    SolverenAppInfo.StatisticsLogUsage("CrownGenService.LicenseAgreement.UserConfirmed");
                }
                else
                { 
                    SolverenAppInfo.StatisticsLogUsage("CrownGenService.LicenseAgreement.UserDeclined");
                    // The wizard ban is set only when it is not already set and the caller asked
                    // for it, so the session event is logged at most once per change.
                    if (!ApplicationSettings.CloudBackendCrownGenerationProcessorForbiddenInWizard & declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard)
                    {
                        ErrorReporting.AddSessionEvent("CrownGenService.LicenseAgreement.UserDeclined.CloudBackendCrownGenerationProcessorForbiddenInWizard");
                        ApplicationSettings.CloudBackendCrownGenerationProcessorForbiddenInWizard = true;
                    }
                }

                // A remembered answer is stored as ±2 under the text hash. A remembered decline
                // also turns off the CloudBackendCrownGenerationAllowed setting, marked as changed
                // by the user.
                if (MessageBoxParamsAdditionalOptions.DoItForAllCheckBoxResult ?? false)
                {
                    SolverenAppInfo.SetSoftwareEULAInformationMessageBoxPresented(null,Accepted?2:-2, GenerateSoftwareEULAInformationHash(legalDocText));
                    if (!Accepted)
                    {
                        SolverenAppInfo.StatisticsLogUsage("CrownGenService.LicenseAgreement.UserDeclined.ForAll");
                        ErrorReporting.AddSessionEvent("CrownGenService.LicenseAgreement.UserDeclined.ForAllSoDeactivatingSettingCloudBackendCrownGenerationAllowed");
                        bool wasCloudBackendCrownGenerationAllowedApplied;
                        // The out result of ApplySetting is not checked; the method returns the
                        // decline whatever it reports.
                        new Setting("CloudBackendCrownGenerationAllowed", null)
                        {
                            CurrentValue = false,
                            WasModifiedByUser = true
                        }.ApplySetting(out wasCloudBackendCrownGenerationAllowedApplied);

                    }
                    else
                    {
                        SolverenAppInfo.StatisticsLogUsage("CrownGenService.LicenseAgreement.UserConfirmed.ForAll");
                        ErrorReporting.AddSessionEvent("CrownGenService.LicenseAgreement.UserConfirmed.ForAll");
                    }
                }
                else
                {
                    // A one-time answer is stored as ±1. Since the shortcut needs a value above 1,
                    // even an accepted ±1 still leads to the dialog next session.
                    SolverenAppInfo.SetSoftwareEULAInformationMessageBoxPresented(null, Accepted ? 1 : -1, GenerateSoftwareEULAInformationHash(legalDocText));
                    if (Accepted)
                    {
                        ErrorReporting.AddSessionEvent("CrownGenService.LicenseAgreement.UserConfirmed.OnlyNow");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("CrownGenService.LicenseAgreement.UserDeclined.OnlyNow");
                    }
                }

                return Accepted;
            }
            catch (OperationCanceledException)
            {
                // A cancelled operation counts as not accepted and is not reported.
                return false;
            }
            catch (Exception ex)
            {
                // Other failures are wrapped with a fixed message for error reporting and count as
                // not accepted.
                ErrorReporting.HandleException(new Exception("CrownGenAskUserToAcceptEULAWhenRequiredError", ex), false);
                return false;
            }
        }

        /// <summary>
        /// Builds the storage key for the user's answer. It is a fixed prefix, then the login user
        /// hash from the error-reporting metadata, then 64 lowercase hex characters from the
        /// 32-byte SHA-256 of the UTF-8 text. Changing one character of the agreement gives a new
        /// key, so older answers no longer match.
        /// </summary>
        public static string GenerateSoftwareEULAInformationHash(string licenseAgreement)
        {
            byte[] GenerateHash(string value)
            {
                using (var sha256 = SHA256.Create())
                {
                    return sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                }
            }
            // "x2" writes each byte as two lowercase hex digits; for example, byte 10 becomes
            // "0a".
            string HashToString(byte[] hash) => string.Concat(hash.Select(b => b.ToString("x2")));
            return "SoftwareEULAInformation_CrownGeneration_" + ErrorReporting.GetMetaData("WebPortalClient.LoginUserHash") + HashToString(GenerateHash(licenseAgreement));
        }


        /// <summary>
        /// Returns the content of the first agreement document from the server, or null. On failure
        /// it shows a notification or reports the error before returning null.
        /// </summary>
        private static async Task<string?> GetEulaTextForApproval(string callerReason)
        {
            // URL starts as an empty string so the catch can always append it to the reason, even
            // when the manager failed to be created.
            string URL = "";
            string reason = "CrownGenServiceLegalDocumentClient_" + callerReason;
            try
            {
                ErrorReporting.AddSessionEvent("CrownGenService.GetLicenseDocumentFromServer");
                SolverenAppInfo.StatisticsLogUsage("CrownGenService.GetLicenseDocumentFromServer");
                // The environment name comes from a setting, with Production passed as the
                // default. The manager is disposed when the block ends, including on exceptions.
                using (LegalDocumentServerMgr docServerManager = new LegalDocumentServerMgr(LegalDocUtils.StringToEnum<LegalDocumentServerMgr.WebServiceEnvironment>(ApplicationSettings.CloudLegalDocumentEnvironment, LegalDocumentServerMgr.WebServiceEnvironment.Production)))
                {

                    URL = docServerManager.LegalDocumentsUrl;
                    LegalDocumentRequestParams request = new LegalDocumentRequestParams(ConfigBase.ApplicationSettings)
                    {
                        Product = "DentalCAD-CrownGeneration",
                        RequestedDocuments = new List<LegalDocType>
                        {
                            LegalDocType.Agreement
                        }
                    };
                    // If the server reports its request URL, that URL replaces the base URL used
                    // in error reports.
                    LegalDocumentResponse legalDocumentResponse = await docServerManager.RequestDocumentsFromServer(request);
                    if (!string.IsNullOrWhiteSpace(legalDocumentResponse.URLOfRequest))
                    { 
                        URL = legalDocumentResponse.URLOfRequest;
                    }

                    // Product and version are appended to the reason so that error reports say
                    // which document request failed.
                    reason += ",Product=" + request.Product + ",ProductVersion=" + request.ProductVersionString;

                    // An exception carried inside the response is rethrown so the single catch
                    // below handles notifying and reporting.
                    if ((legalDocumentResponse != null) && (legalDocumentResponse.Exception != null))
                    {
                        throw legalDocumentResponse.Exception;
                    }

                    // Only a Success status with at least one document returns text. Success with
                    // no documents, and every other status, throw a LegalDocumentResponseException
                    // carrying the status.
                    if (legalDocumentResponse.Status == DocumentsResponseStatus.Success)
                    {
                        if ((legalDocumentResponse.LegalDocs != null) && (legalDocumentResponse.LegalDocs.Count > 0))
                        {
                            // Only the first document is used. Its content may still be empty,
                            // which the caller treats as a failure.
                            return legalDocumentResponse.LegalDocs.First().Content;
                        }
                    }

                    throw new LegalDocumentResponseException(legalDocumentResponse.Status);
                }
            }
            catch (Exception ex)
            {
                reason += ",URL=" + URL;
                // Cancellation, or anything the helper treats like it, returns null without
                // notifying or reporting.
                if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                {
                    return null;
                }
                // The exception is passed to error reporting only when the notification helper
                // returns false for it.
                if (!SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(ex,
                        "CrownGenService.LegalTextMissing", "DentalServices.CrownGeneration.Title", reason))
                {
                    ErrorReporting.HandleException(new LegalDocumentClientException("CrownGenService.LegalDocumentFailed", ex), true, "RequestReason=" + reason, true);
                }
                return null;
            }
        }



        /// <summary>
        /// Does nothing when the user setting is off. True shows a dialog with a "don't show again"
        /// checkbox; false shows a notification with a "don't show again" action. Either one turns
        /// the setting off.
        /// </summary>
        public static void ShowPleaseReviewResultMessage(bool trueIsMessageBoxFalseIsNotification)
        {
            if (!ApplicationSettings.CloudBackendCrownGenerationShowPleaseReviewMessage) return;
            if (trueIsMessageBoxFalseIsNotification)
            {

                AdditionalOptions additionalOptions = new AdditionalOptions()
                {
                    DoItForAllCheckBox = false,
                    DoItForAllCheckBoxDisplayStringOrNulForDefault = ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.DontShowAgain"]
                };

                // BeginInvoke queues the dialog on the UI thread and returns at once, so callers
                // are not blocked. If there is no current application, nothing is shown. The
                // checkbox result is read after the modal Show returns inside the lambda.
                System.Windows.Application.Current?.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        MultiMessageBox.Show(ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.Title"], ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.Description"],
                         System.Windows.Application.Current?.MainWindow, new List<string> { ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.Confirm"] }, MessageBoxImage.Information, additionalOptions);
                        if (additionalOptions.DoItForAllCheckBoxResult ?? false)
                        {
                            SetUsersettingCloudBackendCrownGenerationShowPleaseReviewMessageFalse();
                        }
                    }));
            }
            else
            {
                // The notification's only action turns the message off.
                // relaunchDentalCADAfterAction is false, so the app keeps running.
                string SolverenNotificationText = ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.Description"];
                string SolverenNotificationCaption = ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.Title"];
                MessageBoxImage SolverenNotificationIcon = MessageBoxImage.Information;
                bool SolverenNotificationIsError = false;
                List<SolverenNotificationAction> SolverenNotificationActions = new()
                    {
                        new SolverenNotificationAction(ConfigBase.Translation["CloudBackendCrownGenerationProcessor.PleaseReviewMessageBox.DontShowAgain"], new RelayCommand((o) =>
                        {
                            SetUsersettingCloudBackendCrownGenerationShowPleaseReviewMessageFalse();
                        }), relaunchDentalCADAfterAction: false),
                    };
                DentalGUIHelper.SolverenNotification.Show(SolverenNotificationText, SolverenNotificationCaption, SolverenNotificationIcon, SolverenNotificationIsError, SolverenNotificationActions);
            }
        }
        /// <summary>
        /// Stores the setting as false, marked as changed by the user.
        /// MarkForRemovalFromUserSettings is false so the value stays in the user settings. The out
        /// result is not checked.
        /// </summary>
        private static void SetUsersettingCloudBackendCrownGenerationShowPleaseReviewMessageFalse()
        {
            bool result;
            new Setting("CloudBackendCrownGenerationShowPleaseReviewMessage", null)
            {
                CurrentValue = false,
                WasModifiedByUser = true,
                MarkForRemovalFromUserSettings = false
            }.ApplySetting(out result);
        }
    }
}
