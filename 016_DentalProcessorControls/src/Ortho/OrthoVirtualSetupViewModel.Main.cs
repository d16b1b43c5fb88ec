using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessorControls.MidasProcessorControl.Services;
using DentalProcessorControls.Ortho.IntermediateStepDetails;
using DentalProcessorControls.Ortho.ToolWindows;
using DentalProcessorControls.Ortho.Utils;
using DentalProcessors;
using DentalServices;
using DentalData.SolverenOrtho;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// The virtual setup view model's members that no other file holds: its state, its services and the helpers its parts call.
    /// </summary>
    internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        /// <summary>
        /// The kinds of ALF file the setup can be downloaded as.
        /// </summary>
        public enum AlfFileType
        {
            Segmented,
            WithRestoratives,
            FiPos,
        }

        /// <summary>
        /// How the last FIPOS step came about.
        /// </summary>
        public enum FiposGeneratorStep
        {
            None,
            UsedRestorative,
            IgnoreRestorative,
            AddStepFromFile,
        }

        private const string AlfFilterString = "ALF files (*.alf)|*.alf";

        /// <summary>
        /// The Rx form's alignment engine to the product FIPOS plans with (the engines the engine selection offers).
        /// </summary>
        private static readonly IReadOnlyDictionary<ToothAlignmentEngine, OrthoFiposProductType> _fiposEngineMapping = new Dictionary<ToothAlignmentEngine, OrthoFiposProductType>
        {
            { ToothAlignmentEngine.DEFAULT, OrthoFiposProductType.Default },
            { ToothAlignmentEngine.GO, OrthoFiposProductType.Go },
            { ToothAlignmentEngine.GO_PLUS, OrthoFiposProductType.GoPlus },
            { ToothAlignmentEngine.COMPREHENSIVE, OrthoFiposProductType.Comprehensive },
        };

        private readonly DentalCADWindow _cadWindow;
        private readonly DataManager _dataManager = new DataManager();
        private readonly AlfFileNameProvider _fileNameProvider = new AlfFileNameProvider();
        private readonly SceneElementProvider _sceneElementProvider = new SceneElementProvider();
        private readonly SanitizationService _sanitizationService = new SanitizationService();
        private readonly List<FiposRxData> _fiposRxDataList = new List<FiposRxData>();
        private ObservableCollection<IntermediateStep> _intermediateSteps = new ObservableCollection<IntermediateStep>();
        private IntermediateStep _currentStep;
        private AlignmentEditInterface _alignControl;
        private List<ToothPart> _selectedObjects = new List<ToothPart>();
        private CancellationTokenSource _FiposGeneratorCancellationTokenSource;
        private Task _FiposGeneratorTask;
        private AlfFileType _fileTypeToDownload = AlfFileType.FiPos;
        private bool _cancelButtonsShouldBeSwapped;
        private bool _areRestorativesAvailable;
        private bool _cleanedUp;
        private bool _IsDisposing;
        private bool _FastClickInteraction;
        private bool _temporaryIgnoreSelectionChanged;
        private bool _visualizeSelectedDisabledBackup;

        public OrthoVirtualSetupViewModel(OrthoVirtualSetupProcessor processor, DentalCADWindow cadWindow)
            : base(processor)
        {
            _cadWindow = cadWindow;
            FiposGenerator = new Lazy<OrthoFiposGenerator>(CreateOrthoFiposGenerator);
            PlacementInfoToolWindow = new ToggledToolWindow<ToothDisplacementViewControl>(cadWindow, new ToothDisplacementViewControlFactory());
            IntermediateStepDetailsViewModel = new IntermediateStepDetailsViewModel(GetJaw);
            FiposEngineSelection = new FiposEngineSelectionViewModel(GetJaw());
            _visualizeSelectedDisabledBackup = GetScene()?.VisualizeSelectedDisabled ?? false;
        }

        /// <summary>
        /// The title of the processor's control, used for the view model's messages.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The jaw whose teeth are moved (both, the upper or the lower one).
        /// </summary>
        public JawType CurrentJawToChange { get; set; } = JawType.Both;

        /// <summary>
        /// The FIPOS service client of the jaw, made on first use.
        /// </summary>
        public Lazy<OrthoFiposGenerator> FiposGenerator { get; }

        public ToggledToolWindow<ToothDisplacementViewControl> PlacementInfoToolWindow { get; }

        public IntermediateStepDetailsViewModel IntermediateStepDetailsViewModel { get; }

        public FiposGeneratorStep LastFiposGeneratorStep { get; private set; }

        public Guid LastGeneratedIntermediateStepId { get; private set; }

        /// <summary>
        /// Whether FIPOS segments the jaw again instead of using the last segmentation.
        /// </summary>
        public bool ForceReSegmentation { get; set; }

        private void CloseAllAdditionalToolWindows()
        {
            PlacementInfoToolWindow.CloseToolWindow();
        }

        private static bool OpenFileWithFilter(string filter, out string fileName, string initialDirectory = null)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = filter };
            if (!string.IsNullOrEmpty(initialDirectory))
                dialog.InitialDirectory = initialDirectory;
            bool ok = dialog.ShowDialog() == true;
            fileName = ok ? dialog.FileName : null;
            return ok;
        }

        private Jaw Jaw => GetJaw();

        private static ITranslationProvider Translation => ConfigBase.Translation;

        /// <summary>
        /// The view model's processor as the processor type (its async settings, its setup members).
        /// </summary>
        public new OrthoVirtualSetupProcessor Processor
        {
            get => m_processor;
            set => m_processor = value;
        }

        public RxFormAdapter RxFormAdapter { get; } = new RxFormAdapter();

        private IEnumerable<ToothPart> GetSegmentedTeethInJaw() => GetSegmentedTeethInJaw(null);

        // The restorative upload under the name the commands call it by (AddStepFromFiposGenerator of .RegisterToMeshAndAddStep.cs sends the
        // restorative parts; automatic marks the automatic submit).
        private Task<bool> SubmitRestoratives(bool isAutomaticallyTriggered) => AddStepFromFiposGenerator(isAutomaticallyTriggered);

        // Turns the ortho plan into restorations: creates the restorative models of the ortho plan.
        private Task ConvertToRestoration()
        {
            OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(GetJaw(), m_processor.ApplicableTeeth, true, _cadWindow, false);
            return Task.CompletedTask;
        }

        // The cancel of a running FIPOS request, under the name the accept/reject paths call it by.
        private Task<bool?> CancelAddStepFromFiposGenerator() => CancelOrthoFiposGeneratorButton();
    }
}
