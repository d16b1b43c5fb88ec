/*
 * Finalizes the abutment and emergence-profile editing step when the user accepts it, and returns
 * whether the step may be left. The method first settles pending slider work, tooth changes and
 * the fast interactive mesh. It then validates the abutments and may ask the user about
 * screw-channel intersections; either can send the user back to screw-channel angulation and keep
 * the step open. If acceptance goes ahead, it copies the control's parameters to every applicable
 * tooth and stores each edit interface's data in the matching processor part. It then removes
 * those edit parts, restores visibility and can auto-save the scene.
 */
using DentalConfig;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels;
using DentalProcessors.ViewModels.Interface;
using DentalProcessorControls.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using WPFToothSelectionControlv2;
using DentalServices;
using Microsoft.Extensions.DependencyInjection;
using DentalBaseDotNet;
using DentalProcessorControls.Abutment;

namespace DentalProcessorControls
{
	public partial class AbutmentProcessorControl: IProcessorControl, IAngleEditToothPartCreator, IUserControlRegistrationObserver, IAbutmentV2SliderHandler
    {

	#region Obsolete overrides / protected methods

	/// <summary>
	/// Returns true when the step was accepted or the control is already terminated, and false when
	/// validation or the user's answer keeps editing open; in the false cases the timer is
	/// restarted first.
	/// </summary>
	public async Task<bool> OnPreAcceptAction(bool showErrorMessages, bool bEnsureTopMarginLimit = true)
	{
		// Helps to prevent focus issues.
		FinishAbutmentDesignSliderDelayDispatcherOperation(false);
		UpdateLibraryModelsForBottomsWithFreeformedEmergenceProfileIfNecesarry();

		// A terminated control only detaches the render-effect handler and accepts at once,
		// skipping validation and all parameter storage.
		if (Terminated)
		{
			RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;
			return true;
		}

		// The timer stays stopped while the final state is computed; each early-return path below
		// starts it again before leaving.
		StopTimer();

		//this ensures that emergence options (provisional, set-back, 'snap-to-lineangle', ...) have been applied and are visible
		await ApplyPendingToothChanges(false);

		await AbutmentEditInterface_UpdateCurrentMeshWasCreatedFastForInteractivity(true);

		// The nullable enforce setting wins when it is set; when it is null the check runs unless
		// the ignore setting is true, e.g. enforce = null and ignore = false gives !false = true.
		if (ApplicationSettings.AbutmentValidationPremillAndImplantTransitionEnforceShapeForEmergenceProfileEditInterfaceOnAccept ??
			!ApplicationSettings.AbutmentValidationPremillAndImplantTransitionIgnoreForEmergenceProfileEditInterface)
		{
			List<ToothPart> emergenceProfileEditInterfaces = m_processor.ApplicableTeeth
				.Select(t =>
				{
					// Only teeth with a retainment ring or a CustomCAM1 part contribute their
					// emergence-profile part; other teeth map to null and are filtered out by the
					// Where below.
					if (t[ToothPartType.RetainmentRing] == null && t[ToothPartType.CustomCAM1] == null)
						return null;

					return t[ToothPartType.EmergenceProfile];
				})
				.Where(tp => tp != null)
				.ToList();

			if (emergenceProfileEditInterfaces != null && emergenceProfileEditInterfaces.Count > 0)
            {
				// The benchmark token times only the control-point visibility enforcement and is
				// disposed once it finishes.
				using (var bmt = new BenchmarkToken(nameof(ApplicationSettings.AbutmentValidationPremillAndImplantTransitionEnforceShapeForEmergenceProfileEditInterfaceOnAccept)))
                {

				await AsyncAwaitHelper.callFuncAsync(() =>
				{
					EnsureTransitionControlPointVisibilityInEmergenceProfileEditInterface(emergenceProfileEditInterfaces);
				});
                }
			}
		}

		bool editingAbutments = m_processor is AbutmentEditProcessor;
		SelectToothPartFunctor checkIfWeModifyThatPartNow = (Tooth t) =>
		{
			return editingAbutments ? t[ToothPartType.EmergenceProfile] : t[ToothPartType.Abutment];
		};

		// Validation runs through the async helper; the result is a list of validator findings,
		// where an empty or null list means nothing blocks acceptance.
		var retlist = await AsyncAwaitHelper.callFuncAsync(() =>
		{
			return ValidateAbutments();
		});

		// Any returned finding blocks acceptance, not only those flagged as Error; the Error flag
		// decides only whether the screw-channel intersection types also send the user back to
		// angulation.
		if (retlist != null && retlist.Count > 0)
		{
			if (retlist.Any(ap => ap.Error && (ap.ValidatorType == AbutmentDesignLimitValidatorType.ScrewChannelWholeEmergenceProfileIntersectionWithSoftTissueConstruction ||
				 ap.ValidatorType == AbutmentDesignLimitValidatorType.ScrewChannelEmergenceProfileIntersectionWithSoftTissueConstruction)))
				ReturnToScrewChannelAngulation();

			StartTimer();
			return false;
		}

		// A true answer means the user chose to go back and fix the screw channel, so the step
		// stays open.
		if (AskUserHowToHandleScrewChannelEmergenceProfileIntersectionIfAny())
		{
			ReturnToScrewChannelAngulation();
			StartTimer();
			return false;
		}

		// The flag is only ever set to true here, never cleared, and later changes whether each
		// emergence profile is adapted to the border in the loop below.
		if (ApplicationSettings.EmergenceProfileFinalizeActionShouldAlsoAdaptLibraryModelToBorder)
			m_processor.FinalizeActionShouldAlsoAdaptLibraryModelToBorder = true;

		// Margin-scale changes run inside a backup synchronizer on the top parts' undo/redo stack,
		// which is disposed when the using block ends.
		using (new BackupUpcomingChangesSynchronizer(UndoRedoTopParts, true, AsyncAwaitHelper.WatchDog, true, null, null))
		{
			await AsyncAwaitHelper.callFuncAsync(() =>
			{
				HandleAbutmentMarginScale();
			});
		}

		//Copy last changes to all selected
		if (sliderObesityTop.Value != null)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ObesityFactorTop, (double) sliderObesityTop.Value);

		// A null slider value leaves each tooth's own parameter untouched instead of overwriting
		// it.
		if (sliderObesityBottom.Value != null)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ObesityFactorBottom, (double) sliderObesityBottom.Value);

		if (sliderProfileSupportRadiusOffset.Value != null)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ProfileSupportRadiusOffset, (double) sliderProfileSupportRadiusOffset.Value);

		if (sliderProfileGingivaBorderHeight.Value != null)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ProfileGingivaBorderHeight, (double) sliderProfileGingivaBorderHeight.Value);

		// An indeterminate (null) checkbox counts as checked; an unchecked box writes NaN to every
		// applicable tooth instead of the slider distance.
		if (boxCloseToGingivaForceAbove.IsChecked ?? true)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ForceAboveGingivaDistance, sliderMaxAboveGingiva.Value);
		else
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ForceAboveGingivaDistance, Double.NaN);

		if (boxCloseToGingivaForceBelow.IsChecked ?? true)
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ForceBelowGingivaDistance, sliderMaxBelowGingiva.Value);
		else
			m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.ForceBelowGingivaDistance, Double.NaN);

		// These abutment V2 properties are copied only when editing with an AbutmentEditProcessor,
		// V2 is supported and at least one V2 tooth exists.
		if (m_processor is AbutmentEditProcessor && AbutmentV2Supported && AbutmentV2Teeth.Count > 0)
		{
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.TopMargin, AbutmentUtils.NullableBoolParamToDouble(AbutmentV2PropertiesVM.MaintainTopMarginSize));
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.TopCPsManualMode, AbutmentUtils.NullableBoolParamToDouble(AbutmentV2PropertiesVM.TopCPsExpertMode));
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.ShowFissureLine, AbutmentUtils.NullableBoolParamToDouble(AbutmentV2PropertiesVM.ShowFissureLine));
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.TopSideMarginSize, AbutmentV2PropertiesVM.TopSideMarginSize);
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.TopSideAngularity, AbutmentV2PropertiesVM.TopSideAngularity);
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.MinAnatomyConstraint, AbutmentUtils.NullableBoolParamToDouble(AbutmentV2PropertiesVM.MinAnatomyConstraint));
			m_processor.SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam.MinThicknessConstraint, AbutmentUtils.NullableBoolParamToDouble(AbutmentV2PropertiesVM.MinThicknessConstraint));
			if (AbutmentV2Visibility == Visibility.Visible && CurrentAbutmentDesign != null)
			{
				// Remembers the chosen design name as a user-modified setting, but only while the
				// V2 panel is visible and a design is selected.
				Setting s = new Setting("LastUsedAbutmentDesign", null) { CurrentValue = CurrentAbutmentDesign.Name, WasModifiedByUser = true };
				s.ApplySetting(out _);
			}
		}

		foreach (Tooth t in m_processor.ApplicableTeeth)
		{
			EmergenceProfileEditInterface eI = t[ToothPartType.EmergenceProfile] as EmergenceProfileEditInterface;
			// Empty edit interfaces (zero triangles) are left on the tooth untouched.
			if (eI != null && eI.TriangleCount > 0)
			{
				// The mesh-changed handler is detached before the part can be removed and
				// disposed, so no further events reach this control.
				eI.OnMeshChanged -= ei_OnMeshChanged;

				ToothPart epp = t[ToothPartType.EmergenceProfileProcessor];
				// The edit interface is removed and disposed only when its data was stored in the
				// processor part; otherwise it stays on the tooth.
				if (epp != null && eI.StoreEmergenceProfileEditInformationInToothPart(epp))
				{
					// Adapts here unless the finalize action will do it, e.g. flag true and a
					// Bottom part present skips this call, flag true with no Bottom still adapts.
					if (!m_processor.FinalizeActionShouldAlsoAdaptLibraryModelToBorder || t[ToothPartType.Bottom] == null)
						eI.AdaptLibraryModelToBorder(true, true, null, AsyncAwaitHelper == null ? null : AsyncAwaitHelper.WatchDog);

					t.RemovePart(eI);
					eI.Dispose();
				}
			}

			AbutmentEditInterface eA = t[ToothPartType.Abutment] as AbutmentEditInterface;
			if (eA != null)
			{
				ToothPart app = t[ToothPartType.AbutmentProcessor];
				if (app != null)
				{
					// For bridge teeth the abutment processor part is marked as also using the
					// crown bottom processor before the edit data is stored.
					if (t.ReconstructionType == ReconstructionType.Bridge)
						app.SetProcessorsUsed(typeof(CrownBottomProcessor));

					if (eA.StoreAbutmentEditInformationInToothPart(app))
					{
						t.RemovePart(eA);
						eA.Dispose();
					}
				}
			}
		}

		// Closes the arrow-based screw-channel angle editing session for all applicable teeth when
		// that editing mode is enabled.
		if (ApplicationSettings.AbutmentEditScrewChannelsWithArrows)
			m_angulatedScrewChannelEditor.FinishAngleEditSession(m_processor.ApplicableTeeth);

		//Restore visibility and transparency
		foreach (Tooth t in m_processor.ApplicableTeeth)
		{
			RestoreVisibilityFlag(t[ToothPartType.InsertionDirection]);
			foreach (ToothPart tp in t.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
			{
				RestoreTransparencyAndMouseColliderFlag(tp);
			}

			ToothPart bt = t[ToothPartType.EmergenceProfileProcessor];
			if (bt != null)
			{
				// Emergence-profile processor parts are forced fully opaque and visible, while
				// gingiva keeps 0.8 opacity and the abnormalities collider is hidden after its
				// flags are restored.
				bt.Opacity = 1.0;
				bt.Visible = true;
			}

			ToothPart gt = t[ToothPartType.Gingiva];
			if (gt != null)
			{
				RestoreTransparencyAndMouseColliderFlag(gt);
				gt.Opacity = 0.8;
			}

			ToothPart abc = t[ToothPartType.ABnormalitiesCollider];
			if (abc != null)
			{
				RestoreTransparencyAndMouseColliderFlag(abc);
				abc.Visible = false;
			}
		}

		InsertionDirectionProcessor.HideAxisInsertion(m_processor.ApplicableTeeth);

		// Detaching here, as in the terminated branch, means every path that returns true
		// unsubscribes from render-effect changes.
		RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;

		//Store current scene automatically
		if (ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
			await AutoSaveSceneToProjectDirForProcessorAsync(true, true, null);

		// Reached only after validation passed and all edit data was stored and cleaned up.
		return true;
	}

	#endregion
	}
}
