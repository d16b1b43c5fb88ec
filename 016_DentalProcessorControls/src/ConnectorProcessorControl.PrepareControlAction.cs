/*
 * Sets up the connector editing control for the processor's applicable teeth and the current
 * settings. It builds the connector cross-section picker once and wires undo/redo. It then decides
 * which gingiva, minimum-distance and reset-placement controls are shown, and runs the processor's
 * PrepareAction under an hourglass. Only after that does it attach jaw, scene and visibility
 * handlers and refresh sliders, icons and views. Handlers are removed before being added, so
 * calling this again does not subscribe twice.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using ApplicationSettings = DentalData.Config.ApplicationSettings;
using Visibility = System.Windows.Visibility;

namespace DentalProcessorControls
{
    /// <summary>Interaction logic for ConnectorProcessorControl.xaml</summary>
	public partial class ConnectorProcessorControl :
        IProcessorControl,
        IHotkeyHandler
    {
		/// <summary>
		/// Awaits several steps in sequence, including PrepareAction, HandleNoConnectors_MouseUp
		/// and UpdateConnectorsAndEnforceConstraints, so the UI state set between them follows that
		/// order.
		/// </summary>
		public async Task PrepareControlAction()
		{
			// Every later step dereferences m_processor, so without one the method leaves
			// everything untouched, including m_isPrepared.
			if (m_processor == null)
				return;

			// A fresh constraints object is created on each call and later handed to
			// VisualizeBridgeLengths, so results from an earlier preparation are not carried over.
			m_processor.BridgeConstraintsData = new OutputForAutoTestSystemHelper.BridgeConstraintsData();
			DisableViewModeChangeByUser(true);
			GetScene().Camera.SetViewMode(ViewerCamera.ViewMode.Default);

			// FirstCircularProfileWpf works as a build-once guard: later calls reuse the existing
			// profile buttons and the CircularProfileCurves map instead of adding duplicates.
			if (FirstCircularProfileWpf == null)
			{
				foreach (BridgeConnectorShape shape in ApplicationSettings.BridgeConnectorShapes)
				{
					CircularProfileWpf profile = new CircularProfileWpf();
					// A shape without values falls back to circularity 1 with zero ellipticity and
					// zero offsets.
					profile.Circularity = shape.Circularity ?? 1;
					profile.Ellipticity = shape.Ellipticity ?? 0;
					profile.ExcentricX = shape.ExcentricX ?? 0;
					profile.ExcentricY = shape.ExcentricY ?? 0;
					profile.FillProfile = true;
					profile.Height = 38;
					profile.Width = 38;
					profile.Tag = shape;

					if (FirstCircularProfileWpf == null)
						FirstCircularProfileWpf = profile;

					// A missing IsDefault counts as 0, and the strict less-than keeps the earlier
					// shape on ties. Example: IsDefault null, 2, 2 selects the first shape, then
					// the second (0 < 2), and keeps the second because 2 < 2 is false.
					if (DefaultCircularProfileWpf == null || (CircularProfileCurves[DefaultCircularProfileWpf].IsDefault ?? 0) < (shape.IsDefault ?? 0))
						DefaultCircularProfileWpf = profile;

					profile.Checked += ConnectorProfileCircularProfileWpf_OnChecked;
					CircularProfileCurves[profile] = shape;
					// The shape is added to the map before inserting, so the n-th shape goes to
					// index n-1, keeping settings order ahead of any children already in the
					// container.
					CircularProfileWpfContainer.Children.Insert(CircularProfileCurves.Count - 1, profile);
				}

				// The box is checked only after every handler is attached, so
				// ConnectorProfileCircularProfileWpf_OnChecked also runs for the default shape.
				if (DefaultCircularProfileWpf != null)
					DefaultCircularProfileWpf.IsChecked = true;
			}

			m_processor.UndoActionStoreBackup(false);
			m_processor.IsInsideConnectorProcessorControl = true;
			// Undo information is created lazily and kept on the processor, so the same history is
			// shown again on the next preparation.
			if (m_processor.m_UndoRedoControlInformation == null)
				m_processor.m_UndoRedoControlInformation = new UndoRedoControlInformation();
			undoRedoControl.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
			undoRedoControl.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
			undoRedoControl.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;

			// GenerateCrownBorderSafetyInterface runs once per applicable tooth; its generated
			// flag is not used here.
			if (ApplicationSettings.BridgeConnectorUseCrownBorderSafetyInterface)
			{
				await AsyncAwaitHelper.callFuncAsync(() =>
				{
					IProcessor.RunOnTeeth(m_processor.ApplicableTeeth, o =>
					{
						Tooth tooth = o as Tooth;
						bool generated;
						ConnectorPart.GenerateCrownBorderSafetyInterface(tooth, true, out generated);
					});
				});
			}

			// Both gingiva controls start hidden and are shown only by the branches below.
			NoConnectorsPresenter.Visibility = Visibility.Collapsed;
			chkNoConnectorsForGingiva.Visibility = Visibility.Collapsed;

			// This is the gingiva case: any tooth with a virtual gingiva, or, when the feature
			// setting allows it, a tooth with both a gingiva shape and a denture base.
			if (m_processor.ApplicableTeeth.Any(t => t[ToothPartType.VirtualGingiva] != null || t[ToothPartType.VirtualGingivaFreeForm] != null)
				|| (ApplicationSettings.TotalProsthesisBridgeConnectorAllowDeleteInGingivaShapeFeature && m_processor.ApplicableTeeth.Any(t => t[ToothPartType.GingivaShape] != null && t[ToothPartType.DentureBase] != null)))
			{
				BridgeConnectorAllowToothToToothShowPrototypeWarning = false;
				chkNoConnectorsForGingiva.IsChecked = true;

				// The presenter appears when any tooth stores a NoConnectorsForGingiva value other
				// than -1. Values 2 and 1 are tested separately, so with mixed teeth
				// HandleNoConnectors_MouseUp can run twice.
				if (m_processor.ApplicableTeeth.Any(t => t.GetConstructionParam(ConstructionParam.NoConnectorsForGingiva, false) != -1))
					NoConnectorsPresenter.Visibility = Visibility.Visible;

				if (m_processor.ApplicableTeeth.Any(t => t.GetConstructionParam(ConstructionParam.NoConnectorsForGingiva, false) == 2))
				{
					await HandleNoConnectors_MouseUp();
					chkNoConnectorsForGingiva.Visibility = Visibility.Visible;
					chkNoConnectorsForGingiva.IsChecked = false;
				}

				if (m_processor.ApplicableTeeth.Any(t => t.GetConstructionParam(ConstructionParam.NoConnectorsForGingiva, false) == 1))
				{
					await HandleNoConnectors_MouseUp();
					chkNoConnectorsForGingiva.Visibility = Visibility.Visible;
				}

				// This runs after the value checks, so this setting overrides them and leaves the
				// box hidden but checked.
				if (ApplicationSettings.BridgeConnectorGingivaConnectorDisableDeleteAllConnectors)
				{
					chkNoConnectorsForGingiva.Visibility = Visibility.Collapsed;
					chkNoConnectorsForGingiva.IsChecked = true;
				}

				m_processor.VirtualGingivaPresent = true;
			}
			else if (!ApplicationSettings.BridgeConnectorAllowToothToTooth)
			{
				// Reached only when no tooth is in the gingiva case and tooth-to-tooth connectors
				// are disallowed.
				ToothToToothConnectorIconPresenter.Visibility = Visibility.Collapsed;
			}

			// Bridge lengths are computed here so they exist before sliders and visualization use
			// them.
			if (ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count > 0)
			{
				foreach (ToothList bridge in ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth))
					ConnectorProcessor.CalculateBridgeLengths(bridge, true);
			}

			if (ApplicationSettings.BridgeConnectorEnforceSizeConstraints)
				EnforceConnectorConstructionParameterMinimum();

			if (ApplicationSettings.BridgeConnectorSliderAllowSmallestAndBiggestParams)
			{
				ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.ConnectorArea, AreaSlider);
				ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.ConnectorHeight, sliderHeight);
				ConfigureValueSliderFromParamAbsoluteMinMax(m_processor.ApplicableTeeth, ConstructionParam.ConnectorWidth, sliderWidth);
			}
			else
			{
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorArea, AreaSlider, false);
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorHeight, sliderHeight, false);
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorWidth, sliderWidth, false);
			}
			ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorMinimumDistanceToScanDataOnBottom, sliderConnectorMinimumDistanceToScanDataOnBottom, false);

			bool anyMinimumDistanceEnabled = false;
			bool anyMinimumDistanceDisabled = false;
			bool anyMinimumDistancePossible = false;
			// Without this setting, all three flags stay false and the minimum-distance controls
			// are hidden below.
			if (ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomModeAllowed)
			{
				foreach (Tooth tooth in m_processor.ApplicableTeeth)
				{
					if (tooth.ReconstructionType == ReconstructionType.ProstheticTooth && ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomConsiderProstheticBaseMinThicknessUnderTeeth)
					{
						// If ProstheticBaseMinThicknessUnderTeeth is NaN, MinimalThickness is used
						// instead; non-positive or NaN results change nothing.
						double minThickness = tooth.GetConstructionParam(ConstructionParam.ProstheticBaseMinThicknessUnderTeeth, false);
						if (double.IsNaN(minThickness))
							minThickness = tooth.GetConstructionParam(ConstructionParam.MinimalThickness, false);

						if (!double.IsNaN(minThickness) && minThickness > 0)
						{
							// The maximum, then the value, then the minimum are raised to at least
							// the thickness. Example: min 0.3, max 0.5, value 0.4 and thickness
							// 0.8 give max 0.8, value 0.8 and min 0.8.
							if (sliderConnectorMinimumDistanceToScanDataOnBottom.MaxSlider < minThickness)
								sliderConnectorMinimumDistanceToScanDataOnBottom.MaxSlider = minThickness;

							if (sliderConnectorMinimumDistanceToScanDataOnBottom.Value.HasValue && sliderConnectorMinimumDistanceToScanDataOnBottom.Value < minThickness)
								sliderConnectorMinimumDistanceToScanDataOnBottom.Value = minThickness;

							if (sliderConnectorMinimumDistanceToScanDataOnBottom.MinSlider < minThickness)
								sliderConnectorMinimumDistanceToScanDataOnBottom.MinSlider = minThickness;
						}
					}

					// The stored mode is used first, NotPossible overrides it, and Undefined is
					// replaced by the default settings, with a separate default for prosthetic
					// teeth.
					ConnectorMinimumDistanceToScanDataOnBottomMode mode = tooth.GetConstructionParamAsEnum(ConstructionParam.ConnectorMinimumDistanceToScanDataOnBottomMode, ConnectorMinimumDistanceToScanDataOnBottomMode.Undefined);
					if (ConnectorPart.IsMinimumDistanceToScanDataOnBottomNotPossibleAtAll(tooth))
						mode = ConnectorMinimumDistanceToScanDataOnBottomMode.NotPossible;

					if (mode == ConnectorMinimumDistanceToScanDataOnBottomMode.Undefined)
					{
						mode = ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefault
							|| (tooth.ReconstructionType == ReconstructionType.ProstheticTooth && ApplicationSettings.BridgeConnectorMinimumDistanceToScanDataOnBottomModeDefaultForProstheticTeeth)
							? ConnectorMinimumDistanceToScanDataOnBottomMode.Enabled
							: ConnectorMinimumDistanceToScanDataOnBottomMode.Disabled;
					}

					// This relies on enum order: modes above NotPossible count as possible, and
					// Enabled or higher counts as enabled.
					if (mode > ConnectorMinimumDistanceToScanDataOnBottomMode.NotPossible)
					{
						anyMinimumDistancePossible = true;
						foreach (ToothPart connectorPart in tooth.GetPartsOfTypes(ToothPartType.Connector))
						{
							// A built connector mesh with a non-NaN bottom minimum-distance value
							// forces Enabled, even when the stored mode says Disabled.
							if (connectorPart.TriangleCount > 0 && !double.IsNaN(connectorPart.GetMeshData_Double("ConnectorPart_BottomMinimumDistanceToScanData") ?? double.NaN))
								mode = ConnectorMinimumDistanceToScanDataOnBottomMode.Enabled;
						}

						if (mode >= ConnectorMinimumDistanceToScanDataOnBottomMode.Enabled)
							anyMinimumDistanceEnabled = true;
						else
							anyMinimumDistanceDisabled = true;
					}
				}
			}

			// The checkbox is three-state. It is null when nothing is possible or when teeth
			// disagree. Example: two enabled teeth and one disabled tooth give null, while the
			// slider stays enabled.
			if (!anyMinimumDistancePossible)
			{
				cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = null;
				cbConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Collapsed;
				panelConnectorMinimumDistanceToScanDataOnBottom.Visibility = cbConnectorMinimumDistanceToScanDataOnBottom.Visibility;
				sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Collapsed;
			}
			else
			{
				if (anyMinimumDistanceEnabled && anyMinimumDistanceDisabled)
					cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = null;
				else
					cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked = anyMinimumDistanceEnabled;

				sliderConnectorMinimumDistanceToScanDataOnBottom.IsEnabled = anyMinimumDistanceEnabled;
				cbConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Visible;
				panelConnectorMinimumDistanceToScanDataOnBottom.Visibility = cbConnectorMinimumDistanceToScanDataOnBottom.Visibility;
				sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility = Visibility.Visible;

				if (anyMinimumDistanceEnabled)
					AdaptToGingivaPossibleCachePossiblyInitialized = true;
			}

			// ApplicableTeeth must hold at least one tooth here. The jaw handler is detached while
			// PrepareAction changes parts and reattached afterwards.
			m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;

			using (new HourGlassHolder())
			{
				// updatingMultithreaded is reset on every exit path. UserBreakException is
				// rethrown, so all remaining steps are skipped. Any other exception is reported
				// and shown, and preparation continues with whatever connectors exist.
				try
				{
					SaveTransparencyAndMouseColliderFlag();
					updatingMultithreaded = true;
					await AsyncAwaitHelper.callFuncAsync(() =>
					{
						m_processor.PrepareAction();
					});
					updatingMultithreaded = false;
				}
				catch (UserBreakException)
				{
					updatingMultithreaded = false;
					throw;
				}
				catch (Exception ex)
				{
					updatingMultithreaded = false;
					ErrorReporting.HandleException(ex);
					SolverenMessageBox.Show("Could not create all connectors: " + ex);
				}
			}

			m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;
			m_processor.ApplicableTeeth[0].Jaw.OnToothPartChanged += Jaw_OnToothPartChanged;
			GetScene().OnMouseDownObject -= connector_OnMouseDownObject;
			GetScene().OnMouseDownObject += connector_OnMouseDownObject;

			UpdateToothToToothConstraintToGUI(true);

			// m_allteethintersectgingiva is set only when every tooth connected to its mesial
			// neighbour can be joined through virtual gingiva alone.
			if (m_processor.ApplicableTeeth.Any(t => t[ToothPartType.VirtualGingiva] != null || t[ToothPartType.VirtualGingivaFreeForm] != null))
			{
				bool allConnectableViaGingiva = true;
				foreach (Tooth tooth in m_processor.ApplicableTeeth)
				{
					if (tooth.ConnectToMesialNeighbor && !ConnectorProcessor.CanMesialToothBeConnectedViaVirtualGingivaOnly(tooth))
						allConnectableViaGingiva = false;
				}

				if (allConnectableViaGingiva && m_processor.ApplicableTeeth.Count > 0)
					m_allteethintersectgingiva = true;
			}

			// Once deleting connectors is checked, the gingiva checkbox is hidden when all
			// connections already go through gingiva.
			if (DeleteConnectorsChecked)
				chkNoConnectorsForGingiva.Visibility = m_allteethintersectgingiva ? Visibility.Collapsed : Visibility.Visible;

			// tabDefault.Content is cleared first because a WPF element can have only one logical
			// parent; panelDefault can then become the control's whole content.
			if (!ApplicationSettings.BridgeConnectorEditInterfaceAvailable)
			{
				tabFree.Visibility = Visibility.Hidden;
				tabDefault.Content = null;
				Content = panelDefault;
			}

			// Scan data and antagonist meshes no longer take mouse hits.
			DisableMouseColliderForType(ToothPartType.ScanData);
			DisableMouseColliderForType(ToothPartType.AntagonistScan);

			// The reset-placement section is shown with the general setting, or with the
			// full-denture setting for full or single-arch denture cases.
			if (ApplicationSettings.BridgeConnectorAllowResetPlacement || (ApplicationSettings.BridgeConnectorAllowResetPlacementFullDenture && GetJaw().IsFullDentureOrSingleArchDentureCase))
			{
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorBelowContact, sliderConnectorBelowContact, false);
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorLingualOfContactAnterior, sliderConnectorLingualOfContactAnterior, false);

				if (ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingiva
					&& m_processor.ApplicableTeeth.Any(t => t[ToothPartType.VirtualGingiva] != null || t[ToothPartType.DentureBase] != null))
				{
					ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.ConnectorPullDownToVirtualGingiva, sliderConnectorPullDownToVirtualGingiva, false);
					sliderConnectorPullDownToVirtualGingiva.Visibility = Visibility.Visible;

					// The below-contact slider is hidden only when every applicable tooth has a
					// denture base.
					if (ApplicationSettings.TotalProsthesisBridgeConnectorPullDownToGingiva
						&& ApplicationSettings.BridgeConnectorAllowResetPlacementFullDentureHideBelowApproxSlider
						&& m_processor.ApplicableTeeth.All(t => t[ToothPartType.DentureBase] != null))
					{
						sliderConnectorBelowContact.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					sliderConnectorPullDownToVirtualGingiva.Visibility = Visibility.Collapsed;
				}

				if (ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyAllowed)
				{
					autoApplyConnectorResetPlacementButton.Visibility = Visibility.Visible;
					autoApplyConnectorResetPlacementButton.IsChecked = ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyDefault;
				}
				else
				{
					// With auto-apply disallowed, the button is forced off and disabled as well as
					// hidden, so its checked state cannot apply anything.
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

			// The flag is set before the refresh calls that follow.
			m_isPrepared = true;
			UpdateIcons();
			UpdateEditInterfaces(true, null);
			UpdateRenderMaterial(null);

			foreach (ConnectorPart connector in m_processor.ApplicableConnectors)
				PrepareConnector(connector, "PrepareControlAction");

			// The visibility handler is attached to every connector part in the jaw, not only the
			// applicable ones, and removed first to avoid duplicates.
			foreach (ToothPart connectorPart in m_processor.ApplicableTeeth[0].Jaw.AllPartsOfType(ToothPartType.Connector))
			{
				connectorPart.OnVisibilityChanged -= OnTPVisibilityChanged;
				connectorPart.OnVisibilityChanged += OnTPVisibilityChanged;
			}

			// The visualization receives the constraints object created at the start and stores
			// its result in m_bridgeswithlengths.
			if (ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count > 0)
			{
				m_bridgeswithlengths = VisualizeBridgeLengths(
					GetScene(),
					ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth),
					BridgeLenghtViewerObjects,
					BridgeLengthSplineObjects,
					m_processor.BridgeConstraintsData);
			}

			if (ApplicationSettings.BridgeConnectorEnforceSizeConstraints)
				await UpdateConnectorsAndEnforceConstraints();

			// Clearing the pending auto-apply and marking changes as applied lets the freshly
			// prepared state count as applied.
			m_AutoApplyDispatcherTimerToDo = null;
			m_appliedchanges = true;

			AsyncAwaitHelper.CancelButtonClickedByInHelperControlUser -= AsyncAwaitHelper_CancelButtonClickedByInHelperControlUser;
			AsyncAwaitHelper.CancelButtonClickedByInHelperControlUser += AsyncAwaitHelper_CancelButtonClickedByInHelperControlUser;

			UpdateSlidersFromConnectors();
			UpdateAdvancedPlacementAndAutoApplyButtonStatus();
			// The control state is saved after the sliders and buttons are refreshed, so it
			// records the prepared values.
			SaveCurrentControlState();
			UpdateTransparencyAndVisibilityFlag();
			UpdateConnectorViewButtonVisibility();
			RaisePropertyChanged("VisualizeThicknessPossible");

			// Connector views open automatically only when they are allowed and the setting asks
			// for it.
			if (ConnectorViewsAllowed() && ApplicationSettings.BridgeConnectorAutoOpenConnectorViews)
				OpenConnectorViews();
		}
    }
}
