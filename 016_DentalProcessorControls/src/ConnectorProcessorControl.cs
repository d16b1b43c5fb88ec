using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalBaseDotNet.Viewer;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.Models;
using DentalProcessors;
using DentalProcessors.DesignAccelerator;
using DentalProcessors.HbPreview;
using Welnodor.WebPortalClient;

#nullable enable

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für ConnectorProcessorControl.xaml
    /// </summary>
    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// Cancels and awaits any running reshape, then starts a new one. Screen redraws stay
        /// suppressed until this method returns, but only when an older task was still recorded.
        /// </summary>
        private async Task applyConnectorShape(bool resetCenterPositions, bool keepInteractiveControlWithCancel)
        {
            if (m_processor == null)
                return;
            // so we assign a new callNumber, it is checked again after cancelApplyConnectorShape below
            m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber++;
            int applyConnectorShapeCallNumber = m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber;

            using SuppressDrawLock? previewSDL = _applyConnectorShapeLastTask != null ? m_viewer.GetSuppressDrawLock() : null;
            // Waits for the previous task to end, so at most one reshape runs at a time.
            cancelApplyConnectorShape( true );
            if (m_processor == null)
                return;

            if (AsyncAwaitHelper.CancellationPending)
            {
                try
                {
                    // Clears a cancellation still pending from the older request, so the new run
                    // does not abort at once. The UserBreakException is swallowed for that reason.
                    AsyncAwaitHelper.CheckCancellationPending();
                }
                catch (UserBreakException)
                {
                    // just for cancel... don't do anything
                }
            }

            // cancelApplyConnectorShape is not async, so no other call can bump the counter in
            // between. A mismatch here means re-entry.
            if (applyConnectorShapeCallNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber)
            {
                Trace.Assert( false, "applyConnectorShape call number changed after cancelApplyConnectorShape. That is not expected/allowed at the moment (but would be possible in future if cancelApplyConnectorShape would also be async" );
                return;
            }

            // we can not simple set a new Task (_applyConnectorShapeLastTask) without knowing what the last was.
            // We would have to check if cancel worked of the last one and then set the new task.
            // otherwise we could have multiple tasks running.
            // The cancelApplyConnectorShape assures that the last task is canceled or finished (by waiting for it).
            // the _applyConnectorShapeLastTask variable is just for debugging/safe checking to make sure design is good
            var thisTask = applyConnectorShapeInternalDoNotCallDirectly( resetCenterPositions, keepInteractiveControlWithCancel, applyConnectorShapeCallNumber );
            _applyConnectorShapeLastTask = thisTask;
            await thisTask;
            if (_applyConnectorShapeLastTask != null)
            {
                // it can also be null for the case that a new task started already(and not yet canceled), but by then Task would not have finished.
                // so we only assign null when it has not be set from a new task and _applyConnectorShapeLastTask is still the same
                if (_applyConnectorShapeLastTask == thisTask)
                {
                    _applyConnectorShapeLastTask = null;

                    if (m_backupUpcomingChangesSynchronizer != null)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        m_backupUpcomingChangesSynchronizer.DisposeAndCleanup( false, false );
                        m_backupUpcomingChangesSynchronizer = null;
                    }
                }
                else
                    Trace.Assert(_applyConnectorShapeLastTask == null ||  applyConnectorShapeCallNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber, "applyConnectorShape Task does not match while callNumber still matches");
            }
        }
    }
}
