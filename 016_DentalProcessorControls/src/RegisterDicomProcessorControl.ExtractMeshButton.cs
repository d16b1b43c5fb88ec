/*
 * Handles a click that builds a registration mesh from the DICOM data for the selected tooth part,
 * but only once, while the processor, registration info, DICOM object and scene all exist. The
 * extraction is awaited under an hourglass. On success the scene visibilities and control content
 * are refreshed and false color mode is switched on. Any failed, cancelled or throwing run leaves
 * the registration mesh reset.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData.ImplantPlanning;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DentalProcessorControls
{
    public partial class RegisterDicomProcessorControl : ImplantPlanningProcessorControlBase, INotifyPropertyChanged, IHotkeyHandler
    {
        private async void wffsio_Click(object sender, RoutedEventArgs e)
        {
            // The DicomRegistrationMesh == null test makes a repeat click after a successful
            // extraction do nothing.
            if (m_processor != null && RegInfo != null && ((RegisterDicomProcessorBase)m_processor).SelectedRegistrationToothPart != null && RegInfo.DicomRegistrationMesh == null && DicomObject != null && this.GetScene() != null)
            {
                using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
                {
                    bool isMeshExtracted = false;
                    try
                    {
                        // This result drives both the refresh below and the reset decision in the
                        // finally block.
                        isMeshExtracted = await ExtractDicomRegistrationMeshAsync(((RegisterDicomProcessorBase)m_processor).SelectedRegistrationToothPart, DicomObject, RegInfo);
                        if (isMeshExtracted)
                        {
                            UpdateViewerObjectVisibilitiesInPrimaryScene();
                            UpdateControlContent(((RegisterDicomProcessorBase)m_processor).CurrentProcessorState);
                            m_processor.FalseColorModeEnabled = true;
                        }
                        return;
                    }
                    catch (UserBreakException)
                    {
                        isMeshExtracted = false;
                        return;
                    }
                    catch (Exception)
                    {
                        isMeshExtracted = false;
                        return;
                    }
                    finally
                    {
                        // The finally block runs on every exit path, including the early returns
                        // in the catches, so the running flag is always cleared.
                        if (((IProcessorControl)this).AsyncAwaitHelper != null)
                        {
                            ((IProcessorControl)this).AsyncAwaitHelper.IsRunning = false;
                        }
                        // A false result, a UserBreakException and any other exception all reach
                        // this reset, so no half-built mesh stays on RegInfo.
                        if (!isMeshExtracted)
                        {
                            ResetDicomRegistrationMesh();
                        }
                    }
                }
            }
        }
    }
}
