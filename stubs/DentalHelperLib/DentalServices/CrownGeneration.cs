// Stand-in for the CAD host's DentalServices.CrownGeneration, the service that sends crown generation jobs to the AI cloud
// backend and stores their results on the teeth. No cloud backend is reached from it here: no job is started, found or
// running, so no result event is raised, and a probe answers "unknown" (null). What it reads from
// the scene (parts made by crown generation before) comes from the parts' stored information.
using DentalData;

namespace DentalServices;

public class CrownGeneration
{
    public static CrownGeneration Instance { get; set; }

    public static void InitializeCrownGenerationInstanceIfRequired()
    {
        Instance ??= new CrownGeneration();
    }

    // The part types a generated crown may replace: the host's list is not known here, so a new empty list.
    public static ToothPartTypeCollection ToothPartTypesPossiblyAlreadyAdaptedAndConflict => new();

    [Flags]
    public enum StartCrownGenerationFlags
    {
        None = 0,
        FindExistingJobResults = 1,
        CheckForPreviousResultOnly = 2,
        CheckForPreviousResultOrStartIfNotFound = 4,
    }

    public enum CrownGenerationProgress
    {
        None,
    }

    public class RunningTaskInformation
    {
        public List<Tooth> Teeth { get; set; }
    }

    public class CreatedResultInformation
    {
        public int ToothNumber { get; set; }
        public Tooth Tooth { get; set; }
        public ToothPartReference RefToothPartWereResultWasStoredTo { get; set; }
        public CrownGenerationToothPartInformation CrownGenerationToothPartInformation { get; set; }

        public class ToothPartReference
        {
            public ToothPart Target { get; set; }
        }
    }

    public static class CrownGenerationIniHandler
    {
    }

    public delegate void OnCalculationStartedEventHandler(RunningTaskInformation taskInformation);
    public delegate void OnCalculationEndedEventHandler(RunningTaskInformation taskInformation, CreatedResultInformation finishedWithThisResult);
    public delegate void CalculationProgressEventHandler(RunningTaskInformation taskInformation, int percentage, CrownGenerationProgress progressName, DateTime? estimatedTimeOfArrival);

    public event OnCalculationStartedEventHandler OnCalculationStartedEvent;
    public event OnCalculationEndedEventHandler OnCalculationEndedEvent;
    public event CalculationProgressEventHandler OnCalculationProgress;

    private readonly object _processResultLock = new();

    // Holds the result processing until disposed (re-entrant on the same thread).
    public IDisposable GetLockProcessCrownGenerationResultRunOperation()
    {
        Monitor.Enter(_processResultLock);
        return new LockHandle(_processResultLock);
    }

    private sealed class LockHandle(object lockObject) : IDisposable
    {
        private object _lockObject = lockObject;

        public void Dispose()
        {
            var o = Interlocked.Exchange(ref _lockObject, null);
            if (o != null) Monitor.Exit(o);
        }
    }

    // No job runs here.
    public List<Tooth> GetTeethWhereCalculationIsInProcess(List<Tooth> teeth, bool onlyReallyRunning = false) => new();

    // The teeth holding a part that crown generation made.
    public List<Tooth> GetTeethWhereCalculationCreatedAResult(List<Tooth> teeth)
        => teeth?.Where(t => t.Parts.Any(CrownGenerationToothPartInformation.IsCrownGenerationToothPart)).ToList();

    public void CancelAllTasksForTeeth(List<Tooth> teeth)
    {
    }

    // The feedback goes to the cloud backend, which is not reached from here: nothing is sent.
    public void RecordUserFeedbackOfPossiblyUserAdjustedCrownOrPontics(List<ToothPart> parts, string reason, bool sendNow)
    {
    }

    // No job is found (null: no answer).
    public Task<(IReadOnlyCollection<int> DownloadableResultsForTeeth, bool? IndeedRunning)?> FindExistingJobResultsToothNumbersOnly(
        Jaw jaw, List<Tooth> teeth, CancellationToken cancellationToken, ServiceRequestReason reason)
        => Task.FromResult<(IReadOnlyCollection<int>, bool?)?>(null);

    // The online probe: unknown (null).
    public Task<bool?> CheckIfWholeCaseIsSuitableAndFindApplicableTeethByOnlineService(Jaw jaw, List<Tooth> teeth, int timeoutMs,
        CancellationToken cancellationToken, ServiceRequestReason reason, bool showErrors)
        => Task.FromResult<bool?>(null);

    // No job is started.
    public Task<List<RunningTaskInformation>> EnqueueCrownGenerationAsyncForAllPossibleTeeth(Jaw jaw, Scene scene, IEnumerable<Tooth> teeth,
        StartCrownGenerationFlags flags, bool highPriority, object a, object b, CancellationToken cancellationToken, ServiceRequestReason reason)
        => Task.FromResult(new List<RunningTaskInformation>());

    // Whether the whole case suits a multi-tooth job: not known here (null).
    public static List<Tooth> CheckIfWholeCaseIsSuitableAndFindApplicableTeeth(Jaw jaw) => null;

    public static List<ToothPart> GetToothPartsInTeethThatHaveProbablyBeenGeneratedByCrownGenerationBefore(List<Tooth> teeth)
        => teeth.SelectMany(t => t.Parts).Where(CrownGenerationToothPartInformation.IsCrownGenerationToothPart).Distinct().ToList();

    // Presets of the crown generation parameters, on unset values only: the activation mode from the settings.
    public static void InitializeCrownGenConstructionParametersForTeethIfRequired(List<Tooth> teeth)
    {
        foreach (var t in teeth)
        {
            if (t.GetConstructionParamIfSet(ConstructionParam.CrownGenerationActivationMode) == null)
                t.SetConstructionParam(ConstructionParam.CrownGenerationActivationMode, DentalData.Config.ApplicationSettings.CrownGenActivationMode);
        }
    }
}
