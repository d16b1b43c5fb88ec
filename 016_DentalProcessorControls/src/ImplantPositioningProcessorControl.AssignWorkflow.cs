/*
 * Acts as the accept handler for the implant positioning step: a chain of gates, each of which can
 * return false to keep the user in the step, followed by the work that ends the step. The gates
 * run in a fixed order: untouched implants, collisions, invasive parts outside the DICOM scans,
 * zygomatic implants, tooth library compatibility, deferred registration, safety distances, drill
 * protocol, skipping registration, sleeves and kits, then existing surgical guide output. When
 * every gate passes, the arrangement is saved, the processor is finalized, the control shuts down,
 * saved library objects are disposed and session events are logged. The field
 * _untouchedImplantFocusedOnAccept keeps its contents between clicks, and
 * LockInvasivePartsModificationMode bypasses several of the gates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalData.LibraryServices;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning;
using EnumerableExtensions;
using Welnodor.WebPortalClient;
using Newtonsoft.Json.Bson;

namespace DentalProcessorControls;

public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
{
	/// <summary>
	/// Returns true only when the step is finished, and false whenever a check or a user choice
	/// keeps the user in the step; it throws when the processor, jaw or planning data is missing.
	/// </summary>
	private async Task<bool> AssignWorkflow_Clicked()
	{
		// These guards throw instead of returning false, because every later step dereferences the
		// processor, the jaw and its planning data.
		if (m_processor == null)
		{
			throw new Exception("Tried to accept implant positioning, but processor is null");
		}

		if (GetJaw() == null)
		{
			throw new Exception("Tried to accept implant positioning, but jaw is null");
		}

		if (GetJaw().ImplantPlanningData == null)
		{
			throw new Exception("Tried to accept implant positioning, but ImplantPlanningData is null");
		}

		ClosePopup();
		// Each accept attempt starts with a fresh, empty list, so entries from an earlier attempt
		// do not carry over.
		GetJaw().ImplantPlanningData.SleeveHasCollisionWithPossibleBaseMeshButUserProceeds = new List<string>();

		// Implants that were already focused on an earlier click are excluded. For example, with
		// untouched implants A, B and C inside the wizard, the first click focuses A's tooth and
		// records A, the second click focuses B, and the third focuses C. On the fourth click the
		// list is empty, so the method goes on and clears the set.
		List<PlanningImplant> untouchedImplants = ImplantPlanningHelper.PlanningImplants
			.Where(pi => pi.IsOnlyInitiallyPlaced && _untouchedImplantFocusedOnAccept.Contains(pi) == false).ToList();

		// The initially placed check is only evaluated when the mode is not locked. Outside the
		// wizard nothing is recorded, so each click returns false as long as the check fails and
		// untouched implants remain.
		if (!LockInvasivePartsModificationMode && !RunInitiallyPlacedImplantsCheckAndInformUserAboutResult(IsInsideWizard) && untouchedImplants.Count > 0)
		{
			if (IsInsideWizard)
			{
				SetCurrentActiveComponent(untouchedImplants.First().Tooth);
				_untouchedImplantFocusedOnAccept.Add(untouchedImplants.First());
			}

			return false;
		}
		else
		{
			_untouchedImplantFocusedOnAccept.Clear();
		}

		if (m_processor.CollisionDetection.RunCollisionDetectionAndInformUserAboutResult(GetJaw(), GetScene(), ToothPartTypeCollection.TestForCollisionsInImplantPlanning) == false)
		{
			return false;
		}

		// The result is kept past this gate because, on success, the planning data records whether
		// any such parts were accepted.
		List<ImplantPlanningToothPart> invasivePartsOutsideOfDicomScans = RunInvasivePartOutsideOfDicomScanCheck();
		if (invasivePartsOutsideOfDicomScans.Any() && !InformUserAboutInvasivePartOutsideOfDicomScan(invasivePartsOutsideOfDicomScans))
		{
			return false;
		}

		if (!RunZygomaticImplantUsedCheckAndInformUseAboutResult())
		{
			return false;
		}

		//check if tooth library is compatible with system configuration
		if (SelectedToothLibrariesCompatibilityValidationService.DefaultInstance.CheckConfigurationForTeeth(m_processor.ApplicableTeeth) == false)
		{
			return false;
		}

		// check if registration mode is deferred, then registration must happen first
		if (!await ShoudRegistrationCheckBeDoneAndDoIfNecessaryAsync())
		{
			return false;
		}

		CheckConsistency();

		ImplantPlanningData ipd = GetJaw().ImplantPlanningData;

		// Index 1 is the second dialog entry, Cancel. Choosing it switches to the settings tab so
		// the safety distance can be raised, and the method leaves the step unfinished.
		if (!LockInvasivePartsModificationMode && ipd.SafetyDistanceInvasiveParts < m_processor.CollisionDetectionSafetyDistanceWarningThresholdImplants)
		{
			List<MultiMessageBoxItemData> result = new List<MultiMessageBoxItemData>();
			result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"]
				, ConfigBase.Translation["ImplantPositioningMeshInflationToLowWarning.Ok.Description"]
				, (ImageSource)ConfigBase.Icon["Ok.Icon"]));
			result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"]
				, ConfigBase.Translation["ImplantPositioningMeshInflationToLowWarning.Cancel.Description"]
				, (ImageSource)ConfigBase.Icon["Cancel.Icon"]));

			int msgBoxResult = MultiMessageBoxMoveable.Show(string.Format(ConfigBase.Translation["ImplantPositioningImplantMeshInflationToLowWarning_Caption"]
					, m_processor.CollisionDetectionSafetyDistanceWarningThresholdImplants)
				, ConfigBase.Translation["ImplantPositioningMeshInflationToLowWarning_Message"]
				, Application.Current.MainWindow
				, result
				, MessageBoxImage.Exclamation);
			if (msgBoxResult == 1)
			{
				AlignImplantTabItem.IsSelected = false;
				ImplantSettingsTabItem.IsSelected = true;
				ImplantLoadingTabItem.IsSelected = false;
				return false;
			}
		}

		// 对 AnchorPin 网格内缩量的检查
		if (!LockInvasivePartsModificationMode && ImplantPlanningHelper.AnchorPins.Count > 0)
		{
			// Anchor pins use a fixed threshold of 1, and the same value is passed as 1d into the
			// caption format.
			if (ipd.SafetyDistanceAnchorPins < 1)
			{
				List<MultiMessageBoxItemData> result = new List<MultiMessageBoxItemData>();
				result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"]
					, ConfigBase.Translation["ImplantPositioningAnchorPinMeshInflationToLowWarning.Ok.Description"]
					, (ImageSource)ConfigBase.Icon["Ok.Icon"]));
				result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"]
					, ConfigBase.Translation["ImplantPositioningAnchorPinMeshInflationToLowWarning.Cancel.Description"]
					, (ImageSource)ConfigBase.Icon["Cancel.Icon"]));

				int msg = MultiMessageBoxMoveable.Show(string.Format(ConfigBase.Translation["ImplantPositioningAnchorPinMeshInflationToLowWarning_Caption"], 1d)
					, ConfigBase.Translation["AnchorPinPositioningMeshInflationToLowWarning_Message"]
					, Application.Current.MainWindow
					, result
					, MessageBoxImage.Exclamation);

				if (msg == 1)
				{
					AlignImplantTabItem.IsSelected = false;
					ImplantSettingsTabItem.IsSelected = true;
					ImplantLoadingTabItem.IsSelected = false;
					return false;
				}
			}
		}

		// The drill protocol check runs on a worker thread through Task.Run, so the UI stays
		// responsive. Its issue list then goes to the dialog that asks how to proceed.
		List<ImplantPlanningHelper.ImplantAndDrillProtocolDrillCheckResult> driiiiiillIssuesFound = await Task.Run(() => ImplantPlanningHelper.CheckImplantAndDrillProtocolDrillIssues(GetJaw()));

		if (!ImplantPlanningHelper.AskHowToProceedInCaseOfImplantAndDrillProtocolDrillIssues(GetJaw(), driiiiiillIssuesFound, false))
		{
			return false;
		}

		// The skip prompt applies only inside the wizard when no anchor pins can be selected and
		// registration information exists.
		if (!LockInvasivePartsModificationMode && IsInsideWizard && SelectableAnchorPins.Count == 0 && ipd.RegistrationInformation != null)
		{
			// The comparison != true also lets a null value through.
			if (GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration != true)
			{
				bool registrationDoneForFullJaw = ipd.RegistrationInformation.SelectedDICOMAlignmentWorkflowByUser == DicomRegistrationInformation.DICOMAlignmentWorkflowOptions.DoNotPlaceAnyAnchorPinOrAlignToConstructApplyInsertionIntoFullArch;
				// The null-conditional operator makes a missing moving-jaw registration count as
				// false.
				bool registrationDoneForMovingJaw = ipd.RegistrationInformationForMovingJaw?.SelectedDICOMAlignmentWorkflowByUser == DicomRegistrationInformation.DICOMAlignmentWorkflowOptions.DoNotPlaceAnyAnchorPinOrAlignToConstructApplyInsertionIntoFullArch;

				if (registrationDoneForFullJaw || registrationDoneForMovingJaw || ipd.RegistrationInformation.DicomRegistrationWasPerformedOnExternalLoadedProsthesisMeshForEdentulousCase)
				{
					int skipMsgResult = -1;

					// In auto test mode index 0, the skip entry, is taken without showing a
					// dialog.
					if (Config.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode)
					{
						skipMsgResult = 0;
					}
					else
					{
						skipMsgResult = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Title"]
							, ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Message"]
							, new List<MultiMessageBoxItemData>
							{
								new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Skip.Title"]
									, ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Skip.Description"]
									, (ImageSource)ConfigBase.Icon["SkipIcon"]),

								new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Cancel.Title"]
									, ConfigBase.Translation["DentalProcessorControls.AnchorPinPositioningProcessor.SkipMultiMessageBox.Cancel.Description"]
									, (ImageSource)ConfigBase.Icon["Cancel.Icon"])
							});
					}

					if (skipMsgResult == 1)
					{
						return false;
					}
				}
			}
		}

		// last check: if not all sleeves and kit sets are set we either inform the user or skip this step, if the user wants to skip
		if (AllImplantsSet && !AllSleeveAndKitsSet && !LockInvasivePartsModificationMode)
		{
			string title = ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessor.Skip.Title"];
			List<MultiMessageBoxItemData> result = new List<MultiMessageBoxItemData>();
			result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessorControl.SkipOption.Title"],
				ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessorControl.SkipOption.Message"], (ImageSource)ConfigBase.Icon["SkipIcon"]));
			result.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessorControl.StayInStep.Title"],
				ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessorControl.StayInStep.Message"], (ImageSource)ConfigBase.Icon["Cancel.Icon"]));

			int switchToOtherOptionEntry = -1;
			if (Config.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode)
			{
				switchToOtherOptionEntry = 0;
			}
			else
			{
				switchToOtherOptionEntry = MultiMessageBoxMoveable.Show(title, ConfigBase.Translation["DentalProcessors.SurgicalGuideKitAndSleeveProcessor.Skip.Message"], result);
			}

			if (switchToOtherOptionEntry == 1)
			{
				return false;
			}
		}

		// Declining to delete existing surgical guide output keeps the user in the step.
		if (SurgicalGuideOutputManager.Instance(GetJaw()).AskUserToDeleteSurgicalGuideOutputData() == false)
		{
			return false;
		}

		// From here on the step is being closed. The arrangement is saved and the acceptance flag
		// is recorded before the processor finalizes.
		SaveArrangementForCurrentProcessorState();
		GetJaw().ImplantPlanningData.InvasivePartsOutsideOfDicomScanAcceptedByUser = invasivePartsOutsideOfDicomScans.Any();
		m_processor.FinalizeAction();

		// The list is copied with ToList before the control shuts down, so disposal works on the
		// objects present at this point.
		var objectsToDisposeManually = ImplantLibraryManager.Instance.ObjectsToDisposeManually.ToList();

		ShutDownImplantProcessorControl();
		GetJaw().RaiseOnToothChanged(null, null, ToothChangedReason.ShowTeeth);

		if (objectsToDisposeManually.Count > 0)
		{
			foreach (var implant in objectsToDisposeManually)
			{
				implant.Dispose();
			}
		}

		// save last tooth worked on, e.g. for factory scripts:
		m_processor.LastToothWorkedOn = CurrentTooth;

		// remark: this is the end of the step. We could either use the log message from the change of the active component or from here
		// we use this one here: we also have the -> empty line if we stay inside implant planning
		ErrorReporting.AddSessionEvent("[IPP] ################ Step finished ################");

		// After the step-finished marker, the current selection of each tooth entry and each
		// anchor pin entry is written to the session log.
		ToothEntries.ForEach(te =>
		{
			AddSessionEventAboutCurrentToothSelection(te);
		});

		AnchorPinEntries.ForEach(ap =>
		{
			AddSessionEventAboutCurrentAnchorPin(ap);
		});

		return true;
	}
}
