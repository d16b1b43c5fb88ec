/*
 * Builds an ordered list of material suggestions for a set of production units, picks the element
 * that anchors the blank library display, and finishes the per-unit support-creation tasks kept in
 * the shared _createSupportTasksRunning dictionary. Suggestions combine each unit's block library
 * entry material type with its tooth parts' material and material name, and a setting decides
 * whether library types lead or trail the list. Finishing works in three steps: matching tasks are
 * collected under a lock and optionally cancelled, then waited for with the lock released, then
 * their entries are removed under the lock again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using DentalHelperLib;
using DentalBaseDotNet;
using DentalData;
using DentalConfig;
using DentalData.Config;
using Microsoft.Win32;

namespace DentalProcessorControls
    {
    public partial class ProductionBlankProcessorControl : IProcessorControl
        {
        #region ProductionUnitCollectionView stuff

        /// <summary>
        /// Returns an empty list when the input is null. Library entry types are added without a
        /// duplicate check, while tooth part values are only added if the list does not already
        /// hold them. For example, with one unit whose library type and part material are both
        /// "Zr", preferring existing gives ["Zr"], and not preferring gives ["Zr", "Zr"].
        /// </summary>
        private List<string> GetMaterialSuggestionsInThatOrder(List<ProductionUnit> filterForTheseProductionUnits)
            {
            List<string> materialSuggestions = new List<string>();
            if (filterForTheseProductionUnits != null)
                {
                // With the setting on, library entry types come first, walked with units that
                // already have blanks ahead of those missing them.
                if (ApplicationSettings.ProductionBlankDefaultMaterialFilterPrefersExistingSelection)
                    {
                    foreach (var pu in GetProductionUnitsWithExistingBlanksBeforeMissingBlanks(filterForTheseProductionUnits))
                        {
                        if (pu.MaterialBlockLibraryEntryView != null)
                            {
                            if (!string.IsNullOrEmpty(pu.MaterialBlockLibraryEntryView.MaterialType))
                                {
                                materialSuggestions.Add(pu.MaterialBlockLibraryEntryView.MaterialType);
                                }
                            }
                        }
                    }
                // Units missing blanks are walked first here. Whitespace-only part values are
                // skipped, whereas library types above are only checked for null or empty.
                foreach (var pu in GetProductionUnitsWithMissingBlanksBeforeExistingBlanks(filterForTheseProductionUnits))
                    {
                    foreach (ToothPart tp in pu)
                        {
                        if (!string.IsNullOrWhiteSpace(tp.Material))
                            {
                            if (!materialSuggestions.Contains(tp.Material))
                                {
                                materialSuggestions.Add(tp.Material);
                                }
                            }
                        if (!string.IsNullOrWhiteSpace(tp.MaterialName))
                            {
                            if (!materialSuggestions.Contains(tp.MaterialName))
                                {
                                materialSuggestions.Add(tp.MaterialName);
                                }
                            }
                        }
                    }
                // Do this in the reverse order now, to
                // attempt to get existing stuff in the filter
                // even if there is missing stuff.  I know missing
                // stuff is important, but we have to carefully balance
                // that.  There are ways to get around increasing the
                // material library necessarily.  Automated cases will
                // fail otherwise.
                if (!ApplicationSettings.ProductionBlankDefaultMaterialFilterPrefersExistingSelection)
                    {
                    // With the setting off, library entry types are appended after all tooth part
                    // values, again with units missing blanks first.
                    foreach (var pu in GetProductionUnitsWithMissingBlanksBeforeExistingBlanks(filterForTheseProductionUnits))
                        {
                        if (pu.MaterialBlockLibraryEntryView != null)
                            {
                            if (!string.IsNullOrEmpty(pu.MaterialBlockLibraryEntryView.MaterialType))
                                {
                                materialSuggestions.Add(pu.MaterialBlockLibraryEntryView.MaterialType);
                                }
                            }
                        }
                    }
                }
            return materialSuggestions;
            }

        /// <summary>
        /// In single unit mode this is the list box container of the first production unit, so
        /// ProductionUnits must hold at least one item. The result can be null when no container
        /// has been generated for that item.
        /// </summary>
        private FrameworkElement GetDefaultPlacementTarget()
            {
            if (SingleUnitMode)
                {
                return productionUnitListBox.ItemContainerGenerator.ContainerFromItem(ProductionUnits[0]) as FrameworkElement;
                }
            return containerShowBlankLibraryForAllButton;
            }

        /// <summary>
        /// A null onlyThisPU selects every tracked unit. With cancel false, running tasks are still
        /// waited for, but no cancellation is requested.
        /// </summary>
        public void CreateSupportTasksRunningFinishAll(bool cancel, List<ProductionUnit> onlyThisPU = null)
            {
            if (_createSupportTasksRunning != null)
                {
                // Carefully loop to the end
                // but we have to wait for the things taht were running at this point
                // because we are about to nuke, not just re-create? 
                List<Task> tasks = new List<Task>();
                List<ProductionUnit> pusToDelete = new List<ProductionUnit>();

                // Only collection and cancellation happen under the lock. The blocking wait comes
                // later, so the dictionary is not held while tasks run to completion.
                lock (_createSupportTasksRunning)
                    {
                    foreach (ProductionUnit pu in _createSupportTasksRunning.Keys)
                        {
                        // A matching unit is marked for removal even when its task is null or
                        // already completed, canceled or faulted, so stale entries are cleared
                        // too.
                        if (onlyThisPU == null || onlyThisPU.Contains(pu))
                            {
                            pusToDelete.Add(pu);
                            Task t = _createSupportTasksRunning[pu];
                            if (t != null)
                                {
                                // Only tasks that are still running are added to the wait list.
                                if (!t.IsCompleted && !t.IsCanceled && !t.IsFaulted)
                                    {
                                    if (cancel)
                                        {
                                        // Cancellation goes to the unit's nesting watchdog first,
                                        // then to its token source. Any exception from the token
                                        // source is swallowed so the remaining units are still
                                        // processed.
                                        pu.UpdateProductionUnitNestingWatchDog.CancelAsync();

                                        // CancellationTokenSource can throw
                                        try
                                            {
                                            if (pu.UpdateProductionUnitNestingTaskCancellationTokenSource != null)
                                                {
                                                pu.UpdateProductionUnitNestingTaskCancellationTokenSource.Cancel();
                                                }
                                            }
                                        catch { }
                                        }

                                    // We want to wait for this one
                                    tasks.Add(t);
                                    }
                                }
                            }
                        }
                    }

                if (tasks.Count > 0)
                    {
                    if (ApplicationSettings.ProductionBlankCreateSupportAsyncDebug)
                        DentalBaseDotNet.Viewer.LogPrintf("ProductionBlankWaitForTasks: " + tasks.Count + " cancel=" + cancel);
                    // If a waited task faults or is canceled, WaitAll throws an
                    // AggregateException. It is logged and the removal step below still runs.
                    try
                        {
                        // This blocks the calling thread until every collected task has ended.
                        Task.WaitAll(tasks.ToArray());
                        }
                    catch (AggregateException ex)
                        {
                        DentalBaseDotNet.Viewer.LogPrintf("ProductionBlankWaitForTasks: " + ex.Message);
                        }
                    }

                // Removal is by key, so entries for units outside pusToDelete are left in place.
                lock (_createSupportTasksRunning)
                    {
                    foreach (ProductionUnit pu in pusToDelete)
                        {
                        _createSupportTasksRunning.Remove(pu);
                        }
                    }
                }
            }

        /// <summary>
        /// A null unit is ignored. Otherwise the unit is wrapped in a one-element filter, so only
        /// its entry is waited for, optionally cancelled, and removed.
        /// </summary>
        public void CreateSupportTasksRunningFinishThis(ProductionUnit pu, bool cancel)
            {
            if (pu == null)
                {
                return;
                }
            List<ProductionUnit> filter = new List<ProductionUnit>();
            filter.Add(pu);
            CreateSupportTasksRunningFinishAll(cancel, filter);
            }

        #endregion
        }
    }
