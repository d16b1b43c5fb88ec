/*
 * Sets up the on-the-fly freeforming part of the correct-placement control from the processor's
 * OnTheFlyFreeformingHelper and ApplicationSettings.
 * HelperOnTheFly_PrepareControl_UI_AccordingToInit sets the visibility, enabled state, selection
 * and tooltips of the scaling, feature, abrasion and per-jaw antagonist or min-thickness controls.
 * It also resets the delayed-notification flags, and may open the segmented tooth offset box.
 * ChainModeWithOnTheFly_AnyOptionsActiveInAdvancedTabWhichCanActInChainMode reads the panel
 * visibility and toggle enabled states that the prepare method leaves behind.
 * HelperOnTheFly_Init_Symmetry runs three symmetry steps on the helper in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using System.Windows.Controls.Primitives;
using DentalConfig;
using DentalProcessors;
using System.Xml.Serialization;
using System.Linq;

namespace DentalProcessorControls
{
	public partial class CorrectPlacementProcessorControlNew : IProcessorControl, IUserControlRegistrationObserver
	{
		#region ON-THE-FLY - TOOTH FREEFORMING (ABRASION, WEAR, CLENCHING, SPECIAL SCALING, FEATURE DEFORM)
		/// <summary>
		/// appTPs is the list of tooth parts that the jaw, front/posterior and antagonist checks
		/// are run against. Every step is inside one try block, so an exception stops the rest of
		/// the setup and is reported rather than thrown to the caller.
		/// </summary>
		void HelperOnTheFly_PrepareControl_UI_AccordingToInit(List<ToothPart> appTPs)
		{
			try {
				// On any of these early returns no control is touched, so all controls keep the
				// state they had before the call.
				if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor()) return;
				if (m_processor == null) return;
				if (m_processor.OnTheFlyFreeformingHelper == null) return;
				// OnTheFly uniform scaling
				buttonOnTheFlyUniformScaling_ToothAxis.Visibility = m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_SpecialScaling ? Visibility.Visible : Visibility.Collapsed;
				buttonOnTheFlyUniformScaling_FreeAxis.Visibility = m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_SpecialScaling ? Visibility.Visible : Visibility.Collapsed;
				// Both buttons are disabled first and re-enabled only when some tooth has special
				// scaling active. With the module on but no such tooth, the buttons are visible
				// yet disabled.
				buttonOnTheFlyUniformScaling_ToothAxis.IsEnabled = false;
				buttonOnTheFlyUniformScaling_FreeAxis.IsEnabled = false;
				if (m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_SpecialScaling()) {
					buttonOnTheFlyUniformScaling_ToothAxis.IsEnabled = true;
					buttonOnTheFlyUniformScaling_FreeAxis.IsEnabled = true;
				}
				// OnTheFly tooth feature deformation
				buttonOnTheFlyToothFeatureFreeforming.Visibility = m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_FeatureDeformation ? Visibility.Visible : Visibility.Collapsed;
				buttonOnTheFlyToothFeatureFreeforming.IsEnabled = false;
				if (m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_FeatureDeformation()) {
					buttonOnTheFlyToothFeatureFreeforming.IsEnabled = true;
				}
				// OnTheFly Abrasion - ratio sliders - front teeth
				ListBoxItemToothAbrasionRatioFront.IsSelected = false;
				ListBoxItemToothAbrasionRatioFront.IsEnabled = false;
				if (m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_Abrasion && HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethAs(true, appTPs)) {
					ListBoxItemToothAbrasionRatioFront.IsEnabled = m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(true);
					// Selection mirrors the enabled state, so a front item that can be used starts
					// out selected.
					ListBoxItemToothAbrasionRatioFront.IsSelected = m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(true);
					// The slider is reset to 0 on every call, and only in the branch where front
					// abrasion can apply.
					SliderToothAbrasionRatioFront.Value = 0;
					SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = true;
					SliderToothAbrasionRatioFront.IsValueChangedRaisedByTimerToAvoidInputLag = true;
					SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerForceUsingInterval = true;
					SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerUseWaitCursor = false;
				}
				// OnTheFly Abrasion - ratio sliders - posterior teeth
				ListBoxItemToothAbrasionRatioPosterior.IsSelected = false;
				ListBoxItemToothAbrasionRatioPosterior.IsEnabled = false;
				if (m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_Abrasion && HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethAs(false, appTPs)) {
					ListBoxItemToothAbrasionRatioPosterior.IsEnabled = m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(false);
					// Posterior is preselected only when the front item is not enabled, so at most
					// one item starts selected, with front preferred. Example: front and posterior
					// teeth both with active abrasion gives front enabled and selected, posterior
					// enabled but not selected.
					ListBoxItemToothAbrasionRatioPosterior.IsSelected = m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(false) && !ListBoxItemToothAbrasionRatioFront.IsEnabled;
					SliderToothAbrasionRatioPosterior.Value = 0;
					SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = true;
					SliderToothAbrasionRatioPosterior.IsValueChangedRaisedByTimerToAvoidInputLag = true;
					SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerForceUsingInterval = true;
					SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerUseWaitCursor = false;
				}
				// OnTheFly Abrasion - some init
				OnTheFly_DelayedNotification_AntagonistsMissing = false;
				OnTheFly_DelayedNotification_MinThicknessMissing = false;
				// OnTheFly Obere Zahnreihe
				StackPanelOnTheFlyOptionsForUpperJaw.Visibility = Visibility.Collapsed;
				if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw(JawType.upper, appTPs)) {
					if (m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist || m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithMinThickness) {
						StackPanelOnTheFlyOptionsForUpperJaw.Visibility = Visibility.Visible;
						toggleButtonOnTheFlyCuttingWithAntagonistsUJ.Visibility = ApplicationSettings.OnTheFlyCuttingWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
						toggleButtonOnTheFlyDeformationWithAntagonistUJ.Visibility = ApplicationSettings.OnTheFlyDeformationWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
						// The toggles are disabled, with a "no antagonist" tooltip, only when this
						// jaw has teeth with deform-with-antagonist active but the lower jaw has
						// neither an allowed antagonist part nor active teeth of its own. If both
						// jaws have active teeth, the toggles are left as they are.
						if (m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.upper)) {
							if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyAllowedAntagonistPartInJaw(JawType.lower, appTPs)
								&& !m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.lower)) {
								toggleButtonOnTheFlyCuttingWithAntagonistsUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
								toggleButtonOnTheFlyDeformationWithAntagonistUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
								toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsEnabled = false;
								toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsEnabled = false;
								OnTheFly_DelayedNotification_AntagonistsMissing = true;
							}
						} else {
							// When no upper tooth has the antagonist deformation active, each
							// toggle that the settings make visible is disabled.
							if (ApplicationSettings.OnTheFlyCuttingWithAntagonistActive) {
								toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsEnabled = false;
							}
							if (ApplicationSettings.OnTheFlyDeformationWithAntagonistActive) {
								toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsEnabled = false;
							}
						}
						toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Visibility = Visibility.Collapsed;
						// The min-thickness toggle shows only when min-thickness reaction is
						// activated for this jaw. It is then disabled if no tooth has the feature
						// active.
						if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.MinThicknessReactionActivatedFor(JawType.upper, appTPs)) {
							toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Visibility = Visibility.Visible;
							if (!m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.upper)) {
								toggleButtonOnTheFlyDeformationWithMinThicknessUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithMinThickness.ToolTip.NoMinThicknessPresent"];
								toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsEnabled = false;
								OnTheFly_DelayedNotification_MinThicknessMissing = true;
							} else {
								// Set when either jaw has teeth with active min-thickness
								// deformation. It gates the segmented offset section below.
								OnTheFly_HasMinThicknessFeature = true;
							}
						}
						toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.ToolTip = ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly ? ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistPosteriorOnly.ToolTip"] : ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistAll.ToolTip"];
						// The tooltip is chosen by the posterior-only setting, yet the toggle
						// itself is kept collapsed here.
						toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility = Visibility.Collapsed;
						// The update button's enabled state is not set here. Its tooltip only
						// changes if it is already disabled.
						if (!buttonOnTheFlyUpdateUJ.IsEnabled) {
							buttonOnTheFlyUpdateUJ.ToolTip = ConfigBase.Translation["CorrectPlacementProcessor.OnTheFly.Disabled.Tooltip"];
						}
					}
				}
				// OnTheFly Untere Zahnreihe
				StackPanelOnTheFlyOptionsForLowerJaw.Visibility = Visibility.Collapsed;
				// Same steps as the upper jaw, with upper and lower swapped for the antagonist
				// checks.
				if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw(JawType.lower, appTPs)) {
					if (m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist || m_processor.OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithMinThickness) {
						StackPanelOnTheFlyOptionsForLowerJaw.Visibility = Visibility.Visible;
						toggleButtonOnTheFlyCuttingWithAntagonistsLJ.Visibility = ApplicationSettings.OnTheFlyCuttingWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
						toggleButtonOnTheFlyDeformationWithAntagonistLJ.Visibility = ApplicationSettings.OnTheFlyDeformationWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
						if (m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.lower)) {
							if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyAllowedAntagonistPartInJaw(JawType.upper, appTPs)
								&& !m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.upper)) {
								toggleButtonOnTheFlyCuttingWithAntagonistsLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
								toggleButtonOnTheFlyDeformationWithAntagonistLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
								toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsEnabled = false;
								toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsEnabled = false;
								OnTheFly_DelayedNotification_AntagonistsMissing = true;
							}
						} else {
							if (ApplicationSettings.OnTheFlyCuttingWithAntagonistActive) {
								toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsEnabled = false;
							}
							if (ApplicationSettings.OnTheFlyDeformationWithAntagonistActive) {
								toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsEnabled = false;
							}
						}
						toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Visibility = Visibility.Collapsed;
						if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.MinThicknessReactionActivatedFor(JawType.lower, appTPs)) {
							toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Visibility = Visibility.Visible;
							if (!m_processor.OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.lower)) {
								toggleButtonOnTheFlyDeformationWithMinThicknessLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithMinThickness.ToolTip.NoMinThicknessPresent"];
								toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsEnabled = false;
								OnTheFly_DelayedNotification_MinThicknessMissing = true;
							} else {
								OnTheFly_HasMinThicknessFeature = true;
							}
						}
						toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.ToolTip = ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly ? ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistPosteriorOnly.ToolTip"] : ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistAll.ToolTip"];
						toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility = Visibility.Collapsed;
						if (!buttonOnTheFlyUpdateLJ.IsEnabled) {
							buttonOnTheFlyUpdateLJ.ToolTip = ConfigBase.Translation["CorrectPlacementProcessor.OnTheFly.Disabled.Tooltip"];
						}
					}
				}
				// OnTheFly - Segmented Tooth Offset
				if (ApplicationSettings.SolverenOrthoMode || ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode) {
					if (ApplicationSettings.VirtualPreparationAllowAutoGenerateMinThicknessMarkerForLibraryModelOrAnatomicPontic && ApplicationSettings.VirtualPreparationAllowAutoGenerateMinThicknessMarkerForLibraryModelOrAnatomicPonticShowSlider) {
						if (OnTheFly_HasMinThicknessFeature) {
							// Collects the distinct reference tooth parts of the reacting entries
							// that can react to a min-thickness change. The list is kept in the
							// property for use after this method.
							var toothPlacementIATMOffsetPossibleDeformableParts = m_processor?.OnTheFlyFreeformingHelper?.ReactingTPsInfo?.Where(p => p.CanReactOnMinThicknessChange()).Select(p => p.ReferenceToothPart).Distinct().ToList();
							ToothPlacementIATMOffsetPossibleDeformableParts = toothPlacementIATMOffsetPossibleDeformableParts;
							if (toothPlacementIATMOffsetPossibleDeformableParts.Count > 0) {
								welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ToothPlacementIATMOffsetToSegmentedPossible");
								ErrorReporting.AddSessionEvent("OnTheFly_VirtualPreparationAllowAutoGenerateMinThicknessMarkerForLibraryModelOrAnatomicPonticPossibleForParts(ToothParts=" + ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(ToothPlacementIATMOffsetPossibleDeformableParts));
								boxSegmentedToothOffset.Visibility = Visibility.Visible;
								// Both sliders are configured from their construction parameters
								// over the processor's applicable teeth before any visibility is
								// decided.
								ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.SlidingDistance_VPMarginLine_LibraryModelSegmented, sliderOnTheFlyOffsetSegmentedToothOffset);
								ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.SlidingDistance_VPMarginLine_LibraryModelSegmented_Molars, sliderOnTheFlyOffsetSegmentedToothOffsetMolars);
								// only show slider that is needed
								if (!ToothPlacementIATMOffsetPossibleDeformableParts.Any(tp => tp.Tooth.ToothNumberIsMolarOrPremolar)) {
									sliderOnTheFlyOffsetSegmentedToothOffsetMolars.Visibility = Visibility.Collapsed;
								}
								if (!ToothPlacementIATMOffsetPossibleDeformableParts.Any(tp => !tp.Tooth.ToothNumberIsMolarOrPremolar)) {
									sliderOnTheFlyOffsetSegmentedToothOffset.Visibility = Visibility.Collapsed;
								}
								// Apply starts disabled and is marked pending. The return skips
								// the collapse below, leaving the box visible.
								btnApplySegmentedToothOffset.IsEnabled = false;
								sliderOnTheFlyOffsetSegmentedToothOffsetIsUsed = true;
								btnApplySegmentedToothOffsetPending = true;
								return;
							}
						}
					}
				}
				// Reached on every path that did not return with the segmented offset box shown.
				boxSegmentedToothOffset.Visibility = Visibility.Collapsed;

			} catch (Exception e) {
				// The exception is reported and swallowed, so the controls may be left partly
				// prepared.
				ErrorReporting.FilterException(e, "Unexpected Exception inside HelperOnTheFly_PrepareControl_UI_AccordingToInit() (CorrectPlacementProcessorControlNew)");
			}
		}

		/// <summary>
		/// Returns true when chain mode on mouse-up is allowed, the on-the-fly tab is enabled, and
		/// a visible jaw panel has at least one of its cutting, antagonist-deformation or
		/// min-thickness toggles enabled. It reads states set by
		/// HelperOnTheFly_PrepareControl_UI_AccordingToInit, so it should run after that method.
		/// </summary>
		bool ChainModeWithOnTheFly_AnyOptionsActiveInAdvancedTabWhichCanActInChainMode()
		{
			if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed == false) return false;
			if (m_processor == null) return false;
			if (m_processor.OnTheFlyFreeformingHelper == null) return false;
			if (tabItemOnTheFly == null) return false;
			if (!tabItemOnTheFly.IsEnabled) return false;
			// A missing panel is treated as not visible. Either jaw alone can produce true.
			if (StackPanelOnTheFlyOptionsForUpperJaw?.Visibility == Visibility.Visible) {
				if (toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsEnabled || toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsEnabled || toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsEnabled) {
					return true;
				}
			}
			if (StackPanelOnTheFlyOptionsForLowerJaw?.Visibility == Visibility.Visible) {
				if (toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsEnabled || toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsEnabled || toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsEnabled) {
					return true;
				}
			}
			return false;
		}
		#endregion
		#region ON-THE-FLY - SYMMETRY
		/// <summary>
		/// Skipped when there is no processor or helper, or when IATM symmetry is off. Otherwise it
		/// first identifies contralateral tooth-part references, then finds the symmetry reference
		/// parts, then removes symmetry-plane info from the backup, in that order.
		/// </summary>
		void HelperOnTheFly_Init_Symmetry()
		{
			if (m_processor == null) return;
			if (m_processor.OnTheFlyFreeformingHelper == null) return;
			if (!ApplicationSettings.IATM_Symmetry_Active) return;
			m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_IdentifySymmetricalContralateralToothPartReferences();
			m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_FindSymmetryReferenceToothParts();
			m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_RemoveSymmetryPlaneInfoFromBackup();
		}
		#endregion
	}
}
