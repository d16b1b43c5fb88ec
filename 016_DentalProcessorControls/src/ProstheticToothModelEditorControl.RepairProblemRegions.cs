/*
 * Handles the click that runs problem-region processing on the selected tooth parts. The selection
 * is split so that only non-mirrored parts go to Though_problem_region_VisualisationEnforced,
 * which runs asynchronously through the helper control. Unless that returns CANCEL, each processed
 * and each mirrored part gets its rotation lock flagged, mirrored parts are rebuilt, and backups
 * are stored. The scene is redrawn either way, and problem visualization can run again afterwards.
 * A UserBreakException ends the handler quietly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, IDataErrorInfo
	{
		private async void btn___update_problem_regions_OnClick(object sender, RoutedEventArgs e)
		{
			// The hourglass stays up across both awaits until the handler finishes.
			using (new HourGlassHolder())
			{
				List<ToothPart> list = new List<ToothPart>();
				List<ToothPart> partsToRepair = new List<ToothPart>();
				// Mirrored parts are not processed directly; they are refreshed from their source
				// later.
				foreach (ToothPart toothPart in this.GetSelectedToothPartsToEdit(false))
				{
					if (ProstheticToothModelEditor.IsMirroredTooth(toothPart))
					{
						list.Add(toothPart);
					}
					else
					{
						partsToRepair.Add(toothPart);
					}
				}
				try
				{
					// Set before the call so this run reports through the visualize-problems
					// helper control.
					this.AsyncAwaitHelper.HelperControl = this.asyncHelperControlVisualizeProblems;
					RetVal val = await this.AsyncAwaitHelper.callFuncAsync<RetVal>(() => this.Though_problem_region_VisualisationEnforced(partsToRepair, true, true));
					RetVal retVal = val;
					if (this.GetScene() != null)
					{
						this.GetScene().EnforceDrawNow();
					}
					// On CANCEL nothing is flagged, rebuilt or backed up, but the scene is still
					// redrawn.
					if (retVal != RetVal.CANCEL)
					{
						foreach (ToothPart toothPart2 in partsToRepair)
						{
							this.PartsMirroredFromThisNeedUpdate(toothPart2);
							ViewerTooth viewerTooth = toothPart2.Tooth[ToothPartType.PROSTHETIC];
							if (viewerTooth != null)
							{
								viewerTooth.SetMeshData_String("ProstheticToothModelEditor_RotationLockNeedsUpdate", "needsUpdate");
							}
						}
						foreach (ToothPart toothPart3 in list)
						{
							ProstheticToothModelEditor.UpdateToothModelFromMirroredTooth(toothPart3);
							ViewerTooth viewerTooth2 = toothPart3.Tooth[ToothPartType.PROSTHETIC];
							if (viewerTooth2 != null)
							{
								viewerTooth2.SetMeshData_String("ProstheticToothModelEditor_RotationLockNeedsUpdate", "needsUpdate");
							}
						}
						// Taken only after both loops so the backup holds the final state.
						this.StoreBackupForChangedParts();
					}
					if (this.GetScene() != null)
					{
						this.GetScene().EnforceDrawNow();
					}
					// Skipped when the watchdog reports a pending cancellation, even if the
					// setting is on.
					if (ApplicationSettings.TotalProsthesisToothModelEditorRepairTriggerVisualizationAfterwards && !this.AsyncAwaitHelper.WatchDog.CancellationPending)
					{
						await this.VisualizeProblems(partsToRepair, true, true, true, true);
					}
				}
				catch (UserBreakException)
				{
				}
			}
		}
	}
}
