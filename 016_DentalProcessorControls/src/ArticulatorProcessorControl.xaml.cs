/*
 * Drives an articulator panel from ArticulatorSettings and prepares those settings for the
 * simulation run by the processor held in m_processor. UpdateGuiFromParam shows or collapses
 * movement options, sliders and insert pickers flag by flag, then hands each modified construction
 * parameter to its slider; GetSliderForConstructionParam finds that slider through a fixed table
 * or by element name. ConfigureArticulatorParam fills in missing parameter ranges and values from
 * tooth construction parameters or defaults and clamps them. It then overlays a stored articulator
 * settings node, taken from the jaw or from the global articulator list. The remaining helpers
 * choose upper or lower jaw movement through a chain of settings, align scan data from library
 * teeth, and pass brush selections, ignored labels and attachment settings to the processor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalConfig.MathUtils;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface.Articulator;

#pragma warning disable CA1416

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ArticulatorProcessorControl.xaml
    /// </summary>
    public partial class ArticulatorProcessorControl : IProcessorControl, ISelfTest, IAcceptedOrRejected,
        IArticulatorProcessorControl, IDisposable
    {
        /// <summary>
        /// Pushes the settings into the controls. Most controls follow the rule that Show flags
        /// make a control visible and Collapse flags hide it. Each movement radio button and its
        /// run-length slider share one Show flag, so hiding a movement also hides its slider. The
        /// slider values themselves are only set at the end, by
        /// ConfigureValueSlidersFromArticulatorParam, after visibility is settled.
        /// </summary>
        public void UpdateGuiFromParam(ArticulatorSettings articulator_parameters)
        {
            // IsChecked and Visibility are set independently. A movement can therefore stay
            // checked while its button is hidden.
            radioButtonProtrusion.IsChecked = articulator_parameters.UseProtrusion;
            radioButtonProtrusion.Visibility = articulator_parameters.ShowProtrusion ? Visibility.Visible : Visibility.Collapsed;
            ProtrusionRunLengthSlider.Visibility = articulator_parameters.ShowProtrusion ? Visibility.Visible : Visibility.Collapsed;
 
            radioButtonRetrusion.IsChecked = articulator_parameters.UseRetrusion;
            radioButtonRetrusion.Visibility = articulator_parameters.ShowRetrusion ? Visibility.Visible : Visibility.Collapsed;
            RetrusionRunLengthSlider.Visibility = articulator_parameters.ShowRetrusion ? Visibility.Visible : Visibility.Collapsed;

            radioButtonLaterotrusionL.IsChecked = articulator_parameters.UseLaterotrusionLeft;
            radioButtonLaterotrusionL.Visibility = articulator_parameters.ShowLaterotrusionLeft ? Visibility.Visible : Visibility.Collapsed;
            LaterotrusionLeftRunLengthSlider.Visibility = articulator_parameters.ShowLaterotrusionLeft ? Visibility.Visible : Visibility.Collapsed;

            radioButtonLaterotrusionR.IsChecked = articulator_parameters.UseLaterotrusionRight;
            radioButtonLaterotrusionR.Visibility = articulator_parameters.ShowLaterotrusionRight ? Visibility.Visible : Visibility.Collapsed;
            LaterotrusionRightRunLengthSlider.Visibility = articulator_parameters.ShowLaterotrusionRight ? Visibility.Visible : Visibility.Collapsed;

            // The zero-Bennett-angle warning needs three conditions together: retrusion must be
            // shown, retrusion must run with a zero Bennett angle, and the Bennett angle controls
            // must not be collapsed. Hiding the angle sliders therefore also hides the warning
            // about them.
            RetrusionBennetAngleWarning.Visibility = articulator_parameters.ShowRetrusion && articulator_parameters.ExecuteRetrusionWithZeroBennettAngle
                && !articulator_parameters.CollapseBennettAngle ? Visibility.Visible : Visibility.Collapsed;

            // The two side sliders and their shared label are collapsed as a group. Every paired
            // left/right section below follows the same pattern.
            BennettLeftSlider.Visibility = articulator_parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;
            BennettRightSlider.Visibility = articulator_parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;
            BennetLabel.Visibility = articulator_parameters.CollapseBennettAngle ? Visibility.Collapsed : Visibility.Visible;

            RotationAxisRightSlider.Visibility = articulator_parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;
            RotationAxisLeftSlider.Visibility = articulator_parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;
            RotationAxisLabel.Visibility = articulator_parameters.CollapseRotationAxis ? Visibility.Collapsed : Visibility.Visible;

            TiltRightSlider.Visibility = articulator_parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;
            TiltLeftSlider.Visibility = articulator_parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;
            TiltLabel.Visibility = articulator_parameters.CollapseTiltCondylarGuide ? Visibility.Collapsed : Visibility.Visible;

            // The incisal needle slider takes its display unit from the settings before its
            // visibility is decided. The unit is set even when the slider ends up collapsed.
            HeightIncisNeedOffsetSlider.Unit = articulator_parameters.IncisalNeedleScaleUnit;
            HeightIncisNeedOffsetSlider.Visibility = articulator_parameters.CollapseHeightIncisalNeedleOffset ? Visibility.Collapsed : Visibility.Visible;

            RotateFrontplateYRightSlider.Visibility = articulator_parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;
            RotateFrontplateYLeftSlider.Visibility = articulator_parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;
            RotateFrontplateYLabel.Visibility = articulator_parameters.CollapseRotationFrontplateY ? Visibility.Collapsed : Visibility.Visible;

            ImmediateSideshiftRightSlider.Visibility = articulator_parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;
            ImmediateSideshiftLeftSlider.Visibility = articulator_parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;
            ImmediateSideshiftLabel.Visibility = articulator_parameters.CollapseImmediateSideshift ? Visibility.Collapsed : Visibility.Visible;

            bool showImmediateSideshiftComboboxes = !articulator_parameters.CollapseBennettInsert && articulator_parameters.ArticulatorMainParts.BennettInserts.Count > 2;
            bool showImmediateSideshiftLabels = !articulator_parameters.CollapseBennettInsert && articulator_parameters.ArticulatorMainParts.BennettInserts.Count <= 2;
            BennettInsertLeftCombobox.Visibility = showImmediateSideshiftComboboxes ? Visibility.Visible : Visibility.Collapsed;
            BennettInsertRightCombobox.Visibility = showImmediateSideshiftComboboxes ? Visibility.Visible : Visibility.Collapsed;
            BennettInsertLeftLabel.Visibility = showImmediateSideshiftLabels ? Visibility.Visible : Visibility.Collapsed;
            BennettInsertRightLabel.Visibility = showImmediateSideshiftLabels ? Visibility.Visible : Visibility.Collapsed;
            BennettInsertLabel.Visibility = articulator_parameters.CollapseBennettInsert ? Visibility.Collapsed : Visibility.Visible;

            // Applies the same more-than-two rule to condylar inserts. With exactly two inserts
            // the labels appear; with four, the comboboxes appear.
            bool showCondylarInsertComboboxes = !articulator_parameters.CollapseCondylarInsert && articulator_parameters.ArticulatorMainParts.CondylarInserts.Count > 2;
            bool showCondylarInsertLabels = !articulator_parameters.CollapseCondylarInsert && articulator_parameters.ArticulatorMainParts.CondylarInserts.Count <= 2;
            CondylarInsertLeftCombobox.Visibility = showCondylarInsertComboboxes ? Visibility.Visible : Visibility.Collapsed;
            CondylarInsertRightCombobox.Visibility = showCondylarInsertComboboxes ? Visibility.Visible : Visibility.Collapsed;
            CondylarInsertLeftLabel.Visibility = showCondylarInsertLabels ? Visibility.Visible : Visibility.Collapsed;
            CondylarInsertRightLabel.Visibility = showCondylarInsertLabels ? Visibility.Visible : Visibility.Collapsed;
            CondylarInsertLabel.Visibility = articulator_parameters.CollapseCondylarInsert ? Visibility.Collapsed : Visibility.Visible;

            TiltFrontplateSlider.Visibility = articulator_parameters.CollapseTiltFrontplate ? Visibility.Collapsed : Visibility.Visible;
            RotateFrontplateZSlider.Visibility = articulator_parameters.CollapseRotationFrontplateZ ? Visibility.Collapsed : Visibility.Visible;

            // Runs last, so slider values are configured only after the visibility above has been
            // settled.
            ConfigureValueSlidersFromArticulatorParam(articulator_parameters);
        }

        /// <summary>
        /// For every construction parameter the processor reports as modified, looks up the slider
        /// and the matching entry in the settings, then configures that slider. Parameters without
        /// a slider are skipped. This method is also reached through UpdateGuiFromParam.
        /// </summary>
        public void ConfigureValueSlidersFromArticulatorParam(ArticulatorSettings articulator_parameters)
        {
            // m_processor is cast to IProcessor to reach GetModifiedConstructionParameters. The
            // loop covers only the modified parameters, not every ConstructionParam.
            foreach (ConstructionParam modifiedConstructionParameter in ((IProcessor)m_processor).GetModifiedConstructionParameters())
            {
                ValueSlider valueSlider = GetSliderForConstructionParam(modifiedConstructionParameter);
                if (valueSlider == null)
                    continue;
                // The parameter object is looked up fresh for each slider.
                // ConfigureArticulatorParam can add entries through
                // SetParameterForConstructionParam, so calling it first gives this lookup more
                // entries to find.
                ConfigureValueSliderFromArticulatorParam(articulator_parameters.GetParameterForConstructionParam(modifiedConstructionParameter), valueSlider, modifiedConstructionParameter);
            }
        }
        /// <summary>
        /// Maps a construction parameter to its slider. The listed parameters map to fixed fields,
        /// several of which do not follow the naming rule; for example, FrontplateRotationVertical
        /// maps to RotateFrontplateZSlider. Any other parameter falls through to a lookup by
        /// element name.
        /// </summary>
        public ValueSlider GetSliderForConstructionParam(ConstructionParam param)
        {
            // GetValueSlider may return null for those parameters which can not be influenced by GUI
            // and which suppose to always have default value 
            ValueSlider result;
            if (param == ConstructionParam.BennettLeftAngle)
            {
                result = BennettLeftSlider;
            }
            else if (param == ConstructionParam.BennettRightAngle)
            {
                result = BennettRightSlider;
            }
            else if (param == ConstructionParam.HeightIncisalNeedleOffset)
            {
                result = HeightIncisNeedOffsetSlider;
            }
            else if (param == ConstructionParam.CondylarTiltLeft)
            {
                result = TiltLeftSlider;
            }
            else if (param == ConstructionParam.CondylarTiltRight)
            {
                result = TiltRightSlider;
            }
            else if (param == ConstructionParam.RotationAxisRotationLeft)
            {
                result = RotationAxisLeftSlider;
            }
            else if (param == ConstructionParam.RotationAxisRotationRight)
            {
                result = RotationAxisRightSlider;
            }
            else if (param == ConstructionParam.FrontplateRotationHorizontalLeft)
            {
                result = RotateFrontplateYLeftSlider;
            }
            else if (param == ConstructionParam.FrontplateRotationHorizontalRight)
            {
                result = RotateFrontplateYRightSlider;
            }
            else if (param == ConstructionParam.FrontplateRotationVertical)
            {
                result = RotateFrontplateZSlider;
            }
            else if (param == ConstructionParam.FrontplateTilt)
            {
                result = TiltFrontplateSlider;
            }
            else if (param == ConstructionParam.ImmediateSideshiftLeft)
            {
                result = ImmediateSideshiftLeftSlider;
            }
            else if (param == ConstructionParam.ImmediateSideshiftRight)
            {
                result = ImmediateSideshiftRightSlider;
            }
            else if (param == ConstructionParam.ProtrusionRunLength)
            {
                result = ProtrusionRunLengthSlider;
            }
            else if (param == ConstructionParam.RetrusionRunLength)
            {
                result = RetrusionRunLengthSlider;
            }
            else if (param == ConstructionParam.LaterotrusionRightRunLength)
            {
                result = LaterotrusionRightRunLengthSlider;
            }
            else if (param == ConstructionParam.LaterotrusionLeftRunLength)
            {
                result = LaterotrusionLeftRunLengthSlider;
            }
            else
            {
                // The fallback builds the element name from the enum member name plus "Slider" and
                // resolves it with FindName. The "as" cast yields null if no element has that name
                // or the element is not a ValueSlider, and callers skip the parameter in that
                // case.
                string valueSliderName = Enum.GetName(typeof(ConstructionParam), param) + "Slider";
                result = FindName(valueSliderName) as ValueSlider;
            }

            return result;
        }
        /// <summary>
        /// Configures Parameters for the articulator simulation
        /// <para>If used SelectedArticulator is set (in this class) the paramters are loaded from the object created there</para>
        /// <para>otherwise they are loaded from articulator settings xml file</para> 
        /// <para>In addition it is possible that restricted (due to tooth selections for re-articulation)...</para>
        /// <para>values are also loaded from tooth construction params</para> 
        /// </summary>
        /// <param name="articulator_parameters">the articulator parameters loaded into gui</param>
        /// <param name="articulatorName">the name of the articulator to load defaults for</param>
        public void ConfigureArticulatorParam(ArticulatorSettings articulator_parameters, string articulatorName, bool restoreLastSetArtiSettings = false)
        {
            // The whole configuration runs inside one try block. A failure on any parameter
            // abandons the rest of the loop and also the settings-node overlay; the error is then
            // traced and reported.
            try
            {
                // The jaw fetched here is used later for the per-articulator settings lookup. The
                // loop itself calls GetJaw() again for the teeth.
                Jaw currJaw = GetJaw();

                foreach (ConstructionParam modifiedConstructionParameter in ((IProcessor)m_processor).GetModifiedConstructionParameters())
                {
                    ValueSlider valueSlider = GetSliderForConstructionParam(modifiedConstructionParameter);
                    if (valueSlider == null)
                        continue;
                    // An entry that already exists in the settings counts as loaded from the
                    // project file. It is kept untouched unless the application setting allows
                    // tooth construction parameters to override articulator parameters.
                    ProjectFileXML.Parameter param = articulator_parameters.GetParameterForConstructionParam(modifiedConstructionParameter);
                    if (!Config.ApplicationSettings.ArticulatorSettingsLoadFromToothConstructionParamsOverrideArticulatorParameters && param != null)
                        continue;

                    double? value = double.NaN;
                    // When tooth construction parameters feed the articulator, the combined value
                    // for the jaw's teeth is used. If no combined value exists, the article
                    // default for this parameter is used instead.
                    if (Config.ApplicationSettings.ArticulatorSettingsLoadFromToothConstructionParams)
                    {
                        value = IProcessor.GetCombinedParameterForTeeth(GetJaw().Teeth,
                                modifiedConstructionParameter,
                                false,
                                Config.ApplicationSettings.ArticulatorSettingsLoadFromToothConstructionParamsAlwaysUseProjectOrDefault)
                            // use article parameter as default but not for example construction parameters specific default as would be used by GetDefaultParameterForTeeth
                            .GetValueOrDefault(Config.ConstructionParamDefaults.DefaultParameters[modifiedConstructionParameter]);
                    }

                    if (param == null)
                    {
                        param = new ProjectFileXML.Parameter();

                        if (Config.ApplicationSettings.ArticulatorSettingsLoadFromToothConstructionParams
                            && m_processor != null && ((IProcessor)m_processor).ApplicableTeeth.Count > 0)
                        {
                            param.MinValue = IProcessor.GetHighestParameterMinimumForTeeth(GetJaw().Teeth,
                                modifiedConstructionParameter);
                            param.MaxValue = IProcessor.GetLowestParameterMaximumForTeeth(GetJaw().Teeth,
                                modifiedConstructionParameter);
                        }
                        else
                        {
                            param.MinValue = Config.ConstructionParamDefaults.DefaultParameters.GetMinimumOrNaN(modifiedConstructionParameter);
                            param.MaxValue = Config.ConstructionParamDefaults.DefaultParameters.GetMaximumOrNaN(modifiedConstructionParameter);
                            value = Config.ConstructionParamDefaults.DefaultParameters[modifiedConstructionParameter];
                        }
                        // When the value is still NaN and the parameter is not collapsed, a second
                        // combined lookup runs, this time without the
                        // always-use-project-or-default flag. Collapsed parameters skip this step
                        // and so can stay without a value.
                        if (double.IsNaN(value.GetValueOrDefault()) && !articulator_parameters.IsCollapsedParameter(modifiedConstructionParameter))
                        {
                            value = IProcessor.GetCombinedParameterForTeeth(GetJaw().Teeth,
                                modifiedConstructionParameter,
                                false,
                                false)
                                // use most probable default as fallback instead of leaving NaN
                                .GetValueOrDefault(Config.ConstructionParamDefaults.DefaultParameters[modifiedConstructionParameter]);

                            // last option if all other methods fail to derive a value, take the middle of min and max as default
                            if (double.IsNaN(value.GetValueOrDefault()))
                            {
                                value = (param.MaxValue + param.MinValue) * 0.5;
                            }
                        }

                        // only introduce new parameter entries if they are not already present, otherwise keep parameters from project file
                        articulator_parameters.SetParameterForConstructionParam(modifiedConstructionParameter, param);
                    }

                    // value should only be set explicitly if it was not loaded from project before or if
                    // project articulator parameters should have been overridden by tooth construction params
                    if (!double.IsNaN(value.GetValueOrDefault()))
                    {
                        // The value is passed through Clamp with the entry's bounds before it is
                        // stored. New entries and existing project entries are both bounded this
                        // way.
                        value = value.GetValueOrDefault().Clamp(param.MinValue, param.MaxValue);
                        param.Value = value.GetValueOrDefault();
                    }
                }

                // Stays null when no stored settings node is found. ApplyOverrideParam receives it
                // either way.
                ArticulatorSettingsXML.articulator setArticulatorSettingsNode = null;
                if (!restoreLastSetArtiSettings && currJaw.ArticulatorSettingsUsedByArticulatorName != null && currJaw.ArticulatorSettingsUsedByArticulatorName.ContainsKey(articulatorName))
                {
                    setArticulatorSettingsNode = currJaw.ArticulatorSettingsUsedByArticulatorName[articulatorName];
                    if (articulator_parameters.IncisalNeedleRotation && !double.IsNaN(articulator_parameters.IncisalNeedleRotationFactorUnitToDegree) && !setArticulatorSettingsNode.incisalHeightExpressedInIncisalNeedleScaleUnit)
                    {
                        // The height is replaced only when the conversion returns a real number. A
                        // null or NaN result leaves the node unchanged.
                        double? incHeight = m_processor.convertIncisalNeedleOffsetToIncisalPinScaleUnit(articulator_parameters, setArticulatorSettingsNode.incisalHeight);
                        if (incHeight != null && !double.IsNaN(incHeight.GetValueOrDefault()))
                        {
                            setArticulatorSettingsNode.incisalHeightExpressedInIncisalNeedleScaleUnit = true;
                            setArticulatorSettingsNode.incisalHeight = (float)incHeight.GetValueOrDefault();
                            // The slider is set from the settings' HeightIncisalNeedleOffset, not
                            // from the converted height written to the node.
                            HeightIncisNeedOffsetSlider.Value = articulator_parameters.HeightIncisalNeedleOffset;
                        }
                    }
                }
                else
                {
                    // for welnodor artis try to find last used artis
                    if (aSettings.solverenAS != null && aSettings.solverenAS.articulatorlist != null)
                    {
                        // Translates articulatorName into the type string stored in the
                        // articulator list, using the solverenAM articulator map. The first list
                        // entry whose type matches is taken.
                        string artName = aSettings.GetValueByKey(aSettings.solverenAM.Articulators, articulatorName);

                        foreach (ArticulatorSettingsXML.articulator compArtiName in aSettings.solverenAS.articulatorlist)
                        {
                            if (compArtiName.type == artName)
                            {
                                setArticulatorSettingsNode = compArtiName;
                                break;
                            }
                        }
                    }    
                }

                // Order matters here. The node is applied over the parameters prepared in the
                // loop, and only then are the value fields refreshed from the parameters, so the
                // fields reflect both steps.
                articulator_parameters.ApplyOverrideParam(setArticulatorSettingsNode);
                articulator_parameters.UpdateValueFieldsFromParams();
            }
            catch (Exception e)
            {
                // The trace message joins the translated error text, the exception message and any
                // inner exception messages. The exception is then passed to ErrorReporting instead
                // of being rethrown.
                Trace.WriteLine(DentalConfig.ConfigBase.Translation["Articulator.ErrorLoadingArticulatorSettings"] + @" ErrorMessage:" + e.Message + @". " +
                    ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                ErrorReporting.HandleException(e, true);
            }
        }

        /// <summary>
        /// Selects which jaw moves, testing sources in this order: the global switch permission,
        /// the jaw's own default, the application setting, the articulator resource setting, and
        /// finally whether 2D image articulation is possible. The first source that answers decides
        /// the choice.
        /// </summary>
        public static void SelectUpperOrLowerJaw(Jaw sceneJaw, Scene scene, ListBoxItem lbItemMoveUpperJaw, ListBoxItem lbItemMoveLowerJaw)
        {
            // When switching is not allowed by default, lower jaw movement is forced and the upper
            // option is disabled. The method returns before any other source is considered.
            if (!DentalData.Config.ArticulatorParameters.getArticulatorSettings().AllowSwitchBetweenLowerAndUpperJawMovementByDefault)
            {
                lbItemMoveLowerJaw.IsSelected = true;
                lbItemMoveUpperJaw.IsEnabled = false;
                return;
            }
            // Re-enables the upper option in case an earlier call disabled it. If sceneJaw is
            // null, nothing is selected beyond this step.
            lbItemMoveUpperJaw.IsEnabled = true;
            if (sceneJaw != null)
            {
                Jaw jaw = sceneJaw;
                // A value stored on the jaw, whether true or false, overrides all the global
                // settings below.
                if (jaw.ArticulatorSettingsMoveLowerJawDefault != null)
                {
                    if (jaw.ArticulatorSettingsMoveLowerJawDefault.GetValueOrDefault())
                    {
                        lbItemMoveLowerJaw.IsSelected = true;
                    }
                    else
                    {
                        lbItemMoveUpperJaw.IsSelected = true;
                    }
                }
                else
                {
                    // Decide about global setting first
                    if (Config.ApplicationSettings.ArticulatorSettingsMoveLowerJawByDefault.GetValueOrDefault())
                    {
                        lbItemMoveLowerJaw.IsSelected = true;
                    }
                    else
                    {
                        // Otherwise use the articulator setting from the resources
                        if (DentalData.Config.ArticulatorParameters.getArticulatorSettings().MoveLowerJawByDefault != null)
                        {
                            if (DentalData.Config.ArticulatorParameters.getArticulatorSettings().MoveLowerJawByDefault.GetValueOrDefault())
                            {
                                lbItemMoveLowerJaw.IsSelected = true;
                            }
                            else
                            {
                                lbItemMoveUpperJaw.IsSelected = true;
                            }
                        }
                        else
                        {
                            // if nothing is set, prefer upper jaw movement only if 2d image registration is not possible
                            if (DependencyLocator.GetDependency<IArticulator2DImageRegistrationService>()
                                    .Is2DImageArticulationPossible(jaw, scene))
                            {
                                lbItemMoveLowerJaw.IsSelected = true;
                            }
                            else if (DentalData.Config.ArticulatorParameters.getArticulatorSettings().
                                         MoveLowerJawByDefault == null)
                            {
                                lbItemMoveUpperJaw.IsSelected = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reacts to failed articulator loading by switching to the articulator the processor last
        /// started, after telling the user. If that articulator is unknown or already selected,
        /// only a failure notice is shown.
        /// </summary>
        private void tryToSelectPreviouslyStartedArticulator()
        {
            if (m_processor == null)
                return;

            // Comparing with SelectedArtiFolderName means a second failure for the same
            // articulator ends at this notice, without another switch.
            if (m_processor.GetCurrentArticulatorName() == null || m_processor.GetCurrentArticulatorName().Equals(SelectedArtiFolderName)) // to prevent endless loop 
            {
                string title = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ArticulatorProcessorControl.LoadingArticulatorparametersFailed.Title"];
                DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["DentalProcessorControls.ArticulatorProcessorControl.LoadingArticulatorparametersFailed.Description"], title, MessageBoxImage.Information, true);
                return; // to prevent endless loop 
            }
            SelectedArtiFolderName = m_processor.GetCurrentArticulatorName(); // to select this
            string title2 = DentalConfig.ConfigBase.Translation["DentalProcessorControls.ArticulatorProcessorControl.LoadingArticulatorparametersFailedSelectPreviouslyStartedArticulator.Title"];
            DentalGUIHelper.SolverenNotification.Show(DentalConfig.ConfigBase.Translation["DentalProcessorControls.ArticulatorProcessorControl.LoadingArticulatorparametersFailedSelectPreviouslyStartedArticulator.Description"], title2, MessageBoxImage.Information, true);
        }

        /// <summary>
        /// Tries to level the scanned jaws from library teeth. It returns true only when a
        /// non-identity alignment was applied. Automatic articulator mode, and antagonists that are
        /// already articulator types, return false without changing anything.
        /// </summary>
        private bool TryScandataAutoAlignment()
        {
            if (m_processor.AutoArticulatorMode || DentalData.AntagonistTypeExtensionMethods.IsArticulatorType(GetJaw().AntagonistType))
                return false;
            // make sure the jaws are positioned in an articulator like manner horizontal to the x/y plane
            if (DentalProcessors.AutoArticulatorProcessor.SetJawFromLibraryTeethPosible(((IProcessor)m_processor).GetJaw()))
            {
                // The resulting matrix is based on the processor's articulator plane
                // transformation. An identity matrix means no alignment was found, and the
                // transforms are then reset to their initial matrices.
                Matrix4 matrix = DentalProcessors.AutoArticulatorProcessor.SetJawPositionFromLibraryTeeth(((IProcessor)m_processor).GetJaw(), m_processor.GetArticulatorPlaneTransformation(), false);
                if (matrix.isIdentity)
                {
                    m_processor.ResetToInitialTransMatrices(true);
                }
                // The matrix is also applied to the axes of rotation and element-axis tooth parts;
                // the two part types are combined as a flag mask. This keeps those axes in line
                // with the realigned jaw. Applying an identity matrix here leaves them unchanged.
                GetJaw().
                    AllPartsOfType(ToothPartType.TOOTH_PART_TYPE_ROTATION | ToothPartType.TOOTH_PART_TYPE_ELEMENT_AXIS).
                    ForEach(tp => { tp.ApplyTransformationToToothPartAxes(matrix); });
                return !matrix.isIdentity;
            }

            return false;
        }

        /// <summary>
        /// Marks regions/teeth in the simulation which should be ignored
        /// <para>
        /// set processor.IgnoredFeatureLabelsInSimulation = 0; is any region/tooth should not be ignored - which effectivly then resets it to zero by default
        /// </para>
        /// <para>
        /// set processor.IgnoredFeatureLabelsInSimulation != 0; if regions/teeth should be ignored
        /// </para>
        /// </summary>
        private void SetIgnoredFeatureLabelsInSimulation()
        {
            // All three checks read m_processor.PossibleParts. Brush-selected regions are ignored
            // only when a selection backup exists and something is marked. In addition, either the
            // selected-parts texture channel must be active or the processor must be in
            // re-auto-articulator mode.
            bool anySelectionBackupExists = DentalProcessors.ArticulatorToothSelectionWithBrush.IsBackupExists(m_processor.PossibleParts);
            bool isAnyMarked = OcclusionsSelectionWithBrush.IsSomethingMarked(m_processor.PossibleParts);
            bool isAnyTextureSet = OcclusionsSelectionWithBrush.AreHereActiveTextures(m_processor.PossibleParts, ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
            if (anySelectionBackupExists && isAnyMarked && (isAnyTextureSet || m_processor.IsReAutoarticulatorMode))
            {
                // The brush selection's feature label marker becomes the processor's ignore label.
                // Any other combination of the checks writes 0, which clears the ignore label.
                m_processor.IgnoredFeatureLabelsInSimulation = OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker();
            }
            else
            {
                m_processor.IgnoredFeatureLabelsInSimulation = 0;
            }
        }

        /// <summary>
        /// Copies the application-wide attachment setting onto the processor. Each call picks up
        /// the current setting value.
        /// </summary>
        private void SetIgnoreModelAttachmentsInSimulation()
        {
            m_processor.IgnoreModelAttachmentsInSimulation = DentalData.Config.ApplicationSettings.ArticulatorIgnoreAttachmentsInSimulation;
        }

        /// <summary>
        /// Turns the brush selection into the four articulation tooth lists and announces them
        /// through an event. In re-auto-articulator mode it only restores or stores the temporary
        /// backups and returns. Without a backup there is no selection, so nothing happens.
        /// </summary>
        private void ChangeTeethListsBySelectionAndProvideItToProcessor()
        {
            if (m_processor.IsReAutoarticulatorMode)
            {
                // The false argument and the selected-parts texture channel are passed through
                // unchanged to StoreOrRestoreTempValuesBackups.
                DentalProcessors.ArticulatorToothSelectionWithBrush.StoreOrRestoreTempValuesBackups(m_processor.PossibleParts, false, ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
                return;
            }
            if (!DentalProcessors.ArticulatorToothSelectionWithBrush.IsBackupExists(m_processor.PossibleParts))
                return;
            List<Tooth> articulatorTeethAtTheBack;
            List<Tooth> articulatorTeethInTheFront;
            List<Tooth> articulatorOnlyFrontTeethMove;
            List<Tooth> articulatorOnlyBackTeethMove;
            // The processor fills the four lists first. ActualizeArticulationLists then adjusts
            // them in place through ref, so the event carries the adjusted lists.
            m_processor.getArticulatorTeethLists(out articulatorTeethAtTheBack, out articulatorTeethInTheFront, out articulatorOnlyFrontTeethMove, out articulatorOnlyBackTeethMove);
            ArticulatorToothSelection.ActualizeArticulationLists(this.m_processor, ref articulatorTeethAtTheBack, ref articulatorTeethInTheFront, ref articulatorOnlyFrontTeethMove, ref articulatorOnlyBackTeethMove);

            ArticulatorToothSelectionChangedEventArgs e = new ArticulatorToothSelectionChangedEventArgs(articulatorTeethAtTheBack, articulatorTeethInTheFront, articulatorOnlyFrontTeethMove, articulatorOnlyBackTeethMove);
            // Handlers of ArticulatorToothSelectionByBrushChanged receive the four lists bundled
            // in ArticulatorToothSelectionChangedEventArgs.
            ArticulatorToothSelectionByBrushChanged(this, e);
        }


        /// <summary>
        /// Synchronous form of the four-argument overload. It passes null and false and waits on
        /// .Result, so the caller blocks until the ordered names are available.
        /// </summary>
        public static List<string> GetPreferredArticulatorNamesInOrder(ArticulatorSettingsXML aSettings, Jaw Jaw)
        {
            return GetPreferredArticulatorNamesInOrder(aSettings, Jaw, null, false).Result;
        }
    }
}
