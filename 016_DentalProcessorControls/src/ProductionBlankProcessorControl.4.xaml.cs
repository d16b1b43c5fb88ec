/*
 * Picks an anchor element for placement and drains the background support-creation tasks tracked
 * per production unit in the shared _createSupportTasksRunning dictionary. FinishAll works under a
 * lock on that dictionary: it gathers the still-running tasks for all units or a given subset, and
 * can signal cancellation through each unit's watchdog and token source. It then waits for those
 * tasks outside the lock and removes the gathered units in a second locked pass. FinishThis
 * narrows the same work to one unit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using DentalData.Config;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessorControls
{
    public partial class ProductionBlankProcessorControl : IProcessorControl
    {
        /// <summary>
        /// In single-unit mode the anchor is the list item container of the first unit; otherwise
        /// it is the show-library-for-all container.
        /// </summary>
        FrameworkElement GetDefaultPlacementTarget()
        {
            if (this.SingleUnitMode)
            {
                return ((productionUnitListBox.ItemContainerGenerator.ContainerFromItem(this.ProductionUnits[0]) as FrameworkElement));
            }
            else
            {
                return ((containerShowBlankLibraryForAllButton as FrameworkElement));
            }
        }

        public void CreateSupportTasksRunningFinishAll(bool cancel, List<ProductionUnit> onlyThisPU = null)
        {
            if (_createSupportTasksRunning != null)
            {
                List<Task> waitTasks = new List<Task>();
                List<ProductionUnit> puToBeRemoved = new List<ProductionUnit>();

                lock (_createSupportTasksRunning)
                {
                    foreach (var pu in _createSupportTasksRunning.Keys)
                    {
                        // A null filter selects every tracked unit.
                        if (onlyThisPU == null || onlyThisPU.Contains(pu))
                        {
                            // Units are queued for removal even when their task has already ended,
                            // so stale entries get cleared too.
                            puToBeRemoved.Add(pu);

                            var supportTask = _createSupportTasksRunning[pu];

                            // Only tasks still running are cancelled and waited on.
                            if (supportTask != null && !supportTask.IsCompleted && !supportTask.IsCanceled && !supportTask.IsFaulted)
                            {
                                if (cancel)
                                {
                                    // Cancellation goes both to the watchdog and to the nesting
                                    // token source.
                                    pu.UpdateProductionUnitNestingWatchDog.CancelAsync();

                                    // Any exception from Cancel is swallowed so the loop still
                                    // reaches the remaining units.
                                    try
                                    {
                                        if (pu.UpdateProductionUnitNestingTaskCancellationTokenSource != null)
                                        {
                                            pu.UpdateProductionUnitNestingTaskCancellationTokenSource.Cancel();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                waitTasks.Add(supportTask);
                            }
                        }
                    }
                }

                if (waitTasks.Count > 0)
                {
                    if (ApplicationSettings.ProductionBlankCreateSupportAsyncDebug)
                    {
                        Viewer.LogPrintf("ProductionBlankWaitForTasks: " + waitTasks.Count.ToString() + " cancel=" + cancel.ToString());
                    }

                    // Blocks the caller until every collected task ends, outside the lock so the
                    // dictionary stays usable meanwhile. Cancellations are absorbed; a faulted task
                    // makes WaitAll throw, and the entries are then not removed below.
                    try
                    {
                        Task.WaitAll(waitTasks.ToArray());
                    }
                    catch (AggregateException ae)
                    {
                        ae.Flatten().Handle(e => e is OperationCanceledException);
                    }
                }

                // The lock is taken again because it was released before waiting.
                lock (_createSupportTasksRunning)
                {
                    foreach(var pu in puToBeRemoved)
                    {
                        _createSupportTasksRunning.Remove(pu);
                    }
                }
            }
        }

        public void CreateSupportTasksRunningFinishThis(ProductionUnit pu, bool cancel)
        {
            // A null unit returns at once without touching the dictionary.
            if (pu == null)
            {
                return;
            }

            // Wraps the unit in a one-element filter so only its entry is waited on and removed.
            CreateSupportTasksRunningFinishAll(cancel, new List<ProductionUnit>() { pu } );
        }
    }
}
