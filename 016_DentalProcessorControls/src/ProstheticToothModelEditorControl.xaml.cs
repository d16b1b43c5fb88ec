using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFToothSelectionControlv2;
using static DentalHelperLib.RenderEffectProvider;


namespace DentalProcessorControls
{
    /// <summary>
    /// Provides a control for the <see cref="ProstheticToothModelEditor"/>
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
    {
        #region private members

        /// <summary>
        /// Stays empty until teeth are marked for exclusion.
        /// </summary>
        private List<ProstheticToothSet.Tooth> m_ExcludedTeeth = [];

        /// <summary>
        /// ID of the currently selected viewer object.
        /// </summary>
        private int m_CurrentlySelectedViewerObjectID = 1;

        /// <summary>
        /// Contains a maximum of one tooth bow that is loaded from the non-prosthetic library.
        /// Has default preview positions if a prosthetic tooth model setup does not exist.
        /// </summary>
        ToothBow? m_CurrentNonProstheticLibraryToothBow;
        /// <summary>
        /// File name of m_CurrentNonProstheticLibraryToothBow. The bow is compared for changes only
        /// when this is non-empty.
        /// </summary>
        string? m_CurrentNonProstheticLibraryToothBowFilename;

        /// <summary>
        /// Used to store currently loaded tooth model set.
        /// Gets cleared when a new tooth model set is loaded.
        /// </summary>
        ProstheticToothSet? m_CurrentSet;

        /// <summary>
        /// Needs to be stored for any type of ProstheticToothModelLibrary, that is also loaded into non-prosthetic mode,
        /// such that no information that might be hidden behind UIs/UI-elements, that are not available in a given set type, gets lost
        /// if a set gets saved again.
        /// </summary>
        List<ProstheticToothSet.Tooth> m_Teeth;

        /// <summary>
        /// True if the position of a tooth that is in the scene already has been modified (not including teeth that get into the scene
        /// because a set is being loaded).
        /// </summary>
        bool m_TeethPositionsModified;

        /// <summary>
        /// Default occlusal plane for this library
        /// </summary>
        CPlane m_OcclusalPlane;
        CylinderObject m_OcclusalPlaneObject;
        CylinderObject m_OcclusalPlaneObjectBorder;

        /// <summary>
        /// Tool window for defining the loaded model's occlusal plane by three points.
        /// </summary>
        DentalToolWindow m_OcclusalPlane_Window;

        /// <summary>
        /// Information and callback for defining the loaded model's occlusal plane by three points.
        /// </summary>
        DefinePlaneInSpaceInformation m_OcclusalPlane_Information;

        /// <summary>
        /// Plane that defines border to move anterior part of final setup (left side).
        /// </summary>
        CPlane m_FinalSetupPlaneLeft;
        /// <summary>
        /// Plane that defines border to move anterior part of final setup (right side).
        /// </summary>
        CPlane m_FinalSetupPlaneRight;
        ViewerObject m_FinalSetupPlaneLeftObject;
        ViewerObject m_FinalSetupPlaneLeftObjectBorder;
        ViewerObject m_FinalSetupPlaneRightObject;
        ViewerObject m_FinalSetupPlaneRightObjectBorder;

        SphereObject m_FinalSetupPlaneLeftControlPoint1;
        SphereObject m_FinalSetupPlaneLeftControlPoint2;
        SphereObject m_FinalSetupPlaneRightControlPoint1;
        SphereObject m_FinalSetupPlaneRightControlPoint2;


        /// <summary>
        /// A blank for registration of the selected tooth.
        /// </summary>
        ToothPart m_Blank;

        DentalToolWindow m_RegistrationToolWindow = null;

        bool m_IsMouseDownOn = false;
        bool m_TriggerBackupOnNextMouseUp = false;

        /// <summary>
        /// Stores the current state or UndoRedoControlInformation for the feature editor.
        /// </summary>
        UndoRedoControlInformation m_FeatureLabelEditorUndoRedoControlInformation;

        bool _wireFrameWasEnabledByTriangulationVisualization = false;

        SplineCurveDrawingInterface? m_FeatureLabelDrawingSpline = null;

        /// <summary>
        /// Axis edit interface for changing tooth axes of all teeth in the processor.
        /// </summary>
        ToothModelAxisEditInterface m_AxisEditInterface;

        /// <summary>
        /// Holds one opacity value per ToothPart while the axis edit interface is in use.
        /// </summary>
        Dictionary<ToothPart, double> m_AxisEditInterfaceOpacityBackup;

        SollaDorTemporaryDisabledLock sollaDorLock;
        SollaDorTemporaryDisabledLock sollaDorLockMeshes;

        /// <summary>
        /// Whether the nesting material block library has been initialized.
        /// </summary>
        bool? _InitNestingMaterialBlockLibraryDone;

        /// <summary>
        /// Suppresses the changed handler of the checkbox for editing the axis in blank holder position.
        /// </summary>
        bool m_temporaryIgnoreCheckBoxEditAxisInBlankHolderPositionChangedHandler;

        #endregion

        #region IProcessorControl Members

        ProstheticToothModelEditor m_processor;

        /// <summary>
        /// Handles necessary processor connections.
        /// </summary>
        public override IProcessor Processor
        {
            get { return m_processor; }
            set
            {
                // Throws InvalidCastException if a processor of any other type is assigned.
                m_processor = (ProstheticToothModelEditor)value;
            }
        }

        private bool m_PrepareActionFinalized;


        /// <summary>
        /// If any area got modified, we're not gonna ask the user
        /// about saving on closing the set-collection-tab anymore.
        /// </summary>
        bool CurrentSetIsModified
        {
            get
            {
                if (m_CurrentSet != null)
                {
                    // Any differing global property ends the check early. A null
                    // TeethRequireMachining on either side counts as false, so null and false are
                    // never seen as a change.
                    if (m_CurrentSet.Name != SetName
                        || m_CurrentSet.Supplier != Supplier
                        || m_CurrentSet.Series != Series
                        || m_CurrentSet.HeadShape != HeadShape
                        || ArePlanesEqualOrBothInvalid(m_CurrentSet.OcclusalPlane, OcclusalPlane) == false
                        || m_CurrentSet.UniqueIdentifier != UniqueIdentifier
                        || m_CurrentSet.CompatibleWith.Except(CompatibleWith).ToList().Count > 0
                        || CompatibleWith.Except(m_CurrentSet.CompatibleWith).ToList().Count > 0
                        || m_CurrentSet.Teeth != Teeth
                        || m_CurrentSet.Version != Version
                        || m_CurrentSet.TeethRequireMachining.GetValueOrDefault(false) != TeethRequireMachining.GetValueOrDefault(false))
                    {
                        // If a global property changed we can skip further tests because the set is modified already.
                        return true;
                    }

                    if (m_CurrentSet is ProstheticToothSet.PosteriorSet)
                    {
                        var posteriorSet = m_CurrentSet as ProstheticToothSet.PosteriorSet;

                        // Two NaN distances still compare unequal with !=, so the IsNaN comparison
                        // keeps a pair of unset distances from counting as a change.
                        if (posteriorSet.Distance3436 != Distance3436 && !(double.IsNaN(posteriorSet.Distance3436) && double.IsNaN(Distance3436)) ||
                            posteriorSet.Distance4446 != Distance4446 && !(double.IsNaN(posteriorSet.Distance4446) && double.IsNaN(Distance4446)) ||
                            ArePlanesEqualOrBothInvalid(posteriorSet.FinalSetupPlaneLeft, FinalSetupPlaneLeft) == false ||
                            ArePlanesEqualOrBothInvalid(posteriorSet.FinalSetupPlaneRight, FinalSetupPlaneRight) == false)
                        {
                            // If a property specific to this type of set changed we can skip further tests because the set is modified already.
                            return true;
                        }
                    }
                    else if (m_CurrentSet is ProstheticToothSet.AnteriorUpperSet)
                    {
                        var anteriorUpperSet = m_CurrentSet as ProstheticToothSet.AnteriorUpperSet;

                        // Same NaN handling as for the posterior distances: two unset values do
                        // not count as a change.
                        if (anteriorUpperSet.Distance1323 != Distance1323 && !(double.IsNaN(anteriorUpperSet.Distance1323) && double.IsNaN(Distance1323)))
                        {
                            // If a property specific to this type of set changed we can skip further tests because the set is modified already.
                            return true;
                        }
                    }

                    // Check global restricted combo boxes to see if user has chosen something different.
                    {
                        // Finds the combo item that stands for the stored value. An item with a
                        // null Tag matches a null stored value, and any other Tag must be a boxed
                        // int or the cast throws. If no item matches, any non-null selection
                        // counts as a change, while a null selection counts as unchanged.
                        ComboBoxItem? freeformModeComboBoxItem = comboBoxFreeformMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                        {
                            if (i.Tag == null && m_CurrentSet.FreeformMode == null)
                                return true;
                            else if (i.Tag != null && m_CurrentSet.FreeformMode != null)
                                return (int)i.Tag == m_CurrentSet.FreeformMode ? true : false;
                            else return false;
                        });
                        if (comboBoxFreeformMode.SelectedItem != freeformModeComboBoxItem)
                        {
                            return true;
                        }
                    }

                    {
                        // Same matching rule as for comboBoxFreeformMode, applied to the
                        // single-arch setting.
                        ComboBoxItem? freeformModeComboBoxItem = comboBoxFreeformModeSingleArch.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                        {
                            if (i.Tag == null && m_CurrentSet.FreeformModeSingleArch == null)
                                return true;
                            else if (i.Tag != null && m_CurrentSet.FreeformModeSingleArch != null)
                                return (int)i.Tag == m_CurrentSet.FreeformModeSingleArch ? true : false;
                            else return false;
                        });
                        if (comboBoxFreeformModeSingleArch.SelectedItem != freeformModeComboBoxItem)
                        {
                            return true;
                        }
                    }

                    {
                        // Same matching rule, applied to the scaling mode.
                        ComboBoxItem? comboBoxItem = comboBoxScalingMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                        {
                            if (i.Tag == null && m_CurrentSet.ScalingMode == null)
                                return true;
                            else if (i.Tag != null && m_CurrentSet.ScalingMode != null)
                                return (int)i.Tag == m_CurrentSet.ScalingMode ? true : false;
                            else return false;
                        });
                        if (comboBoxScalingMode.SelectedItem != comboBoxItem)
                        {
                            return true;
                        }
                    }

                    {
                        // When both bounds are empty, the pair counts as absent, so it matches a
                        // set that stores no scaling factor.
                        MinMaxDoubleNullable? newScalingFactor = null;
                        if (MinScalingFactor.HasValue || MaxScalingFactor.HasValue)
                            newScalingFactor = new MinMaxDoubleNullable(MinScalingFactor, MaxScalingFactor);

                        // If only one side has a value, that is a change. If both do, they are
                        // compared by their ToString text rather than by value.
                        if ((newScalingFactor.HasValue != m_CurrentSet.ProstheticToothScalingMinMaxInitialScaleFactor.HasValue) ||
                            (newScalingFactor.HasValue && newScalingFactor.ToString() != m_CurrentSet.ProstheticToothScalingMinMaxInitialScaleFactor.ToString()))
                        {
                            return true;
                        }
                    }

                    {
                        // Same matching rule, applied to the availability restriction.
                        ComboBoxItem? comboBoxItem = comboBoxAvailabilityRestriction.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                        {
                            if (i.Tag == null && m_CurrentSet.AvailabilityRestriction == null)
                                return true;
                            else if (i.Tag != null && m_CurrentSet.AvailabilityRestriction != null)
                                return (int)i.Tag == m_CurrentSet.AvailabilityRestriction ? true : false;
                            else return false;
                        });
                        if (comboBoxAvailabilityRestriction.SelectedItem != comboBoxItem)
                        {
                            return true;
                        }
                    }

                    {
                        // Null against a value counts as a change, and two nulls do not. Only when
                        // both are present are the numbers compared.
                        var myToothPocketOffsetMin = ToothPocketOffsetMinimum;
                        if (m_CurrentSet.ToothPocketOffsetMinimum.HasValue != myToothPocketOffsetMin.HasValue ||
                            (m_CurrentSet.ToothPocketOffsetMinimum.HasValue && myToothPocketOffsetMin.HasValue && m_CurrentSet.ToothPocketOffsetMinimum.Value != myToothPocketOffsetMin.Value))
                        {
                            return true;
                        }
                    }

                    // Tooth positions and mesh hashes are checked last, after the cheaper property
                    // comparisons. ToothModelsAreModified walks every tooth in the set.
                    if (m_TeethPositionsModified || ToothModelsAreModified)
                        return true;
                }
                else if (m_CurrentNonProstheticLibraryToothBow != null && !string.IsNullOrEmpty(m_CurrentNonProstheticLibraryToothBowFilename))
                {
                    // For a bow loaded from the non-prosthetic library, only positions and meshes
                    // are checked first. After that, the set counts as modified when its tooth
                    // numbers differ from the bow's model teeth in content or order. The same
                    // numbers in a different order also count as a change.
                    if (m_TeethPositionsModified || ToothModelsAreModified)
                        return true;

                    // In addition to the tests above, if the only difference to the loaded tooth bow are changed
                    // registration preview transformations, the set has potentially been modified, too.
                    # pragma warning disable CA1416 // This call site is reachable on all platforms. 'ToothBow.ModelTooth' is unsupported on: 'iOS', 'maccatalyst', 'tvos'
                    return Teeth.Select(t => t.Number).SequenceEqual(m_CurrentNonProstheticLibraryToothBow.ModelTeeth.Select(t => t.Number)) == false;
                    # pragma warning restore CA1416 // This call site is reachable on all platforms.
                }

                // No current set -> Not modified
                return false;
            }
        }

        /// <summary>
        /// If any area of the applied teeth got modified, we're not gonna ask the user
        /// about saving on closing the set-collection-tab anymore.
        /// </summary>
        bool ToothModelsAreModified
        {
            get
            {
                // A tooth without a jaw tooth, or without a part of LibraryToothPartType, is
                // skipped, so it can never mark the models as modified.
                foreach (ProstheticToothSet.Tooth tooth in Teeth)
                {
                    Tooth? dataTooth = m_processor.GetJaw()[tooth.Number];
                    if (dataTooth != null)
                    {
                        ToothPart? toothPart = dataTooth.GetPartByType(LibraryToothPartType);
                        if (toothPart != null)
                        {
                            // Only an explicit mismatch between the load-time file hash and the
                            // current state counts. The first mismatch found returns true.
                            if (toothPart.HashFromFileOnLoad_IsStillEqualForLibraryFileName == false)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if blank holder positions were stored for all (pre-)defined jaw positions.
        /// </summary>
        public bool AllBlankHolderPositionsAvailable
        {
            get
            {
                // An empty tooth list returns true, because there is no tooth whose blank holder
                // matrix could be missing.
                foreach (ProstheticToothSet.Tooth tooth in Teeth)
                {
                    if (!tooth.BlankHolderAlignmentMatrixSpecified)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This provides a list of translated available feature labels.
        /// It is implemented as lazy evaluation because usually, it is only used when nesting.
        /// For nested and non-nested sets which may or may not be placed with the nesting tool, this
        /// doesn't matter. The list is the same, with the exception of the general non-tooth-related labels
        /// such as spacers which are not useful for sets that are nested.
        /// </summary>
        public ObservableCollection<TranslatableFeatureLabel> AvailableFeatureLabels
        {
            get
            {
                // The list is filled only once, while it is still empty. The checkbox state at
                // that first access decides whether the non-tooth labels are included, and later
                // toggles do not rebuild the list.
                if (_AvailableFeatureLabels.Count == 0)
                {
                    // The checkbox may still be null if this is read before InitializeComponent
                    // finishes; that case is treated as unchecked.
                    bool isCustomerDebug = (checkBoxIncludeNonToothRelatedLabels != null && checkBoxIncludeNonToothRelatedLabels.IsChecked.GetValueOrDefault(false));

                    // Every enum value except None is considered. Without the checkbox, only
                    // values listed in ToothModelFeatureLabels are kept.
                    foreach (FeatureLabel label in (FeatureLabel[])(Enum.GetValues(typeof(FeatureLabel))))
                    {
                        if (label != FeatureLabel.None)
                        {
                            if (isCustomerDebug || ToothModelFeatureLabels.Contains(label))
                            {
                                _AvailableFeatureLabels.Add(new TranslatableFeatureLabel(label));
                            }
                        }
                    }
                }

                return _AvailableFeatureLabels;
            }
        }

        /// <summary>
        /// These are the labels on the teeth themselves that are relevant during e.g. systematic problem detection.
        /// Not all labels are needed for generation of a proper design, and also not all available labels are useful.
        /// </summary>
        public List<FeatureLabel> ToothModelFeatureLabels = new List<FeatureLabel>{
            FeatureLabel.ManifoldProblems,
            FeatureLabel.SelfIntersectionProblems,
            FeatureLabel.HoleBoundaryProblems,
            FeatureLabel.UnexpectedWhispyRegion,
            FeatureLabel.PlotterDownEvenTheContourMayBeUnclosed,
            FeatureLabel.IsVertexProhibited,
            FeatureLabel.MarginLineEvaluationAndFalseFeatureLabels,
            FeatureLabel.SpacerError,
            FeatureLabel.Spacer,
            FeatureLabel.BoundaryMarker,
            FeatureLabel.UndercutArea,
            FeatureLabel.DebugMarker,
            FeatureLabel.PontifierClearance,
            FeatureLabel.FixedBlockGeometryExceedsMinimumRemainder,
            FeatureLabel.TriangleNormals
        };

        /// <summary>
        /// These are the labels on the teeth themselves that are relevant during e.g. systematic problem detection.
        /// Not all labels are needed for generation of a proper design, and also not all available labels are useful.
        /// </summary>
        public List<FeatureLabel> SingleVertexFeatureLabels = new List<FeatureLabel>{
            FeatureLabel.DebugMarker,
            FeatureLabel.BoundaryMarker,
            FeatureLabel.Spacer,
            FeatureLabel.SpacerError,
            FeatureLabel.UndercutArea,
            FeatureLabel.IsVertexProhibited
        };

        /// <summary>
        /// These are the labels on the teeth themselves that are relevant during e.g. systematic problem detection.
        /// Not all labels are needed for generation of a proper design, and also not all available labels are useful.
        /// </summary>
        public List<FeatureLabel> AreaFeatureLabels = new List<FeatureLabel>{
            FeatureLabel.MarginLineEvaluationAndFalseFeatureLabels,
            FeatureLabel.ManifoldProblems,
            FeatureLabel.SelfIntersectionProblems,
            FeatureLabel.HoleBoundaryProblems,
            FeatureLabel.UnexpectedWhispyRegion,
            FeatureLabel.PlotterDownEvenTheContourMayBeUnclosed,
            FeatureLabel.PontifierClearance,
            FeatureLabel.FixedBlockGeometryExceedsMinimumRemainder,
            FeatureLabel.TriangleNormals // Used internally but not intendede to show to the user. Limit it to the area versions only because of its resource-intensity.
        };

        public bool OptimizeTriangulationDropDownArrowVisibility
        {
            get
            {
                return Config.ApplicationSettings.TotalProsthesisToothModelEditorShowAdvancedParametersOnOptimizeTriangulationButton;
            }
        }

        /// <summary>
        /// Starts empty so that the first read of AvailableFeatureLabels fills it.
        /// </summary>
        ObservableCollection<TranslatableFeatureLabel> _AvailableFeatureLabels = [];

        /// <summary>
        /// Provides access to the list of available 3 Shape articulators.
        /// </summary>
        public ObservableCollection<ArticulatorSettingsXML.Articulator> ArticulatorModelList
        {
            get;
            set;
        }

        /// <summary>
        /// Preferred Articulator Folder Name (will be selected in the user interface)
        /// </summary>
        public string PreferredArticulatorFolderName { get; set; }


        #endregion

        DispatcherTimer m_TimerValueSliderForPinChanged;

        #region Control Events

        public ProstheticToothModelEditorControl()
        {
            InitializeComponent();

            // initial clear
            m_CurrentSet = null;
            // m_Teeth stays null until a set or tooth bow is loaded.
            m_Teeth = null;

            // reset type combobox
            comboBoxType.Items.Clear();
            // Items are added in the order of ProstheticToothSet.Types, so a combo box index
            // matches the index into Types.
            foreach (var t in ProstheticToothSet.Types)
            {
                comboBoxType.Items.Add(ConfigBase.Translation["ProstheticToothModelEditor." + t.Name]);
            }

            // reset set, update UI
            UpdateViewFromSet(m_CurrentSet);

            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.IncludedInSet"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.Included"));
            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.MissingMesh"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.MissingMesh"));
            toothSelectionControl.AddLegend(ConfigBase.Translation["ProstheticToothModelEditor.NotIncludedInSet"], Config.ColorParams.GetColorWPF("ProstheticToothModelEditor.ToothSelectionLegend.NotIncluded"));
            toothSelectionControl.DentalNotation = Config.ApplicationSettings.DentalNotation;

            // These elements bind to properties of this control, such as AvailableFeatureLabels
            // and the scaling factor bounds, so their DataContext must be this instance.
            buttonOptimizeTriangulationDropDownArrow.DataContext = this;
            comboBoxSelectedFeatureLabel.DataContext = this;

            textBoxMinInitialScaleFactor.DataContext = this;
            textBoxMaxInitialScaleFactor.DataContext = this;
            minMaxScalingFactorRow.DataContext = this;

            textBoxToothPocketOffsetMinimum.DataContext = this;

            if (DentalBaseDotNet.Viewer.CustomerID == 0)
                checkBoxIncludeNonToothRelatedLabels.Visibility = Visibility.Visible;

            // The telescopic double View box that might lead to accidental value reset when user is scrolling should be disabled.
            this.valueSliderBrushSize.DoMouseWheelUseLargeChange = true;

            // Each column header holds a translation key and is replaced by its translated text.
            // Running this twice would look up the translated text as a key. The View must be a
            // GridView, or the loop throws.
            foreach (var col in (listView.View as GridView).Columns)
            {
                col.Header = ConfigBase.Translation[col.Header as string];
            }

            // Starts empty so bindings to ArticulatorModelList have a collection before any
            // articulators are loaded.
            ArticulatorModelList = new ObservableCollection<ArticulatorSettingsXML.Articulator>();
        }

        #endregion

        /// <summary>
        /// If the occlusal plane visualization is currently being shown, then
        /// we need to know if we should use reset/move or show/hide as a criteria
        /// for updating the UI for the plane visualization.
        /// </summary>
        bool _nextShowHidePlanesCallShouldReallyMakePlanesVisible = true;

        string _labelErrorMarkerName = "LabelErrorDebugMarkers";
    }
}
