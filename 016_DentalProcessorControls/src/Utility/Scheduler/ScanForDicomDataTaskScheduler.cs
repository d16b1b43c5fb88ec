/*
 * Loads DICOM information on a background task through one shared instance that holds at most one
 * running task and one waiting task. Assigning NextTask starts the task at once when IsBusy is
 * false, and otherwise parks it, so a newer request replaces an older one that has not started
 * yet. A worker thread calls ReadInfo, publishes the outcome through ReadableDicomInfo (which
 * raises the static TaskFinished), and then starts any parked task. CancelTask publishes a result
 * with null DicomInfo on the caller's thread and moves on to the parked task.
 */
using System;
using System.Threading.Tasks;

using DentalBaseDotNet;
using DentalConfig;
using System.Threading;

namespace DentalProcessorControls.Utility.Scheduler
{
    public class ScanForDicomDataTaskScheduler
    {
        #region Singelton

        /// <summary>
        /// volatile makes a fully built instance visible to every thread that reads it outside the
        /// lock in the getter.
        /// </summary>
        private static volatile ScanForDicomDataTaskScheduler _instance;

        /// <summary>
        /// Gets the Instance.
        /// </summary>
        public static ScanForDicomDataTaskScheduler Instance
        {
            get
            {
                // Double-Checked Locking
                if (_instance == null)
                {
                    // Locking on the type object means only one thread can create the instance;
                    // the second null check drops a second creation by a thread that waited here.
                    lock (typeof(ScanForDicomDataTaskScheduler))
                    {
                        // Only create a new instance when it wasn't created before
                        if (_instance == null)
                        {
                            _instance = new ScanForDicomDataTaskScheduler();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Delegates & Events

        public delegate void TaskFinishedDelegate(Tuple<DicomInfo, string> result);
        public delegate void TaskStartedDelegate();

        /// <summary>
        /// These delegates are static while all other state is per instance, so subscribers attach
        /// here and not on Instance; they are plain fields, so assigning one replaces the others.
        /// </summary>
        public static TaskFinishedDelegate TaskFinished;
        public static TaskStartedDelegate TaskStarted;

        #endregion

        #region Variables

        /// <summary>
        /// Holds the one pending request; assigning again before it starts discards the earlier
        /// request without any notification.
        /// </summary>
        private Tuple<DicomInfo, string> _nextTask;

        private Tuple<DicomInfo, string> _taskInProgress;

        private Tuple<DicomInfo, string> _readableDicomInfo;

        private CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the next task.
        /// </summary>
        public Tuple<DicomInfo, string> NextTask
        {
            get { return _nextTask; }
            // Trace with IsBusy false: _nextTask becomes value, TaskInProgress = value runs
            // ExecuteTask and sets IsBusy to true, then NextTask = null re-enters this setter,
            // stores null and stops because IsBusy is now true.
            set
            {
                _nextTask = value;
                if (!IsBusy)
                {
                    TaskInProgress = value;
                    NextTask = null;
                }
            }
        }

        /// <summary>
        /// Gets the task in progress.
        /// </summary>
        public Tuple<DicomInfo, string> TaskInProgress
        {
            get { return _taskInProgress; }
            private set
            {
                _taskInProgress = value;
                // Any assignment starts execution right away, including the one from
                // ProcessNextTask.
                ExecuteTask();
            }
        }

        /// <summary>
        /// Gets the readable dicom info.
        /// </summary>
        public Tuple<DicomInfo, string> ReadableDicomInfo
        {
            get { return _readableDicomInfo; }
            set
            {
                _readableDicomInfo = value;
                // Raised on whichever thread set the property: the thread-pool thread after a
                // read, or the caller's thread from CancelTask.
                if (TaskFinished != null)
                {
                    TaskFinished(_readableDicomInfo);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Returns false before the first task has run, because no token source exists until then.
        /// </summary>
        public bool IsCanceled
        {
            get 
            {
                if (_cancellationTokenSource != null)
                {
                    return _cancellationTokenSource.IsCancellationRequested;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanForDicomDataTaskScheduler"/> class.
        /// </summary>
        private ScanForDicomDataTaskScheduler()
        {
        }

        private void ProcessNextTask()
        {
            // Moves the parked task into TaskInProgress, which starts it, and then clears the
            // slot.
            if (NextTask != null)
            {
                TaskInProgress = NextTask;
                NextTask = null;
            }
        }

        /// <summary>
        /// Tries the to read dicom information.
        /// </summary>
        private void TryToReadDicomInfo()
        {
            try
            {
                var lastTaskInProgress = TaskInProgress;

                // ReadInfo runs to the end even after a cancel, because the token only stops
                // Task.Run from starting work that is already canceled.
                var success = TaskInProgress.Item1.ReadInfo();

                // skip the task if it was already canceled
                if ((lastTaskInProgress == TaskInProgress)
                    && !_cancellationTokenSource.IsCancellationRequested)
                {
                    // The result is published only if no other task took over during the read
                    // (reference comparison of the tuples) and the current token was not canceled,
                    // so a result from a canceled task is dropped without a word.
                    IsBusy = false;

                    // trigger the result event
                    if (success)
                    {
                        ReadableDicomInfo = TaskInProgress;
                    }
                    else
                    {
                        // A failed read is reported with null DicomInfo, keeping the original
                        // string so subscribers can match the result to the request.
                        ReadableDicomInfo = new Tuple<DicomInfo, string>(null, TaskInProgress.Item2);
                    }

                    // if there is a next task process it
                    if (NextTask != null && !IsBusy)
                    {
                        ProcessNextTask();
                    }                   
                }
            }
            catch (Exception e)
            {
                // Exceptions from ReadInfo or from TaskFinished subscribers end up here; for that
                // run no result is published in this path.
                ErrorReporting.HandleException(e, true);
            }
        }

        /// <summary>
        /// Execute the task async.
        /// </summary>
        private void TryToReadDicomInfoAsync()
        {            
            // A new token source is created for each run, so CancelTask and IsCanceled only ever
            // act on the most recent task.
            _cancellationTokenSource = new CancellationTokenSource();

            var task = Task.Run(() =>
            {
                TryToReadDicomInfo();
            }, _cancellationTokenSource.Token);
        }

        public void ExecuteTask()
        {
            // IsBusy is set before TaskStarted fires and before the worker starts, so a NextTask
            // assigned from a TaskStarted handler is parked and not started.
            IsBusy = true;
            if (TaskStarted != null)
            {
                TaskStarted();
            }

            TryToReadDicomInfoAsync();
        }

        public void CancelTask()
        {
            if (_cancellationTokenSource != null)
            {
                // IsBusy is cleared and a null result is sent right away, while the worker may
                // still be running ReadInfo; its later result is thrown away by the token check.
                _cancellationTokenSource.Cancel();
                IsBusy = false;

                ReadableDicomInfo = new Tuple<DicomInfo, string>(null, TaskInProgress.Item2);

                // if there is a next task process it
                if (NextTask != null && !IsBusy)
                {
                    ProcessNextTask();
                }
            }
        }
    }
}
