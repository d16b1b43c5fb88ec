/*
 * Holds part of the prosthetic tooth model editor control: colouring the tooth selection widget
 * from the current set, preparing the editor when its action starts, tearing it down on dispose,
 * and the save, accept and reject paths. PrepareControlAction sets every tooth of the jaw to the
 * library reconstruction type and discards library models it cannot use, once the user confirms.
 * It then saves transparency and visibility flags, hides the applicable parts, fills sliders and
 * combo boxes and hooks scene events. Dispose disposes the viewer objects, unhooks the same
 * handlers and restores the saved flags. AcceptAsync and Reject both save pending set changes
 * through HandlebuttonSaveSet_Click.
 */
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using WPFToothSelectionControlv2;
using Microsoft.Win32;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ProstheticToothModelEditorControl.xaml
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
    {
        /// <summary>
        /// Sets each tooth widget from m_CurrentSet: the jaw display mode from IsLower and IsUpper,
        /// a cleared tooltip and connector, a colour key from GetColorKeyForTooth, and enabled
        /// state by membership in DefaultToothNumbers. Does nothing when no set is loaded.
        /// </summary>
        private void UpdateToothSelectionControl()
        {
            if (m_CurrentSet == null) return;
            // Legend updates are suspended while every tooth's ColorKey changes, then switched
            // back on and run once at the end, so the legend is not rebuilt for each tooth.
            toothSelectionControl.UpdateLegendOnColorChange = false;
            // If the set is neither lower nor upper, DisplayMode keeps its previous value.
            if (m_CurrentSet.IsLower && m_CurrentSet.IsUpper)
            {
                toothSelectionControl.DisplayMode = JawDisplayMode.Both;
            }
            else if (m_CurrentSet.IsLower)
            {
                toothSelectionControl.DisplayMode = JawDisplayMode.Lower;
            }
            else if (m_CurrentSet.IsUpper)
            {
                toothSelectionControl.DisplayMode = JawDisplayMode.Upper;
            }
            foreach (int number in ToothSorter.AllToothNumbers)
            {
                // The widget is indexed by the tooth number as a string; numbers it has no entry
                // for give null and are skipped.
                var toothControl = toothSelectionControl[number.ToString()];
                if (toothControl != null)
                {
                    toothControl.TooltipText = "";
                    toothControl.ConnectorEnabled = false;
                    toothControl.ConnectorSelected = false;
                    toothControl.ColorKey = GetColorKeyForTooth(number);
                    // Teeth outside the set's default numbers are disabled and drawn at 20%
                    // opacity; the others are enabled at full opacity.
                    if (!m_CurrentSet.DefaultToothNumbers.Contains(number))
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
        /// Maps a tooth number to a translated legend text. The result is empty when no set, jaw or
        /// Teeth list exists, or when the number is not a default number of the set. Example for
        /// tooth 14: listed in Teeth but with no jaw part of LibraryToothPartType gives
        /// MissingMesh; not listed in Teeth gives NotIncludedInSet, whether or not a mesh exists;
        /// listed and with a mesh gives IncludedInSet.
        /// </summary>
        private string GetColorKeyForTooth(int toothnumber)
        {
            if (m_CurrentSet == null || GetJaw() == null || Teeth == null) return "";
            if (!m_CurrentSet.DefaultToothNumbers.Contains(toothnumber)) return "";
            // The null-conditional makes a tooth missing from the jaw count as having no model.
            var toothModelPresent = GetJaw()[toothnumber]?[LibraryToothPartType] != null;
            // Membership is tested with a new Tooth built from the number, so whether it matches
            // depends on how ProstheticToothSet.Tooth defines equality.
            var toothincluded = Teeth.Contains(new ProstheticToothSet.Tooth(toothnumber));
            if (!toothModelPresent && toothincluded)
            {
                return ConfigBase.Translation["ProstheticToothModelEditor.MissingMesh"];
            }
            else if (!toothincluded)
            {
                return ConfigBase.Translation["ProstheticToothModelEditor.NotIncludedInSet"];
            }
            else if (toothincluded)
            {
                return ConfigBase.Translation["ProstheticToothModelEditor.IncludedInSet"];
            }
            return "";
        }
        /// <summary>
        /// Linear search of m_Teeth that returns the first tooth with the given number, or null if
        /// none matches.
        /// </summary>
        private ProstheticToothSet.Tooth GetToothByToothNumber(int toothnumber)
        {
            ProstheticToothSet.Tooth tooth = null;
            foreach (var t in m_Teeth)
            {
                if (t.Number == toothnumber)
                {
                    tooth = t;
                    break;
                }
            }
            return tooth;
        }
        /// <summary>
        /// Disposes the viewer objects the editor created, unhooks the scene handlers attached in
        /// PrepareControlAction and restores the flags saved there. When m_processor is already
        /// null the try body returns at once, but the finally block still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (m_processor == null) return;
                RemoveLabelErrorDebugMarkers();
                // remove all remaining viewer objects
                if (m_OcclusalPlaneObject != null)
                {
                    m_OcclusalPlaneObject.Dispose();
                    m_OcclusalPlaneObject = null;
                }
                if (m_OcclusalPlaneObjectBorder != null) {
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
                if (m_Blank != null)
                {
                    m_Blank.RemovePart();
                    m_Blank.Dispose();
                    m_Blank = null;
                }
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
                if (sollaDorLock!=null)
                {
                    sollaDorLock.Dispose();
                    sollaDorLock = null;
                }
                if (sollaDorLockMeshes != null)
                {
                    sollaDorLockMeshes.Dispose();
                    sollaDorLockMeshes = null;
                }
                // Removes the same handlers PrepareControlAction attached, so the disposed control
                // gets no more viewer events; the slider driven by the mouse wheel is detached as
                // well.
                var scene = GetScene();
                if (scene != null)
                {
                    scene.OnMouseDownObject -= viewer_OnMouseDownObject;
                    scene.OnMouseMoveOverObject -= viewer_OnMouseMoveOverObject;
                    scene.MouseMove -= viewer_MouseMove;
                    scene.MouseUp -= viewer_MouseUp;
                    scene.MouseLeave -= viewer_MouseLeave;
                    scene.OnViewerKeyDown -= OnViewer_OnViewerKeyDown;
                    scene.OnViewerKeyUp -= OnViewer_OnViewerKeyUp;
                    scene.MouseDoubleClick -= viewer_MouseDoubleClick;
                    GetScene().MouseWheelControlSlider = null;
                }
                // These undo SaveTransparencyAndMouseColliderFlag and SaveVisibilityFlags, which
                // PrepareControlAction called before it hid the tooth parts.
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();
                // Temporary nesting viewers are cleared when nesting integration is on or the
                // material block library was initialized.
                if (UseNestingIntegration || _InitNestingMaterialBlockLibraryDone == true)
                {
                    MaterialBlockLibraryEntry.clearTempViewersAndTempNestings();
                }
            }
            finally
            {
                // The finally block runs after an exception or an early return alike. A failure in
                // DisableToothFreeforming is swallowed, so the tool window still closes, the base
                // class is disposed and m_processor is set to null.
                try { DisableToothFreeforming(); } catch (Exception) { }
                CloseRegistrationToolWindow();
                base.Dispose(disposing);
                m_processor = null;
            }
        }

        /// <summary>
        /// Resolves a set type from either its type Name or the translated text under
        /// "ProstheticToothModelEditor." plus that name, so a displayed label resolves as well;
        /// returns the first match, or null.
        /// </summary>
        private Type GetProstheticToothSetTypeByName(string name)
        {
            foreach (var left_type in ProstheticToothSet.Types)
            {
                if (left_type.Name == name || ConfigBase.Translation["ProstheticToothModelEditor."+left_type.Name] == name)
                {
                    return left_type;
                }
            }
            return null;
        }

        /// <summary>
        /// Two planes count as equal when both are invalid, or when both are valid and IsEqual
        /// holds; a valid plane never equals an invalid one.
        /// </summary>
        private bool ArePlanesEqualOrBothInvalid(CPlane plane1, CPlane plane2)
        {
            return ((!plane1.IsValid && !plane2.IsValid) || (plane1.IsValid && plane2.IsValid && plane1.IsEqual(plane2)));
        }

        /// <summary>
        /// Prepares the editor when the action starts. Teeth get the library type and are offered
        /// to the processor before their library models are checked. Unusable models are discarded
        /// before the processor's PrepareAction runs. Flags are saved before parts are hidden, so
        /// Dispose can restore them. Throws StopProcessorControlWithoutErrorException when the user
        /// cancels the discard prompt.
        /// </summary>
        public override void PrepareControlAction()
        {
            Jaw jaw = GetJaw();

            // Cleanup job: set the reconstruction type of all teeth to the library tooth reconstruction type
            jaw.AllTeethOfType(LibraryToothReconstructionType);
            // Every tooth number gets a tooth in the jaw through GetOrCreateByNumber and is set to
            // the library reconstruction type, so the loop below sees all of them.
            foreach (var toothNumber in Tooth.AllToothNumbers.ToList())
            {
                var tooth = jaw.GetOrCreateByNumber(toothNumber);
                if (tooth.ReconstructionType != LibraryToothReconstructionType)
                {
                    tooth.ReconstructionType = LibraryToothReconstructionType;
                }
            }

            // Add teeth with the library reconstruction type that are not applicable yet as possibly applicable teeth
            var applicableTeeth = ((IProcessor)m_processor).ApplicableTeeth;

            // Library-type teeth the processor does not yet list as applicable are passed to
            // AddPossiblyApplicableTooth.
            foreach (var tooth in jaw.Teeth)
            {
                if (tooth.ReconstructionType == LibraryToothReconstructionType)
                {
                    if (!applicableTeeth.Contains(tooth))
                    {
                        ((IProcessor)m_processor).AddPossiblyApplicableTooth(tooth);
                    }
                }
            }

            {
                // Detect if this scene is using tooth library mesh models that won't work correctly for this processor
                var neededToothPartsNotPresent = false;
                List<string> dontDeleteMeshFilesInTheseLibraryDirectoryNames = new List<string>();
                foreach (var tooth in ((IProcessor)m_processor).ApplicableTeeth)
                {
                    var toothModelPart = tooth[LibraryToothPartType];
                    if (toothModelPart!=null)
                    {
                        var shouldbelibdir = toothModelPart.FileName;
                        // A model is unusable when its file name is blank, the file is missing, or
                        // the path cannot be translated into the current installation's library
                        // directory. The checks short-circuit, so translation is only tried on an
                        // existing file and rewrites shouldbelibdir through ref.
                        if (string.IsNullOrWhiteSpace(shouldbelibdir) || !File.Exists(shouldbelibdir) || !ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref shouldbelibdir, tooth.Jaw, true))
                        {
                            neededToothPartsNotPresent = true;
                        }
                        else if (!toothModelPart.HashFromFileOnLoad_IsStillEqualForLibraryFileName)
                        {
                            // A file whose hash no longer matches the one taken at load is
                            // unusable as well.
                            neededToothPartsNotPresent = true;
                        }
                        else
                        {
                            // The translated path of a valid library model is kept in this list.
                            dontDeleteMeshFilesInTheseLibraryDirectoryNames.Add(shouldbelibdir);
                        }
                    }
                    // Connector parts to a neighbouring tooth on either side also force the
                    // discard, even when the library model itself is usable.
                    if (tooth[ToothPartType.ProstheticToothConnectedToothFromLeft] != null || tooth[ToothPartType.ProstheticToothConnectedToothFromRight] != null)
                    {
                        neededToothPartsNotPresent = true;
                    }
                }
                if (neededToothPartsNotPresent)
                {
                    // Cancel stops the whole control without an error. OK removes the library
                    // model and both connector parts from every applicable tooth, not only from
                    // the teeth that failed a check.
                    if (SolverenMessageBox.Show(ConfigBase.Translation["ToothLibraryModelEditor.ExistingLibraryModelsWillNeedToBeDiscarded"], Title, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }
                    foreach (var tooth in ((IProcessor)m_processor).ApplicableTeeth)
                    {
                        tooth.RemovePartByType(LibraryToothPartType);
                        tooth.RemovePartByType(ToothPartType.ProstheticToothConnectedToothFromLeft);
                        tooth.RemovePartByType(ToothPartType.ProstheticToothConnectedToothFromRight);
                    }
                }
            }
            ((IProcessor)m_processor).PrepareAction();
            // The flags are saved here, before the loop below hides every part of the applicable
            // teeth, so Dispose can bring back the state from before the editor ran.
            SaveTransparencyAndMouseColliderFlag();
            SaveVisibilityFlags();

            foreach (var tooth in ((IProcessor)m_processor).ApplicableTeeth)
            {
                foreach (var toothPart in tooth.Parts)
                {
                    toothPart.Visible = false;
                }
            }

            // Resets the mouse interaction state; -1 serves as the no-selection value for the
            // viewer object id.
            m_IsMouseDownOn = false;
            m_CurrentlySelectedViewerObjectID = -1;

            // Each slider is set up from its construction parameter across all applicable teeth.
            ConfigureValueSliderFromParam(((IProcessor)m_processor).ApplicableTeeth, ConstructionParam.ProstheticToothMillingMargin, MillingDiameterSlider);
            ConfigureValueSliderFromParam(((IProcessor)m_processor).ApplicableTeeth, ConstructionParam.ProstheticToothMinimumThickness, ProstheticToothMinThicknessSlider);
            ConfigureValueSliderFromParam(((IProcessor)m_processor).ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockDepth, RotationLockDepthSlider);
            ConfigureValueSliderFromParam(((IProcessor)m_processor).ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockWidth, RotationLockWidthSlider);
            ConfigureValueSliderFromParam(((IProcessor)m_processor).ApplicableTeeth, ConstructionParam.ProstheticToothRotationLockRatio, RotationLockRatioSlider);

            // The triangulation expander is only shown when this setting is on; otherwise it keeps
            // its existing state.
            if (ApplicationSettings.TotalProsthesisToothModelEditorEnableTriangulationTab)
            {
                expanderMeshes.IsEnabled = true;
                expanderMeshes.Visibility = Visibility.Visible;
            }
            // The triangulation options are reloaded from ApplicationSettings each time the
            // control is prepared.
            maxEdgeCollapseLengthIgnoringQualityLoss.Value = ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthIgnoringQualityLoss;
            highQualityAroundFissureUpToThisDistance.Value = ApplicationSettings.TotalProsthesisToothModelEditorHighQualityAroundFissureUpToThisDistance;
            acceptableQualityLossForFissure.Value = ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForFissure;
            maxEdgeCollapseLengthForFissure.Value =ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForFissure;
            acceptableQualityLossForChewingSurface.Value = ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForChewingSurface;
            maxEdgeCollapseLengthForChewingSurface.Value = ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForChewingSurface;
            acceptableQualityLossAboveCervicalBorder.Value = ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossAboveCervicalBorder;
            maxEdgeCollapseLengthAboveCervicalBorder.Value = ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthAboveCervicalBorder;
            acceptableQualityLossForAllOtherParts.Value = ApplicationSettings.TotalProsthesisToothModelEditorAcceptableQualityLossForAllOtherParts;
            maxEdgeCollapseLengthForAllOtherParts.Value = ApplicationSettings.TotalProsthesisToothModelEditorMaxEdgeCollapseLengthForAllOtherParts;

            // setup freeform mode drop down, show or hide freeform mode row
            freeformModeRow.Height = (ApplicationSettings.TotalProsthesisToothModelEditorShowFreeformMode ? new GridLength() : new GridLength(0));
            // A parameterless GridLength is Auto, which shows the row, while a length of 0
            // collapses it; the freeform mode row above works the same way.
            scalingModeRow.Height = (ApplicationSettings.TotalProsthesisToothModelEditorShowScalingMode ? new GridLength() : new GridLength(0));

            var scene = GetScene();
            // Each handler is removed before it is added, so preparing again never subscribes it
            // twice; Dispose removes the same set.
            scene.OnMouseDownObject -= viewer_OnMouseDownObject;
            scene.OnMouseDownObject += viewer_OnMouseDownObject;
            scene.OnMouseMoveOverObject -= viewer_OnMouseMoveOverObject;
            scene.OnMouseMoveOverObject += viewer_OnMouseMoveOverObject;
            scene.MouseMove -= viewer_MouseMove;
            scene.MouseMove += viewer_MouseMove;
            scene.MouseUp -= viewer_MouseUp;
            scene.MouseUp += viewer_MouseUp;
            scene.MouseLeave -= viewer_MouseLeave;
            scene.MouseLeave += viewer_MouseLeave;
            scene.MouseDoubleClick -= viewer_MouseDoubleClick;
            scene.MouseDoubleClick += viewer_MouseDoubleClick;
            scene.OnViewerKeyDown -= OnViewer_OnViewerKeyDown;
            scene.OnViewerKeyDown += OnViewer_OnViewerKeyDown;
            scene.OnViewerKeyUp -= OnViewer_OnViewerKeyUp;
            scene.OnViewerKeyUp += OnViewer_OnViewerKeyUp;
            // Each combo item stores the enum's integer value in Tag, with Content and ToolTip
            // translated under "ProstheticToothFreeformMode.<name>" and the same key plus
            // ".ToolTip". Both freeform combos are filled the same way.
            foreach (var mode in Enum.GetValues(typeof(ProstheticToothFreeformMode)))
            {
                var language_key = "ProstheticToothFreeformMode." + Enum.GetName(typeof(ProstheticToothFreeformMode), mode);
                int i = (int)mode;
                comboBoxFreeformMode.Items.Add(
                    new ComboBoxItem()
                    {
                        Tag = i,
                        Content = ConfigBase.Translation[language_key],
                        ToolTip = ConfigBase.Translation[language_key + ".ToolTip"],
                    });
            }
            foreach (var mode in Enum.GetValues(typeof(ProstheticToothFreeformMode)))
            {
                var language_key = "ProstheticToothFreeformMode." + Enum.GetName(typeof(ProstheticToothFreeformMode), mode);
                int i = (int)mode;
                comboBoxFreeformModeSingleArch.Items.Add(
                    new ComboBoxItem()
                    {
                        Tag = i,
                        Content = ConfigBase.Translation[language_key],
                        ToolTip = ConfigBase.Translation[language_key + ".ToolTip"],
                    });
            }
            // The scaling mode and availability restriction combos follow the same Tag and
            // translation-key pattern, each with its own enum prefix.
            foreach (var mode in Enum.GetValues(typeof(ProstheticToothScalingMode)))
            {
                var language_key = "ProstheticToothScalingMode." + Enum.GetName(typeof(ProstheticToothScalingMode), mode);
                int i = (int)mode;
                comboBoxScalingMode.Items.Add(
                    new ComboBoxItem()
                    {
                        Tag = i,
                        Content = ConfigBase.Translation[language_key],
                        ToolTip = ConfigBase.Translation[language_key + ".ToolTip"]
                    });
            }
            foreach (var value in Enum.GetValues(typeof(ProstheticToothSet.AvailabilityRestrictionType)))
            {
                var language_key = "AvailabilityRestrictionType." + Enum.GetName(typeof(ProstheticToothSet.AvailabilityRestrictionType), value);
                int i = (int)value;
                comboBoxAvailabilityRestriction.Items.Add(
                    new ComboBoxItem()
                    {
                        Tag = i,
                        Content = ConfigBase.Translation[language_key],
                        ToolTip = ConfigBase.Translation[language_key + ".ToolTip"]
                    });
            }

            // The library cache is refreshed before duplicates are checked. Duplicates only raise
            // a warning that lists each distinct UniqueIdentifier once, and preparation continues.
            ProstheticToothSet.UpdateLibraryCache(ProstheticToothSet.LibraryFullDirectoryName, true);
            var duplicatesProstheticToothSet = ProstheticToothSet.GetDuplicateToothSets(ProstheticToothSet.LibraryFullDirectoryName);
            if (duplicatesProstheticToothSet.Count > 0)
            {
                var uniqueIdentifiers = duplicatesProstheticToothSet.Select(o => o.UniqueIdentifier).Distinct().ToList();
                SolverenMessageBox.Show(string.Format(ConfigBase.Translation["ProstheticToothSet.WarningIdentifierAlreadyInUse"], string.Join(", ", uniqueIdentifiers.ToArray())), ConfigBase.Translation["Warning"], MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The helper is bound to this control's Dispatcher; the controls listed below are
            // disabled while it runs an operation.
            AsyncAwaitHelper = new AsyncAwaitHelper(Dispatcher);
            InitializeAsyncHelper();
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

            // In non-prosthetic mode the exclude-teeth expander is hidden. The project path is
            // translated into the current library directory, and a set XML with the same name and
            // an .xml extension is loaded when it exists.
            if (IsNonProstheticLibraryToothEditorMode)
            {
                expanederExcludeTeeth.Visibility = Visibility.Collapsed;
                var filename = GetJaw().ProjectFile;
                if (!string.IsNullOrWhiteSpace(filename) && File.Exists(filename) && ApplicationSettings.LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref filename, GetJaw(), true))
                {
                    var xmlfilename = Path.ChangeExtension(filename, ".xml");
                    if (File.Exists(xmlfilename))
                    {
                        LoadSet(xmlfilename);
                    }
                }
            }
            GetScene().ZoomToFullScene();
            valueSliderBrushSize.MinSlider = ApplicationSettings.ProstheticToothModelEditorBrushSizeMinValue;
            // The finalized flag is set only after all controls, handlers and the async helper are
            // in place.
            m_PrepareActionFinalized = true;
            PopulateButtonDefineOcclusalPlaneByArticulatorPlane_ContextMenu();
        }

        /// <summary>
        /// Before the scene is saved, refreshes each processor tooth's axis from its part to
        /// modify. A false from the base class, or a missing processor, cancels the save. Called
        /// off the UI thread, it skips the axis update, reports the problem and returns true, so
        /// the save still goes ahead.
        /// </summary>
        protected override bool OnSaveSceneInvocation(ref string cancelReason)
        {
            if (!base.OnSaveSceneInvocation(ref cancelReason))
            {
                return false;
            }
            if (m_processor == null) return false;
            if (!Dispatcher.CheckAccess())
            {
                DentalConfig.ErrorReporting.HandleException(new Exception("ProstheticToothModelEditor OnSaveSceneInvocation UpdateAxisForTooth cannot be run async because it accesses gui"), true);
                return true;
            }
            foreach (var tooth in ((IProcessor)m_processor).Teeth)
            {
                UpdateAxisForTooth(tooth, ((IProcessor)m_processor).GetPartToModify(tooth));
            }
            return true;
        }

        /// <summary>
        /// Awaits a save of the current set when it has unsaved changes, then returns true.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            if (CurrentSetIsModified)
            {
                await HandlebuttonSaveSet_Click();
            }

            base.Reject();

            return true;
        }

        /// <summary>
        /// Asks whether to save unsaved set changes. Yes saves and returns true, No returns true
        /// without saving, and Cancel returns false; with no changes nothing is shown and the
        /// result is true.
        /// </summary>
        private async Task<bool> ShowSaveChangesDialog()
        {
            if (CurrentSetIsModified)
            {
                var save_changes_dialog_result = SolverenMessageBox.Show(ConfigBase.Translation["ProstheticToothModelEditor.SaveChanges"], ConfigBase.Translation["ProstheticToothModelEditor.SaveChanges"], MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (save_changes_dialog_result == MessageBoxResult.Yes)
                {
                    await HandlebuttonSaveSet_Click();
                }
                else if (save_changes_dialog_result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rejects only when ShowSaveChangesDialog returns true; after Cancel it returns false and
        /// the control stays open. The dialog task is waited on through Result with AsyncEnabled
        /// switched off, and the finally block restores the old value even if saving throws.
        /// </summary>
        public override bool Reject()
        {
            bool oldAsyncEnabled = AsyncAwaitHelper.AsyncEnabled;
            try
            {
                AsyncAwaitHelper.AsyncEnabled = false;
                if (ShowSaveChangesDialog().Result)
                {
                    return base.Reject();
                }
                return false;
            }
            finally
            {
                AsyncAwaitHelper.AsyncEnabled = oldAsyncEnabled;
            }
        }
    }
}
