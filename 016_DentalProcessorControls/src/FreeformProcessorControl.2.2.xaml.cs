/*
 * Activates the freeform editing control for its processor in one long pass. It checks that there
 * are teeth to work on and prepares the processor. It then shapes the tabs, buttons, sliders and
 * 3D part states by the processor's concrete type and the application settings. Part visibility,
 * opacity and mouse-collider states are recorded through the Save... helpers before they change,
 * and every part to modify is wired to the mouse handlers and the shared undo/redo information
 * before left-button freeforming is switched on. The adaptation tools are then set up from an
 * adjusting-occlusions processor, automatic adaptation may run, and a visible tab is selected
 * before hotkeys are registered; later sections read visibilities set by earlier ones, so their
 * order matters.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalProcessorControls
{
    public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {

        public async Task ActivateAsync()
        {
            // Activation needs at least one applicable tooth. Several later steps index
            // ApplicableTeeth[0] directly, and this check keeps that index in range.
            if (this.m_processor.ApplicableTeeth.Count < 1)
            {
                throw new Exception("FreeformProcessor.StartAction() called, but applicable teeth count < 1");
            }

            // Removing the handler before adding it keeps a single subscription if the control is
            // activated more than once, because removing a handler that is not attached does
            // nothing for a C# event. The same remove-then-add pattern is used for the part and
            // viewer events below.
            this.m_processor.OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired -= this.M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;
            this.m_processor.OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired += this.M_processor_OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;
            this.AsyncAwaitHelper.OnIsRunningChanged += this.AsyncAwaitHelper_OnIsRunningChanged;

            // These settings can only switch options off here. When a setting is true, the control
            // keeps the state its markup gave it.
            if (!ApplicationSettings.FreeformShowBrush)
            {
                this.checkBoxShowBrush.IsChecked = false;
            }
            if (!ApplicationSettings.FreeformAdaptWithBrush)
            {
                this.popupOcclusal.Visibility = Visibility.Collapsed;
                this.popupApproximal.Visibility = Visibility.Collapsed;
            }
            if (!ApplicationSettings.FreeformAdaptApproximalAllowCutterMode)
            {
                this.AdaptToDiskCheckBox.Visibility = Visibility.Collapsed;
            }

            // For face models the two anatomic deformation buttons get face-model icons and texts
            // and serve as large-region and small-region tools. The ridge, entire-tooth,
            // movement-restriction and adaptation controls are hidden.
            if ((this.m_processor != null) && (this.m_processor is FaceModelProcessor))
            {
                this.DeformToothPartsImg.Source = (ImageSource)ConfigBase.Icon["FreeformFaceModelHugeRegion"];
                this.DeformToothPartsImg.Tag = "VisualTreeConfigurator.Ignore";
                this.labelDeformToothParts.Text = Translation["FreeformFaceModelHugeRegion"];
                this.DeformToothParts.ToolTip = Translation["FreeformFaceModelHugeRegion.Tooltip"];
                this.DeformCuspsImg.Tag = "VisualTreeConfigurator.Ignore";
                this.DeformCuspsImg.Source = (ImageSource)ConfigBase.Icon["FreeformFaceModelSmallRegion"];
                this.labelDeformCusps.Text = Translation["FreeformFaceModelSmallRegion"];
                this.DeformCuspTips.ToolTip = Translation["FreeformFaceModelSmallRegion.Tooltip"];
                this.panelAnatMovementRestrictionAndFixedLabels.Visibility = Visibility.Collapsed;
                this.DeformRidge.Visibility = Visibility.Collapsed;
                this.DeformEntireTooth.Visibility = Visibility.Collapsed;
                this.tabItemAdaptation.Visibility = Visibility.Collapsed;
            }

            // PrepareAction runs before anything queries the scene or the parts to modify. The
            // selection-changed handler is then called directly with null arguments, so the
            // tab-dependent setup is applied for the tab that is already selected, without waiting
            // for a click.
            this.m_processor.PrepareAction();
            this.m_prepareActionExecuted = true;
            this.TabControl_SelectionChanged(null, null);
            Scene = this.m_processor.GetScene();
            // The current transparency, mouse-collider and visibility state is recorded here.
            // These calls must stay ahead of every opacity, collider or visibility assignment in
            // this method.
            this.SaveTransparencyAndMouseColliderFlag();
            this.SaveVisibilityFlags();
            if (this.IsSurgicalGuideFreeformProcessorBase)
            {
                this.ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
            }

            // When a scene exists, tooth selection is blocked. The mouse wheel with Shift drives
            // the brush slider and with Control drives the strength slider, each stepping by its
            // large change.
            if (this.GetScene() != null)
            {
                this.ToothSelectionDisabled = true;
                this.GetScene().MouseWheelShiftSlider = this.BrushSlider;
                this.GetScene().MouseWheelControlSlider = this.StrengthSlider;
                this.StrengthSlider.DoMouseWheelUseLargeChange = true;
                this.BrushSlider.DoMouseWheelUseLargeChange = true;
            }

            // The attachment tab is either hidden or, when it is shown, the data of the parts to
            // modify are stored as a backup and synchronized before anything is edited.
            if (!this.ShowAttachmentTab)
            {
                this.tabAttachments.Visibility = Visibility.Collapsed;
            }
            else
            {
                ToothPart.Backup_StoreData_And_Synchronize(this.m_processor.GetAllPartsToModify(true));
            }

            // Each part to modify is made visible, checked for a pending minimum-thickness update,
            // and hooked once to mesh-change notifications.
            foreach (var part in this.Processor.GetAllPartsToModify(true))
            {
                Console.WriteLine(part.Name);
                if (!part.Visible)
                {
                    part.Visible = true;
                }

                // A NaN remaining error means no stored result. An error above the warning
                // threshold raises the control flag and stores 1 in the part's mesh data unless a
                // positive value is already there; with a threshold of 0.05 and an error of 0.08,
                // 1 is stored. Any non-zero stored value, including one left by an earlier step,
                // then raises the same flag.
                double remainingError = MinThicknessMarkerMaker.GetLastAssureThicknessRemainingError(part);
                if ((!double.IsNaN(remainingError)) && (remainingError > ApplicationSettings.MinThicknessShowWarningOnRemainingErrorThreshold))
                {
                    this.needMinThicknessUpdateFromPreviousSteps = true;
                    if (part.GetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate").GetValueOrDefault(0) <= 0)
                    {
                        part.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                    }
                }
                if (part.GetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate").GetValueOrDefault(0) != 0)
                {
                    this.needMinThicknessUpdateFromPreviousSteps = true;
                }

                part.OnMeshChanged -= this.p_OnMeshChanged;
                part.OnMeshChanged += this.p_OnMeshChanged;
                // A resend delay is installed only when the maximum delay is below 500, and it is
                // set to one third of that maximum. A setting of 300 gives 100; a setting of 500
                // or more leaves the part's handler delay unchanged.
                if (ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeightVisualizeDuringFreeformInteractionDelayMax < 500)
                {
                    part.OnMeshChangedHandlerSetSendAgainLaterDelay(this, ApplicationSettings.FreeformAbutmentAlwaysRestrictMaximumHeightVisualizeDuringFreeformInteractionDelayMax / 3);
                }

                // A prosthetic tooth's collider part may have its opacity capped and may be
                // hidden, and it is always made passive for the mouse. Each state is saved just
                // before it changes. With a cap of 0.3, a collider at 0.8 drops to 0.3, while one
                // at 0.2 keeps its opacity; a cap of 0 or less turns the cap off.
                if (part.PartType == ToothPartType.ProstheticTooth)
                {
                    ToothPart collider = part.Tooth[ToothPartType.ProstheticToothCollider];
                    if (collider != null)
                    {
                        if ((ApplicationSettings.TotalProsthesisProstheticToothFreeformColliderOpacityMax > 0) && (collider.Opacity > ApplicationSettings.TotalProsthesisProstheticToothFreeformColliderOpacityMax))
                        {
                            this.SaveTransparencyFlag(collider, false);
                            collider.Opacity = ApplicationSettings.TotalProsthesisProstheticToothFreeformColliderOpacityMax;
                        }
                        if (ApplicationSettings.TotalProsthesisProstheticToothFreeformColliderHide)
                        {
                            this.SaveVisibilityFlag(collider, false);
                            collider.Visible = false;
                        }
                        this.SaveMouseColliderFlag(collider, false);
                        collider.IsMouseCollider = MouseColliderState.Passive;
                    }
                }
            }

            // changedSomething is a field of this control and is only read here. When it is
            // already set at activation, a warning notification is shown under the control title.
            if (this.changedSomething)
            {
                SolverenNotification.Show("OldUnfinishedDesignsOnStartWarning", this.Title, MessageBoxImage.Warning, true);
            }

            // The thickness checkbox starts hidden. The merged and gingiva branches further down
            // make it visible again when their conditions hold.
            this.checkBoxVisualizeThickness.Visibility = Visibility.Collapsed;
            if ((this.m_processor is OrthoFreeformToothProcessor) || (this.m_processor is OrthoFreeformBracketProcessor))
            {
                this.tabItemAnatomic.Visibility = Visibility.Collapsed;
            }

            #region Bite splint and offset substructure
            // A case counts as a bite splint when the processor is the bite splint processor
            // itself, or when it is a merged processor with at least one bite splint part to
            // modify.
            bool isBiteSplint = (this.m_processor is FreeformBiteSplintProcessor) ||
                                ((this.m_processor is FreeformMergedProcessor) && this.m_processor.GetAllPartsToModify(false).Any(each => each.PartType == ToothPartType.BiteSplint));
            // Bite splints and offset substructures are edited without the pontic and approximal
            // adaptation buttons. Occlusion is preselected, scan data of the other jaw is hidden,
            // and the parts to modify are made fully opaque.
            if (isBiteSplint || this.IsFreeformOffsetSubstructureCase)
            {
                this.tbOcclusion.IsChecked = true;
                this.tbPontic.Visibility = Visibility.Collapsed;
                this.tbApproximal.Visibility = Visibility.Collapsed;
                this.gridAdaptButtons.Visibility = Visibility.Collapsed;

                foreach (ToothPart scandataPart in this.Processor.GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw)) //scan data of other jaw can be hidden
                {
                    // ApplicableTeeth[0] is valid because activation throws earlier when there are
                    // no applicable teeth. Scan data is hidden only when it lies in a different
                    // jaw than that first tooth.
                    if (!scandataPart.IsInSameJaw(this.Processor.ApplicableTeeth[0]))
                    {
                        scandataPart.Visible = false;
                    }
                }
                foreach (var part in this.Processor.GetAllPartsToModify(false))
                {
                    part.Opacity = 1.0;
                }

                if (!ApplicationSettings.EnableFreeformPaintAndPullForBiteSplints)
                {
                    this.tabItemAnatomic.Visibility = Visibility.Collapsed;
                }
                if (this.m_processor is FreeformMergedProcessor)
                {
                    this.tabItemAdaptation.Visibility = Visibility.Collapsed;
                }

                // Only a true bite splint shows and checks the cut-on-bottom option. An offset
                // substructure case hides it and unchecks it.
                if (isBiteSplint)
                {
                    this.panelCutOnBiteSplintBottom.Visibility = Visibility.Visible;
                    this.cbAttachmentCutOnBiteSplintBottom.IsChecked = true;
                }
                else
                {
                    this.panelCutOnBiteSplintBottom.Visibility = Visibility.Collapsed;
                    this.cbAttachmentCutOnBiteSplintBottom.IsChecked = false;
                }

                this.expanderPresents.IsExpanded = true;
                this.expanderPresents.IsEnabled = true;
                this.DeformCuspTips.Visibility = Visibility.Collapsed;
                this.DeformRidge.Visibility = Visibility.Collapsed;
                this.DeformToothPartsImg.Visibility = Visibility.Collapsed;
                this.DeformProstheticBasePartsImg.Visibility = Visibility.Visible;
                this.DeformEntireToothImg.Visibility = Visibility.Collapsed;
                this.DeformEntireProstheticBaseImg.Visibility = Visibility.Visible;
                this.panelAnatMovementRestrictionAndFixedLabels.Visibility = Visibility.Collapsed;
                this.DeformToothParts.ToolTip = null;
                this.labelDeformToothParts.Text = Translation["SmallDeformVirtualGingivaDesignBase"];
                this.DeformEntireTooth.ToolTip = null;
                this.labelDeformEntireTooth.Text = Translation["HugeDeformVirtualGingivaDesignBase"];

                // The thickness group is removed from both possible parent panels before it is
                // added to the anatomic group, because a WPF element can have only one parent.
                // Removing it from a panel that does not hold it does nothing, so the group ends
                // up in the anatomic group exactly once.
                this.VirtualGingivaAnatomicGroup.Children.Remove(this.GingivaThicknessFreeGroup);
                this.VirtualGingivaFreeGroup.Children.Remove(this.GingivaThicknessFreeGroup);
                this.VirtualGingivaAnatomicGroup.Children.Add(this.GingivaThicknessFreeGroup);
                this.GingivaThicknessFreeGroup.Visibility = Visibility.Visible;
                this.GingivaThicknessFreeGroupWithoutChaeckBox.Visibility = Visibility.Collapsed;

                // Offset substructures offer hold-bottom only when some offset substructure part
                // has Bottom among its static feature labels and that label also exists on its
                // mesh. Otherwise the checkbox is hidden and unchecked. When it stays visible, the
                // hold is applied at once.
                if (this.IsFreeformOffsetSubstructureCase)
                {
                    bool hideHoldBottom = true;
                    foreach (var part in this.m_processor.GetAllPartsToModify(false))
                    {
                        if ((part.PartType == ToothPartType.OffsetSubstructure) &&
                            ((part.FreeformStaticFeatureLabels & FeatureLabel.Bottom) == FeatureLabel.Bottom) &&
                            MeshFactoryDotNet.IsFeatureLabelExists(part, FeatureLabel.Bottom))
                        {
                            hideHoldBottom = false;
                        }
                    }

                    if (hideHoldBottom)
                    {
                        this.FreeformGingivaHoldBottom.Visibility = Visibility.Collapsed;
                        this.FreeformGingivaHoldBottom.IsChecked = false;
                    }
                    else if (this.FreeformGingivaHoldBottom.Visibility == Visibility.Visible)
                    {
                        this.FreeformHoldBottom();
                    }
                }
            }
            #endregion

            // The model processor first hides every part of the jaw and then shows only the parts
            // to modify, so the two loops must run in this order. Bottom, preparation margin and
            // preparation are added to those parts' static labels, and the fix-preparations option
            // starts checked.
            if (this.m_processor is FreeformModelProcessor)
            {
                this.tabItemAnatomic.Visibility = Visibility.Collapsed;
                this.chbFreeformModelProcessorFixPreparations.Visibility = Visibility.Visible;
                this.chbFreeformModelProcessorFixPreparations.IsChecked = true;
                foreach (var part in this.Processor.GetJaw().AllParts)
                {
                    part.Visible = false;
                }
                foreach (var part in this.Processor.GetAllPartsToModify(false))
                {
                    part.Visible = true;
                    part.FreeformStaticFeatureLabels |= FeatureLabel.Bottom | FeatureLabel.PreparationMargin | FeatureLabel.Preparation;
                }
            }

            // Prosthetic base editing, either directly or through a merged processor with a
            // prosthetic base part, switches the deformation buttons to the prosthetic base icons
            // and texts. It hides the adaptation tab and the cusp, ridge and movement-restriction
            // controls.
            if ((this.m_processor is FreeformProstheticBaseProcessor) ||
                ((this.m_processor is FreeformMergedProcessor) && this.m_processor.GetAllPartsToModify(false).Any(each => each.PartType == ToothPartType.ProstheticBase)))
            {
                this.tabItemAdaptation.Visibility = Visibility.Collapsed;
                this.DeformCuspTips.Visibility = Visibility.Collapsed;
                this.DeformRidge.Visibility = Visibility.Collapsed;
                this.DeformToothPartsImg.Visibility = Visibility.Collapsed;
                this.DeformProstheticBasePartsImg.Visibility = Visibility.Visible;
                this.DeformEntireToothImg.Visibility = Visibility.Collapsed;
                this.DeformEntireProstheticBaseImg.Visibility = Visibility.Visible;
                this.panelAnatMovementRestrictionAndFixedLabels.Visibility = Visibility.Collapsed;
                this.DeformToothParts.ToolTip = Translation["DeformProstheticBaseParts.ToolTip"];
                this.labelDeformToothParts.Text = Translation["DeformProstheticBaseParts"];
                this.DeformEntireTooth.ToolTip = Translation["DeformEntireProstheticBase.ToolTip"];
                this.labelDeformEntireTooth.Text = Translation["DeformEntireProstheticBase"];
            }

            #region Gingiva thickness
            MinMaxDouble? thicknessThresholds = null;
            MinMaxDouble? thicknessLimits = null;
            // The gingiva thickness controls are set up only for the wax-up base processor or when
            // the processor's thickness visualization flag has a value. Both the current
            // thresholds and their limits must also be known; otherwise the whole region is
            // skipped.
            if ((this.m_processor is FreeformVirtualWaxUpBaseProcessor) || this.m_processor.GingivaThicknessVisualizationEnabled.HasValue)
            {
                thicknessThresholds = this.m_processor.GingivaThicknessVisualizationThresholdsCurrently;
                if (thicknessThresholds.HasValue)
                {
                    thicknessLimits = this.m_processor.GingivaThicknessVisualizationThresholdLimits;
                    if (thicknessLimits.HasValue)
                    {
                        this.MaxGingivaThicknessFreeSlider.ShowLimitWarnings = false;
                        this.GingivaThicknessFreeGroup.Visibility = Visibility.Visible;

                        double currentMinThickness = 0;
                        double highestMinThicknessMaximum = 0;
                        double highestMinThicknessMinimum = 0;
                        var virtualGingivaTeeth = new List<Tooth>();
                        bool enforcingDisabled = false;
                        bool? enforcingMayBeDisabled = null;
                        bool? enforcingMayBeEnabled = null;
                        bool hasVirtualGingiva = false;
                        bool hasProstheticBase = false;

                        // One pass over the applicable teeth records whether prosthetic base and
                        // virtual gingiva parts are present and adds Bottom to each virtual
                        // gingiva part's static labels. For teeth that also have a virtual gingiva
                        // part, it gathers the minimum-thickness parameter, its limits and the
                        // enforcement level.
                        foreach (var tooth in this.m_processor.ApplicableTeeth)
                        {
                            ToothPart part = this.Processor.GetPartToModify(tooth);
                            bool isProstheticBasePart = (part != null) && ((part.PartType == ToothPartType.ProstheticBase) || (part.PartType == ToothPartType.DentureBase));
                            if (isProstheticBasePart)
                            {
                                hasProstheticBase = true;
                            }

                            bool isVirtualGingivaPart = (part != null) && ((part.PartType == ToothPartType.VirtualGingiva) || (part.PartType == ToothPartType.MergedVirtualGingiva));
                            if (isVirtualGingivaPart)
                            {
                                part.FreeformStaticFeatureLabels |= FeatureLabel.Bottom;
                                hasVirtualGingiva = true;
                            }

                            if (isVirtualGingivaPart && (tooth[ToothPartType.VirtualGingiva] != null))
                            {
                                virtualGingivaTeeth.Add(tooth);
                                // Each of the three thickness values keeps the largest positive
                                // value over all teeth, and NaN or values of 0 or less are
                                // skipped. With current values 0.5 and 0.8 the current minimum
                                // becomes 0.8; if no tooth has a positive value, it stays 0.
                                double paramValue = tooth.GetConstructionParam(ConstructionParam.MinimumVirtualGingivaThickness);
                                if ((!double.IsNaN(paramValue)) && (paramValue > 0))
                                {
                                    currentMinThickness = Math.Max(paramValue, currentMinThickness);
                                }
                                paramValue = tooth.GetConstructionParamMaximum(ConstructionParam.MinimumVirtualGingivaThickness);
                                if ((!double.IsNaN(paramValue)) && (paramValue > 0))
                                {
                                    highestMinThicknessMaximum = Math.Max(paramValue, highestMinThicknessMaximum);
                                }
                                paramValue = tooth.GetConstructionParamMinimum(ConstructionParam.MinimumVirtualGingivaThickness);
                                if ((!double.IsNaN(paramValue)) && (paramValue > 0))
                                {
                                    highestMinThicknessMinimum = Math.Max(paramValue, highestMinThicknessMinimum);
                                }

                                // The enforcement parameter is read as a signed level. NaN or 0
                                // falls back to 1 or -1, depending on the default setting. A level
                                // of -2 or less forbids enabling, 2 or more forbids disabling, and
                                // -1 or less means disabled. Because enforcingDisabled is
                                // reassigned for each tooth, it reflects the last virtual gingiva
                                // tooth; a level of -2 gives enforcingMayBeEnabled false and
                                // enforcingDisabled true.
                                paramValue = tooth.GetConstructionParam(ConstructionParam.EnforceMinimumVirtualGingivaThickness);
                                if (double.IsNaN(paramValue) || (paramValue == 0))
                                {
                                    paramValue = ApplicationSettings.FreeformGingivaEnforceThicknessPerDefault ? 1 : -1;
                                }
                                if (paramValue <= -2)
                                {
                                    enforcingMayBeEnabled = false;
                                }
                                else if (paramValue >= 2)
                                {
                                    enforcingMayBeDisabled = false;
                                }
                                enforcingDisabled = paramValue <= -1;
                            }
                        }

                        // When any tooth had a positive minimum, every virtual gingiva tooth is
                        // set to the largest one, so they all share one value after activation.
                        // With 0.5 and 0.8, both teeth end at 0.8.
                        if (currentMinThickness > 0)
                        {
                            foreach (var tooth in virtualGingivaTeeth)
                            {
                                tooth.SetConstructionParam(ConstructionParam.MinimumVirtualGingivaThickness, currentMinThickness);
                            }
                        }

                        // A mockup here means at least one applicable tooth has a mockup
                        // reconstruction type. In addition, the processor is neither a wax-up base
                        // nor a prosthetic base processor, and no prosthetic base or virtual
                        // gingiva part was found.
                        bool isMockup = this.m_processor.ApplicableTeeth.Any(each => ReconstructionTypeCollection.Mockups.Contains(each.ReconstructionType)) &&
                                        !(this.m_processor is FreeformVirtualWaxUpBaseProcessor) &&
                                        !(this.m_processor is FreeformProstheticBaseProcessor) &&
                                        !hasProstheticBase && !hasVirtualGingiva;

                        this.GingivaDesignFalseColorBarThicknessFree.MinValue = thicknessThresholds.Value.Min;
                        this.GingivaDesignFalseColorBarThicknessFree.MaxValue = thicknessThresholds.Value.Max;

                        bool isVirtualWaxUpBase = false;
                        if (this.m_processor is FreeformVirtualWaxUpBaseProcessor)
                        {
                            isVirtualWaxUpBase = true;
                            this.GingivaThicknessFreeCheckBox.IsChecked = ApplicationSettings.FreeformGingivaVisualizeThicknessPerDefault;
                            // A level of 2 or more on any tooth forces enforcement on and hides
                            // the checkbox. Otherwise, a level of -2 or less combined with a
                            // disabled final value forces it off and hides its surrounding box as
                            // well. In all other cases the checkbox mirrors enforcingDisabled and
                            // stays editable.
                            if (enforcingMayBeDisabled.HasValue && !enforcingMayBeDisabled.Value)
                            {
                                this.GingivaThicknessEnforceFreeCheckBox.IsChecked = true;
                                this.GingivaThicknessEnforceFreeCheckBox.IsEnabled = false;
                                this.GingivaThicknessEnforceFreeCheckBox.Visibility = Visibility.Collapsed;
                            }
                            else if (enforcingMayBeEnabled.HasValue && !enforcingMayBeEnabled.Value && enforcingDisabled)
                            {
                                this.GingivaThicknessEnforceFreeCheckBox.IsChecked = false;
                                this.GingivaThicknessEnforceFreeCheckBox.IsEnabled = false;
                                this.GingivaThicknessEnforceFreeCheckBox.Visibility = Visibility.Collapsed;
                                this.boxGingivaThicknessEnforceFreeCheckBox.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                this.GingivaThicknessEnforceFreeCheckBox.IsChecked = !enforcingDisabled;
                            }

                            if ((this.m_processor is FreeformVirtualWaxUpBaseProcessor) && this.IsInsideWizard)
                            {
                                // Continue-with-shrink is offered only inside a wizard, only when
                                // no shrunk virtual gingiva part is among the parts to modify, and
                                // only when the setting makes it visible. The processor's stored
                                // choice, false when unset, is applied only while the checkbox is
                                // shown.
                                this.chbContinueWithShrinkGingiva.Visibility = this.m_processor.GetAllPartsToModify(true).Any(each => each.PartType == ToothPartType.ShrunkVirtualGingiva)
                                    ? Visibility.Collapsed
                                    : (ApplicationSettings.FreeformGingivaContinueWithShrinkGingivaIsVisible ? Visibility.Visible : Visibility.Collapsed);
                                if (this.chbContinueWithShrinkGingiva.Visibility == Visibility.Visible)
                                {
                                    this.chbContinueWithShrinkGingiva.IsChecked = (this.m_processor as FreeformVirtualWaxUpBaseProcessor).FreeformGingivaContinueWithShrinkGingiva.GetValueOrDefault(false);
                                }
                            }

                            // The slider's parameter limits are replaced by the collected values
                            // when those are positive. The upper limit never falls below the
                            // current minimum: a maximum of 1.0 with a current value of 1.2 gives
                            // an upper limit of 1.2. The value-changed handler is then called
                            // directly so the slider value takes effect.
                            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.MinimumVirtualGingivaThickness, this.MinimumVirtualGingivaThicknessSlider, false);
                            if (highestMinThicknessMinimum > 0)
                            {
                                this.MinimumVirtualGingivaThicknessSlider.MinSlider = highestMinThicknessMinimum;
                            }
                            if (highestMinThicknessMaximum > 0)
                            {
                                this.MinimumVirtualGingivaThicknessSlider.MaxSlider = Math.Max(highestMinThicknessMaximum, currentMinThickness);
                            }
                            this.MinimumVirtualGingivaThicknessSlider_ValueChanged(null, null);

                            // An unset hold-bottom default hides the checkbox. A set default shows
                            // the checkbox with that value.
                            if (!ApplicationSettings.FreeformGingivaHoldBottomDefault.HasValue)
                            {
                                this.FreeformGingivaHoldBottom.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                this.FreeformGingivaHoldBottom.Visibility = Visibility.Visible;
                                this.FreeformGingivaHoldBottom.IsChecked = ApplicationSettings.FreeformGingivaHoldBottomDefault.Value;
                            }
                        }
                        else
                        {
                            // Outside the wax-up base processor, the checkbox label and tooltip
                            // refer to mockups or virtual gingiva. Enforcement, the
                            // minimum-thickness slider and hold-bottom are hidden, and only the
                            // visualization checkbox is shown.
                            if (isMockup)
                            {
                                this.GingivaThicknessFreeGroup.ToolTip = Translation["FreeformMockup.VisualizeThicknessTooltip"];
                                this.GingivaThicknessFreeCheckBox.Content = this._GingivaThicknessFreeCheckBoxContent = Translation["FreeformMockup.VisualizeThickness"];
                            }
                            else
                            {
                                this.GingivaThicknessFreeGroup.ToolTip = Translation["FreeformVirtualGingiva.VisualizeThicknessTooltip"];
                                this.GingivaThicknessFreeCheckBox.Content = this._GingivaThicknessFreeCheckBoxContent = Translation["FreeformVirtualGingiva.VisualizeThickness"];
                            }
                            this.GingivaThicknessEnforceFreeCheckBox.Visibility = Visibility.Collapsed;

                            // Thickness visualization starts on for prosthetic bases and virtual
                            // gingiva, or when the last colored visualization mode was thickness
                            // to bottom. For mockups it also starts on when the auto-enable
                            // setting is on, unless the exception setting is on and a
                            // distance-to-antagonist or distance-to-adjacent mode was the last one
                            // used. When it starts off, the processor's visualization flag is
                            // cleared too.
                            bool lastModeWasThickness = IDistanceToAntagonists.LastVisualizationModeWithActualColoredParts.GetValueOrDefault(IDistanceToAntagonistVisualizationMode.None) == IDistanceToAntagonistVisualizationMode.ThicknessToBottom;
                            bool distanceToAntagonistWasActive = ApplicationSettings.MockupToothAutoEnableVisualizeDistanceToBottomInFreeformButNotIfActualDistanceToAntagonistWasActive &&
                                                                 (IDistanceToAntagonists.ActiveDistanceToAntagonists != null) &&
                                                                 IDistanceToAntagonists.VisualizationModeIsDistanceToAntagonistOrDistanceToAdjacent(IDistanceToAntagonists.LastVisualizationModeWithActualColoredParts).GetValueOrDefault(false);
                            bool visualizeThickness = hasProstheticBase || hasVirtualGingiva || lastModeWasThickness ||
                                                      (isMockup && ApplicationSettings.MockupToothAutoEnableVisualizeDistanceToBottomInFreeform && !distanceToAntagonistWasActive);
                            if (visualizeThickness)
                            {
                                this.GingivaThicknessFreeCheckBox.IsChecked = true;
                            }
                            else
                            {
                                this.GingivaThicknessFreeCheckBox.IsChecked = false;
                                this.m_processor.GingivaThicknessVisualizationEnabled = false;
                            }
                            this.GingivaThicknessFreeCheckBox.Visibility = Visibility.Visible;
                            this.MinimumVirtualGingivaThicknessSlider.Visibility = Visibility.Collapsed;
                            this.FreeformGingivaHoldBottom.Visibility = Visibility.Collapsed;
                        }

                        // The wax-up base layout uses smaller brush buttons. Each button becomes
                        // 30 by 30 and, when its content is an image, that image becomes 20 by 20.
                        if (isVirtualWaxUpBase)
                        {
                            this.BrushStylePanel.Margin = new Thickness(5, 0, 0, 0);

                            this.tbDefaultBrush.Width = 30;
                            this.tbDefaultBrush.Height = 30;
                            this.tbDefaultBrush.Margin = new Thickness(0, 0, 5, 0);
                            var brushImage = this.tbDefaultBrush.Content as Image;
                            if (brushImage != null)
                            {
                                brushImage.Width = 20;
                                brushImage.Height = 20;
                            }

                            this.tbPointOfKnife.Width = 30;
                            this.tbPointOfKnife.Height = 30;
                            this.tbPointOfKnife.Margin = new Thickness(5, 0, 5, 0);
                            brushImage = this.tbPointOfKnife.Content as Image;
                            if (brushImage != null)
                            {
                                brushImage.Width = 20;
                                brushImage.Height = 20;
                            }

                            this.tbCylinder.Width = 30;
                            this.tbCylinder.Height = 30;
                            this.tbCylinder.Margin = new Thickness(5, 0, 0, 0);
                            brushImage = this.tbCylinder.Content as Image;
                            if (brushImage != null)
                            {
                                brushImage.Width = 20;
                                brushImage.Height = 20;
                            }
                        }

                        // The range slider spans from the lowest current threshold to the highest
                        // limit and starts at the current upper threshold.
                        this.MaxGingivaThicknessFreeSlider.ConfigureSlider(thicknessThresholds.Value.Min, thicknessLimits.Value.Max, thicknessThresholds.Value.Max, true);

                        // With prosthetic base or virtual gingiva parts, the deformation buttons
                        // switch to the base icons at a height of 40. The virtual gingiva texts
                        // replace the labels only when there is no prosthetic base; with a
                        // prosthetic base, the labels are left as they were.
                        if (hasProstheticBase || hasVirtualGingiva)
                        {
                            this.tabItemAdaptation.Visibility = Visibility.Collapsed;
                            this.DeformCuspTips.Visibility = Visibility.Collapsed;
                            this.DeformRidge.Visibility = Visibility.Collapsed;
                            this.DeformToothPartsImg.Visibility = Visibility.Collapsed;
                            this.DeformProstheticBasePartsImg.Visibility = Visibility.Visible;
                            this.DeformProstheticBasePartsImg.Height = 40;
                            this.DeformEntireToothImg.Visibility = Visibility.Collapsed;
                            this.DeformEntireProstheticBaseImg.Visibility = Visibility.Visible;
                            this.DeformEntireProstheticBaseImg.Height = 40;
                            this.panelAnatMovementRestrictionAndFixedLabels.Visibility = Visibility.Collapsed;
                            if (!hasProstheticBase)
                            {
                                this.DeformToothParts.ToolTip = null;
                                this.labelDeformToothParts.Text = Translation["SmallDeformVirtualGingivaDesignBase"];
                                this.DeformEntireTooth.ToolTip = null;
                                this.labelDeformEntireTooth.Text = Translation["HugeDeformVirtualGingivaDesignBase"];
                            }
                        }

                        if (!ApplicationSettings.FreeformGingivaAllowPaintAndPull)
                        {
                            this.expanderCustom.Visibility = Visibility.Collapsed;
                        }
                        // The hold is applied only when the checkbox is still visible after the
                        // branches above.
                        if (this.FreeformGingivaHoldBottom.Visibility == Visibility.Visible)
                        {
                            this.FreeformHoldBottom();
                        }
                    }
                }
            }
            #endregion

            if (this.m_processor is FreeformScanDataProcessor)
            {
                this.TemporaryDisableSollaDor(true);
            }

            // Scan data, bar and telescope processors never show the adaptation tab. When paint
            // and pull is enabled for that kind of processor, the presets expander is collapsed
            // and disabled; otherwise the whole anatomic tab is hidden.
            if ((this.m_processor is FreeformScanDataProcessor) || (this.m_processor is FreeformBarProcessor) || (this.m_processor is FreeformTelescopeProcessor))
            {
                this.tabItemAdaptation.Visibility = Visibility.Collapsed;
                if (((this.m_processor is FreeformScanDataProcessor) && ApplicationSettings.EnableFreeformPaintAndPullForScanData) ||
                    ((this.m_processor is FreeformBarProcessor) && ApplicationSettings.EnableFreeformPaintAndPullForBars) ||
                    ((this.m_processor is FreeformTelescopeProcessor) && ApplicationSettings.EnableFreeformPaintAndPullForTelescopes))
                {
                    this.expanderPresents.IsExpanded = false;
                    this.expanderPresents.IsEnabled = false;
                    this.expanderPresents.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.tabItemAnatomic.Visibility = Visibility.Collapsed;
                }
            }

            // Merged processors preselect pontic adaptation and hide the occlusion and approximal
            // buttons. The adaptation section further down can show those buttons again when its
            // processor allows them.
            if (this.m_processor is FreeformMergedProcessor)
            {
                this.tbPontic.IsChecked = true;
                this.tbOcclusion.Visibility = Visibility.Collapsed;
                this.tbApproximal.Visibility = Visibility.Collapsed;
                this.gridAdaptButtons.Visibility = Visibility.Collapsed;

                // The thickness checkbox is shown for merged parts that have no gingiva parts,
                // provided some applicable tooth has a reduced part.
                if (!(this.m_processor is FreeformScanDataProcessor) && !(this.m_processor is FreeformBarProcessor) && !(this.m_processor is FreeformTelescopeProcessor))
                {
                    bool hasGingivaParts = (this.m_processor is FreeformMergedProcessor) && this.m_processor.GetAllPartsToModify(false).Any(each => ToothPartTypeCollection.Gingiva.Contains(each.PartType));
                    if (!hasGingivaParts && this.m_processor.ApplicableTeeth.Any(each => each.Parts.Any(partEach => partEach.IsReduced)))
                    {
                        this.checkBoxVisualizeThickness.Visibility = Visibility.Visible;
                    }
                }

                var mergedProcessor = this.m_processor as FreeformMergedProcessor;
                bool canFreeformEmergenceProfile = false;
                bool hasEmergenceProfilePart = false;
                // For every tooth of every part to modify, other reconstruction and placeholder
                // parts are hidden after their visibility is saved. The loop also records whether
                // an emergence profile can be freeformed and whether an emergence profile part
                // exists.
                foreach (var part in this.Processor.GetAllPartsToModify(true))
                {
                    foreach (var tooth in part.Teeth)
                    {
                        if (mergedProcessor.CanFreeformEmergenceProfile(this.m_processor.GetPartToModify(tooth)))
                        {
                            canFreeformEmergenceProfile = true;
                        }
                        foreach (var toothPart in tooth.Parts)
                        {
                            if (toothPart.PartType != part.PartType)
                            {
                                if (ToothPartTypeCollection.Reconstructions.Contains(toothPart.PartType) || (toothPart.PartType == ToothPartType.Placeholder))
                                {
                                    this.SaveVisibilityFlag(toothPart);
                                    toothPart.Visible = false;
                                }
                            }
                            if (toothPart.PartType == ToothPartType.EmergenceProfile)
                            {
                                hasEmergenceProfilePart = true;
                            }
                        }
                    }
                }

                // The emergence profile controls need all three conditions: the processor can
                // freeform one, such a part exists, and the setting is on. The checkbox is checked
                // only when the processor also edits emergence profiles alone.
                bool showEmergenceProfile = canFreeformEmergenceProfile && hasEmergenceProfilePart && ApplicationSettings.FreeformEmergenceProfile;
                this.checkBoxFreeformEmergenceProfiles.IsChecked = showEmergenceProfile && mergedProcessor.FreeformOnlyEmergenceProfile;
                this.checkBoxFreeformEmergenceProfiles.Visibility = showEmergenceProfile ? Visibility.Visible : Visibility.Collapsed;
                this.boxEmergence.Visibility = showEmergenceProfile ? Visibility.Visible : Visibility.Collapsed;
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.CutOnScanDataOffset, this.cutOnScandataOffsetSlider, false);
            }

            // The emergence profile processor always shows the emergence box with its checkbox
            // checked. It saves the visibility of every jaw part.
            if (this.m_processor is FreeformEmergenceProfileProcessor)
            {
                this.boxEmergence.Visibility = Visibility.Visible;
                this.tabItemAnatomic.Visibility = Visibility.Collapsed;
                this.checkBoxFreeformEmergenceProfiles.IsChecked = true;
                this.pnlAdaptationType.Visibility = Visibility.Collapsed;
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.CutOnScanDataOffset, this.cutOnScandataOffsetSlider, false);
                this.GetJaw().AllParts.ForEach(each => this.SaveVisibilityFlag(each));
            }

            // Post and core editing keeps visible only parts whose type is in the unsegmented
            // types joined with the processor's modified parts. Every other jaw part is hidden.
            if (this.m_processor is FreeformPostAndCoreProcessor)
            {
                var visibleTypes = ToothPartTypeCollection.Unsegmented.Join(this.Processor.GetModifiedParts());
                foreach (var part in this.GetJaw().AllParts)
                {
                    part.Visible = visibleTypes.Contains(part.PartType);
                }
                this.tabItemAdaptation.Visibility = Visibility.Collapsed;

                // Content is set to null before it becomes the child of the overlay control,
                // because a WPF element cannot belong to two parents at once.
                var previousContent = this.Content;
                this.Content = null;
                this.Content = new PrototypeOverlayContentControl { Content = previousContent };
            }

            // The gingiva processor makes anatomic, reduced and pontic parts passive for the
            // mouse, so strokes reach the gingiva. It hides antagonists and antagonist scans.
            if (this.m_processor is FreeformGingivaProcessor)
            {
                this.tbPontic.IsChecked = true;
                this.tbOcclusion.Visibility = Visibility.Collapsed;
                this.tbApproximal.Visibility = Visibility.Collapsed;
                this.gridAdaptButtons.Visibility = Visibility.Collapsed;
                this.checkBoxVisualizeThickness.Visibility = Visibility.Visible;
                foreach (var part in this.Processor.GetAllPartsToModify(true))
                {
                    foreach (var tooth in part.Teeth)
                    {
                        foreach (var toothPart in tooth.Parts)
                        {
                            if (ToothPartTypeCollection.AnatomicParts.Contains(toothPart.PartType) ||
                                ToothPartTypeCollection.ReducedParts.Contains(toothPart.PartType) ||
                                ToothPartTypeCollection.Pontics.Contains(toothPart.PartType))
                            {
                                toothPart.IsMouseCollider = MouseColliderState.Passive;
                            }
                            else if ((toothPart.PartType == ToothPartType.Antagonist) || (toothPart.PartType == ToothPartType.AntagonistScan))
                            {
                                toothPart.Visible = false;
                            }
                        }
                    }
                }
            }

            #region Minimum thickness markers
            // Minimum-thickness markers are shown, after their visibility is saved, only for the
            // exact FreeformProcessor type (not its subclasses) or a merged processor.
            if (ApplicationSettings.FreeformShowMinimumThicknessMarkers)
            {
                if ((this.m_processor.GetType() == typeof(FreeformProcessor)) || (this.m_processor is FreeformMergedProcessor))
                {
                    foreach (var tooth in this.m_processor.ApplicableTeeth)
                    {
                        ToothPart marker = tooth[ToothPartType.MinThicknessMarker];
                        if (marker != null)
                        {
                            this.SaveVisibilityFlag(marker, false);
                            marker.Visible = true;
                        }
                    }
                }
            }

            // For the exact wax-up base processor type, both marker settings must be on. Teeth
            // with a gingiva design base, merged or not, show the gingiva marker instead of the
            // tooth marker. Wax-up bottoms are shown under a separate setting.
            if (this.m_processor.GetType() == typeof(FreeformVirtualWaxUpBaseProcessor))
            {
                if (ApplicationSettings.FreeformGingivaShowMinimumThicknessMarkers && ApplicationSettings.FreeformShowMinimumThicknessMarkers)
                {
                    foreach (var tooth in this.m_processor.ApplicableTeeth)
                    {
                        ToothPart marker = tooth[ToothPartType.MinThicknessMarker];
                        if ((tooth[ToothPartType.MergedGingivaDesignBase] != null) || (tooth[ToothPartType.GingivaDesignBase] != null))
                        {
                            marker = tooth[ToothPartType.GingivaMinThicknessMarker];
                        }
                        if (marker != null)
                        {
                            this.SaveVisibilityFlag(marker, false);
                            marker.Visible = true;
                        }
                    }
                }
                if (ApplicationSettings.FreeformGingivaShowWaxupBottoms)
                {
                    foreach (var tooth in this.m_processor.ApplicableTeeth)
                    {
                        ToothPart waxupBottom = tooth[ToothPartType.WaxupBottom];
                        if (waxupBottom != null)
                        {
                            this.SaveVisibilityFlag(waxupBottom, false);
                            waxupBottom.Visible = true;
                        }
                    }
                }
            }
            #endregion

            // The two arch labeling surfaces must not catch mouse clicks while freeforming.
            this.DisableMouseColliderForType(ToothPartType.MaxillaryArchLowerSurfaceLabeling);
            this.DisableMouseColliderForType(ToothPartType.MandibularArchTopSurfaceLabeling);

            #region Sliders
            // The strength and brush sliders use whichever construction parameters the processor
            // maps to those slider types. For face models, all four sliders are configured again
            // with face-model parameters, and these later calls decide the final setup.
            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FreeformBrushSize, this.FreeformBrushSlider, false);
            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FreeformActiveDynamicBoundary, this.sliderActiveDynamicBoundary, false);
            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, this.m_processor.GetConstructionParam(FreeformProcessor.SliderType.Strength), this.StrengthSlider, false);
            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, this.m_processor.GetConstructionParam(FreeformProcessor.SliderType.BrushSize), this.BrushSlider, false);
            if (this.m_processor is FaceModelProcessor)
            {
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FaceModelStrength, this.StrengthSlider, false);
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FaceModelBrushRadius, this.BrushSlider, false);
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FaceModelFreeformBrushSize, this.FreeformBrushSlider, false);
                ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.FaceModelActiveDynamicBoundary, this.sliderActiveDynamicBoundary, false);
            }

            // When no value comes from the applicable teeth and the processor is exactly
            // FreeformProcessor, the teeth that allow a pontic adaptation are used as the
            // parameter source.
            ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.AdaptToGingivaDistance, this.AdaptToGingivaDistanceSlider, false);
            if ((!this.AdaptToGingivaDistanceSlider.Value.HasValue) && (this.m_processor.GetType() == typeof(FreeformProcessor)))
            {
                List<Tooth> adaptToGingivaTeeth = this.PonticModelAdaptToGingivaPossiblePartsTeeth;
                if ((adaptToGingivaTeeth != null) && (adaptToGingivaTeeth.Count > 0))
                {
                    ConfigureValueSliderFromParam(this.PonticModelAdaptToGingivaPossiblePartsTeeth, ConstructionParam.AdaptToGingivaDistance, this.AdaptToGingivaDistanceSlider, false);
                }
            }
            #endregion

            #region Viewer and parts to freeform
            // Freeform mouse input is off, and every viewer object is barred from freeforming,
            // while the parts are wired. Only the parts to modify are allowed again, and
            // left-button freeforming is switched on after the ray accelerators are built. The
            // hourglass stays until the block is left.
            using (new HourGlassHolder())
            {
                m_Viewer = this.GetScene();
                m_Viewer.MouseUp -= this.m_Viewer_MouseUp;
                m_Viewer.MouseUp += this.m_Viewer_MouseUp;
                m_Viewer.OnMouseDownObjectBeforeProcessingObjects -= this.m_Viewer_OnMouseDownObjectBeforeProcessingObjects;
                m_Viewer.OnMouseDownObjectBeforeProcessingObjects += this.m_Viewer_OnMouseDownObjectBeforeProcessingObjects;
                m_Viewer.FreeformButtons = ViewerMouseButtons.None;
                foreach (var viewerObject in m_Viewer.ViewerObjects)
                {
                    viewerObject.FreeformingAllowed = false;
                }

                // Snap to gingiva starts enabled. Any tooth that meets one of the conditions below
                // disables it.
                this.checkBoxSnapToGingiva.IsEnabled = true;
                foreach (var tooth in this.m_processor.ApplicableTeeth)
                {
                    ToothPart part = this.m_processor.GetPartToModify(tooth);
                    if (part == null)
                    {
                        continue;
                    }

                    // For veneers, the framework or coping underneath is made at most half opaque,
                    // with its earlier opacity and collider state saved first. An opacity of 1.0
                    // becomes 0.5, while 0.3 stays 0.3.
                    if ((part.PartType == ToothPartType.MergedVeneer) || (part.PartType == ToothPartType.Veneer))
                    {
                        ToothPart substructure = tooth.GetPartByType(new ToothPartTypeCollection(new[] { ToothPartType.Framework, ToothPartType.Coping }));
                        if (substructure != null)
                        {
                            this.SaveTransparencyAndMouseColliderFlag(substructure, false);
                            substructure.Opacity = Math.Min(substructure.Opacity, 0.5);
                        }
                    }

                    // Flat shading is disabled during deformable mode for merged parts other than
                    // merged pontic, coping, crown cutback, bar and offset substructure. It is
                    // also disabled separately for merged bridges and bridge cutbacks.
                    if (ApplicationSettings.FlatShadingOnlyParameterDisabledDuringFreeforming)
                    {
                        if (ToothPartTypeCollection.MergedParts.Contains(part.PartType) &&
                            (part.PartType != ToothPartType.MergedPontic) &&
                            (part.PartType != ToothPartType.MergedCoping) &&
                            (part.PartType != ToothPartType.MergedCrownCutback) &&
                            (part.PartType != ToothPartType.MergedBar) &&
                            (part.PartType != ToothPartType.MergedOffsetSubstructure))
                        {
                            part.FlatShadingOnlyParameterDisabledDuringDeformableMode = true;
                        }
                        if ((part.PartType == ToothPartType.MergedBridge) || (part.PartType == ToothPartType.MergedBridgeCutback))
                        {
                            part.FlatShadingOnlyParameterDisabledDuringDeformableMode = true;
                        }
                    }

                    // For pontic or wax-up teeth, snap to gingiva is disabled when the part is
                    // merged. It is also disabled when a wax-up has no preparation, preparation
                    // scan, stump or stump scan.
                    if (ReconstructionTypeCollection.Pontics.Contains(tooth.ReconstructionType) ||
                        ReconstructionTypeCollection.Waxups.Contains(tooth.ReconstructionType) ||
                        ToothPartTypeCollection.Pontics.Contains(part.PartType))
                    {
                        if (ToothPartTypeCollection.MergedParts.Contains(part.PartType))
                        {
                            this.checkBoxSnapToGingiva.IsEnabled = false;
                        }
                        else if (ReconstructionTypeCollection.Waxups.Contains(tooth.ReconstructionType) &&
                                 (tooth[ToothPartType.Preparation] == null) && (tooth[ToothPartType.PreparationScan] == null) &&
                                 (tooth[ToothPartType.Stump] == null) && (tooth[ToothPartType.StumpScan] == null))
                        {
                            this.checkBoxSnapToGingiva.IsEnabled = false;
                        }
                    }

                    // With a reduced part or crown cutback, the anatomic parts of the same tooth
                    // get no mouse collisions and a lower opacity, so strokes reach the reduced
                    // shape. The control also records that reduced parts exist.
                    if (ToothPartTypeCollection.ReducedParts.Contains(part.PartType) || (part.PartType == ToothPartType.CrownCutback))
                    {
                        this._hasReducedParts = true;
                        foreach (var anatomicPart in tooth.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
                        {
                            anatomicPart.IsMouseCollider = MouseColliderState.Off;
                            anatomicPart.Opacity = this.OpacityForNoMouseCollision;
                        }
                    }

                    // Crown cutbacks hide the tooth's other crown parts after saving their
                    // visibility. ReferenceEquals keeps the edited part itself visible.
                    if ((part.PartType == ToothPartType.CrownCutback) || (part.PartType == ToothPartType.MergedCrownCutback))
                    {
                        foreach (var crownPart in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.Crown)))
                        {
                            if (!ReferenceEquals(part, crownPart))
                            {
                                this.SaveVisibilityFlag(crownPart, false);
                                crownPart.Visible = false;
                            }
                        }
                    }

                    // Each edited part becomes a mouse collider, is hooked once to the mouse
                    // handlers, is registered with the processor's undo/redo information, and is
                    // allowed to freeform. m_Viewer follows each part's viewer, so the last part's
                    // viewer is the one configured after the loop.
                    if (part.IsMouseCollider != MouseColliderState.On)
                    {
                        part.IsMouseCollider = MouseColliderState.On;
                    }
                    part.OnMouseDownObject -= this.p_OnMouseDownObject;
                    part.OnMouseDownObject += this.p_OnMouseDownObject;
                    part.OnMouseUpObject -= this.p_OnMouseUpObject;
                    part.OnMouseUpObject += this.p_OnMouseUpObject;
                    part.OnMouseLeaveObject -= this.p_OnMouseLeaveObject;
                    part.OnMouseLeaveObject += this.p_OnMouseLeaveObject;
                    m_Viewer = part.Viewer;
                    this.m_processor.m_UndoRedoControlInformation.AddPart(part, false);
                    part.FreeformingAllowed = true;
                }

                // Face model parts are added from all parts to modify rather than per tooth, and
                // they receive only the mouse-down handler.
                if (this.m_processor is FaceModelProcessor)
                {
                    foreach (var part in this.m_processor.GetAllPartsToModify(false))
                    {
                        part.FreeformingAllowed = true;
                        part.IsMouseCollider = MouseColliderState.On;
                        part.OnMouseDownObject -= this.p_OnMouseDownObject;
                        part.OnMouseDownObject += this.p_OnMouseDownObject;
                        this.m_processor.m_UndoRedoControlInformation.AddPart(part, false);
                    }
                }

                m_Viewer.InitMeshAcceleratorsForRays();
                m_Viewer.FreeformButtons = ViewerMouseButtons.Left;
            }

            // Gray-out is enabled and a redraw forced only after the viewer setup, so the new part
            // states appear at once.
            this.EnableFreeformGrayOut(true);
            m_Viewer.EnforceDrawNow();
            #endregion

            // All three undo/redo controls share the processor's single undo/redo information, so
            // an undo in any tab sees actions made in every tab.
            this.undoRedoControlAnatomic.UndoRedoControlInformation = this.m_processor.m_UndoRedoControlInformation;
            this.undoRedoControlFreeform.UndoRedoControlInformation = this.m_processor.m_UndoRedoControlInformation;
            this.undoRedoControlAdapt.UndoRedoControlInformation = this.m_processor.m_UndoRedoControlInformation;
            this.m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += this.m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            this.m_processor.m_UndoRedoControlInformation.OnUndoRedoActionFailedEvent += this.m_UndoRedoControlInformation_OnUndoRedoActionFailedEvent;

            this.UpdateHoldAttachmentCheckbox();

            #region Adaptation
            // The adaptation tools are set up only when an adjusting-occlusions processor exists
            // and has teeth; otherwise the occlusion and approximal buttons are hidden. Its
            // PrepareAction runs before its executability flags are read.
            if ((_adjustingOcclusionsProcessor != null) && (_adjustingOcclusionsProcessor.ApplicableTeeth.Count > 0))
            {
                _adjustingOcclusionsProcessor.PrepareAction();

                // A button is shown again only while the adapt-button grid is visible, so a grid
                // hidden earlier keeps its buttons hidden.
                if (!_adjustingOcclusionsProcessor.adjustingToNeighborsIsExecutable)
                {
                    this.tbApproximal.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (this.gridAdaptButtons.Visibility == Visibility.Visible)
                    {
                        this.tbApproximal.Visibility = Visibility.Visible;
                    }
                }
                if (!_adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable)
                {
                    this.tbOcclusion.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (this.gridAdaptButtons.Visibility == Visibility.Visible)
                    {
                        this.tbOcclusion.Visibility = Visibility.Visible;
                    }
                }

                // Thresholds and required cusps are cleared before the loop sets them again tooth
                // by tooth through setParameters.
                _adjustingOcclusionsProcessor.clearThresholdsAndRequiredCusps();


                double? cutDistance = null;
                bool hasSharedCutDistance = false;
                bool allTeethHaveTheSameCutDistance = true;

                var toothList = new List<Tooth>();

                double? occlusionDistanceShared = null;
                bool occlusionUseSharedDistance = false;
                bool allTeethHaveTheSameOcclusionDistance = true;
                var toothList2 = new List<Tooth>();

                // Teeth numbered 0 are skipped. For the other teeth, the part to modify is
                // registered with the adjusting processor's undo/redo and has its vertex coloring
                // handled. When occlusion is executable, the tooth's desired distance and cusp
                // thresholds are also collected.
                foreach (var applicableTooth in _adjustingOcclusionsProcessor.ApplicableTeeth)
                {
                    if (applicableTooth.ToothNumber == 0)
                    {
                        continue;
                    }

                    ToothPart part = _adjustingOcclusionsProcessor.GetPartToModify(applicableTooth);
                    if (part != null)
                    {
                        if (_adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable)
                        {
                            // A shared distance survives only while every reduced part returns the
                            // same value. With 0.1, 0.1 and 0.2, the first sets 0.1, the second
                            // matches, and the third clears both the value and the flag. From then
                            // on neither branch runs, so the value stays null and the slider
                            // starts without a value.
                            if (ToothPartTypeCollection.ReducedParts.Contains(part.PartType))
                            {
                                hasSharedCutDistance = true;
                                if (!toothList.Contains(applicableTooth))
                                {
                                    toothList.Add(applicableTooth);
                                }
                                double subResult = _adjustingOcclusionsProcessor.GetDesiredDistanceToAntagonist(part);
                                if ((!cutDistance.HasValue) && (allTeethHaveTheSameCutDistance))
                                {
                                    cutDistance = subResult;
                                }
                                else if ((cutDistance.HasValue) && (cutDistance.Value != subResult))
                                {
                                    allTeethHaveTheSameCutDistance = false;
                                    cutDistance = null;
                                }
                            }

                            if (ToothPartTypeCollection.AnatomicParts.Contains(part.PartType))
                            {
                                occlusionUseSharedDistance = true;
                                if (!toothList2.Contains(applicableTooth))
                                {
                                    toothList2.Add(applicableTooth);
                                }
                                double subResult = _adjustingOcclusionsProcessor.GetDesiredDistanceToAntagonist(part);
                                if ((!occlusionDistanceShared.HasValue) && (allTeethHaveTheSameOcclusionDistance))
                                {
                                    occlusionDistanceShared = subResult;
                                }
                                else if ((occlusionDistanceShared.HasValue) && (occlusionDistanceShared.Value != subResult))
                                {
                                    allTeethHaveTheSameOcclusionDistance = false;
                                    occlusionDistanceShared = null;
                                }
                            }


                            // A bonding pad among the parts hides the automatic adjust button.
                            if (part.PartType == ToothPartType.RemovableProstheticBondingPad)
                            {
                                buttonAutoAdjust.Visibility = Visibility.Hidden;
                            }
                        }

                        // Vertex coloring is switched off for freeforming, except for total
                        // prosthesis teeth when keeping their colors is allowed. Parts whose
                        // coloring resembles a 2D texture are recorded in
                        // UseVertexColoringTurnBackOn. Parts without such coloring are switched
                        // off as well.
                        bool doUseVertexColoring = true;
                        if ((part.UseVertexColoring) && (part.HasVertexColoringLike2DTexture))
                        {
                            if ((part.PartType == ToothPartType.TotalProsthesisProstheticTooth) && (ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFreeformKeepColors))
                            {
                                doUseVertexColoring = false;
                            }
                            else
                            {
                                UseVertexColoringTurnBackOn[part] = true;
                            }
                        }
                        if (doUseVertexColoring)
                        {
                            part.UseVertexColoring = false;
                        }
                        m_Viewer = part.Viewer;

                        _adjustingOcclusionsProcessor.m_UndoRedoControlInformation.AddPart(part, false);
                    }

                    if (_adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable)
                    {
                        // The cusp thresholds and the cusps that need occlusion come from the
                        // configured occlusion parameters for this tooth.
                        AdjustingOcclusionsParam occlusionparam = DentalData.Config.AdjustingOcclusionsParameters.getOcclusionParam(applicableTooth);
                        _adjustingOcclusionsProcessor.setParameters(occlusionparam.toothnumber, occlusionparam.threshold_cusp1, occlusionparam.threshold_cusp2, occlusionparam.threshold_cusp3, occlusionparam.threshold_cusp4, occlusionparam.threshold_cusp5, occlusionparam.cusp_requires_occlusion);
                    }
                }

                Scene = m_processor.GetScene();

                if (_adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable)
                {
                    if (_adjustingOcclusionsProcessor.ApplicableTeeth.Count > 0)
                    {
                        // The upper/lower jaw choice is shown only when there are restorations on
                        // both jaws.
                        if (_adjustingOcclusionsProcessor.isThereAreRestorationsOnBothJaws())
                        {
                            this.groupModelOnLowerUpperJaw.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.groupModelOnLowerUpperJaw.Visibility = Visibility.Collapsed;
                        }

                        // Dynamic occlusions need articulator results for the first tooth's jaw,
                        // including one with the upper-jaw flag set to either value and an image
                        // that has content. Dynamic occlusion support and results for all
                        // applicable teeth are also required. If any condition fails, static
                        // occlusion is selected and the jaw radio button follows where the
                        // restorations are adapted.
                        bool dynamicResultAvailableForUpperOrLower = false;
                        if (_adjustingOcclusionsProcessor.ApplicableTeeth[0].Jaw.ArticulatorResults != null && _adjustingOcclusionsProcessor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values != null)
                        {
                            foreach (ArticulatorResult articulatorResult in _adjustingOcclusionsProcessor.ApplicableTeeth[0].Jaw.ArticulatorResults.Values)
                            {
                                if (articulatorResult.IsDynamicImprintRangeImageOfUpperJaw != null)
                                {
                                    if (articulatorResult.DynamicImprintRangeImage != null)
                                    {
                                        if (articulatorResult.DynamicImprintRangeImage.HasImage)
                                        {
                                            dynamicResultAvailableForUpperOrLower = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if ((_adjustingOcclusionsProcessor.ApplicableTeeth[0].Jaw.ArticulatorResults == null) ||
                          (!AdjustingOcclusionsProcessor.DynamicOcclusionsSupported) ||
                          (!dynamicResultAvailableForUpperOrLower) ||
                          (!ArticulatorResult.HasResultsForTeeth(_adjustingOcclusionsProcessor.ApplicableTeeth)))
                        {
                            radioButtonDynamicOcclusions.IsEnabled = false;
                            radioButtonStaticOcclusions.IsChecked = true;
                            radioButtonModelOnUpperJaw.IsEnabled = true;
                            radioButtonModelOnLowerJaw.IsEnabled = true;
                            if (_adjustingOcclusionsProcessor.isAdaptRestorationsOnUpper())
                            {
                                radioButtonModelOnUpperJaw.IsChecked = true;
                            }
                            else
                            {
                                radioButtonModelOnLowerJaw.IsChecked = true;
                            }
                        }
                        else
                        {
                            radioButtonDynamicOcclusions.IsEnabled = true;
                            radioButtonDynamicOcclusions.IsChecked = true;
                        }
                    }

                    // The coping distance slider takes the highest minimum, the lowest maximum and
                    // the lowest step size of the NoMinEmergenceProfile parameter over the
                    // collected teeth. It starts at the shared value only when all reduced parts
                    // agree, and its fourth argument is true only in that case.
                    if (hasSharedCutDistance)
                    {
                        double min = IProcessor.GetHighestParameterMinimumForTeeth(toothList, ConstructionParam.NoMinEmergenceProfile);
                        double max = IProcessor.GetLowestParameterMaximumForTeeth(toothList, ConstructionParam.NoMinEmergenceProfile);
                        double? value = null;
                        if (allTeethHaveTheSameCutDistance)
                        {
                            value = cutDistance.Value;
                        }
                        this.sliderCopingDistance.ConfigureSlider(min, max, value, value != null, IProcessor.GetLowestParameterStepSizeForTeeth(toothList, ConstructionParam.NoMinEmergenceProfile));
                        this.sliderCopingDistance.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.sliderCopingDistance.Value = null;
                        this.sliderCopingDistance.Visibility = Visibility.Collapsed;
                    }

                    // The anatomic distance slider follows the same rule, using the teeth with
                    // anatomic parts and the shared occlusion distance.
                    if (occlusionUseSharedDistance)
                    {
                        double min = IProcessor.GetHighestParameterMinimumForTeeth(toothList2, ConstructionParam.NoMinEmergenceProfile);
                        double max = IProcessor.GetLowestParameterMaximumForTeeth(toothList2, ConstructionParam.NoMinEmergenceProfile);
                        double? value = null;
                        if (allTeethHaveTheSameOcclusionDistance)
                        {
                            value = occlusionDistanceShared.Value;
                        }
                        this.sliderAnatomicPartsDistance.ConfigureSlider(min, max, value, value != null, IProcessor.GetLowestParameterStepSizeForTeeth(toothList2, ConstructionParam.NoMinEmergenceProfile));
                        this.sliderAnatomicPartsDistance.Visibility = Visibility.Visible;
                        this.labelAnatomicPartsDistance.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.sliderAnatomicPartsDistance.Value = null;
                        this.sliderAnatomicPartsDistance.Visibility = Visibility.Collapsed;
                    }

                    toothList2.Clear();
                    toothList2 = null;

                    toothList.Clear();
                    toothList = null;

                    // Automatic adjust is enabled when at least one tooth can keep its shape. When
                    // not every applicable tooth can, the tooltip lists the applicable teeth,
                    // leaving out retainers.
                    buttonAutoAdjust.IsEnabled = this.ShapePreservingPossibleTeeth.Count() > 0;
                    if (this.ShapePreservingPossibleTeeth.Count() != this.m_processor.ApplicableTeeth.Count)
                    {
                        buttonAutoAdjust.ToolTip = Translation.StringFormat("AdjustingOcclusionsProcessor.AutoAdjust.Tooltip",
                                                                                                              this.m_processor.ApplicableTeeth.Where(each => each.ToothNumberWithPossibleRoot != ToothNumbersWithExtraSpecialHandling.Retainer).ToList().ToothNumbersForDisplay(true));
                    }
                }

                #region Approximal
                // Approximal adaptation reads the minimum neighbor distance and the pull depth
                // from the teeth. An empty pull-depth slider passes 0 to the processor.
                if (_adjustingOcclusionsProcessor.adjustingToNeighborsIsExecutable)
                {
                    ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.MinDistanceToNeighbors, sliderDistanceApproximal, false);
                    ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.PullApproximalDepth, sliderPullCutDepth, false);
                    _adjustingOcclusionsProcessor.setPullApproximalDepthForCut(this.sliderPullCutDepth.Value ?? 0);

                    // Blocking out the neighbor scan is checked by default when its setting is on,
                    // or when some applicable tooth's jaw has scan data and the immediate-load
                    // setting is on. The checkbox is offered when it is checked by default or when
                    // the user may choose.
                    bool blockoutDefaultChecked = (DentalData.Config.ApplicationSettings.AdaptApproximalBlockoutNeighborScan) || ((m_processor.ApplicableTeeth.Any(each => each.Jaw.ScanDataAreAvailable())) && (DentalData.Config.ApplicationSettings.ImmediateLoadAdaptApproximalBlockoutNeighborScanAndIgnoreUnsegemented));
                    bool blockoutDefaultCheckedOrNotCheckedOrHide = (blockoutDefaultChecked) || (ApplicationSettings.AdaptApproximalBlockoutNeighborScanAllowUserSelection);
                    if ((blockoutDefaultCheckedOrNotCheckedOrHide) || (blockoutDefaultChecked))
                    {
                        // The blockout is forbidden when the prosthetic-teeth rule applies,
                        // reconstructions are not allowed for prosthetic teeth, and every part to
                        // modify belongs to a prosthetic case. The prosthetic-teeth
                        // reconstructions setting falls back to the general one when unset. When
                        // this block is skipped, AdaptApproximalBlockoutFeatureAllowedAtAll keeps
                        // its current value.
                        bool blockoutAllowed = true;
                        if (ApplicationSettings.AdaptApproximalBlockoutNeighborScanIgnoreUnsegmentedForProstheticTeeth)
                        {
                            if (!ApplicationSettings.AdaptApproximalBlockoutNeighborScanAllowReconstructionsForProstheticTeeth.GetValueOrDefault(ApplicationSettings.AdaptApproximalBlockoutNeighborScanAllowReconstructions))
                            {
                                if (this.m_processor.GetAllPartsToModify(true).All(each => each.Tooth.CaseType == DentalData.CaseType.Prosthetic))
                                {
                                    blockoutAllowed = false;
                                }
                            }
                        }
                        this.AdaptApproximalBlockoutFeatureAllowedAtAll = blockoutAllowed;
                    }

                    // The last used state comes from the processor or, when it has none, from
                    // per-part mesh data under a key containing the processor type name. Missing
                    // or negative values are skipped, and a positive value means checked. Parts
                    // storing 1 and 1 give checked; 1 and 0 give no state, so the default is used.
                    // When the feature is not allowed at all, the checkbox is hidden and unchecked
                    // and stored states are ignored.
                    bool? blockoutLastChecked = this.m_processor.LastUsedBlockOutNeighborCheckbox;
                    if (!this.AdaptApproximalBlockoutFeatureAllowedAtAll)
                    {
                        blockoutDefaultCheckedOrNotCheckedOrHide = false;
                        blockoutDefaultChecked = false;
                        blockoutLastChecked = null;
                    }
                    else if (!blockoutLastChecked.HasValue)
                    {
                        foreach (var part in m_processor.GetAllPartsToModify(true))
                        {
                            if (_adjustingOcclusionsProcessor.IsPossibleApproximalAdaptablePartType(part))
                            {
                                int? prevCheckboxSetting = part.GetMeshData_Int("AdaptApproximalBlockoutLastCheckboxStatus_" + m_processor.GetType().ToString());
                                if (prevCheckboxSetting >= 0)
                                {
                                    var newStatus = prevCheckboxSetting.Value > 0;
                                    if (!blockoutLastChecked.HasValue)
                                    {
                                        blockoutLastChecked = newStatus;
                                    }
                                    else if (blockoutLastChecked.Value != newStatus)
                                    {
                                        blockoutLastChecked = null;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    approximalBlockoutCheckbox.Visibility = blockoutDefaultCheckedOrNotCheckedOrHide ? Visibility.Visible : Visibility.Collapsed;
                    // IsChecked always receives a non-null value here, which the gingiva
                    // cut-distance code below relies on when it reads .Value.
                    approximalBlockoutCheckbox.IsChecked = blockoutLastChecked.HasValue ? blockoutLastChecked : blockoutDefaultChecked;

                    // The gingiva cut-distance controls appear only when their setting is on and
                    // some applicable tooth is a prosthetic case. With the mode setting equal to
                    // 1, the checkbox is enabled only while blockout is checked.
                    if (DentalData.Config.ApplicationSettings.AdaptApproximal_IgnoreUnsegmentedNearPreparationMargin_ShowControls)
                    {
                        if (m_processor.ApplicableTeeth.Any(each => each.CaseType == CaseType.Prosthetic))
                        {
                            checkboxGingivaCutDist.Visibility = Visibility.Visible;
                            if (DentalData.Config.ApplicationSettings.AdaptApproximal_IgnoreUnsegmentedNearPreparationMargin == 1)
                            {
                                checkboxGingivaCutDist.IsEnabled = approximalBlockoutCheckbox.IsChecked.Value;
                            }
                            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.AdaptApproximal_IgnoreUnsegmentedNearPreparationMargin_Distance, sliderGingivaCutDist, false);
                        }
                    }

                    // Pull to neighbor is hidden when wax-up pulling is not allowed and every part
                    // to modify is a mockup, a wax-up or a freeform reconstruction.
                    if (!DentalData.Config.ApplicationSettings.AdaptApproximalAllowPullToNeighborForWaxups)
                    {
                        List<ToothPart> toooothPartList = m_processor.GetAllPartsToModify(false);

                        if (toooothPartList.All(each => ToothPartTypeCollection.MockupWaxupsIncludingFreeformReconstructions.Contains(each.PartType)))
                        {
                            cbAdjustingOcclusionsPullToNeighbor.IsEnabled = false;
                            cbAdjustingOcclusionsPullToNeighbor.Visibility = Visibility.Collapsed;
                        }
                    }

                    buttonAutoAdjustApproximal.IsEnabled = this.ShapePreservingApproximalPossibleTeeth.Count() > 0;
                    if (this.ShapePreservingApproximalPossibleTeeth.Count() != this.m_processor.ApplicableTeeth.Count)
                    {
                        buttonAutoAdjustApproximal.ToolTip = Translation.StringFormat("AdjustingOcclusionsProcessor.AutoAdjust.Tooltip",
                                                                                                              this.m_processor.ApplicableTeeth.Where(each => each.ToothNumberWithPossibleRoot != ToothNumbersWithExtraSpecialHandling.Retainer).ToList().ToothNumbersForDisplay(true));
                    }
                }
                #endregion

                // The matching radio handler is called directly so the occlusion mode follows the
                // radio buttons from the start.
                if (this.tbOcclusion.Visibility == Visibility.Visible)
                {
                    if ((radioButtonDynamicOcclusions.IsEnabled) && (radioButtonDynamicOcclusions.IsChecked.GetValueOrDefault(false)))
                    {
                        radioButtonDynamicOcclusions_Checked(null, null);
                    }
                    else
                    {
                        radioButtonStaticOcclusions_Checked(null, null);
                    }
                }

                // When the jaw has a bonding pad, scan data of the other jaw is hidden and the
                // parts to modify are made visible and fully opaque, as in the bite splint case.
                if (_adjustingOcclusionsProcessor.GetJaw().AllPartsOfType(ToothPartType.RemovableProstheticBondingPad).Count > 0)
                {
                    foreach (ToothPart scandataPart in this.Processor.GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw)) //scan data of other jaw can be hidden
                    {
                        if (!scandataPart.IsInSameJaw(this.Processor.ApplicableTeeth[0]))
                        {
                            scandataPart.Visible = false;
                        }
                    }
                    foreach (ViewerObject part in this.Processor.GetAllPartsToModify(false))
                    {
                        part.Opacity = 1.0;
                        part.Visible = true;
                    }
                }

                // In auto-run mode the adaptation is awaited with the button states cached and the
                // helper marked as running. The finally block clears the cache and the running
                // state even if the adaptation throws.
                if (ApplicationSettings.AutoRun)
                {
                    try
                    {
                        CacheButtonStates();
                        AsyncAwaitHelper.IsRunning = true;
                        await AutoRun_DoAdaptation();
                    }
                    finally
                    {
                        ClearButtonStatesCache();
                        if (AsyncAwaitHelper != null)
                        {
                            AsyncAwaitHelper.IsRunning = false;
                        }
                    }
                }
            }
            else
            {
                this.tbApproximal.Visibility = Visibility.Collapsed;
                this.tbOcclusion.Visibility = Visibility.Collapsed;
            }
            #endregion

            #region Pontic adaptation
            // Pontic adaptation covers pontics, merged bridges and pontics with their cutbacks,
            // and merged bridges or wax-ups. Duplicates are removed, and the part types forbidden
            // for adapting to gingiva are subtracted.
            var ponticAdaptationTypes = ToothPartTypeCollection.Pontics
                .Join(new ToothPartTypeCollection(new[] { ToothPartType.MergedBridge, ToothPartType.MergedBridgeCutback, ToothPartType.MergedPontic, ToothPartType.MergedPonticCutback }))
                .Join(ToothPartTypeCollection.MergedBridgesOrWaxups)
                .CreateListWithDuplicatesRemoved()
                .Minus(this.AdaptToGingivaForbiddenParts);

            // Offset substructures show pontic adaptation when the setting is on and at least one
            // merged part can be adapted. Otherwise the pontic button is hidden when no part to
            // modify has a pontic adaptation type or no part can be adapted. If it was checked,
            // the selection moves to occlusion or, failing that, to approximal, whichever is
            // visible.
            if (this.IsFreeformOffsetSubstructureCase && ApplicationSettings.OffsetSubstructureFreeformAllowAdaptToGingiva && (this.PonticModelAdaptToGingivaPossibleMergedParts.Count > 0))
            {
                tbPontic.Visibility = Visibility.Visible;
                tabItemAdaptation.Visibility = Visibility.Visible;
            }
            else if ((!this.m_processor.GetAllPartsToModify(true).Any(each => ponticAdaptationTypes.Contains(each.PartType))) || (this.PonticModelAdaptToGingivaPossibleParts.Count == 0))
            {
                tbPontic.Visibility = Visibility.Collapsed;
                gridPontic.Visibility = Visibility.Collapsed;
                if (tbPontic.IsChecked.GetValueOrDefault(false))
                {
                    tbPontic.IsChecked = false;
                    if (tbOcclusion.Visibility == Visibility.Visible)
                    {
                        tbOcclusion.IsChecked = true;
                    }
                    else if (tbApproximal.Visibility == Visibility.Visible)
                    {
                        tbApproximal.IsChecked = true;
                    }
                }
            }

            // The adaptation tab is hidden when none of pontic, approximal, occlusion or emergence
            // is visible.
            if ((tbPontic.Visibility != Visibility.Visible) && (tbApproximal.Visibility != Visibility.Visible) && (tbOcclusion.Visibility != Visibility.Visible) && (boxEmergence.Visibility != Visibility.Visible))
            {
                tabItemAdaptation.Visibility = Visibility.Collapsed;
            }

            // The reduced-neighbor checkbox appears only when its setting is on, pontic and
            // approximal are both visible, and the adjusting processor finds it relevant. It is
            // checked as the inverse of the processor's value, with the setting as fallback. When
            // it is hidden, the processor's value is reset to null.
            if (ApplicationSettings.AdaptApproximalIfReducedShapeIsAdaptedAndNeighborAlsoHasAReducedShapeThenOnlyAdaptToReducedNeighborShowCheckboxInFreeform &&
                (tbPontic.Visibility == Visibility.Visible) && (tbApproximal.Visibility == Visibility.Visible) &&
                (_adjustingOcclusionsProcessor != null) && (_adjustingOcclusionsProcessor.ApplicableTeeth.Count > 0) &&
                _adjustingOcclusionsProcessor.AdaptApproximalIfReducedShapeIsAdaptedAndNeighborAlsoHasAReducedShapeThenOnlyAdaptToReducedNeighbor_IsRelevant())
            {
                cbAdaptApproximalReducedToAnatomicParts.IsChecked = !_adjustingOcclusionsProcessor.AdaptReducedPartsToAnatomicNeighborsEvenWhenTheyHaveReducedNeighbors.GetValueOrDefault(ApplicationSettings.AdaptApproximalIfReducedShapeIsAdaptedAndNeighborAlsoHasAReducedShapeThenOnlyAdaptToReducedNeighbor);
                cbAdaptApproximalReducedToAnatomicParts.Visibility = Visibility.Visible;
            }
            else
            {
                cbAdaptApproximalReducedToAnatomicParts.Visibility = Visibility.Collapsed;
                if (_adjustingOcclusionsProcessor != null)
                {
                    _adjustingOcclusionsProcessor.AdaptReducedPartsToAnatomicNeighborsEvenWhenTheyHaveReducedNeighbors = null;
                }
            }
            #endregion

            #region Select correct Tab
            // Hidden tabs are deselected, first through the items and then by name, so the
            // selection cannot rest on a hidden tab. If no visible tab is selected afterwards, the
            // first visible tab in item order is chosen.
            foreach (TabItem item in mainTabControl.Items)
            {
                if (item.Visibility != Visibility.Visible)
                {
                    item.IsSelected = false;
                }
            }

            if (tabItemAnatomic.Visibility != Visibility.Visible)
            {
                tabItemAnatomic.IsSelected = false;
            }
            if (tabItemFreeform.Visibility != Visibility.Visible)
            {
                tabItemFreeform.IsSelected = false;
            }

            if (tabItemAdaptation.Visibility != Visibility.Visible)
            {
                tabItemAdaptation.IsSelected = false;
            }
            else if ((tbPontic.Visibility == Visibility.Visible) && (boxEmergence.Visibility == Visibility.Visible))
            {
                // When pontic adaptation and the emergence box are both visible, the box moves
                // into the pontic grid. It is removed from its current panel first, because it can
                // have only one parent.
                var emergenceParent = boxEmergence.Parent as Panel;
                if ((emergenceParent != null) && !ReferenceEquals(emergenceParent, gridPontic))
                {
                    emergenceParent.Children.Remove(boxEmergence);
                    gridPontic.Children.Add(boxEmergence);
                }
            }

            if (tabAttachments.Visibility != Visibility.Visible)
            {
                tabAttachments.IsSelected = false;
            }

            if (mainTabControl.SelectedItem == null || ((TabItem)mainTabControl.SelectedItem).Visibility != Visibility.Visible)
            {
                foreach (TabItem item in mainTabControl.Items)
                {
                    if (item.Visibility == Visibility.Visible)
                    {
                        mainTabControl.SelectedItem = item;
                        break;
                    }
                }
            }

            #endregion

            // Bite splints, bonding pads and, when allowed, prosthetic or gingiva-mask cases take
            // the hold-bottom checkbox from its default. This overwrites what the gingiva section
            // set for the checkbox.
            if ((m_processor is FreeformBiteSplintProcessor) ||
                ((m_processor is FreeformMergedProcessor) && m_processor.GetAllPartsToModify(false).Any(each => each.PartType == ToothPartType.RemovableProstheticBondingPad)) ||
                (ApplicationSettings.FreeformAdaptedProstheticBaseAllowKeepBottomFixedCheckbox &&
                 m_processor.GetAllPartsToModify(false).Any(each => (each.Tooth.CaseType == CaseType.Prosthetic) || (each.Tooth.CaseType == CaseType.GingivaMask))))
            {
                if (!DentalData.Config.ApplicationSettings.FreeformGingivaHoldBottomDefault.HasValue)
                {
                    FreeformGingivaHoldBottom.Visibility = Visibility.Collapsed;
                }
                else
                {
                    FreeformGingivaHoldBottom.Visibility = Visibility.Visible;
                    FreeformGingivaHoldBottom.IsChecked = DentalData.Config.ApplicationSettings.FreeformGingivaHoldBottomDefault.Value;
                }
            }

            // Automatic adaptation runs only for the exact FreeformProcessor type. Upcoming
            // changes are backed up through a synchronizer, which is disposed in finally even if
            // an adaptation throws.
            if (this.m_processor.GetType() == typeof(FreeformProcessor))
            {
                var backupSynchronizer = this.BackupUpcomingChangesSynchronizer(true, null, true, null);

                #region AdaptToGingiva: Adapt to Gingiva and Auto-Adjust Approximal and Occlusion
                try
                {
                    // The wax-up check depends on its setting, while the mockup, wax-up or
                    // hard-cut check always applies. Adapting to gingiva runs when chairside
                    // auto-adjust or the freeform auto-adjust setting is on, the control is inside
                    // a wizard and not reattached, and an adaptation is missing. Each missing kind
                    // gets its own notification.
                    bool ponticAdaptationMissing = IsPonticAdaptationMissing();
                    bool waxupAdaptationMissing = (ApplicationSettings.FreeformAdaptPonticsAutoAdjustWaxupToGingiva && IsWaxupAdaptationMissing()) || IsMockupWaxupOrHardCutAdaptationMissing(); //Both cases are treated the same!
                    bool atLeastOnePonticOrWaxupAdaptationMissing = ponticAdaptationMissing || waxupAdaptationMissing;
                    if (((ApplicationSettings.ChairsideMode && ApplicationSettings.ChairsideModeAutoAdjustPonticsToGingiva) ||
                         ApplicationSettings.FreeformAdaptPonticsAutoAdjustPonticsToGingiva)
                        && (!this._isReattached && this.IsInsideWizard && atLeastOnePonticOrWaxupAdaptationMissing))
                    {
                        await DoAdaptToGingiva();

                        if (ponticAdaptationMissing)
                        {
                            SolverenNotification.Show("PonticBottomAutoAdjusted", "PonticBottomAutoAdjusted.Title", MessageBoxImage.Information, true);
                        }
                        if (waxupAdaptationMissing)
                        {
                            SolverenNotification.Show("WaxupBottomAutoAdjusted", "WaxupBottomAutoAdjusted.Title", MessageBoxImage.Information, true);
                        }
                    }
                    #endregion

                    #region AdaptToGingiva: Auto-Adjust Approximal and Occlusion
                    // In chairside mode, inside a wizard and when not reattached, occlusion and
                    // approximal are adjusted automatically. If any adjustment ran, a notice is
                    // shown, prefixed by the blockout text when any applicable part has the
                    // hardcoded bottom blockout label.
                    if ((ApplicationSettings.ChairsideMode)
                         && (!this._isReattached && this.IsInsideWizard))
                    {
                        var autoAdjustRetVal = await AutoAdjustOcclusionsAndApproximal(ApplicationSettings.ChairsideAutoAdjustUseAnatomicDeformationApproximal, false);
                        bool atLeastOneAutoAdjustWasExecuted = autoAdjustRetVal.AtLeastOneExecuted;
                        if (atLeastOneAutoAdjustWasExecuted)
                        {
                            var anyTooth = this.m_processor.ApplicableTeeth.SelectMany(each => each.Parts).Any(each => each.DynamicFeatureLabelsFromLegacyConstructionParams.HasFlag(BlockoutArea.Blockout_HardcodedBottom));
                            var hintMessageAppend = anyTooth ? Translation["OcclusionsAutoAdjusted.Blockout"] + "\n\n" + Translation["OcclusionsAutoAdjusted"] : Translation["OcclusionsAutoAdjusted"];
                            SolverenNotification.Show(hintMessageAppend, "OcclusionsAutoAdjusted.Title", MessageBoxImage.Information, true);

                            // A single tooth means exactly one applicable tooth has a part to
                            // modify. For that case, a hint is shown when dynamic occlusions are
                            // supported but their radio button is disabled while occlusion is
                            // visible and enabled.
                            bool isSingleTooth = this.m_processor.ApplicableTeeth.Select(each => this.m_processor.GetPartToModify(each)).Count(each => each != null) == 1;
                            if ((AdjustingOcclusionsProcessor.DynamicOcclusionsSupported) && (this.tbOcclusion.Visibility == Visibility.Visible) && (tbOcclusion.IsEnabled) && (!this.radioButtonDynamicOcclusions.IsEnabled))
                            {
                                if (isSingleTooth)
                                {
                                    SolverenNotification.Show("OcclusionsAutoAdjusted.NoDynamicOcclusionsForCopyAndPaste.Message", "OcclusionsAutoAdjusted.NoDynamicOcclusionsForCopyAndPaste.Title", MessageBoxImage.Information, true);
                                }
                            }
                        }
                    }
                    #endregion
                }
                finally
                {
                    if (backupSynchronizer != null)
                    {
                        backupSynchronizer.Dispose();
                    }
                }
            }


            UpdatePreformVisualuzationIfPossible(true);
            CheckForMeltablePartsAndNotifyIfNecessary();

            // An emergence profile processor with no freeformable tooth shows an error listing the
            // teeth. It then stops the control through StopProcessorControlWithoutErrorException,
            // so nothing below runs.
            if (m_processor is FreeformEmergenceProfileProcessor)
            {
                var processor = m_processor as FreeformEmergenceProfileProcessor;

                if (!processor.IsAnyApplicableToothFreeformable())
                {
                    SolverenNotification.Show(Translation.StringFormat("FreeformMergedProcessor.AdaptEmergenceProfile.ErrorNoEmergence", m_processor.ApplicableTeeth.ToothNumbersForDisplay(true)), "DentalProcessors.FreeformEmergenceProfileProcessor.Title", MessageBoxImage.Error, true);
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            // When the launching control is exactly the smile design view, the attachment and
            // adaptation tabs are hidden. The free tab is hidden too unless its setting enables
            // it.
            if ((this.LaunchedFromThisControl != null) && (this.LaunchedFromThisControl.GetType() == typeof(DentalProcessorControls.SmileDesign.SmileDesignView)))
            {
                this.tabAttachments.Visibility = Visibility.Collapsed;
                this.tabItemAdaptation.Visibility = Visibility.Collapsed;
                if (!ApplicationSettings.SmileDesignFreeformFreeTabEnabled)
                {
                    this.tabItemFreeform.Visibility = Visibility.Collapsed;
                }
            }

            // Surgical guides select the freeform tab, rename the tabs and keep only the base
            // deformation tools and the thickness groups. Adaptation appears only when the implant
            // planning setting allows it, relabelled as adapt to model without the distance or
            // snap controls, and the processor's WasAdaptToModel is reset.
            if (this.IsSurgicalGuideFreeformProcessorBase)
            {
                this.tabAttachments.Visibility = Visibility.Collapsed;
                this.tabItemFreeform.Header = Translation["DentalProcessors.SurgicalGuideFreeformMergedProcessor.Tab.Freeforming"];
                this.tabItemFreeform.IsSelected = true;

                var processor = this.m_processor as SurgicalGuideFreeformProcessorBase;
                if (DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideShowAdaptionTabInFreeformMergedProcessor)
                {
                    this.tbPontic.IsChecked = true;
                    this.tbSelectTypOfAdaption.Text = Translation["DentalProcessors.SurgicalGuideFreeformMergedProcessor.Tab.Adaption.Description"];
                    this.AdaptToGingivaDistanceSlider.Visibility = Visibility.Collapsed;
                    this.tbDesiredDistance.Visibility = Visibility.Collapsed;
                    this.buttonAdaptToGingiva.Content = Translation["DentalProcessors.SurgicalGuideFreeformMergedProcessor.Tab.Adaption.AdaptToModel"];
                    this.checkBoxSnapToGingiva.Visibility = Visibility.Collapsed;
                    processor.WasAdaptToModel = false;
                }
                else
                {
                    tabItemAdaptation.Visibility = Visibility.Collapsed;
                }

                this.tabItemAnatomic.Header = Translation["DentalProcessors.SurgicalGuideFreeformMergedProcessor.Tab.Anatomic"];
                this.DeformCuspTips.Visibility = Visibility.Collapsed;
                this.DeformRidge.Visibility = Visibility.Collapsed;
                this.DeformToothPartsImg.Visibility = Visibility.Collapsed;
                this.DeformEntireToothImg.Visibility = Visibility.Collapsed;
                this.panelAnatMovementRestrictionAndFixedLabels.Visibility = Visibility.Collapsed;

                this.expanderCustom.Visibility = Visibility.Collapsed;
                this.GingivaThicknessFreeGroupWithoutChaeckBox.Visibility = Visibility.Collapsed;
                this.VirtualGingivaFreeGroup.Visibility = Visibility.Collapsed;
                this.DeformProstheticBasePartsImg.Visibility = Visibility.Visible;
                this.DeformEntireProstheticBaseImg.Visibility = Visibility.Visible;
                this.DeformToothParts.ToolTip = null;
                this.labelDeformToothParts.Text = Translation["SmallDeformVirtualGingivaDesignBase"];
                this.DeformEntireTooth.ToolTip = null;
                this.labelDeformEntireTooth.Text = Translation["HugeDeformVirtualGingivaDesignBase"];
                this.SurgicalGuideThicknessGroupFree.Visibility = Visibility.Visible;
                this.SurgicalGuideThicknessGroupAnatomic.Visibility = Visibility.Visible;

                // The thickness slider spans the processor's absolute limits and starts at its
                // current range. The color bar takes its bounds from the slider after
                // configuration, not from the processor directly.
                this.SurgicalGuideFreeformThicknessRangeSlider.ConfigureSlider(processor.ThicknessVisualizationAbsMin,
                                                                               processor.ThicknessVisualizationAbsMax,
                                                                               processor.ThicknessVisualizationMin, processor.ThicknessVisualizationMax, true);
                this.SurgicalGuideFreeformThicknessFalseColorBar.MinValue = SurgicalGuideFreeformThicknessRangeSlider.LowerValue;
                this.SurgicalGuideFreeformThicknessFalseColorBar.MaxValue = SurgicalGuideFreeformThicknessRangeSlider.UpperValue;
                // The checkbox is set to the default when it differs from that default or has no
                // value.
                if ((SurgicalGuideFreeformThicknessCheckBox.IsChecked != ApplicationSettings.SurgicalGuideFreeformMergedProcessorVisualizeThicknessByDefault) || (!SurgicalGuideFreeformThicknessCheckBox.IsChecked.HasValue))
                {
                    SurgicalGuideFreeformThicknessCheckBox.IsChecked = ApplicationSettings.SurgicalGuideFreeformMergedProcessorVisualizeThicknessByDefault;
                }
            }

            // UpdateTransparencyAndVisibilityFlag runs only after every opacity and visibility
            // change above, and tooltip bindings are refreshed afterwards.
            UpdateTransparencyAndVisibilityFlag();
            RaisePropertyChangedForToolTips();

            if (m_processor is FreeformProstheticBaseProcessor)
            {
                // A check result of 1 stops the control without an error. Any other result,
                // including null, lets activation continue.
                int? check = ProstheticToothPlacementProcessor.CheckProstheticToothGingivalMarginBelowBaseMinThickness(m_processor, false, false);
                if (check == 1)
                {
                    throw new StopProcessorControlWithoutErrorException("User requested expert mode");
                }
            }

            if (IsPonticAdaptationHardCutModeInAtLeastOnePart)
            {
                buttonAdaptToGingiva.Content = Translation["FreeformProcessor.AdaptToGingivaHardCutButton"];
                buttonAdaptToGingiva.ToolTip = Translation["FreeformProcessor.AdaptToGingivaHardCutButton.ToolTip"];
            }

            if (this.m_processor is FreeformMergedProcessor)
            {
                // Merged processors with abutment teeth show a connector warning when both
                // connector settings are on.
                var pahs = m_processor.ApplicableTeeth.Where(each => each.IsAbutmentOrAbutmentForLinkedProcessing).ToList();
                if ((pahs.Count > 0) && (ApplicationSettings.TotalProsthesisToothPocketConsiderConnectors && ApplicationSettings.TotalProsthesisToothPocketConsiderConnectorsAskAfterFreeformMerged && m_processor is FreeformMergedProcessor))
                {
                    SolverenNotification.Show("AdaptToProstheticBaseBridgeConnectorHandlingFreeformMergeWarning",
                                                   "AdaptToProstheticBaseBridgeConnectorHandling", MessageBoxImage.Warning, true);
                }
            }

            RaisePropertyChanged("IsFreeformMergedProcessor");

            // In hard-cut mode a transparency hint is shown. When the scan-data opacity cap is
            // below 1, scan data of pontic teeth above the cap is lowered to it after saving. The
            // pontic part is made opaque whenever that scan data is translucent: with a cap of
            // 0.4, scan data at 1.0 drops to 0.4 and the pontic becomes 1.0.
            if (IsPonticAdaptationHardCutModeInAtLeastOnePart)
            {
                SolverenNotification.Show(Translation["FreeformTransparancyHint"], this.Title, MessageBoxImage.Information, true);

                if (DentalData.Config.ApplicationSettings.MockupToothScanDataOpacityInFreeformMax < 1)
                {
                    foreach (var tooth in m_processor.ApplicableTeeth.Where(each => each.PartTypesInTooth.Any(dynamicOverallType => dynamicOverallType.HasFlag(ToothPartOverallType.Pontic))))
                    {
                        var ponticPart = m_processor.GetPartToModify(tooth);
                        if (ponticPart != null)
                        {
                            foreach (var scanDataPart in tooth.GetAllPartsByType(ToothPartTypeCollection.ScanDataOfJaw))
                            {
                                if (scanDataPart.Opacity > DentalData.Config.ApplicationSettings.MockupToothScanDataOpacityInFreeformMax)
                                {
                                    SaveTransparencyFlag(scanDataPart, false);
                                    scanDataPart.Opacity = DentalData.Config.ApplicationSettings.MockupToothScanDataOpacityInFreeformMax;
                                }
                                if (scanDataPart.Opacity < 1.0)
                                {
                                    ponticPart.Opacity = 1.0;
                                }
                            }
                        }
                    }
                }
            }

            {
                // The cusp-tip button's visibility is read only after all the branches above,
                // because it decides the digit keys. When it is visible, 3, 4 and 5 select cusp
                // tips, tooth parts and entire tooth; without it, 3 and 4 select tooth parts and
                // entire tooth. Ridge uses 6 whenever it is shown.
                bool isCuspTipFreeformingActive = DeformCuspTips.Visibility == Visibility.Visible;

                #region Hotkeys
                // Digit and function keys switch to their tab and act on their target control.
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.D1,
                    SwitchToTab = tabItemFreeform,
                    TargetControl = buttonAddRemoveMaterial,
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.D2,
                    SwitchToTab = tabItemFreeform,
                    TargetControl = buttonSmoothFlatten
                });

                if (isCuspTipFreeformingActive)
                {
                    RegisterHotkey(new HotkeyDefinition
                    {
                        Key = Key.D3,
                        SwitchToTab = tabItemAnatomic,
                        TargetControl = DeformCuspTips
                    });
                }
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = isCuspTipFreeformingActive ? Key.D4 : Key.D3,
                    SwitchToTab = tabItemAnatomic,
                    TargetControl = DeformToothParts
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = isCuspTipFreeformingActive ? Key.D5 : Key.D4,
                    SwitchToTab = tabItemAnatomic,
                    TargetControl = DeformEntireTooth
                });
                if (DeformRidge.Visibility == Visibility.Visible)
                {
                    RegisterHotkey(new HotkeyDefinition
                    {
                        Key = Key.D6,
                        SwitchToTab = tabItemAnatomic,
                        TargetControl = DeformRidge
                    });
                }

                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.F2,
                    SwitchToTab = tabItemFreeform,
                    TargetControl = tbDefaultBrush
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.F3,
                    SwitchToTab = tabItemFreeform,
                    TargetControl = tbPointOfKnife
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.F4,
                    SwitchToTab = tabItemFreeform,
                    TargetControl = tbCylinder
                });

                // Control shortcuts call click or checked handlers directly with null sender and
                // arguments, so those handlers must accept nulls.
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.X,
                    Modifiers = ModifierKeys.Control,
                    HotkeyCommand = new RelayCommand((o) => { buttonExchangeBrush_Click(null, null); })
                });

                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.A,
                    Modifiers = ModifierKeys.Control,
                    DisableAutoTooltip = true,
                    HotkeyCommand = new RelayCommand((o) => { tbCylinderToWall_Checked(null, null); })
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.N,
                    DisableAutoTooltip = true,
                    Modifiers = ModifierKeys.Control,
                    HotkeyCommand = new RelayCommand((o) => { tbNotOverFreeform_Checked(null, null); })
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.G,
                    DisableAutoTooltip = true,
                    Modifiers = ModifierKeys.Control,
                    HotkeyCommand = new RelayCommand((o) => { buttonFreeformAdaptToGingiva_Click(null, null); })
                });
                // These three shortcuts work only while the anatomic tab is selected, and they may
                // also uncheck their toggle.
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.Q,
                    OnlyIfThisTabIsSelected = tabItemAnatomic,
                    Modifiers = ModifierKeys.Control,
                    ToggleButtonAllowUncheckByHotkey = true,
                    TargetControl = checkBoxHoldEquator,
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.T,
                    OnlyIfThisTabIsSelected = tabItemAnatomic,
                    Modifiers = ModifierKeys.Control,
                    ToggleButtonAllowUncheckByHotkey = true,
                    TargetControl = checkBoxHoldCusps,
                });
                RegisterHotkey(new HotkeyDefinition
                {
                    Key = Key.M,
                    OnlyIfThisTabIsSelected = tabItemAnatomic,
                    Modifiers = ModifierKeys.Control,
                    ToggleButtonAllowUncheckByHotkey = true,
                    TargetControl = radioButtonOcclusal,
                });
                #endregion

                // The hold buttons and the tab items are updated last, once all visibilities are
                // final.
                HandleHoldFeatureLabelButtons();

                TabControl_SwitchItemsBetweenTabsAccordingly();
            }
        }
    }
}
