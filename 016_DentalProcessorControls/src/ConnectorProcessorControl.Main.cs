using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// The rest of the connector control: the shape state of the panel (profile, tooth to tooth, deleting connectors),
    /// the saved state that tells of unapplied changes, auto-apply, the size constraints and the scene's events.
    /// </summary>
    public partial class ConnectorProcessorControl
    {
        private readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>Set when enforcing the size constraints left connectors that still break them.</summary>
        private bool m_enforceFailed;

        #region Host entry points
        // The host prepares, reattaches and accepts through these; the control's own steps carry other names.
        public override Task PrepareControlActionAsync()
        {
            return PrepareControlAction();
        }

        public override Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            return ReattachExistingProcessor(processor);
        }

        public override Task<bool> AcceptAsync()
        {
            return CloseControlActionAsync();
        }
        #endregion

        #region Shape state of the panel
        /// <summary>The remove-links mode (the NoConnectors icon): applying deletes the connectors.</summary>
        public bool DeleteConnectorsChecked
        {
            get { return _NoConnectors.GetValueOrDefault(false); }
            set { _NoConnectors = value; }
        }

        /// <summary>Tooth-to-tooth mode; unset (false) until the user or a restore chooses it.</summary>
        public bool ProfileIsToothToTooth
        {
            get { return _isToothToTooth.GetValueOrDefault(false); }
            set { _isToothToTooth = value; }
        }

        /// <summary>The checked cross-section button, or null when none is checked.</summary>
        private CircularProfileWpf SelectedCircularProfileWpf
        {
            get
            {
                if (CircularProfileWpfContainer == null)
                    return null;
                return CircularProfileWpfContainer.Children.OfType<CircularProfileWpf>().FirstOrDefault(p => p.IsChecked == true);
            }
        }

        /// <summary>
        /// The cross-section of the checked button, null when none is checked. Setting it checks the button of that
        /// cross-section (or clears all when none matches) without the handler of a user's choice.
        /// </summary>
        public CircularProfileCurve? ProfileCurve
        {
            get
            {
                CircularProfileWpf selected = SelectedCircularProfileWpf;
                if (selected == null)
                    return null;
                return new CircularProfileCurve
                {
                    Circularity = selected.Circularity,
                    Ellipticity = selected.Ellipticity,
                    ExcentricX = selected.ExcentricX,
                    ExcentricY = selected.ExcentricY
                };
            }
            set
            {
                if (CircularProfileWpfContainer == null)
                    return;
                foreach (CircularProfileWpf profile in CircularProfileWpfContainer.Children.OfType<CircularProfileWpf>())
                {
                    bool match = value.HasValue && profile.Circularity == value.Value.Circularity && profile.Ellipticity == value.Value.Ellipticity
                                 && profile.ExcentricX == value.Value.ExcentricX && profile.ExcentricY == value.Value.ExcentricY;
                    profile.Checked -= ConnectorProfileCircularProfileWpf_OnChecked;
                    profile.IsChecked = match;
                    profile.Checked += ConnectorProfileCircularProfileWpf_OnChecked;
                }
            }
        }

        /// <summary>Whether tooth-to-tooth connectors obey the user's size constraints; null while undetermined.</summary>
        private bool? ToothToToothObeyUserConstraints
        {
            get { return chkToothToToothConstraints.Visibility == Visibility.Visible ? chkToothToToothConstraints.IsChecked : _ToothToToothObeyUserConstraints; }
        }

        /// <summary>While set, applying does not enforce the connector size constraints.</summary>
        private bool DisableConnectorConstraints
        {
            get { return _disableConstraints; }
            set { _disableConstraints = value; }
        }

        /// <summary>Changes of any input are applied at once (after the auto-apply delay) while auto-apply is checked.</summary>
        public bool AllowAutoApplyOnAnyInputChangeSliderChange
        {
            get { return autoApplyConnectorResetPlacementButton != null && autoApplyConnectorResetPlacementButton.IsChecked == true; }
        }

        private RenderMaterial ToothToToothRenderMaterial
        {
            get { return Config.ColorParams.GetRenderMaterial("ConnectorToothToTooth"); }
        }

        /// <summary>Shows the remove-links and tooth-to-tooth icons in their checked or unchecked state.</summary>
        private void UpdateIcons()
        {
            VisualTreeConfigurator.CreateAndConfigureImageSource(NoConnectors,
                DeleteConnectorsChecked ? "DentalProcessors.ConnectorProcessor.NoConnectorsChecked" : "DentalProcessors.ConnectorProcessor.NoConnectors");
            VisualTreeConfigurator.CreateAndConfigureImageSource(ToothToToothConnectorIcon,
                ProfileIsToothToTooth ? "DentalProcessors.ConnectorProcessor.ToothToToothChecked" : "DentalProcessors.ConnectorProcessor.ToothToTooth");
            // A tooth-to-tooth connector has no cross-section of its own.
            if (ProfileIsToothToTooth)
                CrossSectionPanel.IsEnabled = false;
        }

        /// <summary>
        /// Neither size option checked: every size slider is shown (fixed size); by area: the area slider; by height and
        /// width: those two. Returns whether a visibility changed.
        /// </summary>
        private bool SetAreaSliderVisibilities()
        {
            if (byArea == null || byHeightWidth == null || AreaSlider == null || sliderHeight == null || sliderWidth == null)
                return false;

            bool fixedSize = byArea.IsChecked != true && byHeightWidth.IsChecked != true;
            Visibility area = fixedSize || byArea.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            Visibility heightWidth = fixedSize || byHeightWidth.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

            bool changed = AreaSlider.Visibility != area || sliderHeight.Visibility != heightWidth || sliderWidth.Visibility != heightWidth;
            AreaSlider.Visibility = area;
            sliderHeight.Visibility = heightWidth;
            sliderWidth.Visibility = heightWidth;
            return changed;
        }

        /// <summary>
        /// Shows whether the applicable tooth-to-tooth connectors obey the user's constraints: checked when all do,
        /// unchecked when none does, undetermined when they differ. The checkbox is shown only with tooth-to-tooth
        /// connectors or mode, and can be changed only when the setting allows it.
        /// </summary>
        private void UpdateToothToToothConstraintToGUI(bool updateVisibility)
        {
            List<ConnectorPart> connectors = ApplicableConnectorsOrCurrentlySelectedOnly ?? new List<ConnectorPart>();
            List<ConnectorPart> toothToTooth = connectors.Where(c => c.IsToothToTooth).ToList();

            if (toothToTooth.Count > 0)
            {
                if (toothToTooth.All(c => c.EnableToothToToothUserConstraints))
                    _ToothToToothObeyUserConstraints = true;
                else if (toothToTooth.All(c => !c.EnableToothToToothUserConstraints))
                    _ToothToToothObeyUserConstraints = false;
                else
                    _ToothToToothObeyUserConstraints = null;
            }
            chkToothToToothConstraints.IsChecked = _ToothToToothObeyUserConstraints;

            if (updateVisibility)
            {
                chkToothToToothConstraints.Visibility = toothToTooth.Count > 0 || ProfileIsToothToTooth ? Visibility.Visible : Visibility.Collapsed;
                chkToothToToothConstraints.IsEnabled = Config.ApplicationSettings.BridgeConnectorToothToToothObeyUserConstraintsCanBeChangedByUser;
            }
        }

        /// <summary>The reset-placement button and the auto-apply box can only be used when there are connectors.</summary>
        private void UpdateAdvancedPlacementAndAutoApplyButtonStatus()
        {
            bool hasConnectors = (ApplicableConnectorsOrCurrentlySelectedOnly?.Count ?? 0) > 0;
            buttonConnectorResetPlacementButton.IsEnabled = hasConnectors;
            autoApplyConnectorResetPlacementButton.IsEnabled = hasConnectors && Config.ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyAllowed;
        }
        #endregion

        #region Applied state
        private IEnumerable<CheckBox> StateCheckBoxes
        {
            get
            {
                return new[] { chkConnectorConstraints, chkToothToToothConstraints, checkBoxBottomMillingCompensationMode,
                    cbConnectorMinimumDistanceToScanDataOnBottom, chkNoConnectorsForGingiva };
            }
        }

        private IEnumerable<DentalGUIHelper.ValueSlider> StateSliders
        {
            get
            {
                return new[] { AreaSlider, sliderHeight, sliderWidth, sliderConnectorMinimumDistanceToScanDataOnBottom,
                    sliderConnectorPullDownToVirtualGingiva, sliderConnectorBelowContact, sliderConnectorLingualOfContactAnterior };
            }
        }

        /// <summary>Remembers the panel's values as the applied ones.</summary>
        private void SaveCurrentControlState()
        {
            m_previousCheckboxValues.Clear();
            foreach (CheckBox cb in StateCheckBoxes)
                m_previousCheckboxValues[cb] = cb.IsChecked;

            m_previousSliderValues.Clear();
            foreach (DentalGUIHelper.ValueSlider vs in StateSliders)
                m_previousSliderValues[vs] = vs.Value;

            m_previousShapeValues = new KeyValuePair<CircularProfileCurve?, KeyValuePair<bool?, bool?>>(ProfileCurve, new KeyValuePair<bool?, bool?>(_isToothToTooth, _NoConnectors));
        }

        /// <summary>
        /// Whether a checkbox or slider differs from the applied values, or the shape choice differs while the
        /// connectors do not hold it already (m_appliedchanges).
        /// </summary>
        private bool AreThereUnappliedChanges()
        {
            if (m_processor == null || !m_isPrepared)
                return false;

            foreach (CheckBox cb in StateCheckBoxes)
                if (m_previousCheckboxValues.TryGetValue(cb, out bool? was) && was != cb.IsChecked)
                    return true;

            foreach (DentalGUIHelper.ValueSlider vs in StateSliders)
                if (m_previousSliderValues.TryGetValue(vs, out double? was) && was != vs.Value)
                    return true;

            bool shapeChanged = !Nullable.Equals(m_previousShapeValues.Key, ProfileCurve)
                                || m_previousShapeValues.Value.Key != _isToothToTooth
                                || m_previousShapeValues.Value.Value != _NoConnectors;
            return shapeChanged && !m_appliedchanges;
        }
        #endregion

        #region Applying
        /// <summary>Cancels a run of applyConnectorShape that has not finished yet.</summary>
        private void cancelApplyConnectorShape(bool returnBecauseUserClicked)
        {
            if (_applyConnectorShapeLastTask == null || _applyConnectorShapeLastTask.IsCompleted)
                return;
            AsyncAwaitHelper?.cancelWait(returnBecauseUserClicked);
        }

        /// <summary>
        /// Stops the auto-apply timer (always with stopTimer) and drops the pending auto-apply once it is not needed any
        /// more: nothing requested, nothing unapplied or auto-apply off. A request still needed restarts the timer
        /// unless stopTimer is set.
        /// </summary>
        private void AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(bool stopTimer)
        {
            if (stopTimer)
                m_AutoApplyDispatcherTimer?.Stop();

            bool required = m_AutoApplyDispatcherTimerToDo.GetValueOrDefault(false) && AllowAutoApplyOnAnyInputChangeSliderChange && AreThereUnappliedChanges();
            if (!required)
            {
                m_AutoApplyDispatcherTimer?.Stop();
                if (m_AutoApplyDispatcherTimerToDo != null)
                    m_AutoApplyDispatcherTimerToDo = null;
                if (m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder != null)
                {
                    m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder.Dispose();
                    m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder = null;
                }
            }
            else if (!stopTimer)
            {
                m_AutoApplyDispatcherTimer?.Start();
            }
        }

        /// <summary>The user cancelled the running apply: the pending auto-apply is dropped.</summary>
        private void AsyncAwaitHelper_CancelButtonClickedByInHelperControlUser(object sender, RoutedEventArgs e)
        {
            m_AutoApplyDispatcherTimer?.Stop();
            m_AutoApplyDispatcherTimerToDo = null;
        }

        /// <summary>
        /// Reset placement: copies the placement sliders to the teeth and applies with reset centre positions (after the
        /// auto-apply delay for slider changes). resize: only the sizes are applied, the placement stays.
        /// </summary>
        private async Task HandlebuttonConnectorResetPlacementButton_Click(bool? resize, bool sliderChanged)
        {
            if (m_processor == null || !m_isPrepared)
                return;
            // A slider update in progress sets the placement values itself, so a reset now
            // would act on values that are still changing.
            if (sliderChanged && Interlocked.CompareExchange(ref _UpdateSlidersFromConnectorsIsRunning, 0, 0) > 0)
                return;

            if (resize == true)
            {
                await UpdateSlidersFromConnectors(false);
                await applyConnectorShape();
                return;
            }

            await UpdateSlidersFromConnectors(true, sliderChanged);
        }

        /// <summary>
        /// Stores the bottom-distance checkbox and slider to the teeth's construction parameters: with force always,
        /// otherwise only when a user change is pending. Hidden or undetermined controls store nothing.
        /// </summary>
        private void sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(bool force)
        {
            if (m_processor == null || (!force && !_sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending))
                return;

            bool? enabled = cbConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible ? cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked : null;
            double? distance = sliderConnectorMinimumDistanceToScanDataOnBottom.Visibility == Visibility.Visible ? sliderConnectorMinimumDistanceToScanDataOnBottom.Value : null;

            foreach (Tooth tooth in ApplicableTeethOrCurrentlySelectedOnly)
            {
                if (enabled.HasValue)
                {
                    ConnectorMinimumDistanceToScanDataOnBottomMode mode = enabled.Value ? ConnectorMinimumDistanceToScanDataOnBottomMode.On : ConnectorMinimumDistanceToScanDataOnBottomMode.Off;
                    tooth.SetConstructionParam(ConstructionParam.ConnectorMinimumDistanceToScanDataOnBottomMode, (double)mode);
                }
                if (enabled == true && distance.HasValue)
                    tooth.SetConstructionParam(ConstructionParam.ConnectorMinimumDistanceToScanDataOnBottom, distance.Value);
            }
            _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending = false;
        }

        /// <summary>
        /// Runs off the GUI thread while preparing: values the user changed but did not store yet are stored now, so the
        /// processor works on the latest parameters.
        /// </summary>
        private void UpdateValuesBeforeFurtherProcessingAreSolved()
        {
            Dispatcher.Invoke(() => sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(false));
        }
        #endregion

        #region Size constraints
        /// <summary>
        /// Unless the user disabled the constraints, the minimum sizes are enforced on the teeth and each connector's
        /// size is raised to the minimum of its teeth.
        /// </summary>
        private void EnforceConnectorConstraints()
        {
            if (DisableConnectorConstraints || m_processor == null)
                return;

            EnforceConnectorConstructionParameterMinimum();
            foreach (ConnectorPart cp in ApplicableConnectorsOrCurrentlySelectedOnly)
            {
                cp.ConnectorArea = RaiseToMinimumOfTeeth(cp.ConnectorArea, cp, ConstructionParam.ConnectorArea);
                cp.ConnectorWidth = RaiseToMinimumOfTeeth(cp.ConnectorWidth, cp, ConstructionParam.ConnectorWidth);
                cp.ConnectorHeight = RaiseToMinimumOfTeeth(cp.ConnectorHeight, cp, ConstructionParam.ConnectorHeight);
            }
        }

        private static double RaiseToMinimumOfTeeth(double value, ConnectorPart cp, ConstructionParam param)
        {
            foreach (Tooth tooth in cp.Teeth)
            {
                double minimum = tooth.GetConstructionParamMinimum(param);
                if (!double.IsNaN(minimum) && value < minimum)
                    value = minimum;
            }
            return value;
        }

        /// <summary>Applies the connector shape once with the size constraints enforced.</summary>
        private async Task UpdateConnectorsAndEnforceConstraints()
        {
            m_enforceConstraints = true;
            try
            {
                await applyConnectorShape();
            }
            finally
            {
                m_enforceConstraints = false;
            }
        }

        /// <summary>Checks the connectors again after enforcing; the ones still breaking the constraints are kept.</summary>
        private void CheckIfEnforceWasSuccesfull()
        {
            if (m_processor == null)
                return;
            m_faultyconnectors = ConnectorProcessor.CheckConnectorSizeConstraints(m_processor.ApplicableTeeth, false);
            m_enforceFailed = m_faultyconnectors.Count > 0;
            if (m_enforceFailed)
                ErrorReporting.AddSessionEvent("ConnectorEnforceConstraintsFailed(Count=" + m_faultyconnectors.Count + ")");
        }

        /// <summary>
        /// Before closing: 0 = the connectors are fine (or may stay as they are), 1 = they break the size constraints
        /// and are to be fixed by enforcing them, 2 = they still break them after enforcing under a hard block, so
        /// closing is cancelled. The user is told of the faulty connectors unless in auto-run mode.
        /// </summary>
        private int checkForInvalidBridgeLengthAndSizeAndUnitAndShowError()
        {
            if (m_processor == null)
                return 0;

            m_faultyconnectors = ConnectorProcessor.CheckConnectorSizeConstraints(m_processor.ApplicableTeeth, false);
            if (m_faultyconnectors.Count == 0)
            {
                m_enforceFailed = false;
                return 0;
            }

            bool hardBlock = Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock;
            if (!hardBlock && !Config.ApplicationSettings.BridgeConnectorEnforceSizeConstraints)
                return 0;

            ShowFaultyConnectors(m_faultyconnectors.Keys);

            return hardBlock && m_enforceFailed ? 2 : 1;
        }
        #endregion

        #region Scene events
        /// <summary>
        /// A changed gingiva (e.g. by a resection plane) makes the adapt-to-gingiva state unknown again and may fade the
        /// gum of connectors pulled down to it.
        /// </summary>
        private void Jaw_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor == null || !m_isPrepared || m_closing || updatingMultithreaded || e?.Part == null)
                return;
            if (e.Part is ConnectorPart || e.Part is ConnectorEditInterface)
                return;

            AdaptToGingivaPossibleCachePossiblyInitialized = null;
            foreach (ConnectorPart c in m_processor.ApplicableConnectors)
            {
                if (c.Teeth.Any(t => e.Part.Teeth.Contains(t)))
                    UpdatePullDownToGingivaVisibility(c);
            }
        }

        /// <summary>A connector's edit handle is shown and hidden with the connector.</summary>
        private void OnTPVisibilityChanged(ViewerObject obj)
        {
            if (m_processor == null || !m_isPrepared || m_closing)
                return;
            ConnectorPart cp = obj as ConnectorPart;
            if (cp?.EditInterface != null)
                cp.EditInterface.Visible = cp.Visible;
        }

        /// <summary>
        /// A click on an applicable connector: in the remove-links mode it marks the connector for delete or unmarks it;
        /// with the connector views open it becomes the active connector.
        /// </summary>
        private void connector_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            if (m_processor == null || !m_isPrepared || m_closing || updatingMultithreaded)
                return;
            ConnectorPart cp = args?.ViewerObject as ConnectorPart;
            if (cp == null || !m_processor.ApplicableConnectors.Contains(cp))
                return;

            if (DeleteConnectorsChecked)
            {
                cp.ConnectorMarkedForDelete = !cp.ConnectorMarkedForDelete;
                m_appliedchanges = false;
                UpdateEditInterfaces(true, cp.Teeth);
                GetScene()?.EnforceDrawSoon();
            }
            else if (_connectorViews != null)
            {
                SetActiveConnector(cp);
            }
        }
        #endregion
    }
}
