/*
 * Connects the on-the-fly freeforming helper, which is held by a JawModelingProcessor, to this
 * control's buttons, panels and toggles. HelperOnTheFly_GetAllApplicableParts collects the tooth
 * parts whose meshes pass validation. HelperOnTheFly_Init disposes any previous helper on the
 * processor, creates a new one for the current scene and initialises it with those parts.
 * HelperOnTheFly_PrepareControl_UI_AccordingToInit then sets visibility and enabled state from the
 * helper's active modules and sets the delayed-notification flags. Toggle callbacks pass the
 * helper a bitmask built from the toggle states, or reset antagonist types for the virtual-imprint
 * toggles. The undo/redo and metadata handlers keep the helper and the tooth-part backups in step
 * with outside changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Linq;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalGUIHelper;
using DentalBaseDotNet;
using System.Windows.Controls.Primitives;
using HelperOnTheFlyFreeforming;

namespace DentalProcessorControls
{
    public partial class CorrectPlacementProcessorControlNew : IProcessorControl
    {
        #region Helper - OnTheFly Freeforming

        #region Update UI Visibility Fields

        /// <summary>
        /// Reads the helper on the processor but never creates it, so HelperOnTheFly_Init must run
        /// first; otherwise the second guard returns and no control changes. A button is shown when
        /// its module is active, but it is enabled only when at least one tooth also has that
        /// module active, so a visible button can still be disabled. It also recomputes the two
        /// delayed-notification flags for antagonists and minimum thickness.
        /// </summary>
        private void HelperOnTheFly_PrepareControl_UI_AccordingToInit(List<ToothPart> appTPs)
        {
            // If no application setting enables any on-the-fly feature, the method returns before
            // touching anything, so every control keeps its current state.
            if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor())
            {
                return;
            }

            // Needs a JawModelingProcessor that already holds a helper; without one the method
            // returns and no control changes.
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null)
            {
                return;
            }

            // Both uniform-scaling buttons share one module flag for visibility. They are disabled
            // first and enabled again only if some tooth has special scaling active.
            this.buttonOnTheFlyUniformScaling_ToothAxis.Visibility = (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_SpecialScaling ? Visibility.Visible : Visibility.Collapsed;
            this.buttonOnTheFlyUniformScaling_FreeAxis.Visibility = (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_SpecialScaling ? Visibility.Visible : Visibility.Collapsed;
            this.buttonOnTheFlyUniformScaling_ToothAxis.IsEnabled = false;
            this.buttonOnTheFlyUniformScaling_FreeAxis.IsEnabled = false;
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_SpecialScaling())
            {
                this.buttonOnTheFlyUniformScaling_ToothAxis.IsEnabled = true;
                this.buttonOnTheFlyUniformScaling_FreeAxis.IsEnabled = true;
            }

            // Uses the same visible-but-disabled pattern for feature freeforming: shown when the
            // module is active, enabled only when a tooth uses it.
            this.buttonOnTheFlyToothFeatureFreeforming.Visibility = (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_FeatureDeformation ? Visibility.Visible : Visibility.Collapsed;
            this.buttonOnTheFlyToothFeatureFreeforming.IsEnabled = false;
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_FeatureDeformation())
            {
                this.buttonOnTheFlyToothFeatureFreeforming.IsEnabled = true;
            }

            // The front abrasion panel starts collapsed. It is shown only if the abrasion module
            // is active and the given parts satisfy AnyTeethAs with true, the value paired with
            // this panel.
            this.PanelToothAbrasionRatioFront.Visibility = Visibility.Collapsed;
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_Abrasion && HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethAs(true, appTPs))
            {
                this.PanelToothAbrasionRatioFront.Visibility = Visibility.Visible;
                //When activated the slider should have the value of 0 (no abrasion).
                this.SliderToothAbrasionRatioFront.Value = 0;
                // These four flags set the slider to deliver its value changes through a timer
                // instead of on each move, to force the timer interval, and to show no wait
                // cursor.
                this.SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = true;
                this.SliderToothAbrasionRatioFront.IsValueChangedRaisedByTimerToAvoidInputLag = true;
                this.SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerForceUsingInterval = true;
                this.SliderToothAbrasionRatioFront.IfValueChangedRaisedByTimerUseWaitCursor = false;
                //Modify according to the breadth of implemention of this feature (all teeth, only incisivi, etc).
                if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(true))
                {
                    // The panel stays visible but is disabled when no tooth in this group has
                    // abrasion active.
                    this.PanelToothAbrasionRatioFront.IsEnabled = false;
                }
            }
            // Mirrors the front panel for the posterior panel, using false for AnyTeethAs and
            // AnyTeethWithActive_Abrasion.
            this.PanelToothAbrasionRatioPosterior.Visibility = Visibility.Collapsed;
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_Abrasion && HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethAs(false, appTPs))
            {
                this.PanelToothAbrasionRatioPosterior.Visibility = Visibility.Visible;
                //When activated the slider should have the value of 0 (no abrasion).
                this.SliderToothAbrasionRatioPosterior.Value = 0;
                this.SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = true;
                this.SliderToothAbrasionRatioPosterior.IsValueChangedRaisedByTimerToAvoidInputLag = true;
                this.SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerForceUsingInterval = true;
                this.SliderToothAbrasionRatioPosterior.IfValueChangedRaisedByTimerUseWaitCursor = false;
                //Modify according to the breadth of implemention of this feature (all teeth, only pmolaren, etc).
                if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_Abrasion(false))
                {
                    this.PanelToothAbrasionRatioPosterior.IsEnabled = false;
                }
            }

            // Both flags are cleared before the jaw checks so that each call recomputes them. The
            // code below only sets them to true; this method shows no message itself.
            this.OnTheFly_DelayedNotification_AntagonistsMissing = false;
            this.OnTheFly_DelayedNotification_MinThicknessMissing = false;

            // The upper-jaw option panel is shown only if the given parts include an upper-jaw
            // tooth and either the antagonist-deformation module or the minimum-thickness module
            // is active.
            this.StackPanelOnTheFlyOptionsForUpperJaw.Visibility = Visibility.Collapsed;
            if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw(JawType.Upper, appTPs))
            {
                if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithMinThickness)
                {
                    this.StackPanelOnTheFlyOptionsForUpperJaw.Visibility = Visibility.Visible;

                    // Each antagonist toggle's visibility follows its own application setting,
                    // independent of the module flags checked above.
                    this.toggleButtonOnTheFlyCuttingWithAntagonistsUJ.Visibility =
                    Config.ApplicationSettings.OnTheFlyCuttingWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
                    this.toggleButtonOnTheFlyDeformationWithAntagonistUJ.Visibility =
                    Config.ApplicationSettings.OnTheFlyDeformationWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;

                    // An antagonist counts as present if the lower jaw has an allowed antagonist
                    // part, or if some lower tooth has antagonist deformation active. Only when
                    // both are absent do the two upper toggles get the no-antagonist tooltip,
                    // become disabled and set the antagonists-missing flag.
                    if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.Upper))
                    {
                        //Check if some antagonists are present in jaw - else give notification!
                        if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyAllowedAntagonistPartInJaw(JawType.Lower, appTPs) &&
                            !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.Lower))
                        {
                            //No Antagonist in jaw!
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
                            // Both toggles get the same translated tooltip, because each depends
                            // on the same missing antagonist.
                            this.toggleButtonOnTheFlyDeformationWithAntagonistUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsEnabled = false;
                            this.toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsEnabled = false;
                            this.OnTheFly_DelayedNotification_AntagonistsMissing = true;
                        }
                    }
                    else //Nothing active -> simply disable
                    {
                        // No upper tooth uses antagonist deformation. Only the toggles that their
                        // settings made visible are disabled; hidden ones are left unchanged.
                        if (Config.ApplicationSettings.OnTheFlyCuttingWithAntagonistActive)
                        {
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsEnabled = false;
                        }
                        if (Config.ApplicationSettings.OnTheFlyDeformationWithAntagonistActive)
                        {
                            this.toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsEnabled = false;
                        }
                    }

                    // The minimum-thickness toggle stays hidden unless minimum-thickness reaction
                    // is activated for the upper jaw. If it is shown but no upper tooth has the
                    // deformation active, it is disabled, gets an explanatory tooltip and sets the
                    // minimum-thickness-missing flag.
                    this.toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Visibility = Visibility.Collapsed;
                    if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.MinThicknessReactionActivatedFor(JawType.Upper, appTPs))
                    {
                        this.toggleButtonOnTheFlyDeformationWithMinThicknessUJ.Visibility = Visibility.Visible;
                        if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.Upper))
                        {
                            this.toggleButtonOnTheFlyDeformationWithMinThicknessUJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithMinThickness.ToolTip.NoMinThicknessPresent"];
                            this.toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsEnabled = false;
                            this.OnTheFly_DelayedNotification_MinThicknessMissing = true;
                        }
                    }

                    // The tooltip text depends on the posterior-only setting. The toggle itself is
                    // always collapsed here; HelperOnTheFly_VirtualImprints_Update_UI decides
                    // later whether to show it, so that method must run after this one for the
                    // toggle to appear.
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.ToolTip = Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly ? ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistPosteriorOnly.ToolTip"] : ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistAll.ToolTip"];
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility = Visibility.Collapsed;
                }
            }

            // The lower-jaw block mirrors the upper one with the jaws swapped: antagonists for
            // lower teeth are looked for in the upper jaw.
            this.StackPanelOnTheFlyOptionsForLowerJaw.Visibility = Visibility.Collapsed;
            if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw(JawType.Lower, appTPs))
            {
                if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithMinThickness)
                {
                    this.StackPanelOnTheFlyOptionsForLowerJaw.Visibility = Visibility.Visible;

                    this.toggleButtonOnTheFlyCuttingWithAntagonistsLJ.Visibility =
                    Config.ApplicationSettings.OnTheFlyCuttingWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;
                    this.toggleButtonOnTheFlyDeformationWithAntagonistLJ.Visibility =
                    Config.ApplicationSettings.OnTheFlyDeformationWithAntagonistActive ? Visibility.Visible : Visibility.Collapsed;

                    // For lower teeth, an allowed antagonist part in the upper jaw, or an upper
                    // tooth with antagonist deformation active, is enough to keep both lower
                    // toggles enabled.
                    if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.Lower))
                    {
                        //Check if some antagonists are present in jaw - else give notification!
                        if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyAllowedAntagonistPartInJaw(JawType.Upper, appTPs) &&
                            !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithAntagonist(JawType.Upper))
                        {
                            //No Antagonist in jaw!
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
                            this.toggleButtonOnTheFlyDeformationWithAntagonistLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"];
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsEnabled = false;
                            this.toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsEnabled = false;
                            this.OnTheFly_DelayedNotification_AntagonistsMissing = true;
                        }
                    }
                    else //Nothing active -> simply disable
                    {
                        // As for the upper jaw, only the toggles made visible by their settings
                        // are disabled when no lower tooth uses antagonist deformation.
                        if (Config.ApplicationSettings.OnTheFlyCuttingWithAntagonistActive)
                        {
                            this.toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsEnabled = false;
                        }
                        if (Config.ApplicationSettings.OnTheFlyDeformationWithAntagonistActive)
                        {
                            this.toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsEnabled = false;
                        }
                    }

                    this.toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Visibility = Visibility.Collapsed;
                    // The lower minimum-thickness toggle follows the same rule as the upper one,
                    // checked against the lower jaw.
                    if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.MinThicknessReactionActivatedFor(JawType.Lower, appTPs))
                    {
                        this.toggleButtonOnTheFlyDeformationWithMinThicknessLJ.Visibility = Visibility.Visible;
                        if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.Lower))
                        {
                            this.toggleButtonOnTheFlyDeformationWithMinThicknessLJ.ToolTip = ConfigBase.Translation["OnTheFly.DeformationWithMinThickness.ToolTip.NoMinThicknessPresent"];
                            this.toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsEnabled = false;
                            this.OnTheFly_DelayedNotification_MinThicknessMissing = true;
                        }
                    }

                    // The tooltip is chosen the same way as for the upper jaw, and the toggle
                    // stays collapsed until the virtual-imprint UI update runs.
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.ToolTip = Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly ? ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistPosteriorOnly.ToolTip"] : ConfigBase.Translation["OnTheFly.VirtualImprints.ToggleVirtualImprintAsAntagonistAll.ToolTip"];
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region GetAllApplicableParts + Init

        /// <summary>
        /// Builds a new list on each call. The result is empty, never null, when the processor is
        /// not a JawModelingProcessor or has no applicable teeth. Teeth with no part to modify, or
        /// whose part type is not an allowed input, are skipped without notice. Parts with invalid
        /// meshes are left out and reported together in a single notification.
        /// </summary>
        private List<ToothPart> HelperOnTheFly_GetAllApplicableParts()
        {
            List<ToothPart> allApplicableTPs = new List<ToothPart>();
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) ||
                this.m_processor.ApplicableTeeth == null)
            {
                return allApplicableTPs;
            }

            // Example: if two parts fail validation and their display strings are "11" and "21",
            // the joined string becomes "11 21 ", with a trailing space.
            bool invalidParts = false; string invalidToothNumbers = "";

            foreach (Tooth t in this.m_processor.ApplicableTeeth)
            {
                var part = this.m_processor.GetPartToModify(t);
                // The allowed-input list is fetched again for each tooth rather than once before
                // the loop.
                if (part != null && HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.GetAllowedInputParts().Contains(part.PartType))
                {
                    // Only parts that pass this mesh check go into the returned list, so callers
                    // never see an invalid mesh.
                    bool validPart = DentalProcessors.JawModelingProcessor.InputTPMeshIsValidAndHasEnoughElements(part);
                    if (!validPart)
                    {
                        invalidToothNumbers += part.ToothNumberStringForDisplay + " "; invalidParts = true;
                    }
                    else
                    {
                        allApplicableTPs.Add(part);
                    }
                }
            }

            // A single notification lists all invalid parts after the loop, rather than one
            // message per tooth.
            if (invalidParts)
            {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("OnTheFly.SomeApplicablePartsInvalid", invalidToothNumbers),
                    ConfigBase.Translation["OnTheFly.Initialization"], true);
            }

            return allApplicableTPs;
        }

        /// <summary>
        /// Returns without creating a helper when no on-the-fly setting is active, the processor is
        /// not a JawModelingProcessor, the part list is null or empty, or there is no scene. In
        /// that case any existing helper is left in place.
        /// </summary>
        private void HelperOnTheFly_Init(List<ToothPart> allTPs)
        {
            if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor())
            {
                return;
            }

            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || allTPs == null || allTPs.Count == 0 ||
                this.GetScene() == null)
            {
                return;
            }

            // The existing helper is disposed and cleared before it is replaced, so repeated calls
            // do not leave an old helper alive on the processor.
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper != null)
            {
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Dispose();
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper = null;
            }
            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper = new HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming(this.GetScene());

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.SetInitStatesAccordingToApplicationSettings();

            // The initial states are set from application settings before InitHelper runs. A false
            // result from InitHelper only sets the init-issues flag; the helper stays assigned to
            // the processor.
            if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.InitHelper(allTPs))
            {
                this.OnTheFly_DelayedNotification_InitIssues = true;
            }
        }

        #endregion

        #region Get Options

        /// <summary>
        /// Returns a bitmask of checked options for one jaw: 1 is set only for the upper jaw, 2
        /// means cutting with antagonist, 4 deformation with antagonist, 8 deformation with minimum
        /// thickness. Unchecked and indeterminate (null) toggles count as off, and visibility or
        /// enabled state is ignored. Example: upper jaw with cutting and minimum thickness checked
        /// gives 1 | 2 | 8 = 11; lower jaw with only deformation checked gives 4. Any jaw value
        /// other than Upper reads the lower-jaw toggles.
        /// </summary>
        private uint HelperOnTheFly_GetOptionsMaskFor(JawType forJawType)
        {
            uint result = 0;

            if (forJawType == JawType.Upper)
            {
                result = 1;

                bool optionsCuttingWithAntagonist = this.toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsChecked ?? false;
                if (optionsCuttingWithAntagonist)
                {
                    result |= 2;
                }

                bool optionsDeformationWithAntagonist = this.toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsChecked ?? false;
                if (optionsDeformationWithAntagonist)
                {
                    result |= 4;
                }

                bool optionsDeformationWithMinThickness = this.toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsChecked ?? false;
                if (optionsDeformationWithMinThickness)
                {
                    result |= 8;
                }
            }
            else
            {
                bool optionsCuttingWithAntagonist = this.toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsChecked ?? false;
                if (optionsCuttingWithAntagonist)
                {
                    result |= 2;
                }

                bool optionsDeformationWithAntagonist = this.toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsChecked ?? false;
                if (optionsDeformationWithAntagonist)
                {
                    result |= 4;
                }

                bool optionsDeformationWithMinThickness = this.toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsChecked ?? false;
                if (optionsDeformationWithMinThickness)
                {
                    result |= 8;
                }
            }

            return result;
        }

        #endregion

        #region Undo - Redo

        /// <summary>
        /// This handler is empty and never sets cancel, so undo and redo always go ahead from this
        /// side.
        /// </summary>
        void undoRedoControl_OnTheFly_OnUndoRedoBefore(bool isUndoOtherwiseRedo, ref bool cancel)
        {
        }

        /// <summary>
        /// Tells the helper that an undo or redo happened, whatever the direction or result. It
        /// does nothing when there is no JawModelingProcessor or no helper.
        /// </summary>
        void undoRedoControl_OnTheFly_OnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) ||
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null)
            {
                return;
            }

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFly_MarkUndoRedoDone();
        }

        #endregion

        #region Metadata Update

        /// <summary>
        /// Metadata update was called externally -> revise our organisation of meta data (e.g. if TPs were added/deleted)
        /// </summary>
        private bool HelperOnTheFly_CheckUpdateMetadataToBeValid(List<ToothPart> allTPs)
        {
            // Returns true when no on-the-fly setting is active, since there is nothing to revise.
            // False means the preconditions failed (wrong processor, no parts, no scene), not that
            // the metadata was found invalid.
            if (!HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor())
            {
                return true;
            }

            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || allTPs == null || allTPs.Count == 0 ||
                this.GetScene() == null)
            {
                return false;
            }

            // Every part the processor would modify is refreshed first; the metadata check and the
            // backup follow in that order.
            foreach (var tp in this.m_processor.GetAllPartsToModify(true))
            {
                tp.Refresh(true, false, false, false);
            }

            HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.OnTheFly_CheckAndUpdateMetaDataToBeValid(allTPs);

            // The backup runs after the metadata update, so the stored state already includes any
            // corrections to the metadata.
            ToothPart.Backup_StoreData_And_Synchronize(allTPs); //Store the current state!

            return true;
        }

        #endregion

        #region Virtual Imprints

        /// <summary>
        /// Unlike the other members here, this method does not check the processor type. The caller
        /// must ensure the processor is a JawModelingProcessor, because the as-cast otherwise
        /// yields null and the property access throws.
        /// </summary>
        private void HelperOnTheFly_VirtualImprints_Update_InternalData()
        {
            //Update state of dynamic antagonists
            if ((this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper != null)
            {
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Reinit_Dynamic_Antagonists();
            }
        }

        /// <summary>
        /// Decides whether each jaw's virtual-imprint toggle is shown and sets the matching column
        /// count: 3 when the toggle is hidden and 4 when it is shown. It expects the helper to
        /// exist and to have its dynamic antagonists current.
        /// </summary>
        private void HelperOnTheFly_VirtualImprints_Update_UI()
        {
            // When virtual imprints may not serve as antagonists, both toggles are hidden and both
            // counts are set to 3, even before the processor is checked.
            if (!Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsIfPresent)
            {
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility = Visibility.Collapsed;
                HelperOnTheFly_UJ_ColumnCount = 3;
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility = Visibility.Collapsed;
                HelperOnTheFly_LJ_ColumnCount = 3;
                return;
            }

            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null)
            {
                return;
            }

            // Calling this can show the invalid-parts notification again if any applicable mesh
            // fails validation.
            List<ToothPart> allApplicableTPs = HelperOnTheFly_GetAllApplicableParts();

            // If either jaw lacks a dynamic antagonist, both toggles are hidden and unchecked
            // first, and the user may be notified depending on the setting. The checks below can
            // still show one jaw's toggle again. Example: the upper jaw has none but the lower jaw
            // has one, and upper teeth need the UI. Both toggles are hidden here, then the upper
            // toggle is shown again with column count 4 but stays unchecked.
            if (!(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Jaw_AnyDynamicAntagonistIn(JawType.Upper) ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Jaw_AnyDynamicAntagonistIn(JawType.Lower))
            {
                //No antagonist(s) in one or even both jaws
                if (Config.ApplicationSettings.OnTheFlyVirtualImprintsNotifyUserIfNoneAreGenerated)
                {
                    SolverenNotification.Show(ConfigBase.Translation["OnTheFly.VirtualImprints.CanBeUsedAsAntagonistButNoneGenerated.Notification"],
                        ConfigBase.Translation["OnTheFly.Initialization"], true);
                }

                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility = Visibility.Collapsed;
                // If the toggle was checked, setting IsChecked to false makes WPF raise its
                // Unchecked event.
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.IsChecked = false;
                HelperOnTheFly_UJ_ColumnCount = 3;

                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility = Visibility.Collapsed;
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.IsChecked = false;
                HelperOnTheFly_LJ_ColumnCount = 3;
            }

            // The upper toggle is shown when upper teeth need the UI and the opposing lower jaw
            // has a dynamic antagonist. With the posterior-only setting and no upper tooth passing
            // AnyTeethInJawAs with false, it is shown but disabled.
            if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw_AndRequireVisibleUI(JawType.Upper, allApplicableTPs) &&
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Jaw_AnyDynamicAntagonistIn(JawType.Lower))
            {
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility = Visibility.Visible;
                HelperOnTheFly_UJ_ColumnCount = 4;
                if (Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly &&
                    !HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJawAs(JawType.Upper, false, allApplicableTPs))
                {
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.IsEnabled = false;
                }
            }

            // The lower toggle follows the same rule, with the upper jaw supplying the dynamic
            // antagonist.
            if (HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJaw_AndRequireVisibleUI(JawType.Lower, allApplicableTPs) &&
                (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.Jaw_AnyDynamicAntagonistIn(JawType.Upper))
            {
                this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility = Visibility.Visible;
                HelperOnTheFly_LJ_ColumnCount = 4;
                if (Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsForPosteriorOnly &&
                    !HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming.AnyTeethInJawAs(JawType.Lower, false, allApplicableTPs))
                {
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Re-applies the toggle state to the helper by calling the Checked handler directly for
        /// each toggle that is both visible and checked. Null sender and args are passed, which the
        /// handlers never read. Unchecked or hidden toggles are skipped, so this method never
        /// resets an antagonist type to PresentedOpposing.
        /// </summary>
        private void HelperOnTheFly_VirtualImprints_UpdateAccordingTo_UI()
        {
            if (!Config.ApplicationSettings.OnTheFlyVirtualImprintsAllowUsingAsAntagonistsIfPresent)
            {
                return;
            }

            if (this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.Visibility == Visibility.Visible)
            {
                if (this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ.IsChecked ?? false)
                {
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Checked(null, null);
                }
            }
            if (this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.Visibility == Visibility.Visible)
            {
                if (this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ.IsChecked ?? false)
                {
                    this.toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Checked(null, null);
                }
            }
        }

        /// <summary>
        /// Sets the upper-jaw antagonists to the virtual-imprint type. It does nothing unless a
        /// JawModelingProcessor holds a helper with the antagonist-deformation module active.
        /// </summary>
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist)
            {
                return;
            }

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.TPIs_ResetAntagonistToType(JawType.Upper, OnTheFlyAntagonistInfoType.OnTheFlyAntagonistInfoType_UsedVirtualImprint);
        }
        /// <summary>
        /// Unchecking switches the upper-jaw antagonists back to the presented opposing type, under
        /// the same guard as the Checked handler.
        /// </summary>
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistUJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist)
            {
                return;
            }

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.TPIs_ResetAntagonistToType(JawType.Upper, OnTheFlyAntagonistInfoType.OnTheFlyAntagonistInfoType_PresentedOpposing);
        }

        /// <summary>
        /// Mirrors the upper Checked handler for the lower jaw.
        /// </summary>
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist)
            {
                return;
            }

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.TPIs_ResetAntagonistToType(JawType.Lower, OnTheFlyAntagonistInfoType.OnTheFlyAntagonistInfoType_UsedVirtualImprint);
        }
        /// <summary>
        /// Mirrors the upper Unchecked handler for the lower jaw, restoring the presented opposing
        /// antagonist type.
        /// </summary>
        private void toggleButtonOnTheFlyUseVirtualImprintAsAngatonistLJ_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist)
            {
                return;
            }

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.TPIs_ResetAntagonistToType(JawType.Lower, OnTheFlyAntagonistInfoType.OnTheFlyAntagonistInfoType_PresentedOpposing);
        }

        #endregion

        #region Callbacks for checking/unchecking CheckBoxes

        /// <summary>
        /// Checking cutting with antagonist for the upper jaw sends the helper a fresh options
        /// mask, and does nothing if the antagonist-deformation module is inactive.
        /// </summary>
        private void toggleButtonOnTheFlyCuttingWithAntagonistsUJ_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.m_processor is DentalProcessors.JawModelingProcessor) || (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper == null ||
                !(this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.OnTheFlyModuleActive_DeformWithAntagonist)
            {
                return;
            }

            // Cutting and deformation with antagonist are kept mutually exclusive. Deformation is
            // unchecked before the mask is built, so the mask sent has 2 without 4, for example 1
            // | 2 = 3, or 11 if minimum thickness is also checked.
            if (toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsChecked ?? false) toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsChecked = false;

            (this.m_processor as DentalProcessors.JawModelingProcessor).OnTheFlyFreeformingHelper.TPIs_UpdateWithOptionsMask(HelperOnTheFly_GetOptionsMaskFor(JawType.Upper));
        }

        #endregion
        #endregion
    }
}
