/*
 * Tracks whether the tooth set being edited differs from what was loaded, and exposes feature
 * labels and a few flags for binding. CurrentSetIsModified compares the loaded set with the
 * control's current property and combo box values. When no set is loaded, it compares the loaded
 * tooth bow's file name and tooth order instead. Both paths also use ToothModelsAreModified, which
 * checks each listed tooth's library part in the processor's jaw for a changed file hash.
 * AvailableFeatureLabels builds its collection once from the FeatureLabel enum and returns it from
 * then on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticToothModelEditorControl.xaml
    /// </summary>
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
    {
        #region Variables and Properties

        /// <summary>
        /// Used only when m_CurrentSet is null; its ModelTeeth order is the reference for detecting
        /// reordered teeth.
        /// </summary>
        private ToothBow m_CurrentNonProstheticLibraryToothBow;
        /// <summary>
        /// Must be non-empty for the null-set branch of CurrentSetIsModified to report any change.
        /// </summary>
        private string m_CurrentNonProstheticLibraryToothBowFilename;
        /// <summary>
        /// Null selects the tooth-bow branch of CurrentSetIsModified; otherwise every editable
        /// value is compared against this set.
        /// </summary>
        private ProstheticToothSet m_CurrentSet;
        private List<ProstheticToothSet.Tooth> m_Teeth;
        /// <summary>
        /// Dirty flag ORed into both branches of CurrentSetIsModified, so moved teeth count as a
        /// change even when every other value matches.
        /// </summary>
        private bool m_TeethPositionsModified = false;
        #region Set-Settings

        private CPlane m_OcclusalPlane;
        private CylinderObject m_OcclusalPlaneObject;
        private CylinderObject m_OcclusalPlaneObjectBorder;
        private DentalToolWindow m_OcclusalPlane_Window = null;
        private DefinePlaneInSpaceInformation m_OcclusalPlane_Information = null;
        private CPlane m_FinalSetupPlaneLeft;
        private CPlane m_FinalSetupPlaneRight;
        private ViewerObject m_FinalSetupPlaneLeftObject;
        private ViewerObject m_FinalSetupPlaneLeftObjectBorder;
        private ViewerObject m_FinalSetupPlaneRightObject;
        private ViewerObject m_FinalSetupPlaneRightObjectBorder;
        private SphereObject m_FinalSetupPlaneLeftControlPoint1;
        private SphereObject m_FinalSetupPlaneLeftControlPoint2;
        private SphereObject m_FinalSetupPlaneRightControlPoint1;
        private SphereObject m_FinalSetupPlaneRightControlPoint2;
        private ToothPart m_Blank = null;
        private DentalToolWindow m_RegistrationToolWindow;
        #endregion


        /// <summary>
        /// True when the edited state differs from what was loaded. For example, with no set
        /// loaded, a bow with a file name, and Teeth numbered 11, 12 against bow teeth 12, 11,
        /// SequenceEqual fails and the result is true.
        /// </summary>
        private bool CurrentSetIsModified
        {
            get
            {
                if (m_CurrentSet == null)
                {
                    // Without a loaded bow or its file name there is nothing to compare against,
                    // so this branch returns false regardless of edits.
                    return m_CurrentNonProstheticLibraryToothBow != null &&
                           !string.IsNullOrEmpty(
                               m_CurrentNonProstheticLibraryToothBowFilename) &&
                           (m_TeethPositionsModified || ToothModelsAreModified ||
                            !Teeth.Select(t => t.Number)
                                .SequenceEqual(m_CurrentNonProstheticLibraryToothBow.ModelTeeth.Select(t =>
                                    t.Number)));
                }

                // Two NaN distances would otherwise compare unequal, so each distance test also
                // requires that not both are NaN; NaN against NaN counts as unchanged. Each combo
                // box counts as changed when its selected item is not the first item whose Tag
                // matches the stored mode, with a null Tag matching a null mode. The scaling
                // factor exists only if a minimum or maximum is set, and is compared first by
                // presence, then by its ToString text. The pocket offset is compared first by
                // presence, then by value.
                return m_CurrentSet.Name != SetName ||
                       m_CurrentSet.Supplier != Supplier ||
                       m_CurrentSet.Series != Series ||
                       m_CurrentSet.HeadShape != HeadShape ||
                       !ArePlanesEqualOrBothInvalid(m_CurrentSet.OcclusalPlane, OcclusalPlane) ||
                       m_CurrentSet.UniqueIdentifier != UniqueIdentifier ||
                       m_CurrentSet.CompatibleWith.Except(CompatibleWith)
                           .ToList().Count > 0 ||
                       CompatibleWith.Except(m_CurrentSet.CompatibleWith)
                           .ToList().Count > 0 ||
                       m_CurrentSet.Teeth != Teeth ||
                       m_CurrentSet.Version != Version ||
                       (m_CurrentSet.TeethRequireMachining ?? false) !=
                       (TeethRequireMachining ?? false) ||
                       (m_CurrentSet is ProstheticToothSet.PosteriorSet posteriorSet
                        && (posteriorSet.Distance3436 != Distance3436 &&
                            !(double.IsNaN(posteriorSet.Distance3436) && double.IsNaN(Distance3436)) ||
                            posteriorSet.Distance4446 != Distance4446 &&
                            !(double.IsNaN(posteriorSet.Distance4446) && double.IsNaN(Distance4446)) ||
                            !ArePlanesEqualOrBothInvalid(posteriorSet.FinalSetupPlaneLeft,
                                FinalSetupPlaneLeft) ||
                            !ArePlanesEqualOrBothInvalid(posteriorSet.FinalSetupPlaneRight,
                                FinalSetupPlaneRight))) ||
                       (m_CurrentSet is ProstheticToothSet.AnteriorUpperSet anteriorUpperSet
                        && anteriorUpperSet.Distance1323 != Distance1323 &&
                        !(double.IsNaN(anteriorUpperSet.Distance1323) && double.IsNaN(Distance1323))) ||
                       comboBoxFreeformMode.SelectedItem !=
                       (object) comboBoxFreeformMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                           (i.Tag == null && m_CurrentSet.FreeformMode == null) ||
                           (i.Tag != null && m_CurrentSet.FreeformMode != null &&
                            (int) i.Tag == m_CurrentSet.FreeformMode)) ||
                       comboBoxFreeformModeSingleArch.SelectedItem !=
                       (object) comboBoxFreeformModeSingleArch.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                           (i.Tag == null && m_CurrentSet.FreeformModeSingleArch == null) ||
                           (i.Tag != null && m_CurrentSet.FreeformModeSingleArch != null &&
                            (int) i.Tag == m_CurrentSet.FreeformModeSingleArch)) ||
                       comboBoxScalingMode.SelectedItem !=
                       (object) comboBoxScalingMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i =>
                           (i.Tag == null && m_CurrentSet.ScalingMode == null) ||
                           (i.Tag != null && m_CurrentSet.ScalingMode != null &&
                            (int) i.Tag == m_CurrentSet.ScalingMode)) ||
                       ((MinScalingFactor != null || MaxScalingFactor != null
                           ? new MinMaxDoubleNullable(MinScalingFactor, MaxScalingFactor)
                           : (MinMaxDoubleNullable?) null) is var scalingFactor &&
                        (scalingFactor.HasValue !=
                         m_CurrentSet.ProstheticToothScalingMinMaxInitialScaleFactor.HasValue ||
                         scalingFactor.HasValue && scalingFactor.ToString() !=
                         m_CurrentSet.ProstheticToothScalingMinMaxInitialScaleFactor.ToString())) ||
                       comboBoxAvailabilityRestriction.SelectedItem !=
                       (object) comboBoxAvailabilityRestriction.Items.Cast<ComboBoxItem>().FirstOrDefault(
                           i =>
                               (i.Tag == null && m_CurrentSet.AvailabilityRestriction == null) ||
                               (i.Tag != null && m_CurrentSet.AvailabilityRestriction != null &&
                                (int) i.Tag ==
                                m_CurrentSet.AvailabilityRestriction)) ||
                       m_CurrentSet.ToothPocketOffsetMinimum.HasValue !=
                       ToothPocketOffsetMinimum.HasValue ||
                       (m_CurrentSet.ToothPocketOffsetMinimum.HasValue &&
                        ToothPocketOffsetMinimum.HasValue &&
                        m_CurrentSet.ToothPocketOffsetMinimum.Value !=
                        ToothPocketOffsetMinimum.Value) ||
                       (m_TeethPositionsModified || ToothModelsAreModified);
            }
        }
        /// <summary>
        /// True if any listed tooth's library part no longer matches the hash taken from its file
        /// on load.
        /// </summary>
        private bool ToothModelsAreModified
        {
            get
            {
                // A tooth number missing from the jaw, or a tooth without a part of
                // LibraryToothPartType, counts as unmodified.
                return Teeth.Any(t =>
                {
                    Tooth tooth = Processor.GetJaw()[t.Number];
                    if (tooth == null)
                    {
                        return false;
                    }
                    ToothPart toothModel = tooth.GetPartByType(LibraryToothPartType);
                    return toothModel != null &&
                           !toothModel.HashFromFileOnLoad_IsStillEqualForLibraryFileName;
                });
            }
        }

        /// <summary>
        /// Set while a mouse button is held on a viewer object. It works with
        /// m_TriggerBackupOnNextMouseUp to delay an undo backup until the button is released.
        /// </summary>
        private bool m_IsMouseDownOn = false;
        private bool m_TriggerBackupOnNextMouseUp = false;
        private UndoRedoControlInformation m_FeatureLabelEditorUndoRedoControlInformation;
        private SplineCurveDrawingInterface m_FeatureLabelDrawingSpline;
        private ToothModelAxisEditInterface m_AxisEditInterface;
        private RenderEffectProvider.SollaDorTemporaryDisabledLock sollaDorLock;
        private RenderEffectProvider.SollaDorTemporaryDisabledLock sollaDorLockMeshes;
        private ProstheticToothModelEditor m_processor;
        private bool m_PrepareActionFinalized;
        private bool _wireFrameWasEnabledByTriangulationVisualization;
        /// <summary>
        /// Holds opacities keyed by tooth part while the axis edit interface is active.
        /// </summary>
        private Dictionary<ToothPart, double> m_AxisEditInterfaceOpacityBackup;
        /// <summary>
        /// Lets code change the axis-edit check box from the blank holder position handler without
        /// that handler reacting to its own change.
        /// </summary>
        private bool m_temporaryIgnoreCheckBoxEditAxisInBlankHolderPositionChangedHandler;
        private DispatcherTimer m_TimerValueSliderForPinChanged;

        /// <summary>
        /// Because All returns true on an empty sequence, an empty Teeth list reports every
        /// position as available.
        /// </summary>
        public bool AllBlankHolderPositionsAvailable
        {
            get { return Teeth.All(t => t.BlankHolderAlignmentMatrixSpecified); }
        }

        public ObservableCollection<TranslatableFeatureLabel>
            AvailableFeatureLabels
        {
            get
            {
                // The collection is filled only while it is empty, so toggling
                // checkBoxIncludeNonToothRelatedLabels later changes nothing until the collection
                // is cleared.
                if (_AvailableFeatureLabels.Count == 0)
                {
                    // The check box can be null if this getter runs before the XAML is
                    // initialized; that case, like an unset check box, is treated as unchecked.
                    bool showAdditionalFeatureLabels =
                        checkBoxIncludeNonToothRelatedLabels != null &&
                        checkBoxIncludeNonToothRelatedLabels.IsChecked.GetValueOrDefault();

                    foreach (FeatureLabel featureLabel in (FeatureLabel[])Enum.GetValues(
                        typeof(FeatureLabel)))
                    {
                        // The enum's default (zero) value is skipped so it never appears as a
                        // selectable label.
                        if (featureLabel == default(FeatureLabel))
                        {
                            continue;
                        }
                        // With the check box unchecked, only labels in ToothModelFeatureLabels are
                        // offered.
                        if (showAdditionalFeatureLabels ||
                            ToothModelFeatureLabels.Contains(featureLabel))
                        {
                            _AvailableFeatureLabels.Add(new TranslatableFeatureLabel(featureLabel));
                        }
                    }
                }
                return _AvailableFeatureLabels;
            }
        }

        /// <summary>
        /// Read from the application settings on every get; the value is not cached.
        /// </summary>
        public bool OptimizeTriangulationDropDownArrowVisibility
        {
            get
            {
                return Config.ApplicationSettings
                    .TotalProsthesisToothModelEditorShowAdvancedParametersOnOptimizeTriangulationButton;
            }
        }
        #endregion

        public override IProcessor Processor
        {
            get => m_processor;
            // The explicit cast throws InvalidCastException for any processor that is not a
            // ProstheticToothModelEditor, while null passes through.
            set => m_processor = (ProstheticToothModelEditor)value;
        }
    }
}
