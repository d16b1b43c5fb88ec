/*
 * Refines a DICOM-to-mesh registration by best-fit alignment. It extracts a surface mesh from the
 * scan and lets the user brush feature regions on the registration object or edit the extracted
 * mesh in docked tool windows. It then runs the best-fit registration through the asynchronous
 * helper. Every action reads its state from the RegisterDicomProcessorBase found in
 * ProcessorControl, so ProcessorControl must be set before the handlers do useful work; without it
 * most members return early. Opening either tool first extracts or reuses the registration mesh
 * and sets IsBFRImprovementsRunning, which disables the option panel until that tool's close path
 * clears it. A mesh-edit session records a backup count and a checksum of the mesh, so a rejected
 * session can roll back and a later restore can return to the unedited state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// A user control for the best-fit alignment refinement options provided by <see cref="RegisterDicomProcessorBase"/>.
    /// </summary>
    public partial class RegisterDicomProcessorBaseBestFitAlignmentControl : UserControl, INotifyPropertyChanged, IHotkeyHandler, IDisposable
    {
        /// <summary>
        /// Raised through RaisePropertyChanged; because the DataContext is this control itself,
        /// bindings such as the restore button's enabled state refresh from it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public Scene ForceThisScene;
        /// <summary>
        /// Backup count of the registration mesh, taken each time the mesh-edit tool opens; a
        /// rejected session rolls back relative to it. Stays -1 until the tool has opened once.
        /// </summary>
        private int _dicomRegistrationMeshLastBackupIDBeforeMeshEdit = -1;
        /// <summary>
        /// Mesh checksum, written only when currently empty, so it is set at the first mesh-edit
        /// opening after construction or after a restore; IsRestoreDicomRegistrationMeshPossible
        /// compares the live mesh against it.
        /// </summary>
        private string _dicomRegistrationMeshHashBeforeAnyMeshEdit = string.Empty;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region ProcessorControl

        /// <summary>
        /// Gets the RegisterDicomProcessorBase if it exists inside the ProcessorControl. Otherwise `null` is returned.
        /// </summary>
        public RegisterDicomProcessorBase Processor
        {
            get
            {
                // Returns null both when no control is set and when the hosted processor is of
                // another type, so callers guard against a null Processor.
                if (ProcessorControl != null && ProcessorControl.Processor is RegisterDicomProcessorBase)
                {
                    return ProcessorControl.Processor as RegisterDicomProcessorBase;
                }

                return null;
            }
        }

        private IProcessorControl _processorControl;

        /// <summary>
        /// Gets or sets the <see cref="IProcessorControl"/> containing the <see cref="RegisterDicomProcessorBase"/> to which <c>this</c> user control has been added.
        /// </summary>
        public IProcessorControl ProcessorControl { get => this._processorControl; set => this._processorControl = value; }

        private DicomRegistrationInformation RegInfo
        {
            get
            {
                // Null-safe wrapper, so callers can test RegInfo for null instead of testing
                // Processor first.
                if (Processor is null)
                {
                    return null;
                }

                return Processor.RegInfo;
            }
        }

        #endregion

        #region Dependency Injection Dependent Properties

        /// <summary>
        /// Gets or sets a copy of the main scene that can be used to validate help visualization processed for the best-fit alignment refinement options.
        /// </summary>
        public Scene HelpingScene { get; set; }

        private bool _restoreDicomRegistrationMeshButtonIsEnabled = false;

        /// <summary>
        /// Gets or sets a value indicating whether the user can restore the extracted DICOM registration mesh to the last unedited mesh state.
        /// </summary>
        public bool RestoreDicomRegistrationMeshButtonIsEnabled
        {
            get => _restoreDicomRegistrationMeshButtonIsEnabled;
            set
            {
                _restoreDicomRegistrationMeshButtonIsEnabled = value;
                // Notifies the binding so the restore button's enabled state follows this value.
                RaisePropertyChanged(nameof(RestoreDicomRegistrationMeshButtonIsEnabled));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the checksum of the extracted DICOM registration mesh differs from the checksum taken before the user modified the mesh during the current registration refinement session.
        /// </summary>
        public bool IsRestoreDicomRegistrationMeshPossible
        {
            get
            {
                // Computes the checksum anew on each read; it becomes true once an edit has
                // changed the mesh relative to the checksum stored when the edit tool first
                // opened.
                return (RegInfo != null) &&
                       (RegInfo.DicomRegistrationMesh != null) &&
                       !_dicomRegistrationMeshHashBeforeAnyMeshEdit.Equals(ImplantPlanningHelper.GetChecksumOfMesh(RegInfo.DicomRegistrationMesh));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the feature-marking tool to mark specific features on the dataset of interest is currently open.
        /// </summary>
        public bool IsFeatureMarkingToolOpen
        {
            get
            {
                // The host dialog exists from OpenFeatureMarkingTool until
                // CloseFeatureMarkingToolAndUpdateVisualization nulls it, so it serves as the open
                // flag.
                return _hostDialogForFeatureMarkingTool != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the editing tool to edit the volume dataset of interest is currently open.
        /// </summary>
        public bool IsMeshEditingToolOpen
        {
            get
            {
                // The edit control is non-null from a successful OpenMeshEditingTool until
                // CloseMeshEditToolWindow or Dispose releases it.
                return MeshEditProcessorControl != null;
            }
        }

        #endregion

        #region Controlling the Best-Fit Alignment Refinement Tools

        /// <summary>
        /// Prepares refinement option buttons to open their respective tool or uses the bound commands in <see cref="ProcessorControl"/> to perform specific actions related to DICOM registration.
        /// </summary>
        public RegisterDicomProcessorBaseBestFitAlignmentControl()
        {
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            DataContext = this; // Needed for binding the IsVisible properties.
        }

        /// <summary>
        /// Closes alignment refinement tools.
        /// </summary>
        public void Dispose()
        {
            // Only the mesh-edit control and processor are disposed here; the feature-marking tool
            // and both host dialogs are released by their own close paths.
            CleanupMeshEditProcessor();
        }

        private DicomScan DicomObject
        {
            get
            {
                return Processor?.DicomObject;
            }
        }

        /// <summary>
        /// Extracts the registration mesh from the specified dataset.
        /// </summary>
        /// <param name="selectedRegistrationObject">The dataset to extract the registration mesh from.</param>
        /// <param name="dicomObject">The <see cref="DicomScan"/> to extract the registration mesh from.</param>
        /// <param name="regInfo">The <see cref="DicomRegistrationInformation"/> related to the selected registration object inside <see cref="Processor"/>.</param>
        /// <returns>Returns a flag indicating whether the dataset was succesfully extracted or not.</returns>
        public async Task<bool> ExtractDicomRegistrationMesh(
            ToothPart selectedRegistrationObject,
            DicomScan dicomObject,
            DicomRegistrationInformation regInfo)
        {
            // Any missing input yields false without a message, unlike the empty bounding box case
            // below.
            if (selectedRegistrationObject == null ||
                dicomObject == null ||
                regInfo == null ||
                ProcessorControl == null)
            {
                return false;
            }

            bool success = true;
            // The hourglass stays for the whole extraction, including the awaited worker call, and
            // the using block releases it on every exit path.
            using (new HourGlassHolder())
            {
                OBox3 obox = selectedRegistrationObject.BoundingBoxO;
                if (!obox.IsEmpty)
                {
                    // Kept so the previous ROI can be put back if the extraction fails or is
                    // cancelled.
                    OBox3 registrationMeshROIBeforeExtraction = regInfo.DicomRegistrationMeshROI;
                    // Re-extraction happens only when the object's box is not inside the stored
                    // ROI, when the scan's iso threshold differs from the one the mesh was built
                    // with, or when no mesh exists; otherwise the existing mesh is reused and
                    // success stays true. For example, after the user raises the scan threshold,
                    // IsoInnerThreshold no longer equals DicomRegistrationMeshIsoThreshold and a
                    // new mesh is extracted for a freshly scaled ROI.
                    if (!ImplantPlanningHelper.IsOBoxAContainedInOBoxB(obox, regInfo.DicomRegistrationMeshROI) ||
                         regInfo.DicomRegistrationMeshIsoThreshold != dicomObject.IsoInnerThreshold ||
                         regInfo.DicomRegistrationMesh == null)
                    { // Invalid registration mesh ROI or not suitable iso-thresholds detected.
                        // The new ROI must be stored before the worker runs, because the
                        // extraction is passed the ROI read from regInfo.
                        regInfo.DicomRegistrationMeshROI = Processor.GetScaledOBoxOfSelectedRegistrationObject();
                        success = await ProcessorControl.AsyncAwaitHelper.callFuncAsync(() =>
                        {
                            // Exceptions are caught inside the worker delegate, so failures reach
                            // the caller as false rather than as exceptions; out of memory gets
                            // its own user message.
                            try
                            {
                                if (Processor // Perform DICOM registration mesh extraction on a separate thread.
                                   .ExtractDicomRegistrationMesh(
                                       regInfo.DicomRegistrationMeshROI,
                                       ProcessorControl.AsyncAwaitHelper.WatchDog) == RetVal.STATUS_OK)
                                {
                                    return true;
                                }
                            }
                            catch (OutOfMemoryException)
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["DicomSurfaceGenerationOutOfMemory"]);
                                ErrorReporting.AddSessionEvent("DICOM registration mesh extraction failed due to out of memory exception!");
                            }
                            catch (Exception ex)
                            {
                                ErrorReporting.HandleException(ex);
                                ErrorReporting.AddSessionEvent("DICOM registration mesh extraction failed. Reason: " + ex.Message);
                            }
                            return false;
                        });

                        // Putting the old ROI back keeps it paired with the mesh from the earlier
                        // extraction, so the next call compares against that state.
                        if (!success)
                        { // In case of an operation being canceled because of a user break.
                            regInfo.DicomRegistrationMeshROI = registrationMeshROIBeforeExtraction;
                            SolverenMessageBox.Show(
                                ConfigBase.Translation["DicomSurfaceGenerationNoDataCreated"],
                                ConfigBase.Translation["DicomSurfaceGenerationNoDataCreated.Title"],
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            ErrorReporting.AddSessionEvent("DICOM registration mesh extraction failed!");
                        }
                    }
                }
                else
                {
                    // An empty bounding box on the registration object cannot define a region, so
                    // the user is told and no extraction is attempted.
                    SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessorControls.RegistrationDicomProcessor.EmptyOBoxOfSelectedRegistrationObject"]);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Gets an enumeration of <see cref="MultiMessageBoxItemData"/> to offer the current options when providing an opportunity for the user to react to an iso-threshold change after performing the best-fit alignment refinement procedure.
        /// </summary>
        public List<MultiMessageBoxItemData> IsoThresholdChangeAfterBFROptions
        {
            get
            {
                // A new list with new items is built on each read, in the order: keep both, keep
                // the threshold and discard the alignment, undo the threshold and keep the
                // alignment.
                List<MultiMessageBoxItemData> dataitems = new List<MultiMessageBoxItemData>();
                MultiMessageBoxItemData itemToKeepBFrTransform =
                    new MultiMessageBoxItemData(
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.KeepThresholdAndBFRAlignment"], // UI.
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.KeepThresholdAndBFRAlignment.Description"], // UI.
                        (ImageSource)ConfigBase.Icon["AcceptIcon"]);
                MultiMessageBoxItemData itemToKeepThresholdAndDiscardBFr =
                    new MultiMessageBoxItemData(
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.KeepThresholdAndDiscardBFR"], // UI.
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.KeepThresholdAndDiscardBFR.Description"], // UI.
                        (ImageSource)ConfigBase.Icon["SkipIcon"]);
                MultiMessageBoxItemData itemToUndoThresholdAndKeepBFr =
                    new MultiMessageBoxItemData(
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.UndoThresholdChange"], // UI.
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeAfterBestFitRegistration.UndoThresholdChange.Description"], // UI.
                        (ImageSource)ConfigBase.Icon["Cancel.Icon"]);

                dataitems.Add(itemToKeepBFrTransform);
                dataitems.Add(itemToKeepThresholdAndDiscardBFr);
                dataitems.Add(itemToUndoThresholdAndKeepBFr);

                return dataitems;
            }
        }

        /// <summary>
        /// Represents a list of user options to react to an iso-threshold change when a crop of the DICOM data was already performed and an registration mesh has hereby already been extracted and adjusted from the processor before the current refinement session was started.
        /// </summary>
        public List<MultiMessageBoxItemData> IsoThresholdChangeForExistentDICOMRegistrationMeshOptions
        {
            get
            {
                // Built anew on each read with two options: continue with the threshold change, or
                // undo it.
                List<MultiMessageBoxItemData> dataitems = new List<MultiMessageBoxItemData>();
                MultiMessageBoxItemData itemToKeepThresholdChangeOption =
                    new MultiMessageBoxItemData(
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeForExistentDICOMRegistrationMesh.Continue"], // UI.
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeForExistentDICOMRegistrationMesh.Continue.Description"], // UI.
                        (ImageSource)ConfigBase.Icon["AcceptIcon"]);
                MultiMessageBoxItemData itemToUndoThresholdChangeOption =
                    new MultiMessageBoxItemData(
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeForExistentDICOMRegistrationMesh.Cancel"], // UI.
                        ConfigBase.Translation["RegisterDicomProcessorControl.IsoThresholdChangeForExistentDICOMRegistrationMesh.Cancel.Description"], // UI.
                        (ImageSource)ConfigBase.Icon["Cancel.Icon"]);

                dataitems.Add(itemToKeepThresholdChangeOption);
                dataitems.Add(itemToUndoThresholdChangeOption);

                return dataitems;
            }
        }

        #region Marked Regions Editor

        private void HighlightViewerBorder(object sceneViewControlToHighlight, bool highlightOn)
        {
            // An object other than the two known viewer borders falls through both comparisons; it
            // only triggers the notification when highlighting.
            if (sceneViewControlToHighlight == null)
            {
                return;
            }

            if (highlightOn)
            {
                // The notification is shown on every highlight request, before any border is
                // changed.
                SolverenNotification.Show(
                    ConfigBase.Translation["RegisterDicomProcessorBase.HighlightViewerForBFRRefinementTool.Message"],
                    ConfigBase.Translation["RegisterDicomProcessorBase.HighlightViewerForBFRRefinementTool.Title"],
                    MessageBoxImage.Information,
                    false);
            }

            // Reference comparison against the shared primary viewer border. Highlighting gives it
            // a full 2-pixel coloured frame, and un-highlighting restores the 2-pixel right-hand
            // separation line.
            if (sceneViewControlToHighlight == ImplantPlanningHelper.PrimaryViewerBorder)
            {
                if (highlightOn)
                {
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderThickness = new Thickness(2);
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderBrush = new SolidColorBrush(ImplantPlanningHelper.SplitViewArrangementBorderHighlightColor);
                }
                else
                {
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderThickness = new Thickness(0, 0, 2, 0);
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderBrush = new SolidColorBrush(ImplantPlanningHelper.SplitViewArrangementSeparationLineColor);
                }
            }

            // Highlighting the secondary viewer also removes the primary border's separator, so
            // only one frame is visible; un-highlighting puts the 2-pixel right-hand separator
            // back on the primary border.
            if (sceneViewControlToHighlight == ImplantPlanningHelper.SecondaryViewerForCTtoMeshAlignmentObjectBorder)
            {
                if (highlightOn)
                {
                    ImplantPlanningHelper.SecondaryViewerForCTtoMeshAlignmentObjectBorder.BorderThickness = new Thickness(2);
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    ImplantPlanningHelper.SecondaryViewerForCTtoMeshAlignmentObjectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                    ImplantPlanningHelper.PrimaryViewerBorder.BorderThickness = new Thickness(0, 0, 2, 0);
                }
            }
        }

        #region Mesh Editor

        /// <summary>
        /// Gets the <see cref="EditMeshForImplantPlanningProcessorControl"/> if the mesh editing tool is currently open. Otherwise `null` is returned.
        /// </summary>
        public EditMeshForImplantPlanningProcessorControl MeshEditProcessorControl
        {
            get
            {
                return _meshEditProcessorControl;
            }
        }

        /// <summary>
        /// Created together by OpenMeshEditingTool and released together in
        /// CloseMeshEditToolWindow; a non-null control is what IsMeshEditingToolOpen reports.
        /// </summary>
        private EditMeshForImplantPlanningProcessorControl _meshEditProcessorControl;
        private EditMeshForImplantPlanningProcessor _meshEditProcessor;
        private ControlHostDialog _hostDialogForMeshEditProcessorControl;

        #endregion

        /// <summary>
        /// Docks the tool window centred and shifts it to the right of the parent window. XOffset
        /// is the parent's actual width plus the offset, and any negative offset, including the
        /// default -1, becomes 16. With a parent 1280 pixels wide and the default, XOffset is 1296.
        /// </summary>
        private void AlignToolWindowToProcessorControl(DentalToolWindowBase windowToDock, int offset = -1)
        {
            if (windowToDock is not null)
            {
                windowToDock.DockingAllowed = true;
                windowToDock.AnchorPositon = AnchorPositon.CenterCenter;

                Window parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                {
                    windowToDock.XOffset = (offset < 0 ? 16 : offset) + (int)parentWindow.ActualWidth;
                }

                // Recomputes the anchor from the new offsets so the docked position takes effect.
                windowToDock.UpdateAnchorFromWindowPosition(false);
            }
        }

        #endregion

        #region Best-Fit Alignment

        /// <summary>
        /// State of the feature-marking tool: the brush control, the host dialog that wraps it with
        /// OK and Cancel, and the tool window. All three are set in OpenFeatureMarkingTool and
        /// nulled in CloseFeatureMarkingToolAndUpdateVisualization.
        /// </summary>
        private Registration3DToolBrush _featureMarkingTool;
        private DentalToolWindow _windowForFeatureMarkingTool = null;
        private ControlHostDialog _hostDialogForFeatureMarkingTool = null;

        /// <summary>
        /// Gets or sets a value indicating whether the best-fit alignment refinement procedure is running at this moment and that the user has to wait for it to finish.
        /// </summary>
        public bool IsBFRImprovementsRunning { get => Processor is not null && Processor.IsBFRImprovementsRunning; set { if (Processor is not null) { Processor.IsBFRImprovementsRunning = value; bestFitAlignmentPanel.IsEnabled = !value; } } }

        /// <summary>
        /// Prepares the initial state of the user controls inside <see cref="RegisterDicomProcessorBaseBestFitAlignmentControl"/> and related tool windows.
        /// </summary>
        /// <param name="dicomObject">The source for the registration mesh.</param>
        /// <param name="regInfo">The data object containing all marked features.</param>
        /// <param name="selectedRegistrationObject">The object that may inherit all features to be marked.</param>
        /// <param name="scene">The scene in which the marked features are extracted from the registration object & in which the features are later adjusted with the best-fit alignment refinement command.</param>
        /// <param name="jaw">The jaw in which the registration object and the registration mesh are located.</param>
        /// <returns>Returns `true` when the best-fit alignment refinement succeeded. Otherwise `false` is returned.</returns>
        public async Task<bool> StartBestFitMatching(DicomScan dicomObject,
                                                     DicomRegistrationInformation regInfo,
                                                     ToothPart selectedRegistrationObject,
                                                     Scene scene, Jaw jaw)
        {
            // Every argument and the control itself must be present; otherwise false is returned
            // before the processor state is touched.
            if (Processor is null ||
                selectedRegistrationObject is null ||
                dicomObject is null ||
                regInfo is null ||
                scene is null ||
                jaw is null ||
                ProcessorControl is null)
            {
                return false;
            }

            bool success = false;
            ViewerObject accumulatedObject = null;

            #region Prepare

            try
            {
                // A missing mesh is extracted first; an existing mesh is used as it is, without
                // the ROI and threshold checks that ExtractDicomRegistrationMesh applies.
                if (regInfo.DicomRegistrationMesh is null)
                { // Extract registration mesh.
                    success = await ExtractDicomRegistrationMesh(selectedRegistrationObject, dicomObject, regInfo);
                }
                else
                {
                    success = true;
                }

                // The state is set to in progress even when extraction failed; it becomes
                // successful only after a registration that returns STATUS_OK.
                Processor.CurrentProcessorState = RegisterDicomProcessorState.RefinementInProgress;

                if (success && regInfo.DicomRegistrationMesh is not null)
                {
                    // Builds a temporary combined object from the selected registration object,
                    // which the finally block removes from the scene again.
                    accumulatedObject = Processor.GenerateAccumulatedViewerObject(new List<ToothPart>() { selectedRegistrationObject }, scene);

                    #endregion

                    #region DentalRegistration/RegisterObject2ObjectPoints

                    // The registration runs through the async helper with its watchdog. It
                    // receives both the RegInfo property and the mesh of the regInfo argument;
                    // these are the same object when the caller passes the processor's own
                    // RegInfo, as BestFitRegistrationStartButton_Click does.
                    success = await ProcessorControl.AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        return Processor.PerformBestFitRegistration(jaw, scene, RegInfo, accumulatedObject, regInfo.DicomRegistrationMesh, ProcessorControl.AsyncAwaitHelper.WatchDog) == RetVal.STATUS_OK;
                    });

                    if (success)
                    {
                        Processor.CurrentProcessorState = RegisterDicomProcessorState.RefinementSuccessful;
                    }
                    else // Operation canceled.
                    {
                        // With a debugger attached, a failed registration throws here, and the
                        // general catch below turns that into false.
                        if (Debugger.IsAttached) throw new Exception("Result of the BFR matrix may not be valid!");
                    }

                    #endregion
                }
            }
            catch (UserBreakException) { throw; }
            catch (Exception) { success = false; }
            finally
            {
                // Runs on success, failure and user break alike, so the temporary object does not
                // stay in the scene; it is called even when accumulatedObject is still null.
                scene.RemoveObject(accumulatedObject, true);
                accumulatedObject = null;
            }

            return success;
        }

        /// <summary>
        /// Removes the extracted DICOM registration mesh and the best-fit alignment to the marked DICOM scan of the currently selected alignment.
        /// </summary>
        public void RemoveDicomRegistrationMesh()
        {
            if (Processor is null ||
                RegInfo is null ||
                RegInfo.DicomRegistrationMesh is null)
            {
                return;
            }

            // The mesh is removed from the scene before its reference is dropped, and the restore
            // button is disabled because no mesh is left to restore.
            GetScene().RemoveObject(RegInfo.DicomRegistrationMesh, true);
            RegInfo.DicomRegistrationMesh = null;
            RestoreDicomRegistrationMeshButtonIsEnabled = false;
        }

        #endregion

        #region Feature Marking Tool

        /// <summary>
        /// Closes both tools the same way, accepting or rejecting both; a tool that is not open is
        /// skipped by the null-conditional calls.
        /// </summary>
        public void ManuallyCloseBFRImprovementTools(bool withAccept)
        {
            ManuallyCloseFeatureMarkingControl(withAccept);
            ManuallyCloseMeshEditProcessorControl(withAccept);
        }

        private BrushingMeshColors RegistrationMarkerGetColorDelegate(ViewerObject mesh)
        {
            if (mesh is null)
            {
                return null;
            }

            // Marked regions are drawn yellow over the mesh's own diffuse colour; a null mesh
            // yields null.
            BrushingMeshColors colors = new BrushingMeshColors(System.Drawing.Color.Yellow, mesh.ColorDiffuse);
            return colors;
        }

        private void ManuallyCloseMeshEditProcessorControl(bool withAccept)
        {
            if (withAccept)
            {
                // The dialog was built with CloseMeshEditToolWindow as its close callback, which
                // reads AcceptOrReject from the close arguments to decide whether to roll the mesh
                // back.
                _hostDialogForMeshEditProcessorControl?.Accept(true, true);
            }
            else
            {
                _hostDialogForMeshEditProcessorControl?.Reject(true, true);
            }
        }

        private void ManuallyCloseFeatureMarkingControl(bool withAccept)
        {
            if (withAccept)
            {
                // Raising the button's Click event runs the same handlers as a user click: OK
                // stores the markings through AcceptRegistrationMarkerToolResults, while Cancel
                // only closes.
                _hostDialogForFeatureMarkingTool?.buttonOK.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            else
            {
                _hostDialogForFeatureMarkingTool?.buttonCancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            // Closing the window fires its Closing event, which runs the cleanup in
            // CloseFeatureMarkingToolWindow.
            _windowForFeatureMarkingTool?.Close();
        }

        private Scene GetScene()
        {
            return Processor?.GetScene();
        }

        private Jaw GetJaw()
        {
            return Processor?.GetJaw();
        }

        /// <summary>
        /// Disposes the control before its processor and nulls both; the host dialog is left alone.
        /// </summary>
        private void CleanupMeshEditProcessor()
        {
            _meshEditProcessorControl?.Dispose();
            _meshEditProcessorControl = null;
            _meshEditProcessor?.Dispose();
            _meshEditProcessor = null;
        }

        /// <summary>
        /// Prepares the <see cref="RegisterDicomProcessorBase.DicomRegistrationMesh"/> when it hasn't been extracted before.
        /// </summary>
        /// <returns>The preparation is successful in case the mesh was already extracted before or when the specified extraction succeeded.</returns>
        public async Task<bool> PrepareDicomRegistrationMeshForBFR()
        {
            if (Processor is null || RegInfo is null)
            {
                return false;
            }

            // Only a missing mesh triggers extraction; an existing one counts as prepared. A user
            // break returns false instead of propagating, unlike in StartBestFitMatching.
            bool success = true;
            try
            {
                if (RegInfo.DicomRegistrationMesh is null)
                {
                    success = await ExtractDicomRegistrationMesh(Processor.SelectedRegistrationToothPart, DicomObject, RegInfo);
                }
            }
            catch (UserBreakException) { return false; }
            catch (Exception) { success = false; }
            return success;
        }

        #endregion

        #region UI Event Handlers & Hotkeys

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            if (Processor is null ||
                GetScene() is null)
            {
                return;
            }

            // Focus moves to the scene only when this control is visible on load.
            if (IsVisible)
            {
                GetScene().Focus();
            }
        }

        private void AcceptAndEvaluateManualRegistration_Click(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            // Sets the processor to Finished, the same state SkipBFRButton_Click sets.
            Processor.CurrentProcessorState = RegisterDicomProcessorState.Finished;
        }

        #region RegistrationObject Marker Tool

        private void AcceptRegistrationMarkerToolResults(object sender, RoutedEventArgs e)
        {
            // Stores the brushed feature labels on the processor before closing; closing then
            // triggers the cleanup through the window's Closing event.
            Processor.UpdateFeatureLabelingAndStoreDeformationWeightsOfRegistrationObject();
            _windowForFeatureMarkingTool?.Close();
        }

        private void RejectRegistrationMarkerToolResults(object sender, RoutedEventArgs e)
        {
            // Cancel closes without storing, so this control writes none of the session's brushing
            // back.
            _windowForFeatureMarkingTool?.Close();
        }

        private void CloseFeatureMarkingToolAndUpdateVisualization()
        {
            // Disposes the window first, then unhooks and disposes the brush control, then the
            // host dialog, so none of them is reused by the next opening.
            _windowForFeatureMarkingTool?.Dispose();
            _windowForFeatureMarkingTool = null;

            if (_featureMarkingTool is not null)
            {
                _featureMarkingTool.Loaded -= OnToolWindowOpenLoaded;
                _featureMarkingTool.Dispose();
                _featureMarkingTool = null;
            }

            _hostDialogForFeatureMarkingTool?.Dispose();
            _hostDialogForFeatureMarkingTool = null;

            // The setter stores the flag on the processor and disables the option panel while it
            // is true; clearing it here re-enables the panel.
            IsBFRImprovementsRunning = false;

            // The registration state is re-announced unless the processor is in the middle of
            // rejecting.
            if (Processor is not null && !Processor.IsProcessorRejecting)
            {
                Processor.OnRegistrationStateChanged(Processor.CurrentProcessorState);
            }

            if (ProcessorControl.DentalCADWindow is not null)
            {
                (ProcessorControl.DentalCADWindow as DentalCADWindow).UpdateButtonStates(false);
            }

            // If the button is still checked, as after the OK or Cancel path, unchecking raises
            // Unchecked, which calls CloseFeatureMarkingToolWindow again. Because every field was
            // nulled above, that second pass has nothing to dispose.
            markFeatureRegionsButton.IsChecked = false;
        }

        private void OpenFeatureMarkingTool()
        {
            if (ProcessorControl is null)
            {
                return;
            }

            DentalCADWindow dentalCADWindow = ProcessorControl.DentalCADWindow as DentalCADWindow;
            if (dentalCADWindow is not null &&
                HelpingScene is not null &&
                GetScene() is not null)
            {
                // The brush works on the registration object's copy in HelpingScene, not on the
                // main scene, and uses the processor's feature label for best-fit refinement.
                _featureMarkingTool = new Registration3DToolBrush(
                    HelpingScene,
                    new List<ToothPart>() { Processor.SelectedRegistrationObject.RegistrationObjectInHelpingView },
                    Processor.UsedFeatureLabelForBFR,
                    RegistrationMarkerGetColorDelegate,
                    null);

                // Automatic marking, mesh selection and inverse brushing are hidden, leaving only
                // manual brushing.
                _featureMarkingTool.buttonMarkAutomatic.Visibility = Visibility.Collapsed;
                _featureMarkingTool.sliderAutomaticMarkingDistance.Visibility = Visibility.Collapsed;
                _featureMarkingTool.panelMeshSelection.Visibility = Visibility.Collapsed;             // As this feature needs to be handled apriori and the mesh/component selection should not interfer with the feature selection, this is disabled.
                _featureMarkingTool.buttonMarkAll.Content = ConfigBase.Translation["RegisterDicomProcessorControl.RegistrationObjectMarkerTool.DeleteAllMarkings"];
                _featureMarkingTool.buttonDeleteMarks.Content = ConfigBase.Translation["RegisterDicomProcessorControl.RegistrationObjectMarkerTool.MarkAll"];
                _featureMarkingTool.BrushSlider.Description = ConfigBase.Translation["RegisterDicomProcessorControl.RegistrationObjectMarkerTool.BrushSizeLabel"];
                _featureMarkingTool.checkBoxInverseBrush.Visibility = Visibility.Collapsed;
                _featureMarkingTool.BrushSlider.ToolTip = ConfigBase.Translation["RegisterDicomProcessorControl.RegistrationObjectMarkerTool.BrushToolTip"];
                _featureMarkingTool.BrushSlider.ButtonsVisible = false;

                // The brush starts in remove mode with all parts initially selected.
                _featureMarkingTool.BrushRemoveModeByDefault = true;
                _featureMarkingTool.SetInitialSelectionForAllParts(true);
                _featureMarkingTool.Loaded += OnToolWindowOpenLoaded;
                _hostDialogForFeatureMarkingTool = new ControlHostDialog();
                _hostDialogForFeatureMarkingTool.buttonOK.Click += AcceptRegistrationMarkerToolResults;
                _hostDialogForFeatureMarkingTool.buttonCancel.Click += RejectRegistrationMarkerToolResults;
                _hostDialogForFeatureMarkingTool.buttonCancel.Content = ConfigBase.Translation["Cancel"];
                _hostDialogForFeatureMarkingTool.grid1.Children.Add(_featureMarkingTool);

                // Existing markings are set up on the registration object against this tool's
                // texture, so a new session starts from them.
                if (RegInfo.MarkedRegionsOnRegistrationObjectExist)
                {
                    // There are already selected regions on the mesh
                    Processor.SetupRegistrationObjectForNextMarkingSession(_featureMarkingTool.TextureID);
                }

                _windowForFeatureMarkingTool =
                    dentalCADWindow.OpenToolWindow(new DentalToolWindowParameters(
                        _hostDialogForFeatureMarkingTool,
                        ConfigBase.Translation["RegisterDicomProcessorControl.RegistrationObjectMarkerTool.Title"],
                        false));

                // Every way the window closes runs through this Closing handler and so through the
                // cleanup.
                _windowForFeatureMarkingTool.Closing += CloseFeatureMarkingToolWindow;

                Window win = Window.GetWindow(this);
                // Ownership and docking apply only when both windows exist; the tool window is
                // placed to the right of this control's window with the default offset.
                if (_windowForFeatureMarkingTool != null && win != null)
                {
                    _windowForFeatureMarkingTool.Owner = win;
                    AlignToolWindowToProcessorControl(_windowForFeatureMarkingTool);
                    dentalCADWindow.UpdateButtonStates(false);
                }
            }
        }

        private void CloseFeatureMarkingToolWindow(object sender, CancelEventArgs e)
        {
            CloseFeatureMarkingToolAndUpdateVisualization();
            HighlightViewerBorder(ImplantPlanningHelper.SecondaryViewerForCTtoMeshAlignmentObjectBorder, false);
        }

        /// <summary>
        /// An async void handler: exceptions are caught inside, and the finally block uses success
        /// to decide whether to undo the checked state.
        /// </summary>
        private async void FeatureMarkingToolButton_Checked(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                bool success = false;
                IsBFRImprovementsRunning = true;
                try
                {
                    // Extraction reuses an existing mesh when it still fits the ROI and threshold.
                    success = await ExtractDicomRegistrationMesh(Processor.SelectedRegistrationToothPart, DicomObject, RegInfo);
                    if (success)
                    {
                        Processor.OnRegistrationStateChanged(Processor.CurrentProcessorState);
                        OpenFeatureMarkingTool();
                        HighlightViewerBorder(ImplantPlanningHelper.SecondaryViewerForCTtoMeshAlignmentObjectBorder, true);
                    }
                }
                catch (UserBreakException) { success = false; return; }
                catch (Exception) { success = false; return; }
                finally
                {
                    // The finally block also runs after the early returns in the catch blocks. On
                    // any failure the button is unchecked, which through the Unchecked handler
                    // runs the close path and clears the running flag, and the processor resets
                    // its registration mesh.
                    if (!success)
                    {
                        markFeatureRegionsButton.IsChecked = false;
                        Processor.ResetDicomRegistrationMesh();
                    }
                }
            }
        }

        private void FeatureMarkingToolButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                // Passes a null sender and null arguments; the close handler uses neither.
                CloseFeatureMarkingToolWindow(null, null);
            }
        }

        #endregion

        #region Mesh Edit Tool

        /// <summary>
        /// Requires ProcessorControl to be set, since it is read before the checks below.
        /// </summary>
        private void OpenMeshEditingTool()
        {
            DentalCADWindow dentalCADWindow = ProcessorControl.DentalCADWindow as DentalCADWindow;
            if (dentalCADWindow is null || RegInfo is null || RegInfo.DicomRegistrationMesh is null || Processor is null)
            {
                return;
            }

            IProcessor processor = null;
            // The factory creates the edit control and its processor as a pair for the processor's
            // applicable teeth; if either has the wrong type, the method returns without opening a
            // window.
            _meshEditProcessorControl = ProcessorControl.ProcessorFactory.CreateControlAndProcessor(out processor, typeof(EditMeshForImplantPlanningProcessor), Processor.ApplicableTeeth) as EditMeshForImplantPlanningProcessorControl;
            _meshEditProcessor = processor as EditMeshForImplantPlanningProcessor;
            if (_meshEditProcessorControl == null || _meshEditProcessor == null || _meshEditProcessorControl is null)
            {
                return;
            }
            _meshEditProcessorControl.Loaded += OnToolWindowOpenLoaded;

            // Limits the edit processor to mesh and modifier tooth parts.
            _meshEditProcessor.CalledFromExternalOnlyWithTheseToothPartTypes = new ToothPartTypeCollection(ToothPartType.Mesh | ToothPartType.Modifier);
            // CloseMeshEditToolWindow is the dialog's close callback, so accepting or rejecting
            // the dialog runs the cleanup and the optional rollback.
            _hostDialogForMeshEditProcessorControl = new ControlHostDialog(_meshEditProcessorControl, true, CloseMeshEditToolWindow, ProcessorControl);

            DentalToolWindow windowForMeshEditProcessorControl = dentalCADWindow.OpenToolWindow(new DentalToolWindowParameters(
                _hostDialogForMeshEditProcessorControl,
                ConfigBase.Translation["DentalProcessors.EditMeshForImplantPlanningProcessor.MenuEntry"],
                false));

            Window win = Window.GetWindow(this);
            if (windowForMeshEditProcessorControl != null && win != null)
            {
                windowForMeshEditProcessorControl.Owner = win;
                // The offset is the primary viewer width minus the main window width plus 16; a
                // negative result is replaced by 16 in AlignToolWindowToProcessorControl. For
                // example, a viewer of 1000 and a window of 900 give 116, and XOffset becomes 116
                // plus the window's actual width.
                int offset = (int)ImplantPlanningHelper.PrimaryViewerBorder.RenderSize.Width - (int)win.Width + 16;
                AlignToolWindowToProcessorControl(windowForMeshEditProcessorControl, offset);
                dentalCADWindow.UpdateButtonStates(false);
            }

            // Taken before any edit in this session, so a reject can return to the backup state
            // that existed at this point.
            _dicomRegistrationMeshLastBackupIDBeforeMeshEdit = RegInfo.DicomRegistrationMesh.BackupCount;
            // The checksum is taken only once per restore cycle, so several edit sessions all
            // compare against the mesh from before the first of them.
            if (string.IsNullOrEmpty(_dicomRegistrationMeshHashBeforeAnyMeshEdit))
            {
                _dicomRegistrationMeshHashBeforeAnyMeshEdit = ImplantPlanningHelper.GetChecksumOfMesh(RegInfo.DicomRegistrationMesh);
            }
        }

        private void OnToolWindowOpenLoaded(object sender, RoutedEventArgs e)
        {
            // Shared Loaded handler of both tools; it acts only while the mesh-edit control
            // exists, and it preselects the cropping mode.
            if (_meshEditProcessorControl?.buttonCropping is not null)
            {
                _meshEditProcessorControl.EditMeshSelection.SelectedItem = _meshEditProcessorControl.buttonCropping;
            }
        }

        private void CloseMeshEditToolWindow(object sender, EventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            // A ControlHostClosedEventArgs whose AcceptOrReject is false or null counts as a
            // reject. A null e, as passed from the Unchecked handler, skips the rollback.
            ControlHostClosedEventArgs args = e as ControlHostClosedEventArgs;
            if (args != null && !args.AcceptOrReject.GetValueOrDefault(false))
            { // On reject: restore the mesh state from before the edit session.
                if (RegInfo != null && RegInfo.DicomRegistrationMesh != null && !RegInfo.DicomRegistrationMesh.IsDisposedViewerObject)
                {
                    // Restores the backup just before the recorded count and drops all later ones.
                    // With a count of 3 at opening, backup 2 is restored and the entries after ID
                    // 2 are removed; a recorded 0 is clamped to 0 for the restore.
                    RegInfo.DicomRegistrationMesh.Backup_RestoreData(Math.Max(0, _dicomRegistrationMeshLastBackupIDBeforeMeshEdit - 1));
                    RegInfo.DicomRegistrationMesh.Backup_RemoveAllAfterID(_dicomRegistrationMeshLastBackupIDBeforeMeshEdit - 1);
                }
            }

            if (_meshEditProcessorControl != null)
            {
                _meshEditProcessorControl.Loaded -= OnToolWindowOpenLoaded;
                _meshEditProcessorControl.Dispose();
                _meshEditProcessorControl = null;
            }

            _meshEditProcessor?.Dispose();
            _meshEditProcessor = null;

            _hostDialogForMeshEditProcessorControl?.Dispose();
            _hostDialogForMeshEditProcessorControl = null;

            // A vertex count that differs from the unprocessed extraction marks the registration
            // as changed since the processor started.
            if (RegInfo != null &&
                RegInfo.DicomRegistrationMesh != null &&
                RegInfo.DicomRegistrationMesh.VertexCount != Processor.DicomRegistrationMeshVertexCountUnprocessed)
            {
                Processor.RegistrationHasChangedSinceProcessorStart = true;
            }
            // Re-evaluates the checksum comparison, so the restore button is enabled only when the
            // mesh now differs from its pre-edit state.
            RestoreDicomRegistrationMeshButtonIsEnabled = IsRestoreDicomRegistrationMeshPossible;

            IsBFRImprovementsRunning = false;

            if (Processor is not null && !Processor.IsProcessorRejecting)
            {
                Processor.OnRegistrationStateChanged(Processor.CurrentProcessorState);
            }

            if (ProcessorControl?.DentalCADWindow is not null)
            {
                (ProcessorControl.DentalCADWindow as DentalCADWindow).UpdateButtonStates(false);
            }

            // As with the feature tool, unchecking a still-checked button re-enters this method
            // through the Unchecked handler with null arguments; by then the fields are already
            // null.
            editDicomRegistrationMeshStartButton.IsChecked = false;

            HighlightViewerBorder(ImplantPlanningHelper.PrimaryViewerBorder, false);
        }

        /// <summary>
        /// Works like FeatureMarkingToolButton_Checked, but skips the state notification while the
        /// processor is rejecting and opens the mesh editor instead.
        /// </summary>
        private async void EditDicomRegistrationMeshStartButton_Checked(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            using (new HourGlassHolder())
            {
                bool success = false;
                IsBFRImprovementsRunning = true;
                try
                {
                    success = await ExtractDicomRegistrationMesh(Processor.SelectedRegistrationToothPart, DicomObject, RegInfo);
                    if (success)
                    {
                        if (!Processor.IsProcessorRejecting)
                        {
                            Processor.OnRegistrationStateChanged(Processor.CurrentProcessorState);
                        }

                        OpenMeshEditingTool();
                        HighlightViewerBorder(ImplantPlanningHelper.PrimaryViewerBorder, true);
                    }
                }
                catch (UserBreakException) { success = false; return; }
                catch (Exception) { success = false; return; }
                finally
                {
                    // Runs after the catch returns too; on failure the button is unchecked and the
                    // processor's registration mesh is reset.
                    if (!success)
                    {
                        editDicomRegistrationMeshStartButton.IsChecked = false;
                        Processor.ResetDicomRegistrationMesh();
                    }
                }
            }
        }

        private void EditDicomRegistrationMeshStartButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }
            CloseMeshEditToolWindow(null, null);
        }

        #endregion

        #region Best-Fit Alignment Options

        private void RestoreDicomRegistrationMeshButton_Click(object sender, RoutedEventArgs e)
        {
            if (Processor is null ||
                RegInfo is null ||
                RegInfo.DicomRegistrationMesh is null)
            {
                return;
            }

            // Needs both a changed checksum and at least one backup. Backup 0 is restored, then
            // all backups are removed, and a hidden mesh is made visible again.
            if (IsRestoreDicomRegistrationMeshPossible &&
                RegInfo.DicomRegistrationMesh.Backup_GetCount() > 0)
            {
                RegInfo.DicomRegistrationMesh.Backup_RestoreData(0);
                RegInfo.DicomRegistrationMesh.Backup_RemoveAll();

                if (!RegInfo.DicomRegistrationMesh.Visible)
                {
                    RegInfo.DicomRegistrationMesh.Visible = true;
                }

                RestoreDicomRegistrationMeshButtonIsEnabled = false;
                // Clearing the stored checksum lets the next mesh-edit opening take a new
                // baseline.
                _dicomRegistrationMeshHashBeforeAnyMeshEdit = string.Empty;
            }
        }

        /// <summary>
        /// A user break ends the handler quietly; other failures already become false inside
        /// StartBestFitMatching, whose result is not used here.
        /// </summary>
        public async void BestFitRegistrationStartButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Processor is null)
                {
                    return;
                }

                await StartBestFitMatching(DicomObject, RegInfo, Processor.SelectedRegistrationToothPart, GetScene(), GetJaw());
            }
            catch (UserBreakException) { return; }
        }

        private void SkipBFRButton_Click(object sender, RoutedEventArgs e)
        {
            if (Processor is null)
            {
                return;
            }

            Processor.CurrentProcessorState = RegisterDicomProcessorState.Finished;
        }

        #endregion

        #region Alignment Options

        public void DiscardRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            if (Processor is null ||
                RegInfo is null ||
                RegInfo.SelectedRegistrationObject is null)
            {
                return;
            }

            // Removes the mesh first, then lets the processor undo the registration on the current
            // jaw and scene; a user break is swallowed.
            try
            {
                RemoveDicomRegistrationMesh();
                Processor.RestoreToNonRegistrationState(GetJaw(), GetScene(), RegInfo);
            }
            catch (UserBreakException) { }
        }

        bool IHotkeyHandler.HandleHotkey(object sender, Key key)
        {
            // A disabled control claims no hotkeys, leaving them to other handlers.
            if (!IsEnabled)
            {
                return false;
            }

            // While the mesh editor is open, it receives every key; otherwise keys go to the
            // hosting processor control.
            if (IsMeshEditingToolOpen)
            {
                return _meshEditProcessorControl.HandleHotkey(sender, key);
            }
            else
            {
                return ProcessorControl.HandleHotkey(sender, key);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
