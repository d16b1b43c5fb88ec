using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalBaseDotNet.Bridge;
using DentalHelperLib;
using DentalData;
using DentalData.Config;
using DentalConfig;
using DentalProcessors;

namespace DentalProcessorControls {
    public partial class ProstheticToothModelEditorControl : IProcessorControl, IDataErrorInfo, IUndoRedo {
        /// <summary>
        /// A UserBreakException ends the repair quietly, and the using block still releases the
        /// hourglass.
        /// </summary>
        async void repairButton_Click(object sender, RoutedEventArgs e) {
            using (var hourGlass = new HourGlassHolder()) {
                var mirroredPartsToUpdate = new List<ToothPart>(); // mirrored parts are updated from their source after the repair
                List<ToothPart> partsToRepair = new List<ToothPart>();

                // Mirrored teeth are never repaired directly; they are only refreshed from their
                // source further down.
                foreach (var part in this.GetSelectedToothPartsToEdit(onlyProsthetic: false)) {
                    if (ProstheticToothModelEditor.IsMirroredTooth(part)) {
                        mirroredPartsToUpdate.Add(part);
                    }
                    else {
                        partsToRepair.Add(part);
                    }
                }

                try {
                    this.AsyncAwaitHelper.HelperControl = this.asyncHelperControlVisualizeProblems;
                    RetVal ret = await this.AsyncAwaitHelper.callFuncAsync(() =>
                        // if we would not start in its own thread, we would not be able to set WaitingForUserInput
                        // thus, the dialog would not be able to use the thread during set up of the dialog 
                        ProstheticToothModelEditor.RepairMultipleParts(partsToRepair, null, setWatchDog: null, this));

                    // Redraw now so the repair result shows even if the follow-up steps are
                    // skipped.
                    if (this.GetScene() != null) {
                        ((DentalBaseDotNet.Viewer)(this.GetScene())).EnforceDrawNow();
                    }

                    // A canceled repair skips the mirror refresh, the rotation-lock flags and the
                    // backup, but the scene is still redrawn and problems may still be shown.
                    if (ret != RetVal.CANCEL) {
                        foreach (var part in partsToRepair) {
                            PartsMirroredFromThisNeedUpdate(part);

                            // we  have to enforce the recalculation of the rotation lock next time it is called
                            // the rotation lock is stored caching the changes done by this ProstheticToothModelEditor
                            // we need to remove this entry
                            // the cache entry can be identified by its first entry which is exactly the following string

                            var opposingTooth = part.Tooth[ToothPartType.OpposingTooth];
                            if (opposingTooth != null) {
                                // The key must match exactly, because it identifies the cached
                                // rotation lock entry to drop.
                                opposingTooth.SetMeshData_String("ProstheticToothModelEditor_RotationLockNeedsUpdate", "needsUpdate");
                            }

                        }

                        // This runs after all repairs finish, so a mirrored tooth whose source was
                        // just repaired copies the repaired shape.
                        foreach (var part in mirroredPartsToUpdate) {
                            ProstheticToothModelEditor.UpdateToothModelFromMirroredTooth(part);
                            var opposingTooth = part.Tooth[ToothPartType.OpposingTooth];
                            if (opposingTooth != null) {
                                opposingTooth.SetMeshData_String("ProstheticToothModelEditor_RotationLockNeedsUpdate", "needsUpdate");
                            }
                        }

                        this.StoreBackupForChangedParts();
                    }

                    if (this.GetScene() != null) {
                        ((DentalBaseDotNet.Viewer)(this.GetScene())).EnforceDrawNow();
                    }

                    // Only a watchdog cancellation skips this, not a CANCEL return value.
                    if (ApplicationSettings.TotalProsthesisToothModelEditorRepairTriggerVisualizationAfterwards &&
                        !this.AsyncAwaitHelper.WatchDog.CancellationPending) {
                        await VisualizeProblems(partsToRepair, true, true, true, true);
                    }
                }
                catch (UserBreakException) {
                }
            }
        }
    }
}
