/*
 * Handles slider changes, buttons and a delay timer in the connector panel, and writes the panel's
 * values back to the teeth before reapplying the connector shape. Slider handlers guard on a
 * prepared processor and a visible, expanded placement panel with its reset button shown. They
 * rerun placement only when the auto-apply toggle is checked. UpdateSlidersFromConnectors copies
 * the visible slider values onto the applicable teeth. It then applies the shape at once or arms a
 * dispatcher timer whose tick applies it later, using the shared to-do flag and hourglass holder.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    ///////////////////////////////////////////////////////////////

    /// <summary>
    /// Interaction logic for ConnectorProcessorControl.xaml
    /// </summary>
    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        #region async void event handlers
        /// <summary>
        /// Timer tick for delayed auto-apply. The timer stops itself once the processor is gone,
        /// the timer is missing or disabled, or the control is closing, so ticks do not keep firing
        /// on a dead control.
        /// </summary>
        private async void AutoApplyDispatcherTimer(object sender, EventArgs e)
        {
            if (m_processor == null || m_AutoApplyDispatcherTimer == null || !m_AutoApplyDispatcherTimer.IsEnabled || m_closing)
            {
                if (sender is System.Windows.Threading.DispatcherTimer dt) dt.Stop();
                return;
            }

            // Nothing is applied unless unapplied changes exist, the auto-apply toggle is checked
            // and UpdateSlidersFromConnectors has set the to-do flag; a null toggle or flag counts
            // as false.
            if (!AreThereUnappliedChanges() ||
                    !autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false) ||
                    !m_AutoApplyDispatcherTimerToDo.GetValueOrDefault(false))
            {
                AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
                return;
            }

            try
            {
                // A successful apply does not stop the timer here. A later tick that finds nothing
                // left to do goes through the stop helper above.
                await applyConnectorShape(true, true);
            }
            catch (UserBreakException)
            {
                //Message to user to just re-apply changes is superfluous: there still are unapplied changes (display remembers applied values)
                //and the timer will again become active after the currently running action or the dialog is closed
                m_AutoApplyDispatcherTimer?.Start();
            }
        }
        #endregion //async void event handlers

        #region UpdateSlidersFromConnectors
        /// <summary>
        /// Pushes slider values onto the applicable teeth, then applies the connector shape or
        /// schedules it. Passing true or false for applyConnectorShapeNow forces the choice; null
        /// leaves it to the running-counter and prepared checks below.
        /// </summary>
        private async Task UpdateSlidersFromConnectors(bool? applyConnectorShapeNow = null, bool allowDelay = false)
        {
            if (m_processor == null) return;
            // Only visible sliders with a non-null value are written, so hidden options leave the
            // teeth's existing values untouched. Each value is converted by Mm2Pix before it is
            // stored on every applicable tooth.
            if (sliderConnectorBelowContact.Visibility == Visibility.Visible)
            {
                if (sliderConnectorBelowContact.Value != null)
                {
                    ApplicableTeethOrCurrentlySelectedOnly.ForEach(t => t.ConnectorInterSectionBelowContact = Mm2Pix((double)sliderConnectorBelowContact.Value));
                }
            }
            if (sliderConnectorLingualOfContactAnterior.Visibility == Visibility.Visible)
            {
                if (sliderConnectorLingualOfContactAnterior.Value != null)
                {
                    ApplicableTeethOrCurrentlySelectedOnly.ForEach(t => t.ConnectorInterSectionLingualOfContactAnterior = Mm2Pix((double)sliderConnectorLingualOfContactAnterior.Value));
                }
            }
            if (sliderConnectorPullDownToVirtualGingiva.Visibility == Visibility.Visible)
            {
                if (sliderConnectorPullDownToVirtualGingiva.Value != null)
                {
                    ApplicableTeethOrCurrentlySelectedOnly.ForEach(t => t.ConnectorInterSectionPullDownToVirtualGingivaFarBuccal = Mm2Pix((double)sliderConnectorPullDownToVirtualGingiva.Value));
                }
            }

            sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(false);

            // With a null argument, CompareExchange(ref x, 0, 0) only reads the counter
            // atomically. Apply then goes ahead when the counter is 0 or less and the control is
            // prepared; for example, a counter of 1 skips the apply.
            if (applyConnectorShapeNow ?? ((Interlocked.CompareExchange(ref _UpdateSlidersFromConnectorsIsRunning, 0, 0) <= 0) && m_isPrepared))
            {
                m_AutoApplyDispatcherTimerToDo = true;
                // The hourglass holder is created once and reused while an apply is pending; it is
                // released further down only after an immediate apply clears the to-do flag.
                if (m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder == null)
                    m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder = new BackgroundHourGlassHolder();

                // A delayed apply lets the timer tick run applyConnectorShape later, after the
                // configured delay. The timer is created lazily at Background priority on this
                // control's dispatcher.
                if (allowDelay)
                {
                    if (m_AutoApplyDispatcherTimer == null)
                    {
                        m_AutoApplyDispatcherTimer = new DispatcherTimer(
                            TimeSpan.FromMilliseconds(DentalData.Config.ApplicationSettings.BridgeConnectorAllowResetPlacementAutoApplyTimeDelay),
                            DispatcherPriority.Background,
                            AutoApplyDispatcherTimer,
                            Dispatcher);
                    }
                    m_AutoApplyDispatcherTimer.Start();
                }
                else
                {
                    // An immediate apply stops any pending timer first, so the timer tick does not
                    // apply the same change a second time.
                    if (m_AutoApplyDispatcherTimer != null)
                        m_AutoApplyDispatcherTimer.Stop();
                    if (m_AutoApplyDispatcherTimerToDo == true)
                    {
                        try
                        {
                            await applyConnectorShape(true, true);
                        }
                        catch (UserBreakException)
                        {
                        }

                        if (!(m_AutoApplyDispatcherTimerToDo.GetValueOrDefault(false)) && m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder != null)
                        {
                            m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder.Dispose();
                            m_AutoApplyDispatcherTimerToDoBackgroundHourGlassHolder = null;
                        }
                    }
                }
            }
        }
        #endregion //UpdateSlidersFromConnectors

        #region User changed some setting
        /// <summary>
        /// IsChecked is nullable, so the indeterminate state changes neither the slider's enabled
        /// state nor the pending-store flag.
        /// </summary>
        private async void cbConnectorMinimumDistanceToScanDataOnBottom_RCStateChange(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;
            if (cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked != null)
            {
                if (m_processor != null && m_isPrepared)
                {
                    // Marks the minimum-distance values as still to be stored, but only once the
                    // control is prepared.
                    _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending = true;
                }
                sliderConnectorMinimumDistanceToScanDataOnBottom.IsEnabled = cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked.Value;

                if (cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked.Value)
                    AdaptToGingivaPossibleCachePossiblyInitialized = true;
            }

            try
            {
                // Placement is rerun only when the placement panel is visible and expanded and its
                // reset button is shown; otherwise the state change above is just recorded.
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                var x = cbConnectorMinimumDistanceToScanDataOnBottom.IsChecked;
                if (x != null && autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false))
                {
                    await HandlebuttonConnectorResetPlacementButton_Click(null, false);
                }
            }
            catch (UserBreakException) { }
        }
        #endregion //User changed some setting

        #region Handle/deal with button events
        /// <summary>
        /// Unlike the other handlers, this one skips the panel visibility guard and passes true as
        /// the first argument.
        /// </summary>
        private async void HandleResizeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await HandlebuttonConnectorResetPlacementButton_Click(true, false);
            }
            catch (UserBreakException) { }
        }

        private async void buttonConnectorResetPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                // A direct click on the reset button passes false as the second argument, while
                // the slider-driven handlers below pass true.
                await HandlebuttonConnectorResetPlacementButton_Click(null, false);
            }
            catch (UserBreakException) { }
        }

        private async void HandlebuttonConnectorResetPlacementButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                // The slider value only has to be non-null; the value itself is not used in this
                // handler.
                var x = sliderConnectorBelowContact.Value;
                if (x != null && autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false))
                {
                    await HandlebuttonConnectorResetPlacementButton_Click(null, true);
                }
            }
            catch (UserBreakException) { }
        }

        private async void Handlebutton4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                var x = sliderConnectorLingualOfContactAnterior.Value;
                if (x != null && autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false))
                {
                    await HandlebuttonConnectorResetPlacementButton_Click(null, true);
                }
            }
            catch (UserBreakException) { }
        }

        private async void HandlebuttonConnectorPullDownToVirtualGingiva_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                var x = sliderConnectorPullDownToVirtualGingiva.Value;
                if (x != null && autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false))
                {
                    await HandlebuttonConnectorResetPlacementButton_Click(null, true);
                }
            }
            catch (UserBreakException) { }
        }

        /// <summary>
        /// The pending-store flag is set before the visibility guard, so the value is still stored
        /// later even when placement is not rerun.
        /// </summary>
        private async void HandlebuttonConnectorMinimumDistanceToScanDataOnBottom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_processor == null) return;
                if (m_processor != null && m_isPrepared)
                {
                    _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending = true;
                }
                if (m_processor == null || !m_isPrepared || expanderInitialPlacement.Visibility != Visibility.Visible || !expanderInitialPlacement.IsExpanded || buttonConnectorResetPlacementButton.Visibility != Visibility.Visible)
                    return;
                var x = sliderConnectorMinimumDistanceToScanDataOnBottom.Value;
                if (x != null && autoApplyConnectorResetPlacementButton.IsChecked.GetValueOrDefault(false))
                {
                    await HandlebuttonConnectorResetPlacementButton_Click(null, true);
                }
            }
            catch (UserBreakException) { }
        }

        /// <summary>
        /// Checks the connector size limits on the processor's applicable teeth and reapplies the
        /// shape only if some connectors break them. m_enforceConstraints is true just for that
        /// apply call; with no faulty connectors, nothing is applied.
        /// </summary>
        private async Task HandlebuttonConnectorMinimumDistanceToScanDataOnBottomREDO_Click_applyshape()
        {
            m_faultyconnectors = ConnectorProcessor.CheckConnectorSizeConstraints(((IProcessor)m_processor).ApplicableTeeth, false);
            if(m_faultyconnectors.Count > 0)
            {
                m_enforceConstraints = true;
                await applyConnectorShape();
                m_enforceConstraints = false;
            }
        }
        #endregion //Handle/deal with button events
    }
}
