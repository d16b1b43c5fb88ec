/*
 * Backs the screen for editing an orthodontic Rx form: it holds the loaded form, splits its teeth
 * into upper and lower wrapper lists, and exposes flags that decide which rows and gap settings
 * are shown. LoadData fills in every tooth number, keeps chosen teeth from the current form and
 * assigns LoadedData. That assignment rebuilds both wrapper lists and raises change notifications
 * for the visibility flags. Arch selection and screenshot mode feed the same flags. Import asks
 * for confirmation, reads a JSON file, resolves teeth flagged by the validity check, loads the
 * result and then re-applies the previous alignment engine. Apply and Cancel only raise events,
 * and Cancel asks for confirmation first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using DentalConfig;
using DentalData.SolverenOrtho.Model;
using DentalData;
using DentalGUIHelper;
using DentalProcessorControls.Ortho.Utils;
using DentalServices.Application;
using ToothIntegrity = DentalData.SolverenOrtho.Model.ToothIntegrity;
using RxFormDataModel = DentalData.SolverenOrtho.RxFormDataModel;

namespace DentalProcessorControls.Ortho.RxForm
{
    public class CaseDescriptionViewModel : NotifyProperty
    {
        /// <summary>
        /// The placeholder appears twice, once for the label and once for the pattern: ".abc" gives
        /// "Rx files (*.abc)|*.abc".
        /// </summary>
        private const string RxFilePickerFilterStringTemplate = "Rx files (*{0})|*{0}";
        private const string FallbackFileDialogFilterString = "All files (*.*)|*.*";
        private const char DotCharacter = '.';
        private readonly IRxFormValidityCheck _rxFormValidityCheck;

        /// <summary>
        /// Null means the filter has not been built yet; once built it is cached, so later changes
        /// to the configured extension are not picked up.
        /// </summary>
        private string _rxFormFileDialogFilterString;
        private string RxFormFileDialogFilterString
        {
            get
            {
                // MakeValidFileExtension returns an empty string for a blank setting, and that
                // case falls back to the all-files filter.
                if (_rxFormFileDialogFilterString == null)
                {
                    var fileExtension = MakeValidFileExtension(ConfigBase.ApplicationSettings.OrthoRxFormExtension);
                    _rxFormFileDialogFilterString = string.IsNullOrWhiteSpace(fileExtension)
                        ? FallbackFileDialogFilterString :
                        string.Format(RxFilePickerFilterStringTemplate, fileExtension);
                }

                return _rxFormFileDialogFilterString;
            }
        }

        /// <summary>
        /// Only ApplyMissingTeethToLoadedData reads this; a null list turns off the missing-tooth
        /// marking entirely.
        /// </summary>
        private IReadOnlyList<int> _missingTeeth;
        private bool _isInScreenshotMode;
        private DentalData.SolverenOrtho.Model.RxForm _loadedData;
        private List<RxToothWrapper> _upperJawTeeth;
        private List<RxToothWrapper> _lowerJawTeeth;

        /// <summary>
        /// Event is called when the "Apply button" is pressed
        /// </summary>
        public event ApplyRxForm OnApply;

        /// <summary>
        /// Event is called when the "Cancel button" is pressed
        /// </summary>
        public event CancelRxFormEditing OnCancel;

        /// <summary>
        /// Turns each integrity value into its legend image for the properties below.
        /// </summary>
        private readonly ToothIntegrityToImageConverter _imageConverter = new ToothIntegrityToImageConverter();

        public CaseDescriptionViewModel(IReadOnlyList<int> missingTeeth, IRxFormValidityCheck rxFormValidityCheck)
        {
            _missingTeeth = missingTeeth;
            _rxFormValidityCheck = rxFormValidityCheck;
        }

        /// <summary>
        /// Each read builds a new command instance around the private handler.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(_ => Cancel());
        public RelayCommand ImportCommand => new RelayCommand(_ => Import());
        public RelayCommand ApplyCommand => new RelayCommand(_ => Apply());

        /// <summary>
        /// The image is converted again on every read. The "as" cast yields null if the converter
        /// returns anything other than a BitmapSource.
        /// </summary>
        public BitmapSource RestorativePlannedToothIntegrityImage => 
            _imageConverter.Convert(ToothIntegrity.RestorativePlanned, typeof(BitmapSource), null, Thread.CurrentThread.CurrentCulture) as BitmapSource;
        
        public BitmapSource PreviouslyReconstructedToothIntegrityImage => 
            _imageConverter.Convert(ToothIntegrity.PreviouslyReconstructed, typeof(BitmapSource), null, Thread.CurrentThread.CurrentCulture) as BitmapSource;
        
        public BitmapSource MissingOmitToothImage => 
            _imageConverter.Convert(ToothIntegrity.MissingOmit, typeof(BitmapSource), null, Thread.CurrentThread.CurrentCulture) as BitmapSource;
        
        public BitmapSource ReplacementPlannedToothIntegrityImage => 
            _imageConverter.Convert(ToothIntegrity.ReplacementPlanned, typeof(BitmapSource), null, Thread.CurrentThread.CurrentCulture) as BitmapSource;


        public BitmapSource ResidualToothIntegrityImage => 
            _imageConverter.Convert(ToothIntegrity.Residual, typeof(BitmapSource), null, Thread.CurrentThread.CurrentCulture) as BitmapSource;

        public bool IsInScreenshotMode
        {
            get => _isInScreenshotMode;
            set
            {
                // Only a real change refreshes the rows; screenshot mode hides the extract rows
                // and the gap-mode rows.
                if (!SetProperty(ref _isInScreenshotMode, value)) return;
                UpdateRowVisibilities();
            }
        }

        /// <summary>
        /// A new list with freshly translated labels is built on every read.
        /// </summary>
        public List<Tuple<ArchType, string>> ArchTypes => new()
        {
            new Tuple<ArchType, string>(ArchType.Upper, ConfigBase.Translation["RxForm.ArchType.Upper"]),
            new Tuple<ArchType, string>(ArchType.Lower, ConfigBase.Translation["RxForm.ArchType.Lower"]),
            new Tuple<ArchType, string>(ArchType.Both, ConfigBase.Translation["RxForm.ArchType.Both"]),
        };

        public ArchType SelectedArchType
        {
            // Without a loaded form the arch reads as Both. The setter ignores writes until a form
            // is loaded and writes straight into that form.
            get => LoadedData?.SolverenArtRx?.General?.Arch ?? ArchType.Both;
            set
            {
                if (LoadedData == null) return;
                if (LoadedData.SolverenArtRx.General.Arch == value) return;
                LoadedData.SolverenArtRx.General.Arch = value;
                UpdateRowVisibilities();
            }
        }

        /// <summary>
        /// Every flag here depends on the arch or on screenshot mode, so all of them are re-raised
        /// together.
        /// </summary>
        private void UpdateRowVisibilities()
        {
            NotifyPropertyChanged(nameof(ShouldShowTeethToExtractInUpper));
            NotifyPropertyChanged(nameof(ShouldShowTeethToExtractInLower));
            NotifyPropertyChanged(nameof(ShouldShowUnmovableAndAttachmentInUpper));
            NotifyPropertyChanged(nameof(ShouldShowUnmovableAndAttachmentInLower));
            NotifyPropertyChanged(nameof(SelectedArchType));
            NotifyPropertyChanged(nameof(GapModeIsRelevantInLower));
            NotifyPropertyChanged(nameof(GapModeIsRelevantInUpper));
        }

        private void Cancel()
        {
            if (!ConfirmClosing()) return;
            OnCancel?.Invoke();
        }

        private void Apply()
        {
            OnApply?.Invoke();
        }

        /// <summary>
        /// Stores the engine in the loaded form and marks each wrapper in both jaws by whether its
        /// number is in the engine's non-movable set. Needs a loaded form and both lists to be
        /// built.
        /// </summary>
        public void SetUnmovableTeethByEngine(ToothAlignmentEngine engine)
        {
            LoadedData.SolverenArtRx.General.AlignmentEngine = engine;
            var nonMovableTeeth = NonMovableTeethProvider.GetNonMovableTeethByEngine(engine);
            foreach (var toothRow in UpperJawTeeth.Concat(LowerJawTeeth))
                toothRow.IsUnmovableByEngine = nonMovableTeeth.Contains(toothRow.ToothNumber);
        }

        /// <summary>
        /// A tooth in the missing list is marked UI-only unless that jaw's extract row is visible
        /// or the tooth is a gap. For example, tooth 36 is missing, the lower extract row is hidden
        /// and 36 is not a gap, so ExistsOnlyForUi becomes true.
        /// </summary>
        private void ApplyMissingTeethToLoadedData()
        {
            if (LoadedData == null || _missingTeeth == null) return;
            // The flags are read once, before any wrapper is changed.
            var shouldShowTeethToExtractInUpper = ShouldShowTeethToExtractInUpper;
            var shouldShowTeethToExtractInLower = ShouldShowTeethToExtractInLower;
            foreach (var rxToothWrapper in LowerJawTeeth)
                rxToothWrapper.ExistsOnlyForUi = !shouldShowTeethToExtractInLower && _missingTeeth.Contains(rxToothWrapper.ToothNumber) && !rxToothWrapper.IsGap;

            foreach (var rxToothWrapper in UpperJawTeeth)
                rxToothWrapper.ExistsOnlyForUi = !shouldShowTeethToExtractInUpper && _missingTeeth.Contains(rxToothWrapper.ToothNumber) && !rxToothWrapper.IsGap;
        }

        /// <summary>
        /// Clears the unmovable mark on one tooth. A missing form or an unknown tooth number is
        /// only logged as a session event.
        /// </summary>
        public void SetToothMovable(int toothNumber)
        {
            if (LoadedData is null)
            {
                ErrorReporting.AddSessionEvent($"OrthoSetToothMovableInRxFormFailed(reason=\"No data loaded\")");
                return;
            }

            // Only a true result picks the upper list; false or null falls through to the lower
            // list.
            var tooth = Tooth.IsUpperNumber(toothNumber) == true
                ? UpperJawTeeth.FirstOrDefault(t => t.ToothNumber == toothNumber)
                : LowerJawTeeth.FirstOrDefault(t => t.ToothNumber == toothNumber);
            
            if (tooth == null)
            {
                ErrorReporting.AddSessionEvent($"OrthoSetToothMovableInRxFormFailed(reason=\"Tooth not found in loaded data\", toothNumber=\"{toothNumber}\")");
                return;
            }
            tooth.Unmovable = false;
        }
        
        /// <summary>
        /// True only when the user answers Yes.
        /// </summary>
        public bool ConfirmClosing()
        {
            return SolverenMessageBox.Show(ConfigBase.Translation["RxForm.ClosingConfirmation.MessageBox.Text"],
                ConfigBase.Translation["RxForm.ClosingConfirmation.MessageBox.Title"],
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Loads with no teeth carried over from the current form.
        /// </summary>
        public void LoadData(DentalData.SolverenOrtho.Model.RxForm rxForm)
        {
            LoadData(rxForm, new List<int>());
        }
        
        /// <summary>
        /// Changes the passed form in place. Each tooth number missing from its jaw dictionary gets
        /// an empty RxTooth, so both jaws end up with every number from Tooth.AllToothNumbers.
        /// </summary>
        public void LoadData(DentalData.SolverenOrtho.Model.RxForm rxForm, IReadOnlyCollection<int> teethToIgnore)
        {
            foreach (var toothNumber in Tooth.AllToothNumbers)
            {
                if (Tooth.IsUpperNumber(toothNumber) == true && !rxForm.SolverenArtRx.Jaw.Upper.ContainsKey(toothNumber))
                    rxForm.SolverenArtRx.Jaw.Upper.Add(toothNumber, new DentalData.SolverenOrtho.Model.RxTooth());
                else if (Tooth.IsLowerNumber(toothNumber) == true && !rxForm.SolverenArtRx.Jaw.Lower.ContainsKey(toothNumber))
                    rxForm.SolverenArtRx.Jaw.Lower.Add(toothNumber, new DentalData.SolverenOrtho.Model.RxTooth());
            }

            // Each ignored tooth takes its entry from the form still held in LoadedData, or a
            // blank entry if that form has none. This runs before LoadedData is replaced. For
            // example, if 18 is ignored and the current upper jaw holds 18, the imported form
            // receives that same RxTooth.
            foreach (var teethNumber in teethToIgnore)
            {
                if (Tooth.IsUpperNumber(teethNumber) == true)
                    rxForm.SolverenArtRx.Jaw.Upper[teethNumber] = LoadedData?.SolverenArtRx?.Jaw?.Upper?.ContainsKey(teethNumber) == true ? LoadedData.SolverenArtRx.Jaw.Upper[teethNumber] : new DentalData.SolverenOrtho.Model.RxTooth();
                if (Tooth.IsLowerNumber(teethNumber) == true)
                    rxForm.SolverenArtRx.Jaw.Lower[teethNumber] = LoadedData?.SolverenArtRx?.Jaw?.Lower?.ContainsKey(teethNumber) == true ? LoadedData.SolverenArtRx.Jaw.Lower[teethNumber] : new DentalData.SolverenOrtho.Model.RxTooth();
            }
            
            // Assigning the form builds the wrapper lists; the missing-teeth pass needs those
            // lists and the new arch, so it comes second.
            LoadedData = rxForm;
            ApplyMissingTeethToLoadedData();
        }

        /// <summary>
        /// The engine is saved first because loading replaces LoadedData, including its
        /// AlignmentEngine. The final SetUnmovableTeethByEngine writes it back into whichever form
        /// is then loaded.
        /// </summary>
        private void Import()
        {
            var prevAlignmentEngine = LoadedData.SolverenArtRx.General.AlignmentEngine;
            var dialogResult = SolverenMessageBox.Show(
                ConfigBase.Translation["RxForm.ImportWarningDialog.Message"],
                ConfigBase.Translation["RxForm.ImportWarningDialog.Caption"],
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (dialogResult != MessageBoxResult.Yes) return;

            // The dialog is disposed when Import returns.
            using var fileDialog = CreateOpenRxFileDialog();
            if (ShowDialogInMainWindow() != DialogResult.OK) return;

            try
            {
                var importedRxForm = DentalData.SolverenOrtho.RxFormDataModel.ImportFromJson(fileDialog.FileName);
                
                // The reported teeth are passed to LoadData as teeth to ignore, so their entries
                // come from the current form or stay blank.
                if (_rxFormValidityCheck.AreTeethInRxFormButNotInJaw(importedRxForm, out var teethInRxFormButNotInJaw))
                {
                    ErrorReporting.AddSessionEvent($"DentalProcessorControls.Ortho.CaseDescriptionViewModel.TryLoadDataIntoRxForm.TeethInRxFormButNotInJaw({string.Join(", ", teethInRxFormButNotInJaw)})");
                    // A CancelImport answer abandons the import without loading anything and skips the
                    // engine re-apply.
                    if (_rxFormValidityCheck.ResolveTeethInRxFormButNotInJaw(teethInRxFormButNotInJaw) == IRxFormValidityCheck.SelectedResolution.CancelImport)
                        return;
                    LoadData(importedRxForm, teethInRxFormButNotInJaw);
                }
                else
                {
                    LoadData(importedRxForm);
                }
            }
            catch (IOException)
            {
                // A file access failure only shows a notification naming the file.
                SolverenNotification.Show(
                    ConfigBase.Translation.StringFormat("RxForm.FileAccessFailedNotification.Message", fileDialog.FileName),
                    ConfigBase.Translation["RxForm.FileAccessFailedNotification.Title"],
                    MessageBoxImage.Error,
                    true);
            }
            catch (JsonException e)
            {
                // A JSON parse failure is reported wrapped in an exception marked
                // "RXJsonImportFailed", and then shown to the user.
                ErrorReporting.HandleException(new Exception("RXJsonImportFailed", e), true);
                SolverenNotification.Show(
                    ConfigBase.Translation.StringFormat("RxForm.ImportFailedNotification.Message", fileDialog.FileName),
                    ConfigBase.Translation["RxForm.ImportFailedNotification.Title"],
                    MessageBoxImage.Error,
                    true);
            }
            catch (Exception e)
            {
                // The catch clauses are tried in order, so this general catch only handles what
                // the two specific ones did not. It is shown to the user but not reported.
                SolverenNotification.Show(
                    ConfigBase.Translation.StringFormat("RxForm.ImportFailedWithUnknownError.Notification.Message", fileDialog.FileName),
                    ConfigBase.Translation["RxForm.ImportFailedWithUnknownError.Notification.Title"],
                    MessageBoxImage.Error, 
                    true);
            }

            // Runs after a successful load and also after a caught failure, when the previous form
            // is still loaded. Only declining a prompt, closing the file dialog or choosing
            // CancelImport skips it.
            SetUnmovableTeethByEngine(prevAlignmentEngine);

            DialogResult ShowDialogInMainWindow()
            {
                // Shows the picker with the application's main window passed as owner.
                return fileDialog.ShowDialog(System.Windows.Application.Current.MainWindow as IWin32Window);
            }

            OpenFileDialog CreateOpenRxFileDialog()
            {
                return new OpenFileDialog
                {
                    CheckFileExists = true,
                    RestoreDirectory = true,
                    Filter = RxFormFileDialogFilterString
                };
            }
        }

        /// <summary>
        /// Turns the configured extension into a file-name-safe extension starting with a dot. It
        /// splits on invalid file-name characters and joins the pieces, which removes them: "rx*"
        /// becomes ".rx*" and then ".rx".
        /// </summary>
        private string MakeValidFileExtension(string fileExtensionCandidate)
        {
            if (string.IsNullOrWhiteSpace(fileExtensionCandidate)) return string.Empty;
            if (!fileExtensionCandidate.StartsWith(DotCharacter))
                fileExtensionCandidate = DotCharacter + fileExtensionCandidate;

            return string.Concat(fileExtensionCandidate.Split(Path.GetInvalidFileNameChars()));
        }

        public DentalData.SolverenOrtho.Model.RxForm LoadedData
        {
            get => _loadedData;
            set
            {
                // An unchanged value stops here. Otherwise the upper list is sorted ascending and
                // the lower descending, and a null form leaves both lists null.
                if (!SetProperty(ref _loadedData, value)) return;
                UpperJawTeeth = ConvertToOrderedToothWrapperList(_loadedData?.SolverenArtRx.Jaw.Upper, true);
                LowerJawTeeth = ConvertToOrderedToothWrapperList(_loadedData?.SolverenArtRx.Jaw.Lower, false);
                UpdateRowVisibilities();
            }
        }

        /// <summary>
        /// These teeth do not count as neighbours when gaps are detected: extracted teeth, teeth
        /// marked MissingOmit or ReplacementPlanned, and teeth marked as UI-only.
        /// </summary>
        private static bool IsToothToBeIgnored(RxTooth tooth) => tooth.Extracted || tooth.ToothIntegrity is ToothIntegrity.MissingOmit or ToothIntegrity.ReplacementPlanned || tooth.ExistsOnlyForUi;

        public bool ShouldShowTeethToExtractInUpper
        {
            // All four conditions must hold: not in screenshot mode, a form is loaded, at least
            // one upper tooth is extracted, and the arch is Upper or Both.
            get => !IsInScreenshotMode
                   && LoadedData != null
                   && UpperJawTeeth?.Any(tooth => tooth.Extracted) == true
                   && (LoadedData.SolverenArtRx.General.Arch == ArchType.Upper || LoadedData.SolverenArtRx.General.Arch == ArchType.Both);
        }

        public bool ShouldShowTeethToExtractInLower
        {
            // Same rule as the upper row, applied to the lower jaw and to an arch of Lower or
            // Both.
            get => !IsInScreenshotMode
                   && LoadedData != null
                   && LowerJawTeeth?.Any(tooth => tooth.Extracted) == true
                   && (LoadedData.SolverenArtRx.General.Arch == ArchType.Lower || LoadedData.SolverenArtRx.General.Arch == ArchType.Both);
        }
        
        /// <summary>
        /// Shown for any arch except the opposite jaw, and not in screenshot mode only by being
        /// outside this check.
        /// </summary>
        public bool ShouldShowUnmovableAndAttachmentInUpper => LoadedData != null && LoadedData.SolverenArtRx.General.Arch != ArchType.Lower;

        public bool ShouldShowUnmovableAndAttachmentInLower => LoadedData != null && LoadedData.SolverenArtRx.General.Arch != ArchType.Upper;

        public bool GapModeIsRelevantInUpper
        {
            get
            {
                // LoadedData is dereferenced without a null check. This relies on UpperJawTeeth
                // being null whenever LoadedData is null, since the LoadedData setter assigns both
                // together.
                if (IsInScreenshotMode ||
                    UpperJawTeeth == null ||
                    LoadedData.SolverenArtRx.General.Arch == ArchType.Lower)
                    return false;

                // Gap mode matters only when at least one upper wrapper is a gap.
                return UpperJawTeeth.Any(toothWrapper => toothWrapper.IsGap);
            }
        }
        public bool GapModeIsRelevantInLower
        {
            get
            {
                // Same guard as the upper check; a null LowerJawTeeth stands in for a missing
                // form.
                if (IsInScreenshotMode ||
                    LowerJawTeeth == null ||
                    LoadedData.SolverenArtRx.General.Arch == ArchType.Upper)
                    return false;

                return LowerJawTeeth.Any(toothWrapper => toothWrapper.IsGap);
            }
        }
        
        /// <summary>
        /// Builds one wrapper per dictionary entry and returns null for a null dictionary.
        /// sortFactor flips the comparer so the same sort serves both jaws.
        /// </summary>
        private static List<RxToothWrapper> ConvertToOrderedToothWrapperList(Dictionary<int, RxTooth> teeth, bool shouldBeSortedAscending)
        {
            int sortFactor = shouldBeSortedAscending ? 1 : -1;

            var toothWrappers = teeth?.Select(tooth =>
            {
                var toothNumber = tooth.Key;
                // For each tooth this rebuilds the list of all non-ignored numbers in the jaw, the
                // current tooth included when it qualifies, and passes it to the neighbour check.
                var allToothNumbersExceptCurrent = teeth
                    .Where(kvPair => !IsToothToBeIgnored(kvPair.Value))
                    .Select(kvPair => kvPair.Key)
                    .ToList();
                bool hasBothNeighbors = GapService.HasBothNeighbors(toothNumber, allToothNumbersExceptCurrent);
                var newWrapper = new RxToothWrapper(tooth.Value, toothNumber, hasBothNeighbors);
                
                // Unless the user-defined open gap mode is chosen, the user gap size is seeded
                // from the automatic size.
                if (!newWrapper.IsOpenGapModeUserDefinedSelected)
                    newWrapper.UserDefinedGapSize = newWrapper.GapModeSettings.AutomaticGapSize;
                
                return newWrapper;
            }).ToList();
            // Sorts by the extended tooth number. When ext(a) < ext(b), ascending order gives -1
            // so a comes first, while descending order gives 1 so b comes first. Equal keys are
            // never reported as 0.
            toothWrappers?.Sort((tooth1, tooth2) => Tooth.TOOTH_NUMBER_TO_EXTENDED(tooth1.ToothNumber) < Tooth.TOOTH_NUMBER_TO_EXTENDED(tooth2.ToothNumber) ? -1 * sortFactor : 1 * sortFactor);

            return toothWrappers;
        }

        /// <summary>
        /// The integrity options offered for selection, in this fixed order, built new on each
        /// read.
        /// </summary>
        public List<ToothIntegrity> ToothIntegrityTypes => new()
        {
            ToothIntegrity.Residual,
            ToothIntegrity.PreviouslyReconstructed,
            ToothIntegrity.ReplacementPlanned,
            ToothIntegrity.MissingOmit,
            ToothIntegrity.RestorativePlanned,
        };

        public List<RxToothWrapper> UpperJawTeeth
        {
            get => _upperJawTeeth;
            set => SetProperty(ref _upperJawTeeth, value);
        }

        public List<RxToothWrapper> LowerJawTeeth
        {
            get => _lowerJawTeeth;
            set => SetProperty(ref _lowerJawTeeth, value);
        }
        
        /// <summary>
        /// Signatures of the events raised by Apply and Cancel; neither carries any data.
        /// </summary>
        public delegate void ApplyRxForm();
        public delegate void CancelRxFormEditing();
    }
}
