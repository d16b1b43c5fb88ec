/*
 * Runs the automatic adaptation steps of the freeform processor UI by setting its toggle and radio
 * buttons and then awaiting the matching adjust and cut operations. AutoAdjustAll runs an
 * occlusion sequence (a dynamic pass, then static passes on one jaw and then the other) and an
 * approximal step, depending on application settings, then optionally adapts to the gingiva.
 * AutoAdjustOcclusionsAndApproximal works on a chosen set of teeth and reports in its result
 * object which steps ran. It temporarily extends the processor's no-scan-data tooth list for
 * approximal work and restores that list and the radio buttons at the end. Both methods act
 * through UI state, so the radio selection made before each AutoAdjust or cut call decides what
 * that call works on.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DentalProcessorControls
{
	public partial class FreeformProcessorControl
	{
		public async Task AutoAdjustAll()
		{
			// Returns without doing anything when the adaptation tab is missing or not both
			// visible and enabled.
			if (tabItemAdaptation == null || !IsVisibleAndEnabled(tabItemAdaptation))
			{
				return;
			}
			// The holder is disposed in the finally block, so it is released even if a step
			// throws.
			DentalBaseDotNet.HourGlassHolder mousePintor = new DentalBaseDotNet.HourGlassHolder();
			try
			{
				if (DentalData.Config.ApplicationSettings.AutoRunAdjustingOcclusionsAndContactPoints)
				{
					if (IsVisibleAndEnabled(tbOcclusion))
					{
						tbOcclusion.IsChecked = true;
						// The dynamic pass runs only when the dynamic radio button is available.
						// Within it, the cut runs even when the auto-adjust button is not
						// available.
						if (IsVisibleAndEnabled(radioButtonDynamicOcclusions))
						{
							radioButtonDynamicOcclusions.IsChecked = true;
							if (IsVisibleAndEnabled(buttonAutoAdjust))
							{
								await AutoAdjust();
							}
							await CutOcclusions();
						}
						// The first static pass selects the lower jaw, but only when the jaw group
						// is shown and both jaw options are available.
						radioButtonStaticOcclusions.IsChecked = true;
						if (groupModelOnLowerUpperJaw.Visibility == Visibility.Visible && IsVisibleAndEnabled(radioButtonModelOnUpperJaw) && IsVisibleAndEnabled(radioButtonModelOnLowerJaw))
						{
							radioButtonModelOnLowerJaw.IsChecked = true;
						}
						if (IsVisibleAndEnabled(buttonAutoAdjust))
						{
							await AutoAdjust();
						}
						await CutOcclusions();
						if (groupModelOnLowerUpperJaw.Visibility == Visibility.Visible && IsVisibleAndEnabled(radioButtonModelOnUpperJaw) && IsVisibleAndEnabled(radioButtonModelOnLowerJaw))
						{
							if (radioButtonModelOnUpperJaw.IsChecked != true)
							{
								radioButtonModelOnUpperJaw.IsChecked = true;
							}
							else
							{
								radioButtonModelOnLowerJaw.IsChecked = true;
							}
							if (IsVisibleAndEnabled(buttonAutoAdjust))
							{
								await AutoAdjust();
							}
							await CutOcclusions();
						}
					}
					if (IsVisibleAndEnabled(tbApproximal))
					{
						tbApproximal.IsChecked = true;
						await AutoAdjustApproximal();
						await CutApproximal();
					}
				}
				// Gingiva adaptation does not depend on the occlusion setting above. It needs its
				// own setting, an available pontic tab and IsPonticAdaptationMissing returning
				// true.
				if (DentalData.Config.ApplicationSettings.AutoRunAdaptToGingiva && IsVisibleAndEnabled(tbPontic) && IsPonticAdaptationMissing())
				{
					tbPontic.IsChecked = true;
					await DoAdaptToGingiva();
				}
			}
			finally
			{
				if (mousePintor != null)
				{
					((IDisposable)mousePintor).Dispose();
				}
			}
		}

		/// <summary>
		/// Returns a result whose flags record which steps ran. If there is no adjusting processor,
		/// it returns the default result at once.
		/// </summary>
		public async Task<AutoAdjustOcclusionsAndApproximalRetValue> AutoAdjustOcclusionsAndApproximal(bool useAnatomicDeformationApproximal, bool forceApply)
		{
			AutoAdjustOcclusionsAndApproximalRetValue ret = new AutoAdjustOcclusionsAndApproximalRetValue();
			if (_adjustingOcclusionsProcessor == null)
			{
				return ret;
			}
			// The current list is kept so it can be put back before the occlusion step and again
			// in the outer finally block.
			List<Tooth> teethWereNoScandataAdaptationShouldBeApplied = _adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth;
			bool? radiobuttonValOclDyn = radioButtonDynamicOcclusions.IsChecked;
			bool? radiobuttonValJaw = radioButtonModelOnUpperJaw.IsChecked;
			try
			{
				List<Tooth> changeTeeth;
				// Without forceApply, teeth carrying either user-executed marker are filtered out.
				// With forceApply, all of the processor's teeth are used.
				if (!forceApply)
				{
					changeTeeth = FilterTeethThatShouldNotAdaptAutomatically(((IProcessor)_adjustingOcclusionsProcessor).Teeth, new List<string> { "AdjustingNeighboringTeethExecutedByUser", "AdjustingOcclusionsExecutedByUser" });
				}
				else
				{
					changeTeeth = ((IProcessor)_adjustingOcclusionsProcessor).Teeth;
				}
				// This object is built with the processor and changeTeeth and is disposed in the
				// inner finally block, so its effect lasts only for the steps below.
				IProcessor.TemporaryChangeTeeth temporaryChangeTeeth = new IProcessor.TemporaryChangeTeeth((IProcessor)_adjustingOcclusionsProcessor, changeTeeth);
				try
				{
					// With no applicable teeth, only NotApplicableTeeth is set. The outer finally
					// block still runs its restore.
					if (((IProcessor)_adjustingOcclusionsProcessor).ApplicableTeeth.Count <= 0)
					{
						ret.NotApplicableTeeth = true;
						return ret;
					}
					if (radiobuttonValJaw.HasValue)
					{
						_adjustingOcclusionsProcessor.setAdaptRestorationsOnUpper(radiobuttonValJaw.Value);
					}
					if (this.IsVisibleAndEnabled(tbApproximal) && useAnatomicDeformationApproximal)
					{
						if (_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth == null)
						{
							_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = new List<Tooth>();
						}
						// Concat and ToList build a new list, so the captured original is not
						// modified when in-mouth and in-articulator teeth are added.
						_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = _adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth.Concat(((IProcessor)_adjustingOcclusionsProcessor).ApplicableTeeth.Where((Tooth t) => t.ReconstructionType == ReconstructionType.InMouth || t.ReconstructionType == ReconstructionType.InArticulator)).ToList();
						await AutoAdjustApproximal();
						ret.AutoAdjustApproximal = true;
					}
					if (IsVisibleAndEnabled(tbOcclusion))
					{
						// Puts back the captured list so the approximal additions do not apply to
						// the occlusal adjustment.
						_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = teethWereNoScandataAdaptationShouldBeApplied;
						Func<Task> autoAdjustDelegate = async () =>
						{
							if (DentalData.Config.ApplicationSettings.ChairsideAutoAdjustUseAnatomicDeformation && IsVisibleAndEnabled(buttonAutoAdjust))
							{
								await AutoAdjust();
								ret.AutoAdjustOcclusal = true;
							}
							// Cutting is skipped only when shape-preserving adaptation is used and
							// the setting to cut after it is off; otherwise intersections are
							// always cut.
							if (!DentalData.Config.ApplicationSettings.ChairsideAutoAdjustUseAnatomicDeformation || DentalData.Config.ApplicationSettings.CutIntersectionsAfterShapePreservingAdaptation)
							{
								await CutOcclusions();
								ret.CutOcclusions = true;
							}
						};
						// With forceApply, the current occlusion mode is kept instead of switching
						// to dynamic.
						if (this.IsVisibleAndEnabled(radioButtonDynamicOcclusions) && !forceApply)
						{
							radioButtonDynamicOcclusions.IsChecked = true;
						}
						await autoAdjustDelegate();
						// When there are restorations on both jaws, a static pass is run with the
						// jaw selection flipped, and then the jaw radio buttons are set back to
						// their saved value.
						if (_adjustingOcclusionsProcessor.isThereAreRestorationsOnBothJaws())
						{
							radioButtonStaticOcclusions.IsChecked = true;
							radioButtonModelOnUpperJaw.IsChecked = !radioButtonModelOnUpperJaw.IsChecked;
							radioButtonModelOnLowerJaw.IsChecked = !radioButtonModelOnUpperJaw.IsChecked;
							await autoAdjustDelegate();
							radioButtonModelOnUpperJaw.IsChecked = radiobuttonValJaw;
							radioButtonModelOnLowerJaw.IsChecked = !radiobuttonValJaw;
						}
					}
					if (IsVisibleAndEnabled(tbApproximal))
					{
						if (_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth == null)
						{
							_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = new List<Tooth>();
						}
						_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = _adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth.Concat(((IProcessor)_adjustingOcclusionsProcessor).ApplicableTeeth.Where((Tooth t) => t.ReconstructionType == ReconstructionType.InMouth || t.ReconstructionType == ReconstructionType.InArticulator)).ToList();
						await CutApproximal();
						// When adapting to the disk is checked, a second cut runs with disk
						// adaptation turned off. The finally block turns it back on even if that
						// cut throws.
						if (AdaptToDiskCheckBox.IsChecked == true)
						{
							_adaptDiskHelper.AdaptionEnabled = false;
							try
							{
								await CutApproximal();
							}
							finally
							{
								_adaptDiskHelper.AdaptionEnabled = true;
							}
						}
						ret.CutApproximal = true;
					}
				}
				finally
				{
					((IDisposable)temporaryChangeTeeth)?.Dispose();
				}
				return ret;
			}
			finally
			{
				// The restore runs only when m_processor is set. It puts back the no-scan-data
				// list, the radio buttons and the processor's upper-jaw setting from the saved
				// values.
				if (m_processor != null)
				{
					_adjustingOcclusionsProcessor.NoScandataAdaptationForTheseTeeth = teethWereNoScandataAdaptationShouldBeApplied;
					if (((IProcessor)_adjustingOcclusionsProcessor).ApplicableTeeth.Count >= 0)
					{
						radioButtonDynamicOcclusions.IsChecked = radiobuttonValOclDyn;
						radioButtonStaticOcclusions.IsChecked = !radiobuttonValOclDyn;
						radioButtonModelOnUpperJaw.IsChecked = radiobuttonValJaw;
						radioButtonModelOnLowerJaw.IsChecked = !radiobuttonValJaw;
						if (radiobuttonValJaw.HasValue)
						{
							_adjustingOcclusionsProcessor.setAdaptRestorationsOnUpper(radiobuttonValJaw.Value);
						}
					}
				}
			}
		}
	}
}
