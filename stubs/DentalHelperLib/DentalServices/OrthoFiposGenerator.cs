// Stand-in for the CAD host's ortho tooth-placement service client (DentalServices.OrthoFiposGenerator). The ortho cloud
// backend is absent here: no request returns a result, no ALF file is produced or read.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalData;
using DentalServices.Application;
using Solveren.Rpc.Restoplan;

namespace DentalServices
{
    public class OrthoFiposGenerator : INotifyPropertyChanged
    {
        private readonly IJaw _jaw;
        private OrthoFiposGeneratorBackendState _backendState;

        public OrthoFiposGenerator()
        {
        }

        public OrthoFiposGenerator(IJaw jaw, Scene scene, string patientId)
        {
            _jaw = jaw;
            PatientId = patientId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string PatientId { get; }

        // How far the backend got with the patient; raises PropertyChanged.
        public OrthoFiposGeneratorBackendState BackendState
        {
            get => _backendState;
            set
            {
                _backendState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackendState)));
            }
        }

        public bool IsFiposGenerationRunning { get; private set; }

        // Asked when the backend's tooth numbers differ from the segmented ones (faulty move list, faulty segmented teeth).
        public Func<string, string, bool> ToothMismatchMessageBoxFunc { get; set; }

        // No segmentation run exists here.
        public IReadOnlyList<int> GetSegmentedToothNumbersFromLastRunFdi() => null;

        public Task RemoveTeeth(IReadOnlyCollection<SwitchToothNumberInstruction> instructions, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.CompletedTask;

        public Task ChangeToothNumbersAsync(IReadOnlyList<SwitchToothNumberInstruction> instructions, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.CompletedTask;

        // The backend is not reachable, so the state stays as it is.
        public Task UpdateBackendState(CancellationToken cancellationToken, ServiceRequestReason reason) => Task.CompletedTask;

        // The ALF file of the step; none without the backend.
        public Task<Stream> DownloadAlf(OperationStep step, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.FromResult<Stream>(null);

        // The tooth alignment in an ALF file; reading it is the backend's, so no result.
        public Task<Tuple<IJaw, FiposResult>> GetFiposFromFile(Stream alfFile, AsyncOperationWatchDog watchDog, CancellationToken cancellationToken, ServiceRequestReason reason)
            => Task.FromResult(Tuple.Create(_jaw, (FiposResult)null));

        // The FIPOS tooth alignment of the jaw; no result without the backend.
        public Task<Tuple<IJaw, FiposResult>> GetFiposAsync(List<int> toothWithFixedPositionIndices, List<ToothPart> restorativeParts, bool forceReSegmentation,
            bool isSegmentationBackupSearchStillAllowed, AsyncOperationWatchDog watchDog, OrthoFiposProductType productType, bool isIgnoringRestoratives,
            CancellationToken cancellationToken = default, ServiceRequestReason reason = null)
            => Task.FromResult(Tuple.Create(_jaw, (FiposResult)null));

        // Sends the restorative parts of the case to the backend; not sent without it.
        // The backend's answer is whether it took the parts and the simulation id it gave the plan.
        public Task<(bool, DentalData.Midas.PlanningIdOrtho)> UploadRestorativeFeedBackAsync(IJaw jaw, List<ToothPart> parts, string caseName, AsyncOperationWatchDog operationWatchDog,
            bool runWithoutUserInteraction, CancellationToken cancellationToken, ServiceRequestReason serviceRequestReason)
            => Task.FromResult((false, (DentalData.Midas.PlanningIdOrtho)null));
    }
}
