/*
 * Drives the split-denture tab of the bar processor control. It switches between editing the split
 * spline curves and editing the bar center curve, and adjusts the visibility, edit mode, draw
 * style and picking of pillars, bar blocks and attachments according to the selected geometry
 * mode. A matching reset undoes those changes, but only after they were applied, which is tracked
 * by a flag. A one-time initialisation fills the sliders and the geometry-mode list and picks the
 * mode stored in the teeth. Until that initialisation has run, the geometry-mode setter does not
 * re-apply visibility. The tab is selected automatically on start when configured, and the upper
 * minimum thickness construction parameter can be made consistent across teeth.
 */
using DentalBaseDotNet;
using DentalDialogs;
using DentalData;
using DentalHelperLib;
using DentalHelperLib.StableContour;
using DentalHelperLib.Snapping;
using DentalHelperLib.Snapping.Config.StableContours;
using DentalGUIHelper;
using DentalGUIHelper.Controls;
using DentalGUIHelper.Models;
using DentalGUIHelper.Models.Interface;
using DentalGUIHelper.ViewModels;
using DentalGUIHelper.ViewModels.Interface;
using DentalProcessors;
using DentalProcessors.Models.Interface.BarSplitDenture;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Models.Interface;
using DentalConfig;
using DentalProcessors.Models.Interface.BarCurveProposal;
using EnumerableExtensions;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static DentalData.Parameter;
using static DentalProcessors.SplineCurveDrawingAndInteraction;
using static DentalProcessors.Snapping.SnappingService;
using DentalProcessors.Views;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für BarProcessorControl.xaml
    /// </summary>
    public partial class BarProcessorControl : IProcessorControl
    {
        #region EventHandling

        /// <summary>
        /// Switches to split-curve editing. Each design model that has a spline gets it rebuilt by
        /// the design service, its control points shown and the spline activated so it can be
        /// dragged. Models without a spline are skipped. Drawing visibility is then applied and the
        /// scene is redrawn at once.
        /// </summary>
        private void barControlSplitDentureModifySplitCurve_Checked(object sender, RoutedEventArgs e)
        {
            // Without a processor there are no teeth or models to work on, so the handler does
            // nothing.
            if (m_processor == null)
                return;

            // When interaction is not allowed, the splines keep their current visibility and
            // activation.
            if (!BarSplitDentureInteractionAllowed)
                return;

            // The hourglass stays up until the using block disposes it, after the redraw.
            using (new HourGlassHolder())
            {
                foreach (IBarSplitDentureDesignModel bsdm in BarSplitDentureDesignModels)
                {
                    SplineCurveDrawingInterface spline = bsdm.SplineCurve;
                    if (spline != null)
                    {
                        // The spline is recreated or updated before its control points are
                        // exposed, so the handles shown belong to the current geometry.
                        BarSplitDentureDesignService.CreateOrUpdateSpline(GetScene(), bsdm, true, true, true);
                        spline.HideControlPoints = false;
                        spline.IsActive = true;
                    }
                }

                // Part visibility is set only after every spline has been updated, so it reflects
                // the final spline state.
                BarSplitDentureSetPartVisibilityForDrawing();

                // Forces an immediate redraw instead of waiting for the next scheduled frame.
                GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Click handler that acts like a radio button. A click on the already active center-curve
        /// button cannot leave it unchecked.
        /// </summary>
        private void barControlSplitDentureModifyCenterCurve_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked is treated as checked here, so only an explicit false counts as the
            // user unchecking the button.
            if (!barControlSplitDentureModifyCenterCurve.IsChecked.GetValueOrDefault(true))
            {
                // Turns the button back on and stops. The click never leaves center-curve mode
                // switched off.
                barControlSplitDentureModifyCenterCurve.IsChecked = true;
                return;
            }
            else
            {
                // The button ended up checked after the click, so the checked logic is run
                // directly.
                barControlSplitDentureModifyCenterCurve_Checked(sender, e);
            }
        }

        /// <summary>
        /// The reverse of split-curve editing. Every spline hides its control points and is
        /// deactivated, and bar parts are then shown according to the geometry mode. In this state
        /// the center curve, not the splines, is the active editing target.
        /// </summary>
        private void barControlSplitDentureModifyCenterCurve_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (!BarSplitDentureInteractionAllowed)
                return;

            using (new HourGlassHolder())
            {
                foreach (IBarSplitDentureDesignModel bsdm in BarSplitDentureDesignModels)
                {
                    SplineCurveDrawingInterface spline = bsdm.SplineCurve;
                    if (spline != null)
                    {
                        // Hiding the points and deactivating the spline together takes it out of
                        // interaction while keeping it in the model.
                        spline.HideControlPoints = true;
                        spline.IsActive = false;
                    }
                }

                // Applies the geometry-mode visibility, which reads the center-curve button to
                // decide whether bar blocks can be edited.
                BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryMode();
                GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Applies the selected geometry mode to every tooth. Pillars and attachments are shown or
        /// hidden. Bar blocks get edit flags, a draw style and a picking state depending on the
        /// mode and on whether center-curve editing is on. The profile window is also hidden or
        /// shown. BarSplitDenturesResetBarPartVisibilityIfItWasSet is the counterpart that undoes
        /// these changes.
        /// </summary>
        public void BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryMode()
        {
            if (m_processor == null)
                return;

            // Records that parts were changed, so a later reset knows it has something to undo.
            _BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryModeWasCalled = true;

            // A null IsChecked counts as false here, the opposite of the default used in the click
            // handler.
            bool useCenterCurveBaseModel = barControlSplitDentureModifyCenterCurve.IsChecked.GetValueOrDefault(false);

            // The center-curve tools panel is visible only in center-curve mode, and it is
            // expanded whenever it is shown.
            barControlSplitDentureCenterCurveFunctionalityPanel.Visibility = useCenterCurveBaseModel ? Visibility.Visible : Visibility.Collapsed;
            if (useCenterCurveBaseModel)
            {
                barControlSplitDentureCenterCurveFunctionalityPanel.IsExpanded = true;
            }

            // The mode is read from the selected item, so a geometry mode must already be selected
            // when this runs.
            BarSplitDentureGeometryMode mode = BarSplitDentureDesignGeometryModeItemSelected.BarSplitDentureGeometryMode;
            foreach (Tooth tooth in m_processor.Teeth)
            {
                // Pillars
                foreach (ToothPart pp in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.BarSimplePillar)))
                {
                    // Pillars are hidden exactly when the mode ignores them and shown otherwise,
                    // so a mode change can bring them back.
                    pp.Visible = !BarProcessor.BarSplitDentureGeometryModeIgnoresPillars(mode);
                }

                // Bars
                foreach (ToothPart pp in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.BarSimpleBarBlock)))
                {
                    // Bar blocks that do not implement BarEditInterface cannot take edit settings,
                    // so they are hidden.
                    if (pp is not BarEditInterface bei)
                    {
                        pp.Visible = false;
                        continue;
                    }

                    // There are three edit states. With center-curve editing off and the
                    // still-show setting off, editing is disabled with DesignMode 0. With the
                    // still-show setting on, editing stays enabled with its own flag value. With
                    // center-curve editing on, editing is enabled with a third flag value.
                    if (!useCenterCurveBaseModel)
                    {
                        if (!DentalData.Config.ApplicationSettings.BarSplitDentureCenterCurveDisabledStillShow)
                        {
                            bei.IsEditEnabled = false;
                            bei.DesignMode = 0;
                        }
                        else
                        {
                            bei.IsEditEnabled = true;
                            bei.DesignMode = 8192 | 1;
                        }
                    }
                    else
                    {
                        bei.IsEditEnabled = true;
                        bei.DesignMode = 514 | 1;
                    }

                    // If the mode ignores the bar shape, the bar is drawn as a transparent
                    // wireframe. It can then be picked only while the center curve is being
                    // edited, so it is not pickable during spline editing. Otherwise the bar is
                    // drawn normally and can always be picked.
                    if (BarProcessor.BarSplitDentureGeometryModeIgnoresBarShape(mode))
                    {
                        bei.DrawStyle3D = DrawStyle3D.TransparentWireframe;
                        bei.IsMouseCollider = useCenterCurveBaseModel ? MouseColliderState.RayTestPickOnly : MouseColliderState.None;
                    }
                    else
                    {
                        bei.DrawStyle3D = DrawStyle3D.Normal;
                        bei.IsMouseCollider = MouseColliderState.RayTestPickOnly;
                    }
                }

                // Attachments
                foreach (ToothPart pp in tooth.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
                {
                    // Attachments follow the same show-or-hide rule as pillars, using the
                    // attachment check for the mode.
                    pp.Visible = !BarProcessor.BarSplitDentureGeometryModeIgnoresAttachments(mode);
                }
            }

            // profile
            if (BarProcessor.BarSplitDentureGeometryModeIgnoresBarShape(mode))
            {
                // The profile window only matters when the bar shape is used. It is hidden rather
                // than closed, so the reset can show it again.
                if (_BarProcessorProfileWindow != null)
                    _BarProcessorProfileWindow.Visibility = Visibility.Hidden;
            }
            else
            {
                if (_BarProcessorProfileWindow != null)
                    _BarProcessorProfileWindow.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Undoes the geometry-mode visibility. Pillars and attachments are shown, bar blocks get
        /// normal drawing and ray-pick collision, and the profile window is shown. Without force
        /// this does nothing unless the geometry-mode pass ran since the last reset.
        /// </summary>
        public void BarSplitDenturesResetBarPartVisibilityIfItWasSet(bool force = false)
        {
            if (m_processor == null)
                return;

            // Skipping the reset when nothing was changed avoids overwriting visibility that other
            // code set in the meantime.
            if (!_BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryModeWasCalled && !force)
                return;

            foreach (Tooth tooth in m_processor.Teeth)
            {
                // Pillars
                foreach (ToothPart pp in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.BarSimplePillar)))
                {
                    pp.Visible = true;
                }

                // Bars
                foreach (ToothPart pp in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.BarSimpleBarBlock)))
                {
                    if (pp is not BarEditInterface bei)
                    {
                        // Bar blocks without BarEditInterface are hidden here as well, so the
                        // reset leaves them invisible.
                        pp.Visible = false;
                        continue;
                    }

                    // Only visibility, draw style and picking are restored. IsEditEnabled and
                    // DesignMode keep the values from the geometry-mode pass.
                    bei.Visible = true;
                    bei.DrawStyle3D = DrawStyle3D.Normal;
                    bei.IsMouseCollider = MouseColliderState.RayTestPickOnly;
                }

                // Attachments
                foreach (ToothPart pp in tooth.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
                {
                    pp.Visible = true;
                }
            }

            // The null-conditional allows the reset to run when no scene is available. The other
            // handlers call EnforceDrawNow without this check.
            GetScene()?.EnforceDrawNow();

            // profile
            if (_BarProcessorProfileWindow != null)
                _BarProcessorProfileWindow.Visibility = Visibility.Visible;

            // Clearing the flag makes further resets without force into no-ops until visibility is
            // applied again.
            _BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryModeWasCalled = false;
        }

        /// <summary>
        /// Removes every split spline and then resets the tab buttons and the drawing state, so the
        /// user can draw new curves from scratch.
        /// </summary>
        private void barControlSplitDentureClearCurves_Click(object sender, RoutedEventArgs e)
        {
            // The null check is on the backing field, while the loop below goes through the
            // property.
            if (_BarSplitDentureDesignModels == null)
                return;

            using (new HourGlassHolder())
            {
                foreach (IBarSplitDentureDesignModel bsdm in BarSplitDentureDesignModels)
                {
                    if (bsdm.SplineCurve != null)
                    {
                        // The spline is disposed before its reference is dropped, so its scene
                        // resources are released and do not linger.
                        bsdm.SplineCurve.Dispose();
                        bsdm.SplineCurve = null;
                    }
                }

                // The redraw happens right after disposal, so the removed curves disappear before
                // the button states change.
                GetScene().EnforceDrawNow();

                // All three button flags are set to false, since no curves are left.
                BarSplitDentureTabUpdateButtonStates(false, false, false);
                // The force flag makes curve drawing restart even if the button states alone would
                // not trigger it.
                BarSplitDentureReactivateCurveDrawingDependingOnButtonStates(optionalForce: true);
            }
        }

        #endregion

        #region Geometry Mode


        /// <summary>
        /// The selected geometry mode. The getter returns the field. The setter stores only a
        /// changed value. It re-applies part visibility and redraws only when all of these hold:
        /// the split-denture tab feature is on, a processor exists, the UI was initialised once,
        /// the tab is selected or models exist, the value is non-null, and at least one model has a
        /// spline. In every other case the value is only stored.
        /// </summary>
        public BarSplitDentureDesignGeometryModeItem BarSplitDentureDesignGeometryModeItemSelected
        {
            get
            {
                return _BarSplitDentureDesignGeometryModeItemSelected;
            }
            set
            {
                if (_BarSplitDentureDesignGeometryModeItemSelected != value)
                {
                    // The field is updated before any checks, so a null or early-return case still
                    // changes the selection.
                    _BarSplitDentureDesignGeometryModeItemSelected = value;

                    if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab)
                    {
                        if (m_processor != null)
                        {
                            if (_BarSplitDentureDesignInitUserInterfaceInitializedOnce)
                            {
                                if (tabSplitDenture.IsSelected || _BarSplitDentureDesignModels?.Count > 0)
                                {
                                    if (value != null)
                                    {
                                        if (_BarSplitDentureDesignModels != null && _BarSplitDentureDesignModels.Any(x => x.SplineCurve != null))
                                        {
                                            BarSplitDenturesSetBarPartVisibilityBasedOnBarSplitDentureGeometryMode();

                                            // Without a scene the visibility has already been
                                            // applied and only the redraw is skipped.
                                            Scene s = GetScene(); if (s == null) { return; }
                                            s.EnforceDrawNow();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region User Interface Parameters

        /// <summary>
        /// Runs once per control, guarded by the initialised flag. It makes the construction
        /// parameters of each model's teeth consistent, configures all split-denture sliders from
        /// the applicable teeth, builds the geometry-mode list if it is empty, and selects the mode
        /// stored in the teeth.
        /// </summary>
        public void BarSplitDentureDesignInitUserInterfaceParameters()
        {
            if (_BarSplitDentureDesignInitUserInterfaceInitializedOnce)
                return;

            using (new HourGlassHolder())
            {
                checkboxDrawSplitDentureMargin.Visibility = Visibility.Visible;

                // Preprocess all Construction Params
                if (!BarSplitDentureDesignModels.IsNullOrEmpty())
                {
                    foreach (var curveModel in BarSplitDentureDesignModels)
                    {
                        if (!curveModel.Teeth.IsNullOrEmpty())
                        {
                            BarSplitDentureInitConstructionParamsIfNaNOrUnequal(curveModel.Teeth.ToList());
                        }
                    }
                }

                // Initialize Sliders
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureUpperMinThickness, sliderBarSplitDentureUpperMinThickness, false);
                // Each slider is configured from the parameter across all applicable teeth, not
                // per model, with the same false flag for each one.
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureLowerMinThickness, sliderBarSplitDentureLowerMinThickness, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureLowerMinThicknessBoundary, sliderBarSplitDentureLowerMinThicknessBoundary, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureSideAngle, sliderBarSplitDentureSideAngle, false);

                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureGapSize, sliderBarSplitDentureGapSize, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureGapSmoothRadius, sliderBarSplitDentureGapSmoothRadius, false);

                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureBoundaryRadius, sliderBarSplitDentureBoundaryRadius, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureBoundaryRadiusEccentricity, sliderBarSplitDentureBoundaryRadiusEccentricity, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarSplitDentureBoundaryHorizontalShift, sliderBarSplitDentureBoundaryHorizontalShift, false);

                // The list is filled only when empty, so repeated runs never add duplicates. Items
                // get Ids 1 to the configured maximum, and their names and tooltips are looked up
                // by key. A maximum of 0 leaves the list empty.
                if (BarSplitDentureDesignGeometryModeItems.Count == 0)
                {
                    for (int i = 1; i <= DentalData.Config.ApplicationSettings.BarSplitDentureDesignGeometryModeMax; i++)
                    {
                        // GeometryMode
                        BarSplitDentureDesignGeometryModeItems.Add(new BarSplitDentureDesignGeometryModeItem()
                        {
                            Id = i,
                            Name = ConfigBase.Translation["BarSplitDentureGeometryMode." + i.ToString()],
                            ToolTip = ConfigBase.Translation["BarSplitDentureGeometryMode." + i.ToString() + ".ToolTip"],
                        });
                    }
                }

                // Collects the distinct mode each tooth stored, using the default for teeth
                // without one. With default 1 and stored modes 2, 2 and 0, the distinct list is
                // {2, 0}. Removing 0 leaves {2}, so item 2 is selected. Stored modes 2 and 3 give
                // no single mode, so the selection is null.
                var geometryModesInTeeth = m_processor.ApplicableTeeth.Select(t => t.GetConstructionParamAsInteger(ConstructionParam.BarSplitDentureDesignGeometryModeSetPromptedByUser, DentalData.Config.ApplicationSettings.BarSplitDentureDesignGeometryModeDefault)).Distinct().ToList();
                // A zero is treated as unset and dropped, unless the default itself is 0.
                if (DentalData.Config.ApplicationSettings.BarSplitDentureDesignGeometryModeDefault != 0)
                    geometryModesInTeeth.RemoveAll(x => x == 0);
                // If every entry was removed, the default is used instead, so the list is never
                // empty below.
                if (geometryModesInTeeth.Count == 0)
                    geometryModesInTeeth.Add(DentalData.Config.ApplicationSettings.BarSplitDentureDesignGeometryModeDefault);
                if (geometryModesInTeeth.Count == 1 && BarSplitDentureDesignGeometryModeItems.Any(b => b.Id == geometryModesInTeeth[0]))
                    BarSplitDentureDesignGeometryModeItemSelected = BarSplitDentureDesignGeometryModeItems.First(b => b.Id == geometryModesInTeeth[0]);
                else
                    BarSplitDentureDesignGeometryModeItemSelected = null;
                // The setter shown raises no change notification, so the binding is notified here.
                // This also covers the case where the value did not change.
                RaisePropertyChanged(nameof(BarSplitDentureDesignGeometryModeItemSelected));

                // The flag is set last. The setter call above therefore runs before initialisation
                // counts as done and does not re-apply visibility.
                _BarSplitDentureDesignInitUserInterfaceInitializedOnce = true;
            }
        }

        #endregion

        #region Split Denture

        /// <summary>
        /// Teeth whose split bar design was planned in the wizard. It returns an empty list, never
        /// null, when the processor is missing, a required setting is off, no tooth qualifies, or
        /// the design service says the design cannot be built for these teeth.
        /// </summary>
        public List<Tooth> BarSplitDentureIsPlannedInWizardForTeeth
        {
            get
            {
                if (m_processor == null || !DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab || !DentalData.Config.ApplicationSettings.WaxupBottomAllowOnBarDesign)
                    return new List<Tooth>();

                // The planning check returns a nullable bool, so only an explicit true counts.
                var tt = m_processor.ApplicableTeeth.Where(t => BarDesignHelper.SplitBarDesignIsPlannedInWizard(t, true) == true).ToList();
                if (tt.IsNullOrEmpty())
                    return tt;

                // Feasibility is checked on the wizard teeth as a group, so a single unsuitable
                // set discards all of them.
                if (BarSplitDentureDesignService.DesignCouldBePossible(tt))
                    return tt;

                return new List<Tooth>();
            }
        }

        /// <summary>
        /// On start, builds design models from existing bar interfaces and updates the buttons. It
        /// shows a notification for teeth planned in the wizard and, when the automatic settings
        /// allow, selects the split-denture tab through a deferred dispatcher call.
        /// </summary>
        private void BarSplitDentureShowSplinesAndActivateTabIfRequired()
        {
            if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab
                && DentalData.Config.ApplicationSettings.WaxupBottomAllowOnBarDesign
                && tabSplitDenture.Visibility == Visibility.Visible
                && BarSplitDentureDesignService.DesignCouldBePossible(m_processor.ApplicableTeeth))
            {
                // Models are built when the case began with either a bar interface or a split bar.
                var hadAnyBarInterface = m_HadBarInterfaceOnStart || m_HadSplitBarOnStart;
                if (hadAnyBarInterface)
                {
                    BarSplitDentureDesignModelForBarEditInterfacesCreate();
                }

                if (!BarSplitDentureDesignModels.IsNullOrEmpty() && hadAnyBarInterface)
                {
                    // Buttons are updated only when models exist and came from parts present at
                    // start.
                    BarSplitDentureTabUpdateButtonStates(false, true);
                }

                // The property is read once and reused by the notification and the auto-show
                // condition.
                var tt = BarSplitDentureIsPlannedInWizardForTeeth;

                if (tt.Any())
                {
                    SolverenNotification.Show(ConfigBase.Translation.StringFormat("BarControlSplitDenturePlannedInWizard", ToothList.ToothNumbersForDisplay(tt)), "BarControlSplitDenturePlannedInWizard.Title");
                }

                // Auto-selects the tab in two cases. The first is when the split-bar setting
                // allows it and a split bar existed at start or any model has a closed spline; if
                // that setting is unset, the general auto-show setting decides. The second is when
                // the general auto-show setting is on and wizard teeth exist.
                if ((DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTabAutomaticallyIfSplitBarExists.GetValueOrDefault(DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTabAutomatically) && (m_HadSplitBarOnStart ||
                    (BarSplitDentureDesignModels != null && BarSplitDentureDesignModels.Any(x => x.HasClosedSplineCurve)))) ||
                    (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTabAutomatically && tt.Any()))
                {
                    // When no bar, bar interface or split bar existed at start, this flag requests
                    // that the bar profile curve be reset to its default shape.
                    if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTabAutomaticallyResetBarCenterOnStartIfAllNew)
                    {
                        if (!m_HadBarInterfaceOnStart && !m_HadSplitBarOnStart && !m_HadBarOnStart)
                            _BarSplitDenture_BBarProfileCurveResetToDefaultShape = true;
                    }

                    // The hourglass is created outside the deferred call and disposed in its
                    // finally block, so it stays up until the tab switch has run, even if the
                    // switch throws.
                    var hourGlass = new HourGlassHolder();
                    // Input priority defers the tab switch until the dispatcher handles
                    // input-level work. The operation is kept in a field, so other members can
                    // reach it.
                    _BarSplitDentureShowSplinesAndActivateTabIfRequiredOperation = this.Dispatcher.BeginInvoke(priority: DispatcherPriority.Input, method: (Action)(() =>
                    {
                        try
                        {
                            // The processor is checked again when the call runs, because it may
                            // have been cleared since the call was queued.
                            if (Processor != null)
                            {
                                // The tab is selected only if it is still visible and not already
                                // selected, so no redundant selection change is raised.
                                if (tabSplitDenture.Visibility == Visibility.Visible && !tabSplitDenture.IsSelected)
                                    barTabControl.SelectedItem = tabSplitDenture;

                            }
                        }
                        finally
                        {
                            hourGlass.Dispose();
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// The only parameter currently handled is the upper minimum thickness. A null or empty
        /// list does nothing.
        /// </summary>
        public void BarSplitDentureInitConstructionParamsIfNaNOrUnequal(List<Tooth> Teeth)
        {
            if (Teeth.IsNullOrEmpty())
                return;

            // UpperMinThickness
            BarSplitDentureInitConstructionParamsIfNaNOrUnequal_BarSplitDentureUpperMinThickness(Teeth);
        }

        /// <summary>
        /// Makes the upper minimum thickness consistent across the given teeth. If the first value
        /// is a number and every tooth has exactly that value, nothing happens. Otherwise two
        /// optional passes run: the first raises the parameter's stored minimum, the second sets
        /// the value itself.
        /// </summary>
        public void BarSplitDentureInitConstructionParamsIfNaNOrUnequal_BarSplitDentureUpperMinThickness(List<Tooth> Teeth)
        {
            if (Teeth.IsNullOrEmpty())
                return;

            double valueFirstIfEqual = Teeth[0].GetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness);
            // Values are compared with ==, so the teeth must agree exactly. A NaN first value
            // always continues to the passes below.
            if (!double.IsNaN(valueFirstIfEqual) && Teeth.All(t => valueFirstIfEqual == t.GetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness)))
                return;

            // First pass. It finds the largest stored minimum of WaxupBottomMinThickness among bar
            // teeth, or among all teeth when the matching setting is on. Every tooth whose own
            // minimum for the upper thickness is lower, or unset, is raised to that value.
            if (DentalData.Config.ApplicationSettings.BarSplitDentureUpperMinThicknessLimitByMinThickness)
            {
                double minMinThickness = double.NaN;

                foreach (Tooth Tooth in Teeth)
                {
                    if (ReconstructionTypeCollection.Bars.Contains(Tooth.ReconstructionType) || DentalData.Config.ApplicationSettings.BarSplitDentureUpperMinThicknessInitByWaxupBottomMinThickness)
                    {
                        // A tooth counts only if the parameter value exists, and then its stored
                        // minimum is read.
                        if (!double.IsNaN(Tooth.GetConstructionParam(ConstructionParam.WaxupBottomMinThickness)))
                        {
                            var val = Tooth.GetConstructionParamMinimumOrNaN(ConstructionParam.WaxupBottomMinThickness);
                            if (!double.IsNaN(val))
                            {
                                // Keeps the largest minimum found, so the strictest tooth decides.
                                if (double.IsNaN(minMinThickness) || val > minMinThickness)
                                {
                                    minMinThickness = val;
                                }
                            }
                        }
                    }
                }


                // Fallback to WallThicknessMin minimums of non-bar teeth. The first round skips
                // pontics that have neither a first nor a last position. The second round includes
                // them, and only runs if the first round found nothing.
                if (double.IsNaN(minMinThickness))
                {
                    foreach (bool firstPos in new[] { true, false })
                    {
                        foreach (Tooth Tooth in Teeth)
                        {
                            if (firstPos && ReconstructionTypeCollection.Pontics.Contains(Tooth.ReconstructionType) && Tooth.FirstPosition == null && Tooth.LastPosition == null)
                                continue;

                            if (!ReconstructionTypeCollection.Bars.Contains(Tooth.ReconstructionType))
                            {
                                if (!double.IsNaN(Tooth.GetConstructionParam(ConstructionParam.WallThicknessMin)))
                                {
                                    var val = Tooth.GetConstructionParamMinimumOrNaN(ConstructionParam.WallThicknessMin);
                                    if (!double.IsNaN(val))
                                    {
                                        if (double.IsNaN(minMinThickness) || val > minMinThickness)
                                        {
                                            minMinThickness = val;
                                        }
                                    }
                                }
                            }
                        }

                        if (!double.IsNaN(minMinThickness))
                            break;
                    }
                }

                // With a found value of 0.6, a tooth minimum of 0.4 or NaN is set to 0.6, and a
                // tooth minimum of 0.8 is left as it is.
                if (!double.IsNaN(minMinThickness))
                {
                    List<Tooth> teethWhereSet = new List<Tooth>();
                    foreach (Tooth Tooth in Teeth)
                    {
                        var valMinCurrent = Tooth.GetConstructionParamMinimumOrNaN(ConstructionParam.BarSplitDentureUpperMinThickness);
                        if (double.IsNaN(valMinCurrent) || valMinCurrent < minMinThickness)
                        {
                            Tooth.SetConstructionParamMinimum(ConstructionParam.BarSplitDentureUpperMinThickness, minMinThickness);
                            teethWhereSet.Add(Tooth);
                        }
                    }

                    if (teethWhereSet.Count > 0)
                    {
                        // The adjustment is logged with the tooth numbers and the value rounded to
                        // two decimals.
                        ErrorReporting.AddSessionEvent($"BarSplitDentureUpperMinThicknessMinimumAdjusted(Teeth={ToothList.ToothNumbersForFileNames(teethWhereSet)}, Param={ConstructionParam.BarSplitDentureUpperMinThickness}, Value={Math.Round(minMinThickness, 2)})");
                    }
                }
            }

            // Second pass. Every tooth gets the same value: the smallest upper minimum thickness
            // already set on any tooth. If none is set, the smallest WaxupBottomMinThickness value
            // is used, then the smallest WallThicknessMin value, and finally the configured
            // fallback.
            if (DentalData.Config.ApplicationSettings.BarSplitDentureUpperMinThicknessInitByMinThickness)
            {
                double valMin = double.NaN;
                foreach (Tooth Tooth in Teeth)
                {
                    if (!double.IsNaN(Tooth.GetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness)))
                    {
                        var val = Tooth.GetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness);
                        if (!double.IsNaN(val))
                        {
                            if (double.IsNaN(valMin) || val < valMin)
                            {
                                valMin = val;
                            }
                        }
                    }
                }

                // Unlike the first pass, this pass takes the smallest value, and it reads
                // parameter values rather than stored minimums.
                double minMinThickness = valMin;

                // The earlier loop found nothing, so valMin is still NaN and can be reused as the
                // accumulator here.
                if (double.IsNaN(minMinThickness))
                {
                    foreach (Tooth Tooth in Teeth)
                    {
                        if (ReconstructionTypeCollection.Bars.Contains(Tooth.ReconstructionType) || DentalData.Config.ApplicationSettings.BarSplitDentureUpperMinThicknessInitByWaxupBottomMinThickness)
                        {
                            if (!double.IsNaN(Tooth.GetConstructionParam(ConstructionParam.WaxupBottomMinThickness)))
                            {
                                var val = Tooth.GetConstructionParam(ConstructionParam.WaxupBottomMinThickness);
                                if (!double.IsNaN(val))
                                {
                                    if (double.IsNaN(valMin) || val < valMin)
                                    {
                                        valMin = val;
                                    }
                                }
                            }
                        }
                    }

                    minMinThickness = valMin;

                    // This uses the same two-round wall-thickness fallback as the first pass, but
                    // keeps the smallest value.
                    if (double.IsNaN(minMinThickness))
                    {
                        foreach (bool firstPos in new[] { true, false })
                        {
                            foreach (Tooth Tooth in Teeth)
                            {
                                if (firstPos && ReconstructionTypeCollection.Pontics.Contains(Tooth.ReconstructionType) && Tooth.FirstPosition == null && Tooth.LastPosition == null)
                                    continue;

                                if (!ReconstructionTypeCollection.Bars.Contains(Tooth.ReconstructionType))
                                {
                                    if (!double.IsNaN(Tooth.GetConstructionParam(ConstructionParam.WallThicknessMin)))
                                    {
                                        var val = Tooth.GetConstructionParam(ConstructionParam.WallThicknessMin);
                                        if (!double.IsNaN(val))
                                        {
                                            if (double.IsNaN(valMin) || val < valMin)
                                            {
                                                valMin = val;
                                            }
                                        }
                                    }
                                }
                            }

                            minMinThickness = valMin;

                            if (!double.IsNaN(minMinThickness))
                                break;
                        }
                    }
                }

                // With every source NaN, the configured fallback is used, so minMinThickness
                // always holds a value below.
                if (double.IsNaN(minMinThickness))
                {
                    minMinThickness = DentalData.Config.ApplicationSettings.BarSplitDentureUpperMinThicknessFallbackIfAllNaN;
                }

                {
                    List<Tooth> teethWhereSet = new List<Tooth>();
                    foreach (Tooth Tooth in Teeth)
                    {
                        var val = Tooth.GetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness);
                        // For values 1.0, NaN and 0.8, the target is 0.8. The first two teeth are
                        // set to 0.8 and the third stays unchanged. If a changed tooth has a
                        // stored minimum of 1.0, that minimum is first lowered to 0.8, so the new
                        // value does not fall below it.
                        if (double.IsNaN(val) || val != minMinThickness)
                        {
                            var valMinCurrent = Tooth.GetConstructionParamMinimumOrNaN(ConstructionParam.BarSplitDentureUpperMinThickness);
                            if (!double.IsNaN(valMinCurrent))
                            {
                                if (valMinCurrent > minMinThickness)
                                {
                                    Tooth.SetConstructionParamMinimum(ConstructionParam.BarSplitDentureUpperMinThickness, minMinThickness);
                                }
                            }

                            // The value is set after the minimum has been lowered, so it is never
                            // written below the tooth's stored minimum.
                            Tooth.SetConstructionParam(ConstructionParam.BarSplitDentureUpperMinThickness, minMinThickness);
                            teethWhereSet.Add(Tooth);
                        }
                    }

                    if (teethWhereSet.Count > 0)
                    {
                        // Only teeth whose value actually changed are logged.
                        ErrorReporting.AddSessionEvent($"BarSplitDentureUpperMinThicknessAdjusted(Teeth={ToothList.ToothNumbersForFileNames(teethWhereSet)}, Param={ConstructionParam.BarSplitDentureUpperMinThickness}, Value={Math.Round(minMinThickness, 2)})");
                    }
                }
            }
        }

        #endregion
    }
}
