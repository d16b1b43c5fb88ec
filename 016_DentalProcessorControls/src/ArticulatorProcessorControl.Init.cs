/*
 * Sets up and starts the articulator simulation for the model chosen in `comboBoxArtiModel`. The
 * routed-event handler `Init` runs in stages. First, inside an async call, it saves the settings
 * of the articulator that was running, ends it, and loads the chosen articulator's parameter file.
 * It then fills the sliders, check box and insert comboboxes, and pushes all values into the
 * processor. Back in the handler, it checks the jaws, can offer a condylar-head registration,
 * starts the processor and, if the jaws have a gap or overlap, asks how to handle it and starts
 * again. `isInitialized` becomes true only when every stage gets through, and `finally` always
 * resets the busy flag and the camera.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using DentalHelperLib;
using DentalData;
using DentalProcessors;
using DentalGUIHelper;
using System.IO;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ArticulatorProcessorControl.xaml
    /// </summary>
    public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        /// <summary>
        /// Processor that this control drives; when it is null, `Init` returns at once and changes
        /// nothing.
        /// </summary>
        public ArticulatorProcessor m_processor;
        /// <summary>
        /// Combobox text of the articulator that last started successfully; it is written only
        /// after `Initialize` succeeds. The next `Init` uses it to save that articulator's settings
        /// and to tell a reload of the same model from a switch to another one.
        /// </summary>
        public string m_InitializedArticulatorName;

        /// <summary>
        /// Routed-event handler, so it is async void: an exception thrown out of it cannot be
        /// awaited by a caller and goes to the synchronization context instead. The sender matters,
        /// because a call from `CorrectJawsButton` stops after the settings stage without starting
        /// the processor.
        /// </summary>
        private async void Init(object sender, RoutedEventArgs e)
        {
            // Without a processor there is nothing to configure; this return happens before the
            // try, so the camera reset in `finally` does not run either.
            if (m_processor == null)
            {
                return;
            }/*End if*/

            // True only if no other operation holds the busy flag. In that case this call sets
            // `IsRunning` inside the async work and clears it in `finally`, and a nested call
            // leaves the outer caller's flag alone.
            var enableRunning = !asyncHelper.IsRunning;
            StatusLabel.IsEnabled = true;

            try
            {
                // Cleared first so that every early return and every exception below leaves the
                // control marked as not initialized; only the last line of the try sets it back to
                // true.
                isInitialized = false;

                // With no articulator model chosen, the jaw correction and Accept are disabled and
                // the handler returns. The `finally` block still runs and resets the view.
                if (comboBoxArtiModel.SelectedItem == null)
                {
                    CorrectJawsButton.IsEnabled = false;
                    AcceptEnabled = false;
                    return;
                }
                CorrectJawsButton.IsEnabled=true;

                // Remembered now because the jaw-correction path reuses the whole settings reload
                // below but must return before the jaw checks and the processor start.
                var startedFromJawUi = ReferenceEquals(sender, CorrectJawsButton);

                using (new HourGlassHolder())
                {
                    // Filled inside the async lambda and copied into
                    // `m_InitializedArticulatorName` only after `Initialize` succeeds, so a failed
                    // start does not record the new name.
                    var startArticulatorName = default(string);

                    // The using statement covers the whole awaited call, so the scene's draw
                    // suppression is released only after the lambda has finished.
                    using (GetScene().GetSuppressDrawLock())
                    await asyncHelper.callFuncAsync(() =>
                    {
                        if (enableRunning)
                        {
                            asyncHelper.IsRunning = true;
                        }

                        // Settings are saved under the name of the articulator that actually ran,
                        // not the newly chosen one, so a model switch stores the old model's
                        // values before they are overwritten.
                        string loadedArtiname = null;
                        if (comboBoxArtiModel.SelectedItem != null
                            && m_processor.IsArticulatorLoaded)
                        {
                            /* There should always be one since articulator starts automatically */
                            loadedArtiname = m_InitializedArticulatorName;
                            // An empty name means nothing started successfully yet, so there is
                            // nothing to save.
                            if (!string.IsNullOrEmpty(loadedArtiname))
                            {
                                SaveSettings2exoAS(loadedArtiname);
                            }/*End if*/
                        }/*End if method exists to store settings*/

                        /* Turn off the currently running Articulator  */
                        m_processor.EndArticulator();

                        // Run stays disabled until `Initialize` succeeds further down, which
                        // prevents a run against an articulator that was just ended.
                        RunButton.IsEnabled = false;

                        // Stays false on the first start and on a switch to another model. It
                        // becomes true only when the chosen model equals the one that last
                        // started, and then the user's show-articulator check box state survives
                        // the reload.
                        var isReload = false;

                        if (comboBoxArtiModel.SelectedItem != null)
                        {
                            // load artiname settings
                            var artiname = (string)((ComboBoxItem)comboBoxArtiModel.SelectedItem).Content;
                            // The folder is built from the combobox text, for example
                            // LibDir/articulator/ModelA for "ModelA". The parameter file is then
                            // LibDir/articulator/ModelA/articulatorparameters.xml, and the plane
                            // visualization files are looked up in that same folder.
                            var artidir = System.IO.Path.Combine(Config.ApplicationSettings.LibDir, "articulator", artiname);
                            // Loads into the shared `Config.ArticulatorParameters`, which every
                            // later step in this method reads, including `atsettings` after the
                            // await.
                            Config.ArticulatorParameters.Load(System.IO.Path.Combine(artidir, "articulatorparameters.xml"), GetJaw());
                            ArticulatorSettings asettings = Config.ArticulatorParameters.getArticulatorSettings();

                            // Stays null when no settings were read, and is passed on as null in
                            // that case.
                            var newPlaneSettingsStorageObject = default(ViewerObject);

                            if (asettings != null)
                            {
                                newPlaneSettingsStorageObject = ArticulatorProcessor
                                    .CreateArticulatorPlaneVisualizationSettingsStorageObject(GetScene(),
                                        asettings.ArticulationPlaneVisualization, artidir);
                            }/*End if*/

                            // Called on every path through this block, so the plane visualization
                            // storage object of the previous articulator is replaced, with null
                            // when no settings came from the file.
                            ArticulatorProcessor.SetNewAndRemoveOldArticulatorPlaneVisualizationSettingsStorageObject(GetScene(), newPlaneSettingsStorageObject);

                            //if current settings equal to init settings it should be a reload
                            if (!string.IsNullOrEmpty(loadedArtiname) && string.Equals(artiname, loadedArtiname))
                            {
                                isReload = true;
                            }
                        }

                        #region "ArticulatorParameters.xml gelesene Werte auf Sliders verteilen"
                        // Read again from the shared configuration, because the block below
                        // applies to the reload case as well as to a newly loaded model.
                        var parameters = Config.ArticulatorParameters.getArticulatorSettings();

                        // Each movement direction's radio button and run-length slider are hidden
                        // together. A hidden direction also starts unchecked, because `IsChecked`
                        // takes the same flag.
                        radioButtonProtrusion.IsChecked = parameters.ShowProtrusion;
                        radioButtonProtrusion.Visibility = parameters.ShowProtrusion ? Visibility.Visible : Visibility.Collapsed;
                        ProtrusionRunLengthSlider.Visibility = parameters.ShowProtrusion ? Visibility.Visible : Visibility.Collapsed;
                        radioButtonRetrusion.IsChecked = parameters.ShowRetrusion;
                        radioButtonRetrusion.Visibility = parameters.ShowRetrusion ? Visibility.Visible : Visibility.Collapsed;
                        RetrusionRunLengthSlider.Visibility = parameters.ShowRetrusion ? Visibility.Visible : Visibility.Collapsed;

                        radioButtonLaterotrusionL.IsChecked = parameters.ShowLaterotrusionLeft;
                        radioButtonLaterotrusionL.Visibility = parameters.ShowLaterotrusionLeft ? Visibility.Visible : Visibility.Collapsed;
                        LaterotrusionLeftRunLengthSlider.Visibility = parameters.ShowLaterotrusionLeft ? Visibility.Visible : Visibility.Collapsed;
                        radioButtonLaterotrusionR.IsChecked = parameters.ShowLaterotrusionRight;
                        radioButtonLaterotrusionR.Visibility = parameters.ShowLaterotrusionRight ? Visibility.Visible : Visibility.Collapsed;
                        LaterotrusionRightRunLengthSlider.Visibility = parameters.ShowLaterotrusionRight ? Visibility.Visible : Visibility.Collapsed;

                        // Shown only when retrusion is checked, the configuration runs retrusion
                        // with a zero Bennett angle, and the Bennett sliders are visible; when the
                        // sliders are collapsed the angle is 0 anyway and a warning would say
                        // nothing.
                        RetrusionBennetAngleWarning.Visibility = radioButtonRetrusion.IsChecked == true && parameters.ExecuteRetrusionWithZeroBennettAngle && !parameters.CollapseBennettAngle ? Visibility.Visible : Visibility.Collapsed;
                        /* sometimes Bennett angle set to 0 */

                        /* sliders invisible depends on configuration */
                        BennettLeftSlider.Visibility = parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;
                        // Each collapse flag hides a left slider, a right slider and their shared
                        // label together. The same flag later decides whether the processor gets 0
                        // or a configured value for that setting.
                        BennettRightSlider.Visibility = parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;
                        BennetLabel.Visibility = parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;

                        RotationAxisRightSlider.Visibility = parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;
                        RotationAxisLeftSlider.Visibility = parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;
                        RotationAxisLabel.Visibility = parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;

                        TiltRightSlider.Visibility = parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;
                        TiltLeftSlider.Visibility = parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;
                        TiltLabel.Visibility = parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;

                        HeightIncisNeedOffsetSlider.Visibility = parameters.CollapseHeightIncisalNeedleOffset ? Visibility.Collapsed : Visibility.Visible;
                        // The collapse flag for frontplate Y rotation hides both sliders and the
                        // label. The single frontplate tilt and Z-rotation sliders have no label
                        // of their own to hide.
                        RotateFrontplateYRightSlider.Visibility = parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;
                        RotateFrontplateYLeftSlider.Visibility = parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;
                        RotateFrontplateYLabel.Visibility = parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;

                        ImmediateSideshiftRightSlider.Visibility = parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;
                        ImmediateSideshiftLeftSlider.Visibility = parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;
                        ImmediateSideshiftLabel.Visibility = parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;

                        // Only the insert comboboxes are hidden here; they are still filled below,
                        // so the processor gets its insert meshes and colour lists even when the
                        // user cannot choose them.
                        BennettInsertLeftCombobox.Visibility = parameters.CollapseBennettInsert ? Visibility.Collapsed : Visibility.Visible;
                        BennettInsertRightCombobox.Visibility = parameters.CollapseBennettInsert ? Visibility.Collapsed : Visibility.Visible;
                        BennettInsertLabel.Visibility = parameters.CollapseBennettInsert ? Visibility.Collapsed : Visibility.Visible;

                        CondylarInsertLeftCombobox.Visibility = parameters.CollapseCondylarInsert ? Visibility.Collapsed : Visibility.Visible;
                        CondylarInsertRightCombobox.Visibility = parameters.CollapseCondylarInsert ? Visibility.Collapsed : Visibility.Visible;
                        CondylarInsertLabel.Visibility = parameters.CollapseCondylarInsert ? Visibility.Collapsed : Visibility.Visible;

                        TiltFrontplateSlider.Visibility = parameters.CollapseTiltFrontplate ? Visibility.Collapsed : Visibility.Visible;
                        RotateFrontplateZSlider.Visibility = parameters.CollapseRotationFrontplateZ ? Visibility.Collapsed : Visibility.Visible;

                        /* full range of depended sliders */
                        //if no bennet angle slider the corresponding bennet angle param has the default value so the present func works
                        if (!parameters.CollapseBennettAngle)
                        {
                            // Each call gets a parameter from the file, its slider and the
                            // matching `ConstructionParam` key. Sliders of collapsed groups are
                            // skipped, because for those groups `setSettings` passes 0 and never
                            // reads the slider.
                            ConfigureValueSliderFromArticulatorParam(parameters.BennettAngleLeftParam, BennettLeftSlider, ConstructionParam.BennettAngleLeft);
                            ConfigureValueSliderFromArticulatorParam(parameters.BennettAngleRightParam, BennettRightSlider, ConstructionParam.BennettAngleRight);
                        }/*End if*/
                        if (!parameters.CollapseHeightIncisalNeedleOffset)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.HeightIncisalNeedleOffsetParam, HeightIncisNeedOffsetSlider, ConstructionParam.HeightIncisalNeedleOffset);
                        }/*End if*/
                        if (!parameters.CollapseTiltCondylarGuide)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.TiltCondylarGuideLeftParam, TiltLeftSlider, ConstructionParam.TiltCondylarGuideLeft);
                            ConfigureValueSliderFromArticulatorParam(parameters.TiltCondylarGuideRightParam, TiltRightSlider, ConstructionParam.TiltCondylarGuideRight);
                        }/*End if*/
                        if (!parameters.CollapseRotationAxis)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.RotationAxisLeftParam, RotationAxisLeftSlider, ConstructionParam.RotationAxisLeft);
                            ConfigureValueSliderFromArticulatorParam(parameters.RotationAxisRightParam, RotationAxisRightSlider, ConstructionParam.RotationAxisRight);
                        }/*End if*/

                        if (!parameters.CollapseRotationFrontplateY)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.RotationFrontplateYLeftParam, RotateFrontplateYLeftSlider, ConstructionParam.RotationFrontplateYLeft);
                            ConfigureValueSliderFromArticulatorParam(parameters.RotationFrontplateYRightParam, RotateFrontplateYRightSlider, ConstructionParam.RotationFrontplateYRight);
                        }/*End if*/

                        if (!parameters.CollapseRotationFrontplateZ)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.RotationFrontplateZParam, RotateFrontplateZSlider, ConstructionParam.RotationFrontplateZ);
                        }/*End if*/

                        if (!parameters.CollapseTiltFrontplate)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.TiltFrontplateParam, TiltFrontplateSlider, ConstructionParam.TiltFrontplate);
                        }/*End if*/

                        if (!parameters.CollapseImmediateSideshift)
                        {
                            ConfigureValueSliderFromArticulatorParam(parameters.ImmediateSideshiftLeftParam, ImmediateSideshiftLeftSlider, ConstructionParam.ImmediateSideshiftLeft);
                            ConfigureValueSliderFromArticulatorParam(parameters.ImmediateSideshiftRightParam, ImmediateSideshiftRightSlider, ConstructionParam.ImmediateSideshiftRight);
                        }/*End if*/

                        // The four run-length sliders have no collapse flag, so they are
                        // configured on every start whether or not their direction is shown.
                        ConfigureValueSliderFromArticulatorParam(parameters.ProtrusionParam, ProtrusionRunLengthSlider, ConstructionParam.ProtrusionRunLength);
                        ConfigureValueSliderFromArticulatorParam(parameters.RetrusionParam, RetrusionRunLengthSlider, ConstructionParam.RetrusionRunLength);
                        ConfigureValueSliderFromArticulatorParam(parameters.LaterotrusionRightParam, LaterotrusionRightRunLengthSlider, ConstructionParam.LaterotrusionRightRunLength);
                        ConfigureValueSliderFromArticulatorParam(parameters.LaterotrusionLeftParam, LaterotrusionLeftRunLengthSlider, ConstructionParam.LaterotrusionLeftRunLength);

                        // The configuration decides whether articulator meshes are shown, unless
                        // this is a reload with a visible check box that has a value. In that case
                        // the user's current choice is kept.
                        var showArticulatorMeshes = parameters.ShowArticulatorMeshes;

                        if (isReload && checkBoxShowArticulator.Visibility == Visibility.Visible && checkBoxShowArticulator.IsChecked.HasValue)
                        {
                            showArticulatorMeshes = checkBoxShowArticulator.IsChecked.Value;
                        }

                        // The arguments are positional and must match the processor's parameter
                        // order exactly. Each adjustable value is chosen the same way: 0 if its
                        // group is collapsed, otherwise the file's parameter value, otherwise the
                        // slider value, otherwise the default for its `ConstructionParam` key.
                        // Example: tilt not collapsed, `TiltCondylarGuideLeftParam` null and
                        // `TiltLeftSlider.Value` null gives
                        // `DefaultParameters[ConstructionParam.TiltCondylarGuideLeft]`. Retrusion
                        // has no collapse flag, so it never falls to 0 by that rule.
                        m_processor.setSettings(
                            parameters.AnteriorPosteriorDistance,
                            parameters.IntercondylarDistance,
                            parameters.HeightUpperArticulatorPart,
                            (parameters.CollapseBennettAngle) ? (0)
                                : parameters.BennettAngleLeftParam != null ? parameters.BennettAngleLeftParam.Value
                                    : (BennettLeftSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.BennettAngleLeft]),
                            (parameters.CollapseBennettAngle) ? (0)
                                : parameters.BennettAngleRightParam != null ? parameters.BennettAngleRightParam.Value
                                    : (BennettRightSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.BennettAngleRight]),
                            parameters.HeightIncisalNeedle,
                            (parameters.CollapseHeightIncisalNeedleOffset) ? (0)
                                : (parameters.HeightIncisalNeedleOffsetParam != null ? parameters.HeightIncisalNeedleOffsetParam.Value
                                    : (HeightIncisNeedOffsetSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.HeightIncisalNeedleOffset])),
                            (parameters.CollapseTiltCondylarGuide) ? (0)
                                : (parameters.TiltCondylarGuideLeftParam != null ? parameters.TiltCondylarGuideLeftParam.Value
                                    : (TiltLeftSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.TiltCondylarGuideLeft])),
                            (parameters.CollapseTiltCondylarGuide) ? (0)
                                : (parameters.TiltCondylarGuideRightParam != null ? parameters.TiltCondylarGuideRightParam.Value
                                    : (TiltRightSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.TiltCondylarGuideRight])),
                            (parameters.CollapseRotationAxis) ? (0)
                                : (parameters.RotationAxisLeftParam != null ? parameters.RotationAxisLeftParam.Value
                                    : (RotationAxisLeftSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RotationAxisLeft])),
                            (parameters.CollapseRotationAxis) ? (0)
                                : (parameters.RotationAxisRightParam != null ? parameters.RotationAxisRightParam.Value
                                    : (RotationAxisRightSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RotationAxisRight])),
                            parameters.HeightFrontPlate,
                            parameters.ArticulatorPosition,
                            parameters.FrontplateAdjustablePivotPoint,
                            parameters.FrontplateAdjustablePivotPointOffsetLeft,
                            parameters.FrontplateAdjustablePivotPointOffsetRight,
                            parameters.ArticulationPlaneLegRight,
                            parameters.ArticulationPlaneLegLeft,
                            parameters.ArticulationPlaneIncisalNeedle,
                            parameters.ArticulationPlaneIncisalNeedleMarkerLengthY,
                            (parameters.CollapseRotationFrontplateY) ? (0)
                                : (parameters.RotationFrontplateYLeftParam != null ? parameters.RotationFrontplateYLeftParam.Value
                                    : (RotateFrontplateYLeftSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RotationFrontplateYLeft])),
                            (parameters.CollapseRotationFrontplateY) ? (0)
                                : (parameters.RotationFrontplateYRightParam != null ? parameters.RotationFrontplateYRightParam.Value 
                                    : (RotateFrontplateYRightSlider.Value
                                       ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RotationFrontplateYRight])),
                            (parameters.CollapseRotationFrontplateZ) ? (0)
                                : (parameters.RotationFrontplateZParam != null ? parameters.RotationFrontplateZParam.Value
                                : (RotateFrontplateZSlider.Value
                                   ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RotationFrontplateZ])),
                            (parameters.CollapseTiltFrontplate) ? (0)
                            : (parameters.TiltFrontplateParam != null ? parameters.TiltFrontplateParam.Value
                                : (TiltFrontplateSlider.Value
                                   ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.TiltFrontplate])),
                            (parameters.CollapseImmediateSideshift) ? (0)
                            : (parameters.ImmediateSideshiftLeftParam != null ? parameters.ImmediateSideshiftLeftParam.Value
                                : (ImmediateSideshiftLeftSlider.Value
                                   ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.ImmediateSideshiftLeft])),
                            (parameters.CollapseImmediateSideshift) ? (0)
                            : (parameters.ImmediateSideshiftRightParam != null ? parameters.ImmediateSideshiftRightParam.Value 
                                : (ImmediateSideshiftRightSlider.Value
                                   ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.ImmediateSideshiftRight])),
                            (parameters.RetrusionParam != null ? parameters.RetrusionParam.Value
                                : (RetrusionRunLengthSlider.Value
                                   ?? Config.ConstructionParamDefaults.DefaultParameters[ConstructionParam.RetrusionRunLength])),
                            parameters.IncisalNeedleRotation,
                            parameters.FrontplateAdjustable,
                            parameters.RotationPointShift,
                            showArticulatorMeshes,
                            parameters.CurrentBennettInsertColorLeft,
                            parameters.CurrentBennettInsertColorRight,
                            parameters.CurrentCondylarInsertColorLeft,
                            parameters.CurrentCondylarInsertColorRight,
                            parameters.ArticulationPlaneVisualization,
                            parameters.MovementregisterToArticulatorTransformation);

                        // The main meshes are handed over one by one after `setSettings`, before
                        // `Initialize` is called outside the lambda.
                        m_processor.setIncisalneedle(parameters.ArticulatorMainParts.Incisalneedle);
                        m_processor.setFrontplate(parameters.ArticulatorMainParts.Frontplate);
                        m_processor.setFrontplateLeft(parameters.ArticulatorMainParts.FrontplateLeft);
                        m_processor.setFrontplateRight(parameters.ArticulatorMainParts.FrontplateRight);
                        m_processor.setDecorations(parameters.ArticulatorDecorations);

                        /* Farbleisten befüllen */
                        BennettInsertLeftCombobox.Items.Clear();
                        // Cleared first, because `Init` runs again on every reload and would
                        // otherwise add a second set of items.
                        BennettInsertRightCombobox.Items.Clear();
                        // Collects the distinct non-null insert ids in order of first appearance.
                        // Meshes without an id still get a "NoID" combobox item but add nothing to
                        // this list.
                        var tempcolorsBennettInserts = new List<string>();
                        foreach (ArticulatorMesh aMesh in parameters.ArticulatorMainParts.BennettInserts)
                        {
                            // Every Bennett insert mesh goes to the processor, whatever its side
                            // and whether or not it has an id.
                            m_processor.setBennettInsert(aMesh);
                            string colorIdStr = "NoID";
                            if (aMesh.Id != null)
                            {
                                if (!tempcolorsBennettInserts.Contains(aMesh.Id))
                                {
                                    tempcolorsBennettInserts.Add(aMesh.Id);
                                }/*End if*/

                                colorIdStr = aMesh.Id;
                            }/*End if*/

                            var aSide = aMesh.Side;
                            var colorIdStrForDisplay = colorIdStr;
                            // The tag keeps the raw id that is compared with
                            // `CurrentBennettInsertColorLeft`/`Right`, and only the content shown
                            // to the user is translated.
                            colorIdStrForDisplay = ConfigBase.Translation[colorIdStr];

                            var comboboxitem = new ComboBoxItem();
                            comboboxitem.Tag = colorIdStr;
                            comboboxitem.Content = colorIdStrForDisplay;

                            // A mesh whose side is neither left nor right is given to the
                            // processor but appears in neither combobox. Each item is added to at
                            // most one combobox.
                            if (aSide == ArticulatorSides.Left)
                            {
                                BennettInsertLeftCombobox.Items.Add(comboboxitem);
                                // If several left meshes share the configured colour id, the last
                                // one added stays selected.
                                if (parameters.CurrentBennettInsertColorLeft == colorIdStr)
                                {
                                    BennettInsertLeftCombobox.SelectedItem = comboboxitem;
                                }/*End if*/
                            }/*End if*/

                            if (aSide == ArticulatorSides.Right)
                            {
                                BennettInsertRightCombobox.Items.Add(comboboxitem);
                                if (parameters.CurrentBennettInsertColorRight == colorIdStr)
                                {
                                    BennettInsertRightCombobox.SelectedItem = comboboxitem;
                                }/*End if*/
                            }/*End if*/
                        }
                        // Example: ids Red, Red, Blue and one null give the array ["Red", "Blue"]
                        // of length 2. The comboboxes meanwhile get four items, including a "NoID"
                        // one.
                        m_processor.bennettcolorvalues = new string[tempcolorsBennettInserts.Count];
                        tempcolorsBennettInserts.CopyTo(m_processor.bennettcolorvalues);

                        /* select first if not already selected */
                        if (BennettInsertRightCombobox.SelectedIndex < 0)
                        {
                            // Falls back to the first item when no item matched the configured
                            // colour, so the combobox does not stay without a selection.
                            BennettInsertRightCombobox.SelectedIndex = 0;
                        }/*End if*/
                        if (BennettInsertLeftCombobox.SelectedIndex < 0)
                        {
                            BennettInsertLeftCombobox.SelectedIndex = 0;
                        }/*End if*/

                        // Same procedure as for the Bennett inserts: clear, register each mesh,
                        // gather distinct ids, fill the combobox for each side and preselect the
                        // configured colour.
                        CondylarInsertLeftCombobox.Items.Clear();
                        CondylarInsertRightCombobox.Items.Clear();
                        var tempcolorsCondylarInserts = new List<string>();
                        foreach (ArticulatorMesh aMesh in parameters.ArticulatorMainParts.CondylarInserts)
                        {
                            // Every condylar insert mesh goes to the processor, with or without an
                            // id.
                            m_processor.setCondylarInsert(aMesh);
                            string colorIdStr = "NoID";
                            if (aMesh.Id != null)
                            {
                                if (!tempcolorsCondylarInserts.Contains(aMesh.Id))
                                {
                                    tempcolorsCondylarInserts.Add(aMesh.Id);
                                }/*End if*/

                                colorIdStr = aMesh.Id;
                            }/*End if*/

                            var aSide = aMesh.Side;
                            var colorIdStrForDisplay = colorIdStr;
                            // Only the display text is translated; the tag keeps the raw id for
                            // comparison with the current condylar colours.
                            colorIdStrForDisplay = ConfigBase.Translation[colorIdStr];

                            var comboboxitem = new ComboBoxItem();
                            comboboxitem.Tag = colorIdStr;
                            comboboxitem.Content = colorIdStrForDisplay;

                            if (aSide == ArticulatorSides.Left)
                            {
                                CondylarInsertLeftCombobox.Items.Add(comboboxitem);
                                if (parameters.CurrentCondylarInsertColorLeft == colorIdStr)
                                {
                                    CondylarInsertLeftCombobox.SelectedItem = comboboxitem;
                                }/*End if*/
                            }/*End if*/

                            if (aSide == ArticulatorSides.Right)
                            {
                                CondylarInsertRightCombobox.Items.Add(comboboxitem);
                                if (parameters.CurrentCondylarInsertColorRight == colorIdStr)
                                {
                                    CondylarInsertRightCombobox.SelectedItem = comboboxitem;
                                }/*End if*/
                            }/*End if*/
                        }
                        // Sized to the number of distinct non-null condylar ids, in order of first
                        // appearance, just like the Bennett colour array.
                        m_processor.condylarcolorvalues = new string[tempcolorsCondylarInserts.Count];
                        tempcolorsCondylarInserts.CopyTo(m_processor.condylarcolorvalues);

                        /* select first if not already selected */
                        if (CondylarInsertRightCombobox.SelectedIndex < 0)
                        {
                            // Same first-item fallback as for the Bennett comboboxes when no
                            // configured colour matched.
                            CondylarInsertRightCombobox.SelectedIndex = 0;
                        }/*End if*/
                        if (CondylarInsertLeftCombobox.SelectedIndex < 0)
                        {
                            CondylarInsertLeftCombobox.SelectedIndex = 0;
                        }/*End if*/


                        // Visibility follows the configuration flag alone, not the reload-adjusted
                        // `showArticulatorMeshes`.
                        checkBoxShowArticulator.Visibility = parameters.ShowArticulatorMeshes ? Visibility.Visible : Visibility.Collapsed;

                        // It is important to execute this before we actually call "ApplyNewOpeningValues()" because this function ends in a
                        // "m_processor." command, that would call this event handler and cause it to run twice. This stops that from happening.
                        checkBoxShowArticulator.Checked -= checkBoxShowArticulator_CheckedUnchecked;
                        // Both events are detached, because setting `IsChecked` would raise either
                        // of them, depending on the new value.
                        checkBoxShowArticulator.Unchecked -= checkBoxShowArticulator_CheckedUnchecked;
                        // On a reload the check box keeps the user's value, which already went
                        // into `setSettings`. On a new load it is reset to the configured default.
                        if (!isReload)
                        {
                            checkBoxShowArticulator.IsChecked = parameters.ShowArticulatorMeshes;
                            /* Artikulator am Schluß sichtbar */
                        }
                        // Reattached in every case, so the handler is subscribed exactly once
                        // after each `Init`, provided it was subscribed once before.
                        checkBoxShowArticulator.Checked += checkBoxShowArticulator_CheckedUnchecked;
                        checkBoxShowArticulator.Unchecked += checkBoxShowArticulator_CheckedUnchecked;

                        // Store Artiname for ApplySlider/Checked/Clicks after new Init
                        startArticulatorName = comboBoxArtiModel.SelectedItem == null ? null
                            : (string)((ComboBoxItem)comboBoxArtiModel.SelectedItem).Content;

                        #endregion

                    });

                    // The jaw-correction path only needed the settings reload, so it ends here and
                    // the processor is not started.
                    if (startedFromJawUi)
                    {
                        isInitialized = false;
                        return;
                    }

                    // A true result means the jaw-correction step was shown instead, so
                    // initialization is abandoned for now.
                    if (await AutoShowCorrectJawsIfRequired())
                    {
                        isInitialized = false;
                        return;
                    }

                    // Starting the articulator is not attempted if the jaw intersections could not
                    // be removed.
                    if (await RemoveIntersectionsFromJaws() == false)
                    {
                        isInitialized = false;
                        return;
                    }

                    // Registration is attempted only when both condylar guide centres are finite
                    // and lie apart, since two identical points give no axis.
                    if (!Config.ArticulatorParameters.atsettings.CondylarGuideCenterLeft.isNaN_Or_Infinity &&
                        !Config.ArticulatorParameters.atsettings.CondylarGuideCenterRight.isNaN_Or_Infinity &&
                        Config.ArticulatorParameters.atsettings.CondylarGuideCenterLeft.distanceTo(Config.ArticulatorParameters.atsettings.CondylarGuideCenterRight) > 0f)
                    {
                        var p1 = Config.ArticulatorParameters.atsettings.CondylarGuideCenterLeft;
                        var p2 = Config.ArticulatorParameters.atsettings.CondylarGuideCenterRight;
                        Matrix4 tmat = Matrix4.Zero;
                        // `tmat` is filled through ref. An error below `float.MaxValue` is treated
                        // as success, and the maximum itself as failure.
                        var error = m_processor.RegisterCondylarHeadsWithFixedZAxis(p1, p2, ref tmat);
                        if (error < 3.4028234663852886E+38f)
                        {
                            // `pos` is the image of the origin, which is the translation part.
                            // Each axis value is the dot product of a transformed unit axis with
                            // itself, so 1 means that axis kept its direction. The dialog shows
                            // these values and the error.
                            Vec3 pos = tmat * Vec3.Zero;
                            double axisXUnChanged = (tmat.MultDirMatrix(Vec3.AxisX)).Dot(Vec3.AxisX);
                            double axisYUnChanged = (tmat.MultDirMatrix(Vec3.AxisY)).Dot(Vec3.AxisY);
                            double axisZUnChanged = (tmat.MultDirMatrix(Vec3.AxisZ)).Dot(Vec3.AxisZ);
                            Vec3 diradj = new Vec3(axisXUnChanged, axisYUnChanged, axisZUnChanged);

                            if ((int)MessageBoxResult.Yes == (int)SolverenMessageBox.Show(
                         "RegisterCondylarHeadsWithFixedZAxis : trans=" + pos.ToString() + " da=" + diradj + " error:" + error,
                         "Apply Inverse to mesh?", MessageBoxButton.YesNo))
                            {
                                // Only the translation is undone: every part of the first
                                // applicable tooth's jaw is multiplied by a translation of -pos.
                                // For example, pos (1, 0, 2) shifts each part by (-1, 0, -2), and
                                // any rotation in `tmat` is left as is.
                                foreach (var mesh in ((IProcessor)m_processor).ApplicableTeeth[0].Jaw.AllParts)
                                {
                                    mesh.MatrixToWorld *= Matrix4.Translation((-pos));
                                }/*End foreach*/

                                GetScene().EnforceDrawNow();
                            }/*End if*/
                        }
                        else
                        {
                            SolverenMessageBox.Show("Error RegisterCondylarHeadsWithFixedZAxis");
                        }/*End if*/
                    }/*End if*/

                    // Accept stays off while the processor starts; nothing below turns it back on.
                    AcceptEnabled = false;

                    // The processor start runs through the async helper. A false result disables
                    // Run and throws; the general catch below then reports it and throws again
                    // with the start-failed text as prefix.
                    if (!await asyncHelper.callFuncAsync(() =>
                    {
                        /* Artikulator EINSCHALTEN */
                        return m_processor.Initialize();
                    }))
                    {
                        RunButton.IsEnabled = false;
                        throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageInitializeFailed"]);
                    }

                    // Recorded only here, after a successful start, so the next `Init` saves
                    // settings for this articulator and can recognise a reload.
                    m_InitializedArticulatorName = startArticulatorName;

                    RunButton.IsEnabled = true;

                    // REMOVE JAW GAP IF REQUIRED
                    if (m_processor.JawGap != 0f)
                    {
                        var question = "";
                        if (m_processor.JawGap > 0)
                        {
                            question = ConfigBase.Translation["Articulator.RemoveGapBetweenTeethMessage"];

                            // For single-arch denture cases an application setting can skip the
                            // question; the answer then counts as 0.
                            bool skipGapRemoveQuestion = Config.ApplicationSettings.SingleArchDentureArticulatorAlwaysDontRemoveGapBetweenTeeth && GetJaw() != null && GetJaw().IsSingleArchDentureCase;

                            // In automatic mode, or when the question is skipped, r is 0. Only r
                            // equal to 1, the second key passed ("Articulator.RemoveGap"), closes
                            // the gap by translation.
                            var r = !m_processor.AutoArticulatorMode && !skipGapRemoveQuestion ? MultiMessageBox.Show(question
                                + Environment.NewLine + Environment.NewLine
                                + ConfigBase.Translation["Articulator.GapDistance"] + Math.Round(m_processor.JawGap, 3) + "mm."
                                , "Articulator.DontRemoveGap", "Articulator.RemoveGap") : 0;

                            if (r == 1)
                            {
                                m_processor.setRemoveGapBetweenTeethWithTranslation(true);
                            }
                            else
                            {
                                m_processor.setRemoveGapBetweenTeethWithTranslation(false);
                            }/*End if*/
                        }
                        else
                        {
                            // Jaw gap < 0 => some teeth intersect in opposing jaw
                            question = ConfigBase.Translation["Articulator.RemoveIntersectionBetweenTeethMessage"];
                            var caption = ConfigBase.Translation["Articulator.RemoveIntersectionBetweenTeethMessageTitle"];

                            // When any tooth belongs to a predefined prosthesis, the configured
                            // auto-resolve answer is used. A null setting, or no such tooth, falls
                            // back to asking the user.
                            var autoMove = GetJaw() != null
                                && GetJaw().Teeth.Any(t => t.ContainedInPredefinedProsthesEditor) ?
                                Config.ApplicationSettings.TotalProsthesisAutoResolveArticulatorIntersections : null;

                            // The overlap is shown as a positive depth, for example a gap of
                            // -0.1234 appears as 0.123 mm. In automatic mode r is 0, which moves
                            // the jaws apart.
                            var r = !m_processor.AutoArticulatorMode ? (!autoMove.HasValue ? MultiMessageBox.Show(question
                            + Environment.NewLine + ConfigBase.Translation["Articulator.IntrusionDistance"] + ": " + Math.Round(-m_processor.JawGap, 3) + "mm."
                            , "ArticulationIntrusionMoveJawsApart", "ArticulationIntrusionOpenArticulator", "CancelArticulationIntrusionActions") : autoMove.Value) : 0;

                            // r equal to 2, the third key passed (cancel), ends without a start:
                            // Run is disabled and `isInitialized` stays false.
                            if (r == 2)
                            {
                                RunButton.IsEnabled = false;
                                isInitialized = false;
                                return;
                            }
                            else
                            {

                                // 0, the first key (move jaws apart), closes the overlap by
                                // translation; any other value, such as 1 (open articulator), does
                                // not.
                                if (r == 0)
                                {
                                    m_processor.setRemoveGapBetweenTeethWithTranslation(true);
                                }
                                else
                                {
                                    m_processor.setRemoveGapBetweenTeethWithTranslation(false);
                                }/*End if*/
                            }/*End if*/
                        }/*End if*/
                        // Second start after the gap choice. Unlike the first start, it is called
                        // directly rather than through the async helper, but it fails the same
                        // way.
                        if (!m_processor.Initialize())
                        {
                            RunButton.IsEnabled = false;
                            throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageInitializeFailed"]);
                        }/*End if*/
                    }/*End if*/
                }

                // Reached only when every stage succeeded and no early return was taken.
                isInitialized = true;
                checkShowHelperPlanes();
            }
            catch (ToothProcessorException ex)
            {
                // Processor errors are shown one message per reason, and then the processor's
                // exception state is reset. Nothing is thrown again, so `isInitialized` stays
                // false.
                foreach (var reason in ex.Reasons)
                {
                    SolverenMessageBox.Show(reason);
                }/*End foreach*/

                ((IProcessor)m_processor).ProcessorExceptionReset();
            }
            catch (UserBreakException)
            {
                // A user break is passed on unchanged rather than wrapped, so it keeps its type
                // for whoever handles it above.
                throw;
            }
            catch (Exception ex)
            {
                // Reported first, then thrown again with the translated start-failed prefix and
                // the original message. The original exception is not attached as the inner
                // exception.
                ErrorReporting.HandleException(ex);
                throw new Exception(ConfigBase.Translation["Articulator.ErrorMessageStartFailed"] + ex.Message);
            }/*End try*/
            finally
            {
                /* Turn hour glass off only if this one started it */
                if (enableRunning)
                {
                    // Cleared only if this call set the flag, so an outer operation that was
                    // already running keeps its busy state.
                    asyncHelper.IsRunning = false;
                }/*End if*/

                if (GetScene() != null)
                {
                    // A NaN angle in the configuration means no preset angle. In that case, or
                    // while the articulator is not active, the camera zooms to the whole scene
                    // instead.
                    var angle = Config.ApplicationSettings.DefaultViewAngleOnStartArticulator;
                    /* Leave the camera looking forwards */
                    if (GetJaw().IsArticulatorActive != 0 && !double.IsNaN(angle))
                    {
                        GetScene().SetDefaultViewByAngleValue(angle, true, false, true, Config.ApplicationSettings.DefaultViewAngleOnStartArticulatorUpDownValue, null);
                    }
                    else
                    {
                        GetScene().ZoomToFullScene();
                    }/*End if*/

                    // A redraw is forced after the camera change, on success, on early return and
                    // on failure alike.
                    GetScene().EnforceDrawNow();
                }/*End if*/
            }/*End try*/
        }/*End void*/
    }/*End class*/
}/*End namespace*/
