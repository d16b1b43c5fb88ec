/*
 * Turns AI design operation events for a treatment into desktop notifications through the shared
 * translation provider, and opens the treatment again when the user acts on one. Each event method
 * builds a title from a translated operation name and a message whose first format argument is the
 * treatment's display id. It then attaches a "view project" or "select projects" action and shows
 * the notification, either plainly or with online-portal context. Start, start-confirmed and
 * success notices are gated by application settings; cancellation, timeout, race-lost and failure
 * notices are not. Initialize must run before Instance is read.
 */
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.CrownGeneration;
using SylaNex.DataAccess;
using SylaNex.DataAccess.Model.Treatment;
using static SylaNex.DentalObjects.LabModel;
using SylaNex.DentalObjects.Utils;
using DentalConfig.Utils;
using DentalGUIHelper;
using EnumerableExtensions;
using NHibernate;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace SylaNex.AIFeatures;

internal class NotificationsFacility : INotificationsFacility
{
    /// <summary>
    /// Resolves every title, message and action label key; all notification text passes through it.
    /// </summary>
    private ITranslationProvider _translation;
    /// <summary>
    /// Receives the user's action clicks: it loads one treatment or lists several in the load
    /// dialog.
    /// </summary>
    private ITreatmentPresenter _treatmentPresenter;
    /// <summary>
    /// Volatile so that a thread reading Instance sees the object most recently assigned by
    /// Initialize.
    /// </summary>
    private static volatile NotificationsFacility? _instance;

    public NotificationsFacility(ITranslationProvider translation, ITreatmentPresenter treatmentPresenter)
    {
        _translation = translation;
        _treatmentPresenter = treatmentPresenter;
    }

    /// <summary>
    /// Throws until Initialize has run at least once; after that it returns the latest instance.
    /// </summary>
    public static NotificationsFacility Instance => _instance ?? throw new InvalidOperationException("NotificationsFacility not initialized. Call AIDesignFacade.Init first.");

    internal static void Initialize(ITranslationProvider translation, ITreatmentPresenter treatmentPresenter)
    {
        // Each call replaces any earlier instance, so later Instance reads use the newest
        // translation provider and presenter.
        _instance = new NotificationsFacility(translation, treatmentPresenter);
    }

    public void OperationSucceeded(string operationId, Treatment treatment)
    {
        if (Config.ApplicationSettings.AIDesignNotifyOnOperationSucceeded)
        {
            SolverenNotification.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationSucceeded.MessageFormat", treatment),
                _translation.StringFormat("AIDesign.OperationSucceeded.TitleFormat", TranslateOperationId(operationId)),
                "AIDesign.Notifications.OperationSucceeded",
                true,
                CreateNotificationActions(treatment.RecordId));
        }
    }

    public void OperationStarting(string operationId, Treatment treatment)
    {
        if (Config.ApplicationSettings.AIDesignNotifyOnOperationStarting)
        {
            SolverenNotification.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationStarting.MessageFormat", treatment),
                _translation.StringFormat("AIDesign.OperationStarting.TitleFormat", TranslateOperationId(operationId)),
                "AIDesign.Notifications.OperationStarting",
                true,
                CreateNotificationActions(treatment.RecordId));
        }
    }

    public void OperationStarted(string operationId, Treatment treatment)
    {
        if (Config.ApplicationSettings.AIDesignNotifyOnOperationStarted)
        {
            SolverenNotification.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationStarted.MessageFormat", treatment),
                _translation.StringFormat("AIDesign.OperationStarted.TitleFormat", TranslateOperationId(operationId)),
                "AIDesign.Notifications.OperationStarted",
                true,
                CreateNotificationActions(treatment.RecordId));
        }
    }

    /// <summary>
    /// Always shown, with no setting check; the user who won the race becomes format argument {1},
    /// and null is turned into an empty string so the placeholder still has a value.
    /// </summary>
    public void OperationStartRaceLost(string operationId, Treatment treatment, [Localizable(false)] string submittedByUser)
    {
        SolverenNotification.Show(
            BuildTreatmentNotificationMessage("AIDesign.OperationStartRaceLost.MessageFormat", treatment, submittedByUser ?? ""),
            _translation.StringFormat("AIDesign.OperationStartRaceLost.TitleFormat", TranslateOperationId(operationId)),
            "AIDesign.Notifications.OperationFailed",
            true,
            CreateNotificationActions(treatment.RecordId));
    }

    public void OperationCancelled(string operationId, Treatment treatment)
    {
        SolverenNotification.Show(
            BuildTreatmentNotificationMessage("AIDesign.OperationCancelled.MessageFormat", treatment),
            _translation.StringFormat("AIDesign.OperationCancelled.TitleFormat", TranslateOperationId(operationId)),
            "AIDesign.Notifications.OperationCancelled",
            true,
            CreateNotificationActions(treatment.RecordId));
    }

    /// <summary>
    /// Merges several cancellations into one notification instead of one per treatment.
    /// </summary>
    public void OperationsCancelled(List<(string operationId, Treatment treatment)> operations)
    {
        // A null or empty list shows nothing, which also keeps operations[0] below in range.
        if (operations.IsNullOrEmpty())
        {
            return;
        }

        // The title uses only the first operation's name plus the total count, so three
        // cancellations give that operation's cancelled title followed by " (3)".
        string title = _translation.StringFormat("AIDesign.OperationCancelled.TitleFormat", TranslateOperationId(operations[0].operationId)) +
                        " (" + operations.Count + ")";

        // One formatted line per treatment, joined by newlines in list order.
        string treatments = string.Join(Environment.NewLine, operations.Select(x =>
            BuildTreatmentNotificationMessage("AIDesign.OperationCancelled.MessageFormat", x.treatment)));

        SolverenNotification.Show(
            treatments,
            title,
            "AIDesign.Notifications.OperationCancelled",
            true,
            CreateMultiNotificationActions(operations.Select(x => x.treatment.RecordId).ToList()));
    }

    /// <summary>
    /// Timeouts use the portal-aware notification with an error icon, and the translated operation
    /// name is passed again as context.
    /// </summary>
    public void OperationTimedOut(string operationId, Treatment treatment)
    {
        SolverenNotificationWithRelationToOnlinePortals.Show(
            BuildTreatmentNotificationMessage("AIDesign.OperationTimedOut.MessageFormat", treatment),
            _translation.StringFormat("AIDesign.OperationTimedOut.TitleFormat", TranslateOperationId(operationId)),
            System.Windows.MessageBoxImage.Error,
            true,
            "CloudOperationTimedOut", null,
            TranslateOperationId(operationId),
            "CrownGenAPIVersion=2",
            actions: CreateNotificationActions(treatment.RecordId));
    }

    /// <summary>
    /// Chooses exactly one portal category: quota exceeded, forbidden, or unavailable for
    /// everything else, including exceptions that are not CloudOperationException.
    /// </summary>
    public void OperationFailed(string operationId, Treatment treatment, Exception errorInfo)
    {
        // Null when errorInfo is any other exception type, so the FaultCode checks below are then
        // false and the fallback branch runs.
        CloudOperationException? cloudOperationException = errorInfo as CloudOperationException;

        // Stops the fallback notification once a specific branch has already shown one.
        bool isErrorReported = false;
        string title = _translation.StringFormat("AIDesign.OperationFailed.TitleFormat", TranslateOperationId(operationId));
        // Built once and shared by whichever branch shows the notification.
        List<SolverenNotificationAction> actions = CreateNotificationActions(treatment.RecordId);

        if (cloudOperationException?.FaultCode == CloudOperationFaultCode.QuotaExceeded)
        {
            SolverenNotificationWithRelationToOnlinePortals.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationFailed.MessageFormat", treatment, BuildErrorMessage(errorInfo)),
                title,
                System.Windows.MessageBoxImage.Error,
                true,
                "CloudOperationQuotaExceeded", cloudOperationException,
                operationId,
                "CrownGenAPIVersion=2",
                actions: actions);
            isErrorReported = true;
        }
        else if (cloudOperationException?.FaultCode == CloudOperationFaultCode.Forbidden)
        {
            SolverenNotificationWithRelationToOnlinePortals.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationFailed.MessageFormat", treatment, BuildErrorMessage(errorInfo)),
                title,
                System.Windows.MessageBoxImage.Error,
                true,
                "CloudOperationForbidden", cloudOperationException,
                TranslateOperationId(operationId),
                "CrownGenAPIVersion=2",
                actions: actions);
            isErrorReported = true;
        }

        // Reached for every other fault code and for non-cloud exceptions; the cast result,
        // possibly null, is still passed along.
        if (!isErrorReported)
        {
            SolverenNotificationWithRelationToOnlinePortals.Show(
                BuildTreatmentNotificationMessage("AIDesign.OperationFailed.MessageFormat", treatment, BuildErrorMessage(errorInfo)),
                title,
                System.Windows.MessageBoxImage.Error,
                true,
                "CloudOperationUnavailable", cloudOperationException,
                TranslateOperationId(operationId),
                "CrownGenAPIVersion=2",
                actions: actions);
        }
    }
    /// <summary>
    /// Matches the Treatment overload but takes the lighter TreatmentDescription. A cancelled check
    /// is reported as a timeout text rather than the cancellation text BuildErrorMessage would
    /// give.
    /// </summary>
    public void AIDesignEligibilityCheckFailed(TreatmentDescription treatment, Exception errorInfo)
    {
        List<SolverenNotificationAction>? actions = CreateNotificationActions(treatment.RecordId);
        SolverenNotificationWithRelationToOnlinePortals.Show(
            BuildTreatmentNotificationMessage("AIDesign.CheckingForAIFeaturesFailed.MessageFormat", treatment, errorInfo is OperationCanceledException ? _translation["AIDesign.OperationTimedout"] : BuildErrorMessage(errorInfo)),
            _translation["AIDesign.CheckingForAIFeaturesFailed.Title"],
            System.Windows.MessageBoxImage.Error,
            true,
            "CloudOperationQuotaExceeded", errorInfo,
            "AIDesign.CheckingForAIFeatures",
            "CrownGenAPIVersion=2",
            actions: actions);
    }

    /// <summary>
    /// Same as the TreatmentDescription overload, for callers that hold a full Treatment.
    /// </summary>
    public void AIDesignEligibilityCheckFailed(Treatment treatment, Exception errorInfo)
    {
        List<SolverenNotificationAction>? actions = CreateNotificationActions(treatment.RecordId);
        SolverenNotificationWithRelationToOnlinePortals.Show(
            BuildTreatmentNotificationMessage("AIDesign.CheckingForAIFeaturesFailed.MessageFormat", treatment, errorInfo is OperationCanceledException ? _translation["AIDesign.OperationTimedout"] : BuildErrorMessage(errorInfo)),
            _translation["AIDesign.CheckingForAIFeaturesFailed.Title"],
            System.Windows.MessageBoxImage.Error,
            true,
            "CloudOperationQuotaExceeded", errorInfo,
            "AIDesign.CheckingForAIFeatures",
            "CrownGenAPIVersion=2",
            actions: actions);
    }

    /// <summary>
    /// Uses fixed translated texts with no treatment id in the message, and only the action button
    /// points at the treatment.
    /// </summary>
    public void AIDesignSubmissionNotEligible(Treatment treatment)
    {
        SolverenNotification.Show(
            _translation["AIDesign.SubmitCurrentTreatmentIfEligibleFailed.Message"],
            _translation["AIDesign.SubmitCurrentTreatmentIfEligibleFailed.Title"],
            System.Windows.MessageBoxImage.Exclamation,
            true,
            CreateNotificationActions(treatment.RecordId));
    }

    /// <summary>
    /// The count is format argument {0} for both message and title; an empty list still shows a
    /// notification with a count of 0.
    /// </summary>
    public void TreatmentsForUnattendedAIDesignSubmitted(List<Treatment> treatments)
    {
        int numberOfTreatments = treatments.Count;
        SolverenNotification.Show(
            _translation.StringFormat("AIDesign.TreatmentsForUnattendedAIDesignSubmitted.MessageFormat", numberOfTreatments),
            _translation.StringFormat("AIDesign.TreatmentsForUnattendedAIDesignSubmitted.TitleFormat", numberOfTreatments),
            "AIDesign.Notifications.OperationStarted",
            true,
            CreateMultiNotificationActions(treatments.Select(x => x.RecordId).ToList()));
    }

    /// <summary>
    /// Gated by its own setting, with an empty title and no action button.
    /// </summary>
    public void TreatmentForAIDesignSubmitted()
    {
        if (Config.ApplicationSettings.AIDesignNotifyOnSingleProjectSubmitted)
        {
            SolverenNotification.Show("AIDesign.TreatmentForAIDesignSubmitted", string.Empty, "AIDesign.Notifications.OperationStarted", true);
        }
    }

    /// <summary>
    /// Returns the user's choice between the continue and cancel buttons; the caller decides what
    /// to do with it.
    /// </summary>
    public System.Windows.MessageBoxResult PromptForConfirmationOnInsufficientFunds()
    {
        return MultiMessageBox.Show("AIDesign.SubmitTreatment.InsufficientCredits", ["AIDesign.SubmitTreatment.InsufficientCredits.Continue", "AIDesign.SubmitTreatment.InsufficientCredits.Cancel"]);
    }

    /// <summary>
    /// The message carries only the treatment id, while the exception reaches the notification only
    /// as portal context; no action button is attached.
    /// </summary>
    public void GettingAIDesignPreviewsFailed(string operationId, Treatment treatment, Exception errorInfo)
    {
        SolverenNotificationWithRelationToOnlinePortals.Show(
            BuildTreatmentNotificationMessage("AIDesign.GettingAIDesignPreviewsFailed.MessageFormat", treatment),
            _translation.StringFormat("AIDesign.GettingAIDesignPreviewsFailed.TitleFormat", TranslateOperationId(operationId)),
            System.Windows.MessageBoxImage.Error,
            true,
            "GettingAIDesignPreviewsFailed", errorInfo,
            TranslateOperationId(operationId),
            "CrownGenAPIVersion=2");
    }

    /// <summary>
    /// For example, operation id "X" becomes the key "AIDesign.Operations.X".
    /// </summary>
    private string TranslateOperationId(string operationId)
    {
        return _translation["AIDesign.Operations." + operationId];
    }

    /// <summary>
    /// Tests the exception against a fixed series of cases and the first match wins:
    /// authentication, then cancellation, crown generation, HTTP failure, null, and finally a
    /// search of inner exceptions for a removed project.
    /// </summary>
    private string BuildErrorMessage(Exception errorInfo)
    {
        string message;
        if (errorInfo is AuthenticationException authException)
        {
            // The fault code's enum name becomes part of the key, so each authentication fault
            // code needs its own translation entry.
            message = _translation[$"AIDesign.Authentication.FailReason{authException.FaultCode}"];
        }
        else if (errorInfo is CloudOperationException { FaultCode: CloudOperationFaultCode.Cancelled } ||
                 errorInfo is OperationCanceledException)
        {
            message = _translation["AIDesign.OperationCancelled"];
        }
        else if (errorInfo is CrownGenerationException crownGenerationException)
        {
            // The detail text begins with a newline when it is not empty, so it starts on its own
            // line below the generic failure text.
            message = _translation["AIDesign.CrownGeneration.Failed"] + BuildCrownGenerationErrorMessage(crownGenerationException);
        }
        else if (errorInfo is HttpRequestException)
        {
            message = _translation["AIDesign.ServiceUnavailable"];
        }
        else if (errorInfo is null)
        {
            message = _translation["AIDesign.UnknownError"];
        }
        else
        {
            // Exceptions that wrap a missing directory or a missing database object read as a
            // possibly removed project; all others read as unknown.
            message = IsProjectPossiblyRemoved(errorInfo) ? _translation["AIDesign.ProjectPossiblyRemoved"] : _translation["AIDesign.UnknownError"];
        }

        return message;
    }

    /// <summary>
    /// Returns either an empty string or the fault description and the per-tooth errors, with a
    /// newline at the front.
    /// </summary>
    private string BuildCrownGenerationErrorMessage(CrownGenerationException errorInfo)
    {
        var errorBuilder = new StringBuilder();
        if (!string.IsNullOrEmpty(errorInfo.FaultDescription))
        {
            errorBuilder.Append(errorInfo.FaultDescription);
        }

        // Leaves out errors with an unspecified type or an empty message; a null Errors collection
        // leaves crownErrors null.
        List<CrownGenerationError>? crownErrors = errorInfo.Errors?
            .Where(x => x.ErrorType != CrownErrorType.Unspecified && !string.IsNullOrEmpty(x.ErrorMessage))
            .ToList();

        if (crownErrors != null && crownErrors.Count > 0)
        {
            // Separates the tooth lines from a fault description that comes first.
            if (errorBuilder.Length > 0)
            {
                errorBuilder.Append(Environment.NewLine);
            }

            // Each tooth line formats the tooth number, the translated error type and the raw
            // message as arguments {0}, {1} and {2}.
            errorBuilder.AppendJoin(Environment.NewLine, crownErrors
                .Select(error => _translation.StringFormat("AIDesign.CrownGenerationErrorFormat", error.Fdi, _translation[$"AIDesign.CrownErrorType.{error.ErrorType}"], error.ErrorMessage)));
        }

        if (errorBuilder.Length > 0)
        {
            errorBuilder.Insert(0, Environment.NewLine);
        }

        return errorBuilder.ToString();
    }

    /// <summary>
    /// The command captures treatmentId, so clicking the button later reloads that treatment
    /// through ViewTreatment.
    /// </summary>
    private List<SolverenNotificationAction> CreateNotificationActions(long treatmentId)
    {
        return new ()
        {
            new (
                _translation["AIDesign.Notifications.ViewProject"],
                new RelayCommand(_ =>
                    ViewTreatment(treatmentId)),
                false)
        };
    }

    /// <summary>
    /// The captured id list is handed to the presenter when the button is clicked, in the order
    /// given.
    /// </summary>
    private List<SolverenNotificationAction> CreateMultiNotificationActions(IReadOnlyList<long> treatmentIds)
    {
        return new ()
        {
            new (
                _translation["AIDesign.Notifications.SelectProjects"],
                new RelayCommand(_ =>
                    _treatmentPresenter.ShowTreatmentsInLoadDialog(treatmentIds)),
                false)
        };
    }

    /// <summary>
    /// Loads the treatment from the database when a notification action is clicked. Load failures
    /// and missing treatments are told apart, and each is reported to the user and to error
    /// reporting without throwing.
    /// </summary>
    private void ViewTreatment(long treatmentId)
    {
        Treatment? treatment = null;
        Exception? ex = null;
        try
        {
            // Any failure is kept in ex so that it can be classified below instead of escaping the
            // click handler.
            treatment = DAOFactory.TreatmentDAO.GetItem(treatmentId);
        }
        catch (Exception fetchException)
        {
            ex = fetchException;
        }

        // Looks through the exception chain, so a not-found error wrapped in another exception is
        // still treated as a removed treatment.
        bool isNotFound = ExceptionHelper.FindInnerExceptionOfType<ObjectNotFoundException>(ex) != null;

        // Any other load failure gives the generic failure message.
        if (ex != null && !isNotFound)
        {
            SolverenMessageBox.Show(System.Windows.Application.Current.MainWindow, _translation["AIDesign.Notifications.ViewTreatmentFailed"]);
            ErrorReporting.HandleException(new Exception($"Could not load treatment - id: {treatmentId}", ex));
            return;
        }
        else if (isNotFound || treatment == null)
        {
            SolverenMessageBox.Show(System.Windows.Application.Current.MainWindow, _translation["AIDesign.Notifications.TreatmentRemoved"]);
            ErrorReporting.HandleException(new Exception($"treatment - id: {treatmentId} not found", ex));
            return;
        }

        try
        {
            // Every tooth work is flagged as old and the treatment as saved before it reaches the
            // presenter.
            foreach (ToothWork toothWork in treatment.ToothList)
            {
                toothWork.IsOldWork = true;
            }

            treatment.TreatmentSaved = true;

            _treatmentPresenter.LoadTreatmentClosingLoadDialogIfOpen(treatment);
        }
        catch (Exception exception)
        {
            SolverenMessageBox.Show(System.Windows.Application.Current.MainWindow, _translation["AIDesign.Notifications.ViewTreatmentFailed"]);
            ErrorReporting.HandleException(new Exception($"Could not display treatment - id: {treatmentId}", exception));
        }
    }

    /// <summary>
    /// The display id is always format argument {0} and the caller's parameters follow from {1} on.
    /// </summary>
    private string BuildTreatmentNotificationMessage(string keyword, Treatment treatment, params object?[] parameters)
    {
        return _translation.StringFormat(keyword, [TreatmentDisplayId(treatment.CaseId, treatment.Date), .. parameters]);
    }

    /// <summary>
    /// Same as the Treatment overload, for a TreatmentDescription.
    /// </summary>
    private string BuildTreatmentNotificationMessage(string keyword, TreatmentDescription treatment, params object?[] parameters)
    {
        return _translation.StringFormat(keyword, [TreatmentDisplayId(treatment.CaseId, treatment.Date), .. parameters]);
    }

    /// <summary>
    /// With the setting on, the case id is combined with the treatment date formatted by
    /// DateTimeFormat; with it off, only the case id is shown.
    /// </summary>
    private string TreatmentDisplayId(string caseId, DateTime treatmentDate) => Config.ApplicationSettings.AIDesignNotificationsUseCaseIdTreatmentDateFormat
        ? _translation.StringFormat("AIDesign.Notifications.CaseIdFromProjectDate", caseId, string.Format(DateTimeFormat, treatmentDate))
        : caseId;

    /// <summary>
    /// Static because it only inspects the exception chain.
    /// </summary>
    private static bool IsProjectPossiblyRemoved(Exception ex) =>
        ExceptionHelper.FindInnerExceptionOfType<DirectoryNotFoundException>(ex) != null ||
        ExceptionHelper.FindInnerExceptionOfType<ObjectNotFoundException>(ex) != null;
}
