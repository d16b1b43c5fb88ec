/*
 * Handles the connector profile choices: a circular profile, the "no connectors" option, the
 * tooth-to-tooth button and the angular profile. Each handler first sets the mode flags
 * (ProfileIsToothToTooth, DeleteConnectorsChecked) and the UI state. It then awaits
 * applyConnectorShape, but only when the control is prepared, auto-apply is allowed and no slider
 * update from connectors is running. The async void handlers swallow UserBreakException from that
 * apply. No other exception is caught by these try blocks.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalGUIHelper;
    using DentalHelperLib;
    using DentalNesting;
    using DentalProcessors;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Selecting a circular profile turns off tooth-to-tooth and no-connectors mode and enables
        /// the cross-section panel. It refreshes the icons before the optional apply.
        /// </summary>
        private async void ConnectorProfileCircularProfileWpf_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CircularProfileWpf circularProfile = sender as CircularProfileWpf;
                // A sender of any other type leaves every flag untouched and applies nothing.
                if (circularProfile == null)
                {
                    return;
                }

                this.ProfileIsToothToTooth = false;
                this.CrossSectionPanel.IsEnabled = true;
                this.DeleteConnectorsChecked = false;

                this.UpdateIcons();

                // While _UpdateSlidersFromConnectorsIsRunning is above zero, no apply is started.
                // This keeps state set during slider synchronization from triggering an apply.
                if (this.m_isPrepared && this.AllowAutoApplyOnAnyInputChangeSliderChange && this._UpdateSlidersFromConnectorsIsRunning <= 0)
                {
                    await this.applyConnectorShape();
                }
            }
            catch (UserBreakException)
            {
                // here we do nothing as only applyConnectorShape could throw this exception, but at this point we currently do not care when the background automation
                // can not be created anymore
            }
        }

        /// <summary>
        /// Wraps the Task-returning method so that a UserBreakException raised by its await is
        /// caught inside this async void handler.
        /// </summary>
        private async void NoConnectors_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await this.HandleNoConnectors_MouseUp();
            }
            catch (UserBreakException)
            {
                // here we do nothing as only applyConnectorShape could throw this exception, but at this point we currently do not care when the background automation
                // can not be created anymore
            }
        }

        /// <summary>
        /// With no container, nothing is unchecked, no flag changes and no apply runs.
        /// </summary>
        private async Task HandleNoConnectors_MouseUp()
        {
            if (this.CircularProfileWpfContainer == null)
            {
                return;
            }

            // Only CircularProfileWpf children are unchecked; other child types stay as they are.
            foreach (object curbtn in this.CircularProfileWpfContainer.Children)
            {
                CircularProfileWpf radiobutton = curbtn as CircularProfileWpf;
                if (radiobutton != null)
                {
                    radiobutton.IsChecked = false;
                }
            }

            VisualTreeConfigurator.CreateAndConfigureImageSource(
                this.NoConnectors,
                "DentalProcessors.ConnectorProcessor.NoConnectorsChecked");
            // Marks changes as applied only when the processor already holds deleted connectors,
            // for example two deleted gives true and none gives false.
            this.m_appliedchanges = this.m_processor.deletedConnectors.Count > 0;
            this.DeleteConnectorsChecked = true;

            this.ProfileIsToothToTooth = false;

            if (this.m_isPrepared && this.AllowAutoApplyOnAnyInputChangeSliderChange && this._UpdateSlidersFromConnectorsIsRunning <= 0)
            {
                await this.applyConnectorShape();
            }
        }

        private async void ConToAngular_keyDown(object sender, RoutedEventArgs e)
        {
            try
            {
                // _isToothToTooth is nullable, and only true returns here. False and null both
                // continue.
                if (this._isToothToTooth == true)
                {
                    return;
                }

                bool toothtotooth = false;
                CircularProfileCurve? profile = this.ProfileCurve;
                // Starts as false and becomes true at the first applicable connector that is
                // already tooth-to-tooth; the loop stops there.
                this.m_appliedchanges = false;
                foreach (ConnectorPart cpart in this.ApplicableConnectorsOrCurrentlySelectedOnly)
                {
                    if (cpart.IsToothToTooth == true)
                    {
                        this.m_appliedchanges = true;
                        break;
                    }
                }

                // The && short-circuits, so the prototype dialog appears only while the warning
                // flag is set. A false result from the dialog restores a non-tooth-to-tooth
                // profile and ends the handler.
                if (this.BridgeConnectorAllowToothToToothShowPrototypeWarning == true &&
                    ToothProcessorException.ShowPrototypeWarningMessage(
                        "BridgeConnectorToothToTooth.Description",
                        true) == false)
                {
                    // True has already returned above, so this reset runs only when
                    // _isToothToTooth is null.
                    if (this._isToothToTooth != false)
                    {
                        this.ProfileIsToothToTooth = false;
                    }
                    if (profile != null)
                    {
                        this.ProfileCurve = profile;
                    }
                    else
                    {
                        // Falls back to the first applicable connector's profile, so this branch
                        // needs at least one applicable connector.
                        this.ProfileCurve = this.ApplicableConnectorsOrCurrentlySelectedOnly[0].ProfileCurve;
                    }
                    if (this.m_isPrepared && this.AllowAutoApplyOnAnyInputChangeSliderChange)
                    {
                        await this.applyConnectorShape();
                    }
                    return;
                }

                // Decides whether the apply happens automatically. At this point HasValue means
                // _isToothToTooth is false. Unlike the other handlers, this check ignores the
                // slider-update counter.
                if ((DentalData.Config.ApplicationSettings.BridgeConnectorAllowToothToToothAutoApply == true && this._isToothToTooth.HasValue) ||
                    (this.m_isPrepared && this.AllowAutoApplyOnAnyInputChangeSliderChange))
                {
                    toothtotooth = true;
                }

                this.ProfileIsToothToTooth = true;
                this.DeleteConnectorsChecked = false;
                this.buttonApply.IsEnabled = true;
                // Clearing the flag means later clicks skip the prototype dialog.
                this.BridgeConnectorAllowToothToToothShowPrototypeWarning = false;

                if (toothtotooth == true)
                {
                    // The apply is queued at ApplicationIdle, so it runs after the pending UI
                    // work, including the state set above. It is not awaited, which means the
                    // surrounding catch never sees its exceptions.
                    this.Dispatcher.BeginInvoke(
                        new Action(
                            delegate
                            {
                                // The scheduler is taken inside the dispatcher callback, so the
                                // continuation runs on the UI thread.
                                this.applyConnectorShape().ContinueWith(
                                    t =>
                                    {
                                        // Make sure to handle exceptions on the correct thread.
                                        var exceptions = t.Exception;
                                        // Only a faulted task has a non-null Exception. Such a
                                        // fault is logged and then shown as a translated error
                                        // message on the main window.
                                        if (exceptions != null && exceptions.InnerException != null)
                                        {
                                            this.m_logger.ErrorException(exceptions.ToString(), exceptions);
                                            Application.Current.Dispatcher.Invoke(
                                                () =>
                                                {
                                                    MessageBoxHelper.ShowToMainTop(
                                                        ConfigBase.Translation["Error"],
                                                        ConfigBase.Translation["ProcessorError"] + " " + exceptions);
                                                });
                                        }
                                    },
                                    TaskScheduler.FromCurrentSynchronizationContext());
                            }),
                        DispatcherPriority.ApplicationIdle,
                        null);
                }
                else
                {
                    // Manual path: the apply notification is optional by setting, while the GUI
                    // constraint update always runs.
                    if (DentalData.Config.ApplicationSettings.BridgeConnectorToothToToothShowApplyNotification == true)
                    {
                        SolverenNotification.Show(
                            ConfigBase.Translation["BridgeConnectorToothToTooth.ApplyManuallyNotificationNew"],
                            this.Title,
                            MessageBoxImage.Asterisk,
                            true);
                    }
                    this.UpdateToothToToothConstraintToGUI(true);
                }
            }
            catch (UserBreakException)
            {
                // here we do nothing as only applyConnectorShape could throw this exception, but at this point we currently do not care when the background automation
                // can not be created anymore
            }
        }

        /// <summary>
        /// Applies the angular profile once SetAreaSliderVisibilities succeeds; a false result ends
        /// the handler without applying.
        /// </summary>
        private async void CircularProfileWpfConnectorAngular_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.SetAreaSliderVisibilities() == false)
                {
                    return;
                }

                if (this.m_isPrepared && this.AllowAutoApplyOnAnyInputChangeSliderChange && this._UpdateSlidersFromConnectorsIsRunning <= 0)
                {
                    await this.applyConnectorShape();
                }
            }
            catch (UserBreakException)
            {
                // here we do nothing as only applyConnectorShape could throw this exception, but at this point we currently do not care when the background automation
                // can not be created anymore
            }
        }
    }
}
