/*
 * Prepares the connector editing panel for a ConnectorProcessor, then shows or hides its options
 * to match the processor's teeth and the application settings. The shape picker is built from the
 * configured bridge connector shapes on the first successful call only. Undo/redo, jaw, scene,
 * cancel and part-visibility handlers are each removed and then added again, so repeated calls
 * attach each handler once. The tri-state minimum-distance checkbox and its slider are derived
 * from the mode of each tooth. Pending auto-apply work is then resolved, the connectors and
 * bridge-length visuals are refreshed, and the resulting control state is saved last.
 */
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

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ConnectorProcessorControl.xaml
    /// </summary>
    public partial class ConnectorProcessorControl : IProcessorControl
    {
        #region IProcessorControl Members

        /// <summary>
        /// Prepare the control, giving it the processor, the tooth to render in the viewer and other information.
        /// </summary>
        /// <param name="processor"></param>
        public async Task PrepareControl(IProcessor processor)
        {
            // The method works on the processor passed in, or else on the one already held in
            // m_processor; nothing is prepared when neither is available.
            m_processor = processor as ConnectorProcessor ?? m_processor;
            // Returning here leaves m_isPrepared and every UI element as they were before the
            // call.
            if (m_processor == null)
            {
                return;
            }

            // FirstCircularProfileWpf marks that the picker already exists, so later calls reuse
            // the same buttons. If the configured shape list is empty, it stays null and the loop
            // runs again on the next call.
            if (FirstCircularProfileWpf == null)
            {
                foreach (BridgeConnectorShape bridgeConnectorShape in Config.ApplicationSettings.BridgeConnectorShapes)
                {
                    CircularProfileWpf circularProfileWpf = new CircularProfileWpf();
                    // Values missing from the configuration fall back to circularity 1 and to zero
                    // ellipticity and eccentricity.
                    circularProfileWpf.Circularity = bridgeConnectorShape.Circularity ?? 1;
                    circularProfileWpf.Ellipticity = bridgeConnectorShape.Ellipticity ?? 0;
                    circularProfileWpf.ExcentricX = bridgeConnectorShape.ExcentricX ?? 0;
                    circularProfileWpf.ExcentricY = bridgeConnectorShape.ExcentricY ?? 0;
                    circularProfileWpf.FillProfile = true;
                    // Every shape button gets the same fixed 38 by 38 size, whatever the shape.
                    circularProfileWpf.Height = 38;
                    circularProfileWpf.Width = 38;
                    circularProfileWpf.Tag = bridgeConnectorShape;
                    if (FirstCircularProfileWpf == null)
                    {
                        FirstCircularProfileWpf = circularProfileWpf;
                    }
                    // The shape with the highest IsDefault becomes the default, with null counted
                    // as 0. Because the test is strict, a tie keeps the earlier shape. For
                    // IsDefault values null, 2, 2, 1 in that order, the first shape is taken while
                    // no default exists, the second replaces it (0 < 2), and the third and fourth
                    // do not (2 < 2 and 2 < 1 are false).
                    if ((DefaultCircularProfileWpf == null) || (CircularProfileCurves[DefaultCircularProfileWpf].IsDefault ??
                                                                0) < (bridgeConnectorShape.IsDefault ?? 0))
                    {
                        DefaultCircularProfileWpf = circularProfileWpf;
                    }

                    // The Checked handler is attached before the default is checked below, so
                    // checking the default already runs ConnectorProfileCircularProfileWpf_OnChecked.
                    circularProfileWpf.Checked += ConnectorProfileCircularProfileWpf_OnChecked;
                    // The button-to-shape map is filled after the default test above, so that
                    // lookup only reads entries stored in earlier iterations.
                    CircularProfileCurves[circularProfileWpf] = bridgeConnectorShape;
                    // Inserting at Count - 1 after adding to the map keeps the buttons in
                    // configuration order, placed ahead of any children the container already
                    // held.
                    CircularProfileWpfContainer.Children.Insert(CircularProfileCurves.Count - 1, circularProfileWpf);
                }
                if (DefaultCircularProfileWpf != null)
                {
                    // Checking happens only after every button exists and is mapped, so the
                    // handler runs with the full picker in place.
                    DefaultCircularProfileWpf.IsChecked = true;
                }
            }

            m_processor.UndoActionStoreBackup(false);
            m_processor.IsInsideConnectorProcessorControl = true;
            // The undo/redo information is created once and kept on the processor, so later calls
            // reuse the same object. Removing the success handler before adding it keeps a single
            // subscription.
            if (m_processor.m_UndoRedoControlInformation == null)
            {
                m_processor.m_UndoRedoControlInformation = new UndoRedoControlInformation();
            }
            undoRedoControl.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
            undoRedoControl.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -=
                UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            undoRedoControl.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent +=
                UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;

            // Both gingiva-related elements start collapsed. Only the branch below can make them
            // visible again.
            NoConnectorsPresenter.Visibility  = Visibility.Collapsed;
            chkNoConnectorsForGingiva.Visibility  = Visibility.Collapsed;

            // This branch is taken when any tooth's jaw has scan or connection objects. It is also
            // taken when the gingiva-delete setting is on and some tooth is splined but is not an
            // abutment.
            if (m_processor.ApplicableTeeth.Any(x => x.Jaw.NumberOfScanObjectsOrConnectionObject > 0) ||
                (Config.ApplicationSettings.TotalProsthesisBridgeConnectorAllowDeleteInGingivaShapeFeature &&
                 m_processor.ApplicableTeeth.Any(x => x.IsSplined && !x.IsAbutmentTooth)))
            {
                BridgeConnectorAllowToothToToothShowPrototypeWarning = false;
                chkNoConnectorsForGingiva.IsChecked = true;
                if (m_processor.ApplicableTeeth.Any(x => x.VirtualGingiva))
                {
                    NoConnectorsPresenter.Visibility = Visibility.Visible;
                }
                // A tooth without a spline part runs the no-connectors handling and shows the
                // checkbox unchecked. The next test can run that handling a second time without
                // changing the checked state. The disable setting below has the last word: it
                // hides the checkbox and forces it checked.
                if (m_processor.ApplicableTeeth.Any(x => x.GetPart(ToothPartType.Spline) == null))
                {
                    await HandleNoConnectors_MouseUp();
                    chkNoConnectorsForGingiva.Visibility = Visibility.Visible;
                    chkNoConnectorsForGingiva.IsChecked = false;
                }
                if (m_processor.ApplicableTeeth.Any(x => !x.IsAbutmentTooth))
                {
                    await HandleNoConnectors_MouseUp();
                    chkNoConnectorsForGingiva.Visibility = Visibility.Visible;
                }
                if (Config.ApplicationSettings.BridgeConnectorGingivaConnectorDisableDeleteAllConnectors)
                {
                    chkNoConnectorsForGingiva.Visibility = Visibility.Collapsed;
                    chkNoConnectorsForGingiva.IsChecked = true;
                }
                // VirtualGingivaPresent is set whenever this branch runs, whichever of the inner
                // cases applied.
                m_processor.VirtualGingivaPresent = true;
            }
            else if (!Config.ApplicationSettings.BridgeConnectorAllowToothToTooth)
            {
                // The tooth-to-tooth icon is hidden only outside the gingiva branch, and then only
                // when the setting disallows tooth-to-tooth connectors.
                ToothToToothConnectorIconPresenter.Visibility = Visibility.Collapsed;
            }

            // Bridge lengths are calculated for each group of joined teeth, but only when some
            // tooth has connector constraints. The same test later gates the length visualisation.
            if (ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count > 0)
            {
                List<ToothList> teethConnectedToVirtualGingivaOrConnectors =
                    ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth);

                foreach (ToothList toothListConnectedToVirtualGingivaOrConnectors in teethConnectedToVirtualGingivaOrConnectors)
                {
                    ConnectorProcessor.CalculateBridgeLengths(toothListConnectedToVirtualGingivaOrConnectors, true);
                }
            }

            if (Config.ApplicationSettings.BridgeConnectorEnforceSizeConstraints)
            {
                // This runs before the sliders are configured from the parameters below.
                EnforceConnectorConstructionParameterMinimum();
            }

            if (Config.ApplicationSettings.BridgeConnectorSliderAllowSmallestAndBiggestParams)
            {
                // The setting decides whether the sliders take their range from the parameters'
                // absolute minimum and maximum or from the ordinary parameter range.
                ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_AREA,
                    AreaSlider);
                ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_WIDTH,
                    sliderHeight);
                ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_HEIGHT,
                    sliderWidth);
            }
            else
            {
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_AREA, AreaSlider,
                    false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_WIDTH, sliderHeight,
                    false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.CONNECTOR_HEIGHT, sliderWidth,
                    false);
            }

            // The minimum-distance slider is always configured. The loop below may still raise its
            // maximum, value and minimum for implant teeth.
            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth,
                ConstructionParam.CONNECTOR_MINIMUM_DISTANCE_TO_SCANDATA_ON_BOTTOM, sliderConnectorMinimumDistanceToScanDataOnBottom, false);

            // --->
            // Remark: the actual value of the slider is set in the enforce constraints function
            // If changing the constructionParameter of a specific slider, ALWAYS check the DoubleValueSlider.CtorParam_OnChanged function,
            // since the Slider needs to have an action attached to it if the parameter is changed.
            bool bridgeHasMinimumDistanceConnections = false;
            bool bridgeHasNonMinimumDistanceConnections = false;
            bool minimumDistanceSettingAvailable = false;

            // Each tooth settles on one effective minimum-distance mode, and that mode feeds the
            // three flags declared above.
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                if (tooth.ReconstructionType == ReconstructionType.Implant 
                    && Config.ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomConsiderProstheticBaseMinThicknessUnderTeeth)
                {
                    // The floor is the base minimum thickness, or the surface offset when that is
                    // NaN. Only a positive, non-NaN floor changes the slider. The maximum is
                    // raised first so the floor fits the range, then the value, then the minimum.
                    // For example, with range 0.2 to 1.0, value 0.3 and floor 0.5, the result is
                    // range 0.5 to 1.0 and value 0.5. Because each step only raises, the largest
                    // floor among the teeth wins.
                    double minimumDistance = tooth.GetConstructionParam(ConstructionParam.BASE_MIN_THICKNESS_MED);
                    if (double.IsNaN(minimumDistance))
                    {
                        minimumDistance = tooth.GetConstructionParam(ConstructionParam.SURFACE_OFFSET);
                    }
                    if (!double.IsNaN(minimumDistance) && minimumDistance > 0.0)
                    {
                        if (sliderConnectorMinimumDistanceToScanDataOnBottom.MaxSlider < minimumDistance)
                        {
                            sliderConnectorMinimumDistanceToScanDataOnBottom.MaxSlider = minimumDistance;
                        }

                        if (sliderConnectorMinimumDistanceToScanDataOnBottom.Value != null
                            && sliderConnectorMinimumDistanceToScanDataOnBottom.Value < minimumDistance)
                        {
                            sliderConnectorMinimumDistanceToScanDataOnBottom.Value = minimumDistance;
                        }

                        if (sliderConnectorMinimumDistanceToScanDataOnBottom.MinSlider < minimumDistance)
                        {
                            sliderConnectorMinimumDistanceToScanDataOnBottom.MinSlider = minimumDistance;
                        }
                    }
                }

                ConnectorMinimumDistanceToScanDataOnBottomMode minimumDistanceToScanDataOnBottomMode =
                    tooth.GetConstructionParamAsEnum<ConnectorMinimumDistanceToScanDataOnBottomMode>(
                        ConstructionParam.CONNECTOR_MINIMUM_DISTANCE_TO_SCANDATA_ON_BOTTOM_MODE,
                        ConnectorMinimumDistanceToScanDataOnBottomMode.Default);
                // A tooth where minimum distance is not possible at all is forced to
                // UnAvailableForThisCase, whatever its stored parameter says.
                if (ConnectorPart.IsMinimumDistanceToScanDataOnBottomNotPossibleAtAll(tooth))
                {
                    minimumDistanceToScanDataOnBottomMode = ConnectorMinimumDistanceToScanDataOnBottomMode.UnAvailableForThisCase;
                }

                // A stored Default is resolved to On or Off, using the general setting or, for
                // implant teeth, the prosthetic-teeth setting.
                if (minimumDistanceToScanDataOnBottomMode == ConnectorMinimumDistanceToScanDataOnBottomMode.Default)
                {
                    // Remark that in the old treatments only this property existed, and the new property was introduced after the fact that connectors were
                    // positioned on the bottom of some patient-specific APC trays.
                    if (Config.ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefault || 
                        (tooth.ReconstructionType == ReconstructionType.Implant && Config.ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefaultForProstheticTeeth))
                    {
                        minimumDistanceToScanDataOnBottomMode = ConnectorMinimumDistanceToScanDataOnBottomMode.On;
                    }
                    else
                    {
                        minimumDistanceToScanDataOnBottomMode = ConnectorMinimumDistanceToScanDataOnBottomMode.Off;
                    }
                }

                // These comparisons rely on the enum's declaration order. Modes above
                // UnAvailableForThisCase count as available, and modes at or above On count as
                // enabled.
                if (minimumDistanceToScanDataOnBottomMode > ConnectorMinimumDistanceToScanDataOnBottomMode.UnAvailableForThisCase)
                {
                    // The minimum distance setting is available.
                    minimumDistanceSettingAvailable = true;
                    // A connector part with triangles and a stored non-NaN distance forces On,
                    // even when the mode resolved to Off. A missing stored value is treated as NaN
                    // and is ignored.
                    foreach (ToothPart connectorPart in tooth.GetPartsOfTypes(ToothPartType.Connector))
                    {
                        if (connectorPart.TriangleCount > 0)
                        {
                            double? cachedMinimumDistanceToScanDataOnBottomMode = connectorPart.GetMeshData_Double(
                                "ConnectorPart_BottomMinimumDistanceToScanData");
                            if (!double.IsNaN(cachedMinimumDistanceToScanDataOnBottomMode ?? double.NaN))
                            {
                                // A connector part with the stored minimum distance is found, so assume it to be enabled.
                                minimumDistanceToScanDataOnBottomMode = ConnectorMinimumDistanceToScanDataOnBottomMode.On;
                            }
                        }
                    }
                    if (minimumDistanceToScanDataOnBottomMode >= ConnectorMinimumDistanceToScanDataOnBottomMode.On)
                    {
                        bridgeHasMinimumDistanceConnections = true;
                    }
                    else
                    {
                        bridgeHasNonMinimumDistanceConnections = true;
                    }
                }
            }

            // The checkbox is null and hidden when no tooth offers the setting. It is null but
            // visible when the teeth mix enabled and disabled modes, and otherwise true or false.
            // The slider is enabled only if some tooth has the mode enabled.
            if (!minimumDistanceSettingAvailable)
            {
                cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = null;
                cbConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Collapsed;
                panelConnectorMinimumDistanceToScanDataOnBottom.Visibility = cbConnectorMinimumDistanceToScanDataOnBottom.Visibility;
                sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (bridgeHasMinimumDistanceConnections && bridgeHasNonMinimumDistanceConnections)
                {
                    cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = null;
                }
                else
                {
                    cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = bridgeHasMinimumDistanceConnections;
                }
                sliderConnectorMinimumDistanceToScanDataOnBottom.IsEnabled = bridgeHasMinimumDistanceConnections;
                cbConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Visible;
                panelConnectorMinimumDistanceToScanDataOnBottom.Visibility =
                    cbConnectorMinimumDistanceToScanDataOnBottom.Visibility;
                sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Visible;
                if (bridgeHasMinimumDistanceConnections)
                {
                     // Make sure the connectors will be touching the gingiva where prosthetic base is not available
                     AdaptToGingivaPossibleCachePossiblyInitialized = true;
                }
            }

            // <--- end setting available logic
            
            // Unsubscribe first to be failsafe
            m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;
            // The holder is disposed when this block ends, including when an exception leaves it.
            using (HourGlassHolder holder = new HourGlassHolder())
            {
                try
                {

                    SaveTransparencyAndMouseColliderFlag();

                    // updatingMultithreaded is true only while the delegate runs, and every exit
                    // path below resets it.
                    updatingMultithreaded = true;
                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        // A pending auto-apply timer means parameter changes have not been applied
                        // yet, so they are resolved before preparation goes on.
                        if (m_AutoApplyDispatcherTimerToDo != null)
                        {
                            // N.B. Open potentially long waiting questions to the users, if not all updated to the latest parameters.
                            UpdateValuesBeforeFurtherProcessingAreSolved();
                        }
                    });
                    updatingMultithreaded = false;

                }
                catch (UserBreakException exception)
                {
                    // A user break propagates out of PrepareControl, so the rest of the
                    // preparation is skipped and m_isPrepared is not set.
                    updatingMultithreaded = false;
                    throw exception;
                }
                catch (Exception exception)
                {
                    // Any other failure is reported and shown to the user, and preparation then
                    // carries on with the remaining steps.
                    updatingMultithreaded = false;
                    ErrorReporting.HandleException(exception);
                    SolverenMessageBox.Show("Could not create all connectors: " + exception);
                }
            }

            // Unsubscribe first to be failsafe
            m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;
            // register the ToothPartChanged event for the scenarios that the Gingiva changes (for example due to resectionplane)
            m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged += Jaw_OnToothPartChanged;

            // The same remove-then-add pattern keeps a single scene mouse-down subscription across
            // repeated calls.
            GetScene().OnMouseDownObject -= connector_OnMouseDownObject;
            GetScene().OnMouseDownObject += connector_OnMouseDownObject;

            UpdateToothToToothConstraintToGUI(true);

            // m_allteethintersectgingiva is set only when some tooth is a last edge and every
            // tooth that connects mesially can be joined through virtual gingiva alone. Nothing
            // here sets it back to false, so a true from an earlier call remains.
            if (m_processor.ApplicableTeeth.Any(x => x.LastEdge))
            {
                // If a tooth is the last tooth in an area, allow mesial connections anyhow if possible in Virtual Gingiva.
                bool allLastEdgeTeethcontainGingiva = true;
                foreach (var tooth in m_processor.ApplicableTeeth)
                {
                    if (tooth.ConnectToMesialNeighbor && 
                        !ConnectorProcessor.CanMesialToothBeConnectedViaVirtualGingivaOnly(tooth))
                    {
                        allLastEdgeTeethcontainGingiva = false;
                    }
                }

                if (allLastEdgeTeethcontainGingiva && m_processor.ApplicableTeeth.Count > 0)
                {
                    // Makes the bridge connect using Connecotrs or Gingiva if possibless.
                    m_allteethintersectgingiva = true;
                }
            }

            // When deleting connectors is checked, this overrides every earlier visibility
            // decision for the gingiva checkbox.
            if (DeleteConnectorsChecked)
            {
                // Show the auto connector only when it is really possible.
                chkNoConnectorsForGingiva.Visibility = m_allteethintersectgingiva ? Visibility.Collapsed : Visibility.Visible;
            }

            // Clearing tabDefault.Content first detaches panelDefault, because a WPF element can
            // have only one logical parent; the panel then becomes the whole content of the
            // control.
            if (!Config.ApplicationSettings.BridgeConnectorEditInterfaceAvailable)
            {
                tabFree.Visibility = Visibility.Hidden;
                tabDefault.Content = null;
                Content = panelDefault;
            }

            // Abutment and spline-addition parts stop taking mouse hits, so clicks reach the
            // connectors.
            DisableMouseColliderForType(ToothPartType.Abutment);
            DisableMouseColliderForType(ToothPartType.Spline_Addition);

            // The reset-placement section is available when the general setting is on, or when the
            // full-denture setting is on and the jaw is a full or single-arch denture case.
            if (Config.ApplicationSettings.BridgeConnectorAllowResetPlacement ||
                (Config.ApplicationSettings.BridgeConnectorAllowResetPlacementFullDenture
                && GetJaw().IsFullDentureOrSingleArchDentureCase) )
            {
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ANTERIOR_BELOW_CONTACTPOINT, sliderConnectorBelowContact, false);
                ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ANTERIOR_LINGUAL_OF_CONTACTPOINT, sliderConnectorLingualOfContactAnterior, false);
                // The pull-down slider is shown only when at least one implant tooth exists. The
                // below-contact slider is hidden as well when every tooth is an implant and the
                // hide setting is on.
                if (Config.ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingiva && m_processor.ApplicableTeeth.Any(x => x.ReconstructionType == ReconstructionType.Implant))
                {
                    ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.WALL_PULLED_DOWN_TO_VIRTUAL_GINGIVA, sliderConnectorPullDownToVirtualGingiva, false);
                    sliderConnectorPullDownToVirtualGingiva.Visibility = Visibility.Visible;
                    if (Config.ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingiva && Config.ApplicationSettings.BridgeConnectorAllowResetPlacementFullDentureHideBelowApproxSlider
                        && m_processor.ApplicableTeeth.All(x => x.ReconstructionType == ReconstructionType.Implant))
                    {
                        sliderConnectorBelowContact.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    sliderConnectorPullDownToVirtualGingiva.Visibility = Visibility.Collapsed;
                }


                // When auto-apply is not allowed, the button is forced unchecked, disabled and
                // collapsed, so it cannot leave auto-apply switched on.
                if (Config.ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyAllowed)
                {
                    autoApplyConnectorResetPlacementButton.Visibility = Visibility.Visible;
                    autoApplyConnectorResetPlacementButton.IsChecked =
                        Config.ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyDefault;
                }
                else
                {
                    autoApplyConnectorResetPlacementButton.IsChecked = false;
                    autoApplyConnectorResetPlacementButton.IsEnabled = false;
                    autoApplyConnectorResetPlacementButton.Visibility = Visibility.Collapsed;
                }
                buttonConnectorResetPlacementButton.Visibility = Visibility.Visible;
                expanderInitialPlacement.Visibility = Visibility.Visible;
            }
            else
            {
                buttonConnectorResetPlacementButton.Visibility = Visibility.Collapsed;
                expanderInitialPlacement.Visibility = Visibility.Collapsed;
            }

            // The prepared flag is set before the icon, interface and material updates and before
            // the connectors are prepared.
            m_isPrepared = true;

            UpdateIcons();
            UpdateEditInterfaces();
            UpdateRenderMaterial();

            // Each applicable connector is prepared with the same action name.
            foreach (ConnectorPart connector in m_processor.ApplicableConnectors)
            {
                PrepareConnector(connector, "PrepareControlAction");
            }

            // The jaw is taken from the first applicable tooth, so this step expects
            // ApplicableTeeth to hold at least one tooth. Visibility handlers go on every
            // connector part of that jaw, not only on the applicable ones.
            var teethParts = m_processor.ApplicableTeeth[0].Jaw.AllPartsOfType(ToothPartType.Connector);
            foreach (var teethPart in teethParts)
            {
                teethPart.OnVisibilityChanged -= OnTPVisibilityChanged;
                teethPart.OnVisibilityChanged += OnTPVisibilityChanged;
            }

            if (ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count > 0)
            {
                // The visualised bridges are kept in m_bridgeswithlengths. The scene objects are
                // collected in the two lists passed in.
                m_bridgeswithlengths = VisualizeBridgeLengths(GetScene(),
                                                              ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(
                                                                  m_processor.ApplicableTeeth), BridgeLenghtViewerObjects, BridgeLengthSplineObjects);
            }

            if (Config.ApplicationSettings.BridgeConnectorEnforceSizeConstraints)
            {
                // According to the remark above, this is where the sliders get their actual values
                // when size constraints are enforced.
                await UpdateConnectorsAndEnforceConstraints();
            }


            // After preparation nothing is pending, so the auto-apply work is cleared and the
            // changes are counted as applied.
            m_AutoApplyDispatcherTimerToDo  = null;
            m_appliedchanges                = true;

            AsyncAwaitHelper.CancelButtonClickedByInHelperControlUser -=
                AsyncAwaitHelper_CancelButtonClickedByInHelperControlUser;
            AsyncAwaitHelper.CancelButtonClickedByInHelperControlUser +=
                AsyncAwaitHelper_CancelButtonClickedByInHelperControlUser;

            // The sliders are read back from the connectors before the control state is saved, so
            // the saved state reflects every step above.
            UpdateSlidersFromConnectors();
            UpdateAdvancedPlacementAndAutoApplyButtonStatus();
            SaveCurrentControlState();

            UpdateTransparencyAndVisibilityFlag();

            // The connector views open automatically only when the setting asks for it, as the
            // last step of preparation.
            if (Config.ApplicationSettings.BridgeConnectorAutoOpenConnectorViews)
            {
                OpenConnectorViews();
            }
        }

        

        #endregion

    }
}
