/*
 * Prepares the crown-bottom editing view for the processor's applicable teeth and returns only
 * after the first recalculation has been applied. It first resets the edit state and subscribes to
 * insertion-direction events. It then fits the sliders, checkboxes, tabs and hotkeys to the
 * application settings and the processor subtype, and hides or shows jaw parts, recording each
 * part's visibility before changing it. Parameters are loaded into the sliders, and
 * ApplyCurrentChanges is awaited. After that, the view is zoomed to the crown bottoms, the mouse
 * handlers are attached, optional mesh checks run, and the control is marked initialized.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalHelperLib;
    using DentalProcessors;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    ///     контрол для препаратора коронковой нижней части
    /// </summary>
    public partial class CrownBottomProcessorControl : IProcessorControl, IAngleEditToothPartCreator
    {
        /// <summary>
        /// Runs once per activation of the control, and every later step relies on the state reset
        /// at the top. Because ApplyCurrentChanges is awaited midway, callers see completion only
        /// after the first recalculation; m_IsInitialized stays false until the last line.
        /// </summary>
        public async Task InitAsync()
        {
            // Processor errors are not raised automatically while this control is active; the
            // optional mesh-test block near the end calls ShowProcessorExceptionErrors itself.
            this.m_processor.ThrowProcessorExceptionAutomatically = false;
            this.m_IsHoveringAngleObject = false;
            this.m_updateAngleRelativeTo = AngleUpdateType.None;
            this.m_IsEditActionPending = false;
            this.m_ignoreMouseDown = false;
            // Only the waxup subtype adds possibly applicable teeth for input parts, and it does
            // so before any loop below reads ApplicableTeeth.
            if (this.m_processor is WaxupBottomProcessor)
            {
                this.m_processor.AddPossiblyApplicableToothForInputParts(true);
            }
            // Removing the handler before adding it keeps at most one subscription of this
            // handler, even when InitAsync runs again on the same instance.
            InsertionDirectionProcessor.InsertionDirectionProcessorChanged -= this.InsertionDirectionProcessor_InsertionDirectionProcessorChanged;
            InsertionDirectionProcessor.InsertionDirectionProcessorChanged += this.InsertionDirectionProcessor_InsertionDirectionProcessorChanged;
            if (Config.ApplicationSettings.CrownBottomEditInsertionDirection)
            {
                // The editor, visualizer, edit-finished handler and context-menu handler are
                // created only when insertion-direction editing is configured; the mouse handlers
                // near the end are gated by the same setting.
                this.m_insertionEditor = new CrownBottomInsertionDirectionEditor(this, this.m_processor.GetCrownBottomType());
                this.m_insertionEditor.ColorizeProblematicInsertion = true;
                this.m_insertionEditor.UnobstructedViewDuringCameraMovement = true;
                this.m_insertionEditor.ShowSecondaryArrows = Config.ApplicationSettings.CrownBottomInsertionDirectionWithSecondaryArrows;
                // A missing scene, or a scene without HasShaderSupport, makes the first
                // constructor argument false.
                this.m_visualizer = new InsertionDirectionProcessorVisualizer(this.GetScene()?.HasShaderSupport ?? false, true);
                this.m_visualizer.InitReconstructionVisualizers(this.GetJaw());

                InsertionDirectionProcessor.InsertionDirectionEditActionFinished += this.InsertionDirectionProcessor_InsertionDirectionEditActionFinished;
                this.GetScene().GetContextMenuStripContent += this.CrownBottomProcessorControl_GetContextMenuStripContent;
            }

            Scene sc = this.GetScene();
            // The null-conditional call skips the freeform reset when there is no scene.
            sc?.FreeformSettingsResetAll();

            // The undo backup is taken before missing construction parameters are generated, so
            // the stored state is the one from before that generation.
            this.Processor.UndoActionStoreBackup(persistent: false);
            this.Processor.DerivedProcessorGenerateMissingConstructionParams();

            // With this setting, the undercut toggle is forced off and removed from the layout, so
            // the user cannot turn it back on.
            if (Config.ApplicationSettings.CrownBottomHideShowUndercuts)
            {
                this.ShowUndercutsButton.IsChecked = false;
                this.ShowUndercutsButton.Visibility = Visibility.Collapsed;
            }

            ((CrownBottomProcessor)this.Processor).OnBrushUpdatedCementGap = this.OnBrushUpdatedCementGap;
            // Keys 1, 2 and 3 each switch to the cement-gap tab and target one of the three
            // brushes: from-margin gap, thickness and from-top gap.
            RegisterHotkey(new HotkeyDefinition
                           {
                               Key = System.Windows.Input.Key.D1,
                               SwitchToTab = this.cementGapTabItem,
                               TargetControl = this.FromMarginGapBrush
                           });
            RegisterHotkey(new HotkeyDefinition
                           {
                               Key = System.Windows.Input.Key.D2,
                               SwitchToTab = this.cementGapTabItem,
                               TargetControl = this.ThicknessBrush
                           });
            RegisterHotkey(new HotkeyDefinition
                           {
                               Key = System.Windows.Input.Key.D3,
                               SwitchToTab = this.cementGapTabItem,
                               TargetControl = this.FromTopGapBrush
                           });

            // Labels of AdditionalSpacing sliders
            // Uniform additional spacing overrides everything!
            if (this.m_processor.UseUniformAdditionalSpacing)
            {
                // In the uniform case only slider M gets a label; the labels and visibility of
                // slider B are left as they are, and so is the X-to-Y copy below.
                this.AdditionalSpacingSliderM.Description = DentalConfig.ConfigBase.Translation["AdditionalSpacing"];
            }
            else
            {
                // The label set depends on two switches. With CrownAdditionalSpacingMB, the labels
                // are M/B, or MB when locked. Otherwise they are X/Y, or Radial when locked.
                if (Config.ApplicationSettings.CrownAdditionalSpacingMB)
                {
                    // The processor's own nullable lock value wins; only when it is null does the
                    // application default apply. The same expression is evaluated again below.
                    if (this.m_processor.CrownAdditionalSpacingLockXY ?? Config.ApplicationSettings.CrownAdditionalSpacingLockXY)
                    {
                        this.AdditionalSpacingSliderM.Description = DentalConfig.ConfigBase.Translation["CrownSpacingMB"];
                    }
                    else
                    {
                        this.AdditionalSpacingSliderM.Description = DentalConfig.ConfigBase.Translation["CrownSpacingM"];
                    }

                    this.AdditionalSpacingSliderB.Description = DentalConfig.ConfigBase.Translation["CrownSpacingB"];
                }
                else
                {
                    if (this.m_processor.CrownAdditionalSpacingLockXY ?? Config.ApplicationSettings.CrownAdditionalSpacingLockXY)
                    {
                        this.AdditionalSpacingSliderM.Description = DentalConfig.ConfigBase.Translation["CrownSpacingRadial"];
                        this.AdditionalSpacingSliderM.ToolTip = DentalConfig.ConfigBase.Translation["CrownSpacingXY.SliderToolTip"];
                    }
                    else
                    {
                        this.AdditionalSpacingSliderM.Description = DentalConfig.ConfigBase.Translation["CrownSpacingX"];
                    }

                    this.AdditionalSpacingSliderB.Description = DentalConfig.ConfigBase.Translation["CrownSpacingY"];
                }

                // for 'LockXY' we have to hide 'Y'
                if (this.m_processor.CrownAdditionalSpacingLockXY ?? Config.ApplicationSettings.CrownAdditionalSpacingLockXY)
                {
                    this.AdditionalSpacingSliderB.Visibility = Visibility.Collapsed;
                    // With the lock active, Y is overwritten with X for each applicable tooth, so
                    // both axes carry one value. For example, X = 0.04 and Y = 0.02 become 0.04
                    // and 0.04.
                    foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
                    {
                        this.m_processor.SetConstructionParam(tooth, ConstructionParam.CrownAdditionalSpacingY,
                                                              this.m_processor.GetConstructionParam(tooth, ConstructionParam.CrownAdditionalSpacingX));
                    }
                }
            }

            // проверки с привзякой к препаратору
            if (this.m_processor is InlayBottomProcessor
                || this.m_processor is PostBottomProcessor)
            {
                // For inlay and post bottoms, the flat-tool controls need both the general setting
                // and the inlay-specific setting. The waxup subtype never shows them, and all
                // other subtypes need only the general setting.
                this.checkBoxFlatTool.Visibility = Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBox
                                                   && Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBoxInlay
                                                       ? Visibility.Visible
                                                       : Visibility.Collapsed;
                this.sliderFlatToolPercentage.Visibility = Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBox
                                                           && Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBoxInlay
                                                               ? Visibility.Visible
                                                               : Visibility.Collapsed;

                // Show BorderRunOut-stuff
                this.InlayBorderRunOutParamPanel.Visibility = Config.ApplicationSettings.InlayShowBorderRunOutParam
                                                                  ? Visibility.Visible
                                                                  : Visibility.Collapsed;
            }
            else if (this.m_processor is WaxupBottomProcessor)
            {
                this.checkBoxFlatTool.Visibility = Visibility.Collapsed;
                this.sliderFlatToolPercentage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.checkBoxFlatTool.Visibility = Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBox
                                                       ? Visibility.Visible
                                                       : Visibility.Collapsed;
                this.sliderFlatToolPercentage.Visibility = Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBox
                                                               ? Visibility.Visible
                                                               : Visibility.Collapsed;
            }

            // even if not configured to be visible: make visible and enable if already configured!
            if (this.checkBoxFlatTool.Visibility == Visibility.Collapsed &&
                Config.ApplicationSettings.ShowMillingDiameterFlatToolCheckBoxAutoShowIfEnabledAsConstructionParam &&
                this.m_processor.ApplicableTeeth.Any(tooth => this.m_processor.GetConstructionParam(tooth, ConstructionParam.MillingDiameterFlatTool) > 0))
            {
                this.checkBoxFlatTool.Visibility = Visibility.Visible;
                this.sliderFlatToolPercentage.Visibility = Visibility.Visible;
            }

            if (!Config.ApplicationSettings.ShowMillingDiameter)
            {
                this.millingBox.Visibility = Visibility.Collapsed;
            }

            if (this.m_processor.BlockoutAndMillingDisabledAtAllAndCannotBeEnabled)
            {
                // The undercut tab is removed from the tab control entirely, not merely collapsed.
                this.tabControl.Items.Remove(this.undercutTabItem);
            }

            bool isInlayProcessor =
                this.m_processor is InlayBottomProcessor;
            // The vertical-down extension is offered to non-inlay processors only. Inlay
            // processors also get the slider disabled and its value cleared, and the slider is
            // collapsed in every case that does not show it.
            if (Config.ApplicationSettings.ShowCrownBorderVerticalDown && !isInlayProcessor)
            {
                // CrownFromBorderVerticalDown
                this.CrownBorderHelpImg.Height = 86;
                this.CrownBorderHelpImg.Source = ConfigBase.Icon["CrownBorderHelpImgExt"];
            }
            else
            {
                if (isInlayProcessor)
                {
                    this.PreparationMarginDownExtensionSlider.IsEnabled = false;
                    this.PreparationMarginDownExtensionSlider.Value = null;
                }
                this.PreparationMarginDownExtensionSlider.Visibility = Visibility.Collapsed;
            }

            // Shows all crown bottoms
            foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                // The crown bottom of each tooth is made visible at the editing opacity. Its
                // previous visibility is saved first, and teeth without a crown bottom are
                // skipped.
                ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                if (crownBottom != null)
                {
                    this.SaveVisibilityFlag(crownBottom);
                    crownBottom.Visible = true;
                    crownBottom.Opacity = this.OpacityForEditing;
                }

                // Hides all undercuts, shells, BDCs and cavities
                foreach (ToothPart filter in tooth.GetAllPartsByType(ToothPartTypeCollection.Adapted
                                                                                           .Join(new ToothPartTypeCollection(ToothPartType.Shell, ToothPartType.CavityConnectionSurface))
                                                                                           .Join(ToothPartTypeCollection.BiteRegisterParts)
                                                                                           .Join(ToothPartTypeCollection.Pontics)))
                {
                    if (filter.PartType != ToothPartType.InsetAntagonist) //keeps antagonist visible
                    {
                        this.SaveVisibilityFlag(filter);
                        filter.Visible = false;
                    }
                }
            }

            // For waxup bottoms, the transparency, mouse-collider and visibility flags of every
            // part in the jaw are saved, not only of the parts that get hidden. The partial-waxup
            // types, the three incisor types and the shell are then hidden.
            if (this.m_processor is WaxupBottomProcessor)
            {
                foreach (ToothPart part in this.GetJaw().AllParts)
                {
                    this.SaveTransparencyAndMouseColliderFlag(part);
                    this.SaveVisibilityFlag(part);

                    if (part.PartType == ToothPartType.PartialWaxupOriginal
                        || part.PartType == ToothPartType.PartialWaxup
                        || part.PartType == ToothPartType.PartialWaxupRigid)
                    {
                        part.Visible = false;
                    }
                    else if (part.PartType == ToothPartType.IncisorFn
                             || part.PartType == ToothPartType.IncisorFp
                             || part.PartType == ToothPartType.IncisorRn
                            || part.PartType == ToothPartType.Shell)
                    {
                        part.Visible = false;
                    }
                }
            }

            // The part types to hide are gathered from several settings, and a single pass over
            // the jaw then hides them.
            ToothPartTypeCollection toothPartTypesToHide = new ToothPartTypeCollection();
            if (Config.ApplicationSettings.CrownBottomHideAntagonist)
            {
                toothPartTypesToHide.Add(ToothPartType.Antagonist);

                // The jaw is chosen from the UniversalId values of the applicable teeth. Teeth 3
                // and 8 give lower=true and upper=false, so AllPartsOfOneJaw(false) is hidden.
                // Teeth 3 and 19 set both flags, so nothing is hidden; teeth 15 and 16 set
                // neither.
                bool hideLowerParts = this.m_processor.ApplicableTeeth.Any(tooth => tooth.UniversalId <= 14);
                bool hideUpperParts = this.m_processor.ApplicableTeeth.Any(tooth => tooth.UniversalId >= 17);

                if (hideUpperParts || hideLowerParts)
                {
                    // do not hide anything when processing lower and upper jaw that are both visible ("preview")
                    if (hideUpperParts != hideLowerParts)
                    {
                        foreach (ToothPart part in this.GetJaw().AllPartsOfOneJaw(!hideLowerParts))
                        {
                            // Only parts that are currently visible get their flag saved and are
                            // hidden, which leaves the saved state of already hidden parts
                            // untouched.
                            if (part.Visible)
                            {
                                this.SaveVisibilityFlag(part);
                                part.Visible = false;
                            }
                        }
                    }
                }
            }

            // The waxup scan is never hidden for the waxup subtype, because that subtype edits
            // against it.
            if (Config.ApplicationSettings.CrownBottomHideWaxupScan && !(this.m_processor is WaxupBottomProcessor))
            {
                toothPartTypesToHide.Add(ToothPartType.Waxup);
            }

            if (Config.ApplicationSettings.CrownBottomHideSituScan)
            {
                toothPartTypesToHide.Add(ToothPartType.Masseter);
            }

            if (Config.ApplicationSettings.CrownBottomHideGingivaScan)
            {
                toothPartTypesToHide.Add(ToothPartType.Gingiva);
            }

            if (toothPartTypesToHide.Count > 0)
            {
                // As with the antagonist, only parts that are visible at this point are recorded
                // and hidden.
                foreach (ToothPart filter in this.GetJaw().AllPartsOfType(toothPartTypesToHide))
                {
                    if (filter.Visible)
                    {
                        this.SaveVisibilityFlag(filter);
                        filter.Visible = false;
                    }
                }
            }

            // AbutmentScrew: hide implant-attached parts and connector surfaces and show fixation hole
            if (this.m_processor is AbutmentScrewChannelManualBottomProcessor proc)
            {
                foreach (Tooth tooth in proc.ApplicableTeeth)
                {
                    foreach (ToothPart toothPart in tooth.GetAllPartsByType(
                                 ToothPartTypeCollection.AttachedToImplants
                                                        .Join(new ToothPartTypeCollection(
                                                                  ToothPartType.BridgeConnectorSurfaceTB,
                                                                  ToothPartType.BridgeConnectorSurfaceBH,
                                                                  ToothPartType.InsetAntagonist)))
                            )
                    {
                        this.SaveVisibilityFlag(toothPart);
                        toothPart.Visible = false;
                    }

                    // The indexer result is null-checked because a tooth may have no fixation
                    // hole. Here the part is made visible before its flag is saved, unlike in the
                    // other loops.
                    ToothPart abutmentScrew = tooth[ToothPartType.AbutmentScrewFixationHole];
                    if (abutmentScrew != null)
                    {
                        abutmentScrew.Visible = true;
                        this.SaveVisibilityFlag(abutmentScrew);
                    }
                }
            }

            // The brush stays enabled only if the setting allows it and at least one tooth has
            // CementGapFromSlider above -2. Values of -2 and -2 disable it; -2 and 0.05 enable it.
            bool brushFeatureDisabled = true;
            if (!Config.ApplicationSettings.CementGapBrushDisabled)
            {
                foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
                {
                    if (this.m_processor.GetConstructionParam(tooth, ConstructionParam.CementGapFromSlider) > -2)
                    {
                        brushFeatureDisabled = false;
                        break;
                    }
                }
            }
            else
            {
                brushFeatureDisabled = true;
            }

            if (brushFeatureDisabled)
            {
                this.FromMarginGapBrush.Visibility = Visibility.Collapsed;
                this.ThicknessBrush.Visibility = Visibility.Collapsed;
                this.FromTopGapBrush.Visibility = Visibility.Collapsed;
                // _BrushFeatureIsDisabled records the outcome together with the collapsed brush
                // buttons.
                this._BrushFeatureIsDisabled = true;
                if (Config.ApplicationSettings.CementGapBrushDisabledAlwaysShowTopSlider)
                {
                    // Collapsing the brushes can still leave the additional-gap ruler shown when
                    // this setting asks for it.
                    this.ShowAdditionalGapRuler(true);
                }
            }

            // The scene is redrawn with the visibility changes above before milling modes and
            // slider values are loaded.
            this.GetScene().EnforceDrawNow();

            // disable blocking-out cement-gap deactivation during finalize of first action
            ((CrownBottomProcessor)this.Processor).m_FinalizeActionBlocksOutCementGapIfNecessary = false;

            // Milling and blockout modes are set before LoadParameters2Sliders, and the lock
            // checks below read the slider values that loading produces.
            this.SetMillingModeAndBlockoutMode(this.Processor.ApplicableTeeth);
            this.LoadParameters2Sliders();

            if (!Config.ApplicationSettings.CrownAdditionalSpacingLockAxialRadialVisible)
            {
                this.cbLockAxialRadial.Visibility = Visibility.Collapsed;
            }
            // The axial/radial lock is pre-checked only when the setting enables it, both sliders
            // exist and their loaded values are equal; otherwise the checkbox keeps its state.
            if (Config.ApplicationSettings.CrownAdditionalSpacingLockAxialRadialEnabled
                && this.AdditionalSpacingSliderO != null
                && this.AdditionalSpacingSliderM != null
                && this.AdditionalSpacingSliderO.Value == this.AdditionalSpacingSliderM.Value)
            {
                this.cbLockAxialRadial.IsChecked = true;
            }

            // parameter UntouchableAngle and other common angle parameters
            this.UntouchableSlider.Value =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.CrownUntouchableAngle);
            this.undercutAngleSlider.Value =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.CrownBottomUndercutAngle);
            this.AngleBetweenTeethLimitSlider.Value =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.CrownBottomAngleBetweenTeethLimit);
            this.AngleToAverageLimitSlider.Value =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.CrownBottomAngleToAverageLimit);

            double? millingDiameter =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.MillingDiameter);
            double? blockoutThickness =
                this.m_processor.GetCommonParameterForApplicableTeeth(ConstructionParam.BlockOutThickness);
            // Only an actual common milling diameter of 0 unchecks milling anticipation; a null
            // result leaves the checkbox as it was.
            if (millingDiameter.HasValue && millingDiameter.Value == 0)
            {
                this.checkBoxAnticipateMilling.IsChecked = false;
            }

            // now it should really be the time...
            this.CheckForProperlyDefinedInsertionDirection();

            // The checkbox gets a tri-state value from the teeth. Flat-tool values of 0.3 and 0.3
            // give true, 0 and 0 give false, and 0.3 then 0 gives null and stops the loop early.
            if (this.checkBoxFlatTool.Visibility == Visibility.Visible)
            {
                // initialize checkbox to neutaral state - "true", "false" or "undefined"
                bool? flatToolStateOfAllTeeth = null;
                foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
                {
                    bool flatToolOnThisTooth =
                        this.m_processor.GetConstructionParam(tooth, ConstructionParam.MillingDiameterFlatTool) > 0;

                    if (!flatToolStateOfAllTeeth.HasValue)
                    {
                        // first tooth gets to decide
                        flatToolStateOfAllTeeth = flatToolOnThisTooth;
                    }
                    else if (flatToolStateOfAllTeeth.Value != flatToolOnThisTooth)
                    {
                        // for all following teeth: if they decide differenty then set to undefined
                        flatToolStateOfAllTeeth = null;
                        break;
                    }
                }

                this.checkBoxFlatTool.IsChecked = flatToolStateOfAllTeeth;
                // The change handler is invoked directly with null sender and arguments, so
                // whatever it does on a real change also runs for the initial state; the handler
                // must therefore accept nulls.
                this.checkBoxFlatTool_CheckedChanged(null, null);
            }

            // Vertex coloring is switched on for each crown bottom before the last-used brush and
            // the zone state are restored.
            foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                if (crownBottom != null)
                {
                    crownBottom.Visible = true;
                    crownBottom.UseVertexColoring = true;
                    crownBottom.Opacity = this.OpacityForEditing;
                }
            }

            this.ActivateLastUsedBrush();
            this.RestoreAnotherZonesState();

            // thread context switch...
            await this.ApplyCurrentChanges(false, null, null);

            // assume we're on main thread again...
            List<ToothPart> stitches = new List<ToothPart>();

            // show affected stitch
            // in case of zero undercuts there is no part and no stitches
            foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
            {
                // Each crown bottom is looked up again after the await, so the display settings
                // and the zoom use the part the processor holds at that moment.
                ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                if (crownBottom != null)
                {
                    stitches.Add(crownBottom);

                    crownBottom.Visible = true;
                    crownBottom.UseVertexColoring = true;
                    crownBottom.Opacity = this.OpacityForEditing;
                }
            }

            // set new BoundingBoxes
            if (stitches.Count > 0)
            {
                // The first part's view-aligned box is extended by those of the other parts, and
                // the camera zooms out until the combined box is fully visible. Without crown
                // bottoms, the zoom is skipped.
                OBox3 bigBoundingBox =
                    stitches[0].GetBoundingBoxO_XY(this.GetScene().ViewDirection);
                for (int i = 1; i < stitches.Count; i++)
                {
                    bigBoundingBox.ExtendBy(
                                            stitches[i].GetBoundingBoxO_XY(this.GetScene().ViewDirection),
                                            false);
                }

                this.GetScene().ZoomOutUntilFullyVisible(bigBoundingBox);
            }

            this.updateBlockoutTooltips();

            // InsertionDirections
            if (Config.ApplicationSettings.CrownBottomEditInsertionDirection)
            {
                // Subscribes on every applicable tooth that has a crown bottom, like the loops
                // above.
                foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
                {
                    // Only crown bottoms get the per-part mouse-down handler; the scene-wide
                    // object and mouse handlers are attached once after the loop.
                    ToothPart crownBottom = this.m_processor.GetCrownBottom(tooth);
                    if (crownBottom != null)
                    {
                        crownBottom.OnMouseDownObject += this.ToothPart_OnMouseDownObject;
                    }
                }

                this.GetScene().OnMouseDownObject += this.Scene_OnMouseDownObject;

                this.GetScene().MouseDown += this.Scene_MouseDown;
            }

            // A setting of 0 shows no insertion axes; any other value is passed to
            // ShowAxisInsertion.
            if (Config.ApplicationSettings.CrownBottomProcessorShowAxes != 0)
            {
                InsertionDirectionProcessor.ShowAxisInsertion(this.m_processor.ApplicableTeeth,
                                                              Config.ApplicationSettings.CrownBottomProcessorShowAxes);
            }

            this.UpdateParameterTipPanelVisibility();

            // Exists marks ApplicableTeeth as a List. The apply button is enabled when any tooth
            // has manual construction actions, and it is never disabled here.
            if (this.m_processor.ApplicableTeeth.Exists(t => t.GetConstructionActionOfThisToothManual().Count > 0))
            {
                this.ApplyButton.IsEnabled = true;
            }

            this.updateBtnBlockOutCementGapNow();

            if (Config.ApplicationSettings.CrownBottomTestMeshTopologyAndSelfIntersectionsAtEnd)
            {
                // The lambda ignores its tooth argument and writes the same two checks for each
                // tooth in ApplicableTeeth. ShowProcessorExceptionErrors then follows, because
                // automatic throwing was turned off at the start.
                IProcessor.RunOnTeeth(this.m_processor.ApplicableTeeth, (_) =>
                                                                        {
                                                                            // ReSharper disable once PossibleNullReferenceException
                                                                            this.m_processor.UncheckedEulerCharacteristicNumber.Write(
                                                                                                                                      "UncheckedEulerCharacteristicNumberMain"
                                                                                                                                     );

                                                                            // ReSharper disable once PossibleNullReferenceException
                                                                            this.m_processor.Processor_CrownBottom_SelfIntersection_Test.Write(
                                                                                                                                               "CheckSelfIntersectionMain"
                                                                                                                                              );
                                                                        });

                this.ShowProcessorExceptionErrors();
            }

            this.FlatToolUpdateToolTip();

            // The flag is set only after everything above, the awaited apply step included, has
            // finished.
            this.m_IsInitialized = true;
        }
    }
}
