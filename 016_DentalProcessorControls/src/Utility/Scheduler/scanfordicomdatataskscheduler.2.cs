/*
 * Runs one DICOM read at a time on a worker thread and keeps at most one waiting request in
 * NextTask. Setting NextTask while IsBusy is false moves it into TaskInProgress, whose setter
 * calls ExecuteTask to raise TaskStarted and start TryToReadDicomInfo through Task.Run. The
 * outcome is published through ReadableDicomInfo, which raises TaskFinished, and then the waiting
 * request is promoted.
 */
using DentalBaseDotNet;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DentalProcessorControls.Utility.Scheduler
{
    public class ScanForDicomDataTaskScheduler
    {
        public delegate void TaskFinishedDelegate(Tuple<DicomInfo, string> result);
        public delegate void TaskStartedDelegate();


        private static volatile ScanForDicomDataTaskScheduler _instance;

        private Tuple<DicomInfo, string> _nextTask;
        private Tuple<DicomInfo, string> _taskInProgress;
        private Tuple<DicomInfo, string> _readableDicomInfo;

        private CancellationTokenSource _cancellationTokenSource;

        public static TaskFinishedDelegate TaskFinished;
        public static TaskStartedDelegate TaskStarted;

        public Tuple<DicomInfo, string> NextTask
        {
            get
            {
                return _nextTask;
            }
            set
            {
                _nextTask = value;
                // When idle, the value goes straight into TaskInProgress, which starts the read
                // and sets IsBusy; the recursive NextTask = null then only clears the field
                // because IsBusy is already true.
                if (!IsBusy)
                {
                    TaskInProgress = value;
                    NextTask = null;
                }
            }
        }
        public Tuple<DicomInfo, string> TaskInProgress
        {
            get
            {
                return _taskInProgress;
            }
            private set
            {
                _taskInProgress = value;
                ExecuteTask();
            }
        }

        public Tuple<DicomInfo, string> ReadableDicomInfo
        {
            get { return _readableDicomInfo; }
            // Every assignment is reported to TaskFinished on the thread that makes it, which is
            // the worker thread when TryToReadDicomInfo sets it.
            set
            {
                _readableDicomInfo = value;
                if (TaskFinished != null)
                {
                    TaskFinished(_readableDicomInfo);
                }
            }
        }

        public bool IsBusy
        {
            get; set;
        }

        public static ScanForDicomDataTaskScheduler Instance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (_instance == null)
                {
                    _instance = new ScanForDicomDataTaskScheduler();
                }
                return _instance;
            }
        }

        public bool IsCanceled
        {
            get
            {
                return _cancellationTokenSource == null ? false : _cancellationTokenSource.IsCancellationRequested;
            }
        }

        private ScanForDicomDataTaskScheduler()
        {

        }

        private void ProcessNextTask()
        {
            if (NextTask != null)
            {
                TaskInProgress = NextTask;
                NextTask = null;
            }
        }

        private void TryToReadDicomInfo()
        {
            // The request is captured before the slow read so that, if CancelTask or a newer start
            // replaced TaskInProgress in the meantime, the stale result is dropped by the check
            // below.
            Tuple<DicomInfo, string> task = TaskInProgress;
            var result = TaskInProgress.Item1.ReadInfo();
            // verify that we didnt cancel this task
            if (task == TaskInProgress && !_cancellationTokenSource.IsCancellationRequested)
            {
                IsBusy = false;
                if (result)
                {
                    ReadableDicomInfo = TaskInProgress;
                }
                else
                {
                    // A failed read is reported as a null DicomInfo paired with the request's
                    // string, the same shape CancelTask sends.
                    ReadableDicomInfo = new Tuple<DicomInfo, string>(null, TaskInProgress.Item2);
                }
                if (NextTask != null && !IsBusy)
                {
                    ProcessNextTask();
                }
            }
        }
        private void TryToReadDicomInfoAsync()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // If the token is already cancelled when Task.Run schedules the work, the delegate
            // does not start; once it is running, cancellation is seen only through the check
            // after ReadInfo.
            Task.Run(() => TryToReadDicomInfo(), _cancellationTokenSource.Token);
        }

        public void ExecuteTask()
        {
            IsBusy = true;
            TaskStarted?.Invoke();
            TryToReadDicomInfoAsync();
        }
        public void CancelTask()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                IsBusy = false;
                // Subscribers receive the cancellation as a null-DicomInfo result before the
                // waiting request starts.
                ReadableDicomInfo = new Tuple<DicomInfo, string>(null, TaskInProgress.Item2);

                if (NextTask != null && !IsBusy)
                {
                    ProcessNextTask();
                }
            }
        }
    }
}
