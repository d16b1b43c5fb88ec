/*
 * Backs a WPF editor for prosthetic tooth library sets that drives a 3D viewer and a dental
 * processor. The constructor fills the set-type combo box and the tooth selector legend with
 * translated text, and binds several inputs to this control. PrepareControlAction then gives every
 * jaw tooth the library reconstruction type and checks the stored library meshes, discarding them
 * after confirmation. It also saves the viewer's transparency and visibility state, hooks the
 * viewer events and loads a set stored beside the project file. Dispose undoes this: it disposes
 * the plane, control point and helper objects, removes the same handlers and restores the saved
 * flags. UpdateToothSelectionControl and GetColorKeyForTooth colour the tooth selector from the
 * current set. The single-vertex and area label lists are disjoint and together hold all fifteen
 * entries of ToothModelFeatureLabels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalData;
using DentalBaseDotNet;
using DentalHelperLib;
using System.IO;
using DentalConfig;
using System.Windows.Forms;
using DentalGUIHelper;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticToothModelEditorControl.xaml
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
    {
        /// <summary>
        /// Created empty with the control, so it can be used before any set is loaded.
        /// </summary>
        private List<ProstheticToothSet.Tooth> m_ExcludedTeeth = new List<ProstheticToothSet.Tooth>();

        /// <summary>
        /// Starts at 1, but PrepareControlAction sets it to -1 before the viewer mouse handlers are
        /// attached.
        /// </summary>
        private int m_CurrentlySelectedViewerObjectID = 1;

        /// <summary>
        /// the FeatureLabels which may be edited and are included in Triangulations (referring to ToothParts). For editing this kind of FeatureLabels is not limited to ToothParts but it is currently limited to featuring ToothParts. The same List should be used also in all Processors which use Triangulations with configurable FeatureLabels.
        /// </summary>
        public List<FeatureLabel> ToothModelFeatureLabels = new List<FeatureLabel>
                                                                {
                                                                    FeatureLabel.FissureSurface,
                                                                    FeatureLabel.CuspSurface,
                                                                    FeatureLabel.CervicalBorderLine,
                                                                    FeatureLabel.BiggestCircumference,
                                                                    FeatureLabel.DistalContactSurface,
                                                                    FeatureLabel.Distal,
                                                                    FeatureLabel.Cervical,
                                                                    FeatureLabel.Occlusal,
                                                                    FeatureLabel.Buccal,
                                                                    FeatureLabel.Lingual,
                                                                    FeatureLabel.Labial,
                                                                    FeatureLabel.Mesial,
                                                                    FeatureLabel.MillingSurface,
                                                                    FeatureLabel.ChewingSurface,
                                                                    FeatureLabel.InsertionAxisSupportSurface
                                                                };

        /// <summary>
        /// A selection of FeatureLabels from ToothModelFeatureLabels which are FeatureLabels of a single Vertex. Used to determin which FeatureLabels can be edited with the Vertex selection tool.
        /// </summary>
        public List<FeatureLabel> SingleVertexFeatureLabels = new List<FeatureLabel>
                                                                {
                                                                    FeatureLabel.Mesial,
                                                                    FeatureLabel.Lingual,
                                                                    FeatureLabel.Buccal,
                                                                    FeatureLabel.Occlusal,
                                                                    FeatureLabel.Labial,
                                                                    FeatureLabel.Distal
                                                                };

        /// <summary>
        /// A selection of FeatureLabels from ToothModelFeatureLabels which are FeatureLabels of an area of Vertices. Used to determin which FeatureLabels can be edited with the Vertices and Area selection tool.
        /// </summary>
        public List<FeatureLabel> AreaFeatureLabels = new List<FeatureLabel>
                                                        {
                                                            FeatureLabel.Cervical,
                                                            FeatureLabel.FissureSurface,
                                                            FeatureLabel.CuspSurface,
                                                            FeatureLabel.CervicalBorderLine,
                                                            FeatureLabel.BiggestCircumference,
                                                            FeatureLabel.DistalContactSurface,
                                                            FeatureLabel.MillingSurface,
                                                            FeatureLabel.ChewingSurface,
                                                            FeatureLabel.InsertionAxisSupportSurface
                                                        };

        /// <summary>
        /// An ObservableCollection, so bound WPF controls are notified when entries are added or
        /// removed. It starts empty.
        /// </summary>
        private ObservableCollection<TranslatableFeatureLabel> _AvailableFeatureLabels = new ObservableCollection<TranslatableFeatureLabel>();

        private bool _nextShowHidePlanesCallShouldReallyMakePlanesVisible = true;

        /// <summary>
        /// Three-state flag that starts as null. Dispose tests it with == true, so both null and
        /// false skip the nesting cleanup unless UseNestingIntegration is set.
        /// </summary>
        private bool? _InitNestingMaterialBlockLibraryDone = null;

        private string _labelErrorMarkerName = "LabelErrorDebugMarkers";

        /// <summary>
        /// Sets up the static parts of the UI. Jaw-dependent state, viewer events and processor
        /// data are set up later in PrepareControlAction.
        /// </summary>
        public ProstheticToothModelEditorControl()
        {
            // Must run first: it creates the named XAML elements that every following line uses.
            this.InitializeComponent();

            // Starts with no set and no teeth, so the UpdateViewFromSet call below shows the empty
            // state.
            m_CurrentSet = null;
            m_Teeth = null;

            // Each item is the translated name of one type in ProstheticToothSet.Types, in that
            // collection's order. GetProstheticToothSetTypeByName turns such a display name back
            // into its Type.
            comboBoxType.Items.Clear();
            foreach (Type myToothSetType in ProstheticToothSet.Types)
            {
                comboBoxType.Items.Add(ConfigBase.Translation["ProstheticToothModelEditor." + myToothSetType.Name]);
            }

            UpdateViewFromSet(m_CurrentSet);
            // These three legend labels are the same translated strings that GetColorKeyForTooth
            // returns, so each tooth's ColorKey points at one of these legend entries.
            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.IncludedInSet"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.Included"));
            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.MissingMesh"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.MissingMesh"));
            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.NotIncludedInSet"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.NotIncluded"));
            toothSelectionControl.DentalNotation = Config.ApplicationSettings.DentalNotation;

            // Pointing DataContext at this control makes the bindings on these elements use this
            // control's properties, including the IDataErrorInfo validation it implements.
            buttonOptimizeTriangulationDropDownArrow.DataContext = this;
            comboBoxSelectedFeatureLabel.DataContext = this;
            textBoxMinInitialScaleFactor.DataContext = this;
            textBoxMaxInitialScaleFactor.DataContext = this;
            minMaxScalingFactorRow.DataContext = this;
            textBoxToothPocketOffsetMinimum.DataContext = this;

            // The checkbox is made visible only when the viewer's CustomerID is 0. In every other
            // case it keeps the visibility set in XAML.
            if (Viewer.CustomerID == 0)
            {
                checkBoxIncludeNonToothRelatedLabels.Visibility = Visibility.Visible;
            }

            valueSliderBrushSize.DoMouseWheelUseLargeChange = true;

            // In XAML the column headers hold translation keys; each key is replaced by its
            // translated text.
            foreach (var column in (listView.View as GridView).Columns)
            {
                column.Header = ConfigBase.Translation[(column.Header as string)];
            }
        }

        /// <summary>
        /// updates the displayed legend depending on the m_CurrentSet
        /// </summary>
        private void UpdateToothSelectionControl()
        {
            // With no current set the method returns early, and the selector keeps whatever
            // display mode, colours and legend it had before.
            if (m_CurrentSet == null)
                return;

            // Legend updates are paused while every tooth's ColorKey changes below, then turned
            // back on and the legend is rebuilt once at the end.
            toothSelectionControl.UpdateLegendOnColorChange = false;

            // A set that is neither lower nor upper leaves DisplayMode unchanged.
            if (m_CurrentSet.IsLower && m_CurrentSet.IsUpper)
                toothSelectionControl.DisplayMode = WPFToothSelectionControlv2.JawDisplayMode.Both;
            else if (m_CurrentSet.IsLower)
                toothSelectionControl.DisplayMode = WPFToothSelectionControlv2.JawDisplayMode.Lower;
            else if (m_CurrentSet.IsUpper)
                toothSelectionControl.DisplayMode = WPFToothSelectionControlv2.JawDisplayMode.Upper;

            WPFToothSelectionControlv2.ToothControl toothControl;
            // The selector is indexed by the tooth number as a string. Numbers for which it
            // returns null are skipped.
            foreach (int toothNumber in ToothSorter.AllToothNumbers)
            {
                toothControl = toothSelectionControl[toothNumber.ToString()];
                if (toothControl != null)
                {
                    // Tooltips and connector states are cleared for every tooth shown, because
                    // this editor uses only the colour and enabled state.
                    toothControl.TooltipText = "";
                    toothControl.ConnectorEnabled = false;
                    toothControl.ConnectorSelected = false;
                    toothControl.ColorKey = GetColorKeyForTooth(toothNumber);

                    // Teeth outside the set's DefaultToothNumbers are disabled and dimmed to 20%
                    // opacity. GetColorKeyForTooth gives them an empty key, so they match no
                    // legend entry.
                    if (!m_CurrentSet.DefaultToothNumbers.Contains(toothNumber))
                    {
                        toothControl.IsEnabled = false;
                        toothControl.Opacity = 0.2;
                    }
                    else
                    {
                        toothControl.IsEnabled = true;
                        toothControl.Opacity = 1;
                    }
                }
            }

            toothSelectionControl.UpdateLegendOnColorChange = true;
            toothSelectionControl.UpdateLegend();
        }

        /// <summary>
        /// Returns the translated legend label for a tooth, or an empty string if the set, the jaw
        /// or Teeth is null, or if the tooth is not a default tooth. Example: tooth 16 is in Teeth
        /// but the jaw's tooth 16 has no LibraryToothPartType part, so the result is MissingMesh.
        /// If that part exists, the result is IncludedInSet. Any tooth missing from Teeth gets
        /// NotIncludedInSet, whether or not it has a mesh.
        /// </summary>
        private string GetColorKeyForTooth(int toothnumber)
        {
            if (m_CurrentSet == null || GetJaw() == null || Teeth == null)
                return "";
            if (!m_CurrentSet.DefaultToothNumbers.Contains(toothnumber))
                return "";

            // The tooth is checked for null before the part index, so a number with no jaw tooth
            // counts as having no mesh instead of throwing.
            bool hasMesh = GetJaw()[toothnumber] != null && GetJaw()[toothnumber][this.LibraryToothPartType] != null;
            // Membership is tested with a new Tooth built only from the number, so the result
            // depends on how ProstheticToothSet.Tooth defines equality.
            bool isContainedInCurrentSet = Teeth.Contains(new ProstheticToothSet.Tooth(toothnumber));

            if (!hasMesh && isContainedInCurrentSet)
                return ConfigBase.Translation["ProstheticToothModelEditor.MissingMesh"];

            if (!isContainedInCurrentSet)
                return ConfigBase.Translation["ProstheticToothModelEditor.NotIncludedInSet"];

            if (isContainedInCurrentSet)
                return ConfigBase.Translation["ProstheticToothModelEditor.IncludedInSet"];

            return "";
        }

        /// <summary>
        /// Linear search of m_Teeth that returns the first tooth with a matching Number, or null if
        /// none matches.
        /// </summary>
        private ProstheticToothSet.Tooth GetToothByToothNumber(int toothnumber)
        {
            ProstheticToothSet.Tooth foundTooth = null;
            foreach (ProstheticToothSet.Tooth tooth in m_Teeth)
            {
                if (tooth.Number == toothnumber)
                {
                    foundTooth = tooth;
                    break;
                }
            }
            return foundTooth;
        }

        /// <summary>
        /// The viewer object cleanup only runs while a processor is attached. Closing the
        /// registration tool, turning off freeforming and the base Dispose run on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_processor != null)
            {
                // The label error debug markers are removed first, while the processor is still
                // set.
                RemoveLabelErrorDebugMarkers();

                // remove references to all ViewerObjects which are not completely cleaned up by the processor's Unload method
                if (m_OcclusalPlaneObject != null)
                {
                    m_OcclusalPlaneObject.Dispose();
                    m_OcclusalPlaneObject = null;
                }
                if (m_OcclusalPlaneObjectBorder != null)
                {
                    m_OcclusalPlaneObjectBorder.Dispose();
                    m_OcclusalPlaneObjectBorder = null;
                }

                if (m_FinalSetupPlaneLeftObject != null)
                {
                    m_FinalSetupPlaneLeftObject.Dispose();
                    m_FinalSetupPlaneLeftObject = null;
                }

                if (m_FinalSetupPlaneRightObject != null)
                {
                    m_FinalSetupPlaneRightObject.Dispose();
                    m_FinalSetupPlaneRightObject = null;
                }

                if (m_FinalSetupPlaneLeftObjectBorder != null)
                {
                    m_FinalSetupPlaneLeftObjectBorder.Dispose();
                    m_FinalSetupPlaneLeftObjectBorder = null;
                }

                if (m_FinalSetupPlaneRightObjectBorder != null)
                {
                    m_FinalSetupPlaneRightObjectBorder.Dispose();
                    m_FinalSetupPlaneRightObjectBorder = null;
                }

                if (m_FinalSetupPlaneLeftControlPoint1 != null)
                {
                    m_FinalSetupPlaneLeftControlPoint1.Dispose();
                    m_FinalSetupPlaneLeftControlPoint1 = null;
                }

                if (m_FinalSetupPlaneLeftControlPoint2 != null)
                {
                    m_FinalSetupPlaneLeftControlPoint2.Dispose();
                    m_FinalSetupPlaneLeftControlPoint2 = null;
                }

                if (m_FinalSetupPlaneRightControlPoint1 != null)
                {
                    m_FinalSetupPlaneRightControlPoint1.Dispose();
                    m_FinalSetupPlaneRightControlPoint1 = null;
                }

                if (m_FinalSetupPlaneRightControlPoint2 != null)
                {
                    m_FinalSetupPlaneRightControlPoint2.Dispose();
                    m_FinalSetupPlaneRightControlPoint2 = null;
                }

                // RemovePart runs before Dispose, so the blank's part is taken off before the
                // object is disposed.
                if (m_Blank != null)
                {
                    // remove part
                    m_Blank.RemovePart();

                    // Do not remove object, it may still be used in the tooth generator
                    m_Blank.Dispose();
                    m_Blank = null;
                }

                // Backups made for feature label undo/redo are deleted before the object holding
                // them is disposed.
                if (m_FeatureLabelEditorUndoRedoControlInformation != null)
                {
                    m_FeatureLabelEditorUndoRedoControlInformation.RemoveBackupsAfterUndoRedoControlInformationUsage();
                    m_FeatureLabelEditorUndoRedoControlInformation.Dispose();
                }

                if (m_FeatureLabelDrawingSpline != null)
                {
                    m_FeatureLabelDrawingSpline.Dispose();
                    m_FeatureLabelDrawingSpline = null;
                }

                if (m_AxisEditInterface != null)
                {
                    m_AxisEditInterface.Dispose();
                    m_AxisEditInterface = null;
                }

                if (sollaDorLock != null)
                {
                    sollaDorLock.Dispose();
                    sollaDorLock = null;
                }                
                
                if (sollaDorLockMeshes != null)
                {
                    sollaDorLockMeshes.Dispose();
                    sollaDorLockMeshes = null;
                }

                // reset mouse down and move event handlers on viewer
                Viewer viewer = GetScene();
                if (viewer != null)
                {
                    viewer.OnMouseDownObject -= new OnMouseDownObjectEvent(viewer_OnMouseDownObject);
                    viewer.OnMouseMoveOverObject -= new OnMouseMoveOverObjectEvent(viewer_OnMouseMoveOverObject);
                    viewer.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.viewer_MouseMove);
                    viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.viewer_MouseUp);
                    viewer.MouseLeave -= new EventHandler(this.viewer_MouseLeave);
                    viewer.OnViewerKeyDown -= new KeyEventHandler(this.OnViewer_OnViewerKeyDown);
                    viewer.OnViewerKeyUp -= new KeyEventHandler(this.OnViewer_OnViewerKeyUp);

                    // Unlinks the brush size slider from the viewer's mouse wheel, which the
                    // constructor set to use the large change step.
                    GetScene().MouseWheelControlSlider = null;
                }

                // Puts back the transparency, mouse collider and visibility values that
                // PrepareControlAction saved before it hid the tooth parts.
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();

                // The temporary nesting viewers are cleared if nesting integration is on or the
                // library initialization was recorded as done.
                if (UseNestingIntegration || _InitNestingMaterialBlockLibraryDone == true)
                {
                    DentalNesting.MaterialBlockLibraryEntry.clearTempViewersAndTempNestings(false);
                }

                // Clearing the processor makes a second Dispose call skip the whole block above.
                m_processor = null;
            }

            // close Registration Tool if cancel was pressed in parent user control (i.e. this UserControl)
            CloseRegistrationToolWindow();

            // Runs whether or not a processor was attached.
            DisableToothFreeforming();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Accepts either the plain class name or its translated display name and returns the first
        /// matching type, or null. Example: if the key "ProstheticToothModelEditor.X" translates to
        /// "Y", both "X" and "Y" return type X.
        /// </summary>
        private Type GetProstheticToothSetTypeByName(string name)
        {
            foreach (Type myToothSetType in ProstheticToothSet.Types)
            {
                if (myToothSetType.Name == name || ConfigBase.Translation["ProstheticToothModelEditor." + myToothSetType.Name] == name)
                {
                    return myToothSetType;
                }
            }
            return null;
        }

        /// <summary>
        /// Two invalid planes count as equal without being compared. A valid plane and an invalid
        /// one are never equal. IsEqual is only called when both planes are valid.
        /// </summary>
        private bool ArePlanesEqualOrBothInvalid(CPlane plane1, CPlane plane2)
        {
            return (!plane1.IsValid && !plane2.IsValid) || (plane1.IsValid && plane2.IsValid && plane1.IsEqual(plane2));
        }



        /// <summary>
        /// The order matters here: reconstruction types are set first, then teeth are registered
        /// with the processor, then stale meshes are checked, then the processor is prepared, and
        /// only after that are the flags saved and the parts hidden. The jaw and the scene are used
        /// without null checks, so both must exist when this runs.
        /// </summary>
        public override void PrepareControlAction()
        {
            // GetJaw is not checked for null here, so a jaw must be loaded before this action
            // starts.
            Jaw jaw = GetJaw();

            // make sure all teeth have the correct ReconstructionType
            jaw.AllTeethOfType(this.LibraryToothReconstructionType);

            // Create/Change Tooth Bodies which are not available to the correct ReconstructionType
            Tooth tooth;
            // GetOrCreateByNumber creates any missing tooth, so afterwards the jaw holds a tooth
            // for every number, each with the library reconstruction type.
            foreach (int toothNumber in Tooth.AllToothNumbers.ToList())
            {
                tooth = jaw.GetOrCreateByNumber(toothNumber);
                if (tooth.ReconstructionType != this.LibraryToothReconstructionType)
                    tooth.ReconstructionType = this.LibraryToothReconstructionType;
            }


            // This is the processor's list as it stands. Contains below stops a tooth already in
            // it from being added again.
            List<Tooth> processedTeeth = m_processor.ApplicableTeeth;

            // add all teeth from jaw to processor which are included in the set
            foreach (Tooth jawtooth in jaw.Teeth)
            {
                if (jawtooth.ReconstructionType == this.LibraryToothReconstructionType && !processedTeeth.Contains(jawtooth))
                    m_processor.AddPossiblyApplicableTooth(jawtooth);
            }

            // check if old VersionedLib(Tooth)Mesh needs to get removed before partItem was created
            // (because the old mesh file may be created by a different (old) version of the library mesh generation)
            bool doRemoveExistingLibraryMeshes_files = false;
            {
                // search for tooth where library mesh exists
                List<string> usedLibraryMeshFileNames = new List<string>();
                // A library mesh is marked for discarding if its file name is blank or the file is
                // missing. The same happens if its path cannot be mapped into the current
                // installation's library directory, or if the hash taken at load no longer
                // matches. Any CBCT template or template reference point part also forces
                // discarding.
                foreach (Tooth t in m_processor.ApplicableTeeth)
                {
                    ToothPart findTooLongNameFiles = t[this.LibraryToothPartType];
                    if (findTooLongNameFiles != null)
                    {
                        string meshFile = findTooLongNameFiles.FileName;
                        if (String.IsNullOrWhiteSpace(meshFile) || !File.Exists(meshFile))
                        {
                            doRemoveExistingLibraryMeshes_files = true;
                        }
                        else
                        {
                            // The path is passed by ref, so a successful translation rewrites
                            // meshFile to the location in the current installation.
                            if (!Config.ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref meshFile, t.Jaw, true))
                            {
                                doRemoveExistingLibraryMeshes_files = true;
                            }
                            else
                            {
                                if (!findTooLongNameFiles.HashFromFileOnLoad_IsStillEqualForLibraryFileName)
                                {
                                    doRemoveExistingLibraryMeshes_files = true;
                                }
                                else
                                {
                                    usedLibraryMeshFileNames.Add(meshFile);
                                }
                            }
                        }
                    }
                    if (t[ToothPartType.CBCTTemplate] != null
                        || t[ToothPartType.CBCTTemplateReferencePoint] != null)
                    {
                        doRemoveExistingLibraryMeshes_files = true;
                    }


                }

                // check if mesh will get regenerated
                if (doRemoveExistingLibraryMeshes_files)
                {
                    // The user is asked only once, however many teeth triggered the discard.
                    MessageBoxResult result = DentalConfig.SolverenMessageBox.Show(
                        ConfigBase.Translation["ToothLibraryModelEditor.ExistingLibraryModelsWillNeedToBeDiscarded"],
                        Title,
                        MessageBoxButton.OKCancel);
                    // Cancel throws, which leaves the action before any part is removed and before
                    // the processor's PrepareAction runs.
                    if (result == MessageBoxResult.Cancel)
                    {
                        // cancel prepare action because the model does not match the current configuration in the library config file
                        throw new StopProcessorControlWithoutErrorException();
                    }

                    // remove old library mesh
                    foreach (Tooth t in m_processor.ApplicableTeeth)
                    {
                        // Once confirmed, the library, CBCT template and reference point parts are
                        // removed from every applicable tooth, not only from the teeth that failed
                        // the checks.
                        t.RemovePartByType(LibraryToothPartType);
                        t.RemovePartByType(ToothPartType.CBCTTemplate);
                        t.RemovePartByType(ToothPartType.CBCTTemplateReferencePoint);
                    }
                }
            }

            // call processor base PrepareAction
            m_processor.PrepareAction();

            // Saving happens after the processor is prepared and before the parts are hidden
            // below. Dispose therefore restores the state from before this editor hid anything.
            SaveTransparencyAndMouseColliderFlag();

            SaveVisibilityFlags();

            // Every part of every applicable tooth is hidden.
            foreach (Tooth tooth2 in m_processor.ApplicableTeeth)
            {
                foreach (ToothPart toothPart in tooth2.Parts)
                {
                    toothPart.Visible = false;
                }
            }

            // Clears any mouse drag or selection state left from an earlier run, since -1 marks no
            // selected viewer object.
            m_IsMouseDownOn = false;
            m_CurrentlySelectedViewerObjectID = -1;

            // Load Config Params
            this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ColorBrushSize, MillingDiameterSlider, false);
            this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ProstheticToothMinThickness, ProstheticToothMinThicknessSlider, false);
            this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockDepth, RotationLockDepthSlider, false);
            this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockWidth, RotationLockWidthSlider, false);
            this.ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockRatio, RotationLockRatioSlider, false);

            // Load Config Triangulation Parameters
            if (Config.ApplicationSettings.TotalProsthesisToothModelEditorEnableTriangulationTab)
            {
                this.expanderMeshes.IsEnabled = true;
                this.expanderMeshes.Visibility = Visibility.Visible;
            }

            maxEdgeCollapseLengthIgnoringQualityLoss.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthIgnoringQualityLoss;
            highQualityAroundFissureUpToThisDistance.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorHighQualityAroundFissureUpToThisDistance;

            acceptableQualityLossForFissure.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForFissure;
            maxEdgeCollapseLengthForFissure.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForFissure;

            acceptableQualityLossForChewingSurface.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForChewingSurface;
            maxEdgeCollapseLengthForChewingSurface.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForChewingSurface;

            acceptableQualityLossAboveCervicalBorder.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossAboveCervicalBorder;
            maxEdgeCollapseLengthAboveCervicalBorder.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthAboveCervicalBorder;

            acceptableQualityLossForAllOtherParts.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForAllOtherParts;
            maxEdgeCollapseLengthForAllOtherParts.Value = Config.ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForAllOtherParts;

            // A default GridLength has unit type Auto, so the row sizes to its content. A height
            // of 0 hides the freeform or scaling row.
            freeformModeRow.Height = Config.ApplicationSettings.TotalProsthesisToothModelEditorShowFreeformMode ? new GridLength() : new GridLength(0);
            scalingModeRow.Height = Config.ApplicationSettings.TotalProsthesisToothModelEditorShowScalingMode ? new GridLength() : new GridLength(0);

            // Each handler is removed before it is added, so running this action again does not
            // subscribe it twice. Dispose removes the same set of handlers.
            Viewer viewer = GetScene();
            viewer.OnMouseDownObject -= new OnMouseDownObjectEvent(viewer_OnMouseDownObject);
            viewer.OnMouseDownObject += new OnMouseDownObjectEvent(viewer_OnMouseDownObject);
            viewer.OnMouseMoveOverObject -= new OnMouseMoveOverObjectEvent(viewer_OnMouseMoveOverObject);
            viewer.OnMouseMoveOverObject += new OnMouseMoveOverObjectEvent(viewer_OnMouseMoveOverObject);
            viewer.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.viewer_MouseMove);
            viewer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.viewer_MouseMove);
            viewer.MouseUp -= new System.Windows.Forms.MouseEventHandler(this.viewer_MouseUp);
            viewer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.viewer_MouseUp);
            viewer.MouseLeave -= new EventHandler(this.viewer_MouseLeave);
            viewer.MouseLeave += new EventHandler(this.viewer_MouseLeave);
            viewer.OnViewerKeyDown -= new KeyEventHandler(this.OnViewer_OnViewerKeyDown);
            viewer.OnViewerKeyDown += new KeyEventHandler(this.OnViewer_OnViewerKeyDown);
            viewer.OnViewerKeyUp -= new KeyEventHandler(this.OnViewer_OnViewerKeyUp);
            viewer.OnViewerKeyUp += new KeyEventHandler(this.OnViewer_OnViewerKeyUp);

            // Each enum member becomes an item tagged with its integer value. Its text and tooltip
            // are translated from "EnumName.Member" and "EnumName.Member.ToolTip"; for a member
            // Foo that is "ProstheticToothFreeformMode.Foo" and
            // "ProstheticToothFreeformMode.Foo.ToolTip".
            foreach (object myComboboxItem in System.Enum.GetValues(typeof(ProstheticToothFreeformMode)))
            {
                string myambiguousValue = "ProstheticToothFreeformMode" + "." + System.Enum.GetName(typeof(ProstheticToothFreeformMode), myComboboxItem);
                int mytag = (int)myComboboxItem;
                comboBoxFreeformMode.Items.Add(new ComboBoxItem { Tag = mytag, Content = ConfigBase.Translation[myambiguousValue], ToolTip = ConfigBase.Translation[myambiguousValue + ".ToolTip"] });
            }

            // The single-arch combo box gets the same freeform modes with the same tags and
            // translations.
            foreach (object myComboboxItem in System.Enum.GetValues(typeof(ProstheticToothFreeformMode)))
            {
                string myambiguousValue = "ProstheticToothFreeformMode" + "." + System.Enum.GetName(typeof(ProstheticToothFreeformMode), myComboboxItem);
                int mytag = (int)myComboboxItem;
                comboBoxFreeformModeSingleArch.Items.Add(new ComboBoxItem { Tag = mytag, Content = ConfigBase.Translation[myambiguousValue], ToolTip = ConfigBase.Translation[myambiguousValue + ".ToolTip"] });
            }

            foreach (object myComboboxItem in System.Enum.GetValues(typeof(ProstheticToothScalingMode)))
            {
                string myambiguousValue = "ProstheticToothScalingMode" + "." + System.Enum.GetName(typeof(ProstheticToothScalingMode), myComboboxItem);
                int mytag = (int)myComboboxItem;
                comboBoxScalingMode.Items.Add(new ComboBoxItem { Tag = mytag, Content = ConfigBase.Translation[myambiguousValue], ToolTip = ConfigBase.Translation[myambiguousValue + ".ToolTip"] });
            }

            // add availability restriction types to UI
            foreach (object myComboboxItem in System.Enum.GetValues(typeof(ProstheticToothSet.AvailabilityRestrictionType)))
            {
                string myambiguousValue = "AvailabilityRestrictionType" + "." + System.Enum.GetName(typeof(ProstheticToothSet.AvailabilityRestrictionType), myComboboxItem);
                int mytag = (int)myComboboxItem;
                comboBoxAvailabilityRestriction.Items.Add(new ComboBoxItem { Tag = mytag, Content = ConfigBase.Translation[myambiguousValue], ToolTip = ConfigBase.Translation[myambiguousValue + ".ToolTip"] });
            }

            // The library cache is refreshed before the duplicate check, so the check sees the
            // current files.
            ProstheticToothSet.UpdateLibraryCache(ProstheticToothSet.LibraryFullDirectoryName, true);
            List<ProstheticToothSet> duplicates = ProstheticToothSet.GetDuplicateToothSets(ProstheticToothSet.LibraryFullDirectoryName);
            // Duplicates only raise a warning that lists each repeated identifier once because of
            // Distinct; setup continues afterwards.
            if (duplicates.Count > 0)
            {
                List<string> repeatedIdentifiers = duplicates.Select(o => o.UniqueIdentifier).Distinct().ToList();
                DentalConfig.SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothSet.WarningIdentifierAlreadyInUse"], string.Join(", ", repeatedIdentifiers.ToArray())), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The helper is built on this control's Dispatcher and initialized before its list of
            // controls to disable is assigned.
            AsyncAwaitHelper = new AsyncAwaitHelper(this.Dispatcher);
            InitializeAsyncHelper();

            // set control which are getting disabled while processing
            AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>()
            {
                tabItemToothModel,
                tabItemNesting,
                tabItemToothBow,
                expanderEditFeatures,
                expanderAxes,
                expanderZeroCenter,
                expanderPlacement,
                expanderScaling,
                expanederExcludeTeeth,
                comboBoxSelectToothToEdit,
                buttonOptimizeTriangulation,
                buttonTriangulationUndo,
                buttonVisualizeProblems,
                buttonVisualizeSelfIntersections,
                buttonRepairTriangulation,
                chkHideNonSelectedTeeth2,
                buttonNewSet,
                buttonSaveSet,
                buttonLoadSet,
                groupBoxType,
                groupBoxCompatibleWith,
                groupBoxDistances,
                groupBoxFinalSetupPlanes,
                groupBoxInfo,
                groupBoxInfoNonProsthetic,
                groupBoxOcclusalPlane,
                groupBoxType,
                groupBoxHeadShape,
                groupBoxSelectToothToEdit,
                buttonOptimizeTriangulationDropDownArrow
            };

            UpdateTransparencyAndVisibilityFlag();

            // hide residual tooth pocket
            if (IsNonProstheticLibraryToothEditorMode)
            {
                expanederExcludeTeeth.Visibility = Visibility.Collapsed;
            }

            // Set before LoadSet runs, so the load below already sees preparation as finished.
            m_PrepareActionFinalized = true;

            // Load set from xml file
            string potentialPojectFile = GetJaw().ProjectFile;
            if (!String.IsNullOrWhiteSpace(potentialPojectFile)
                && File.Exists(potentialPojectFile)
                && Config.ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref potentialPojectFile, GetJaw(), true))
            {
                string loadFilename = Path.ChangeExtension(potentialPojectFile, ".xml");
                if (File.Exists(loadFilename))
                    LoadSet(loadFilename);
            }

            // adapt the view ..
            GetScene().ZoomToFullScene();
        }
    }
}
