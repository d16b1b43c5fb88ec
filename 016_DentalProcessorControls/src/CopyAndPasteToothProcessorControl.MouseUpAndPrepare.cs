/*
 * Handles a left mouse release in the 3D viewer while copying and pasting teeth, and sets up the
 * control when its processor starts. mouseUp runs the click through a chain of guards (freeform
 * drawing, missing hit data, open popup, wrong tab, disallowed or already segmented parts). It
 * then places the copy that follows the mouse, copies a reconstruction, or runs the processor's
 * interactive action asynchronously, and reports the outcome as a MouseUpResult. Ctrl-clicks made
 * on the same part while an action is running are queued, and one is replayed through the
 * dispatcher after each success. PrepareForStartProcessor saves visibility state, configures the
 * checkbox, sliders, part visibility, async helper and viewer handlers, picks the starting mode
 * from the active segment, and may post a synthetic click to restore a pontic from a provisional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using Keys = System.Windows.Forms.Keys;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace DentalProcessorControls
{
	public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
	{
		/// <summary>
		/// Returns what the click did; InvalidInputState means the click was ignored or rejected,
		/// and ignoreErrors only suppresses the failure notifications, not the tab state changes.
		/// </summary>
		private async Task<CopyAndPasteToothProcessorControl.MouseUpResult> mouseUp(ViewerMouseEventArgs argsMayBeNull = null, bool ignoreErrors = false)
		{
			// A release that ends freeform drawing only clears the flag and swallows the event, so
			// it never starts a copy; this check runs even when the args are null.
			if (this._isFreeforming)
			{
				this._isFreeforming = false;
				if (argsMayBeNull != null)
				{
					argsMayBeNull.IgnoreFurtherEvents = true;
				}
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// Null args (the default), a hit point that is NaN or infinite, or any button other
			// than left all reject the click.
			if (this.m_processor == null || argsMayBeNull == null || argsMayBeNull.ViewerObject == null || argsMayBeNull.ObjectPartInfo == null
				|| argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity || argsMayBeNull.MouseEventArgs.Button != MouseButtons.Left)
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// A null automatic tab counts as selected through the ?? true, so only an existing but
			// unselected tab blocks the click.
			if (this.popUpIsOpen || !(this.tabAuto?.IsSelected ?? true))
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// Ctrl turns on additional mode, but with a library tooth model as target only when
			// CopyAndPasteLibraryModelSTRGClickEnabled is set. For example, Ctrl+click with target
			// LibraryToothModel and the setting off gives false, and the click is handled as a
			// plain click.
			bool additionalMode = ((Keys)argsMayBeNull.ModifierKeys & Keys.Control) > Keys.None && (this.SelectedTargetType.TargetType != ToothPartType.LibraryToothModel || ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled);
			Viewer viewer = base.GetScene();
			viewer.OnViewerKeyUp -= this.CopyAndPasteToothProcessorControl_OnViewerKeyUp;
			ToothPart clickPart = argsMayBeNull.ViewerObject as ToothPart;
			if (clickPart == null)
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// Kept on the processor so FindTargetToothNumber can later use the objects under the
			// cursor at click time.
			this.m_processor.ObjectsUnderMouseOnClick = base.GetScene().ObjectsUnderCursor;
			// While the copy follows the mouse, this click places it instead of picking a new
			// source; with a situ or bridge source, clicking the source itself with the segmented
			// tooth's part type is refused.
			if (this.MouseFollow)
			{
				argsMayBeNull.IgnoreFurtherEvents = true;
				if (this.m_processor.SourceScandata.PartType == ToothPartType.SimpleTeethModel || this.m_processor.SourceScandata.PartType == ToothPartType.Bridge)
				{
					if (clickPart == this.m_processor.SourceScandata && this.m_processor.SegmentedTooth.PartType == clickPart.PartType)
					{
						SolverenNotification.Show(ConfigBase.Translation.StringFormat("CopyAndPasteToothProcessor.SourceCannotBeTarget", new object[]
						{
							ConfigBase.Translation[Enum.GetName(typeof(ToothPartType), this.m_processor.SourceScandata.PartType)]
						}), "CopyAndPasteToothProcessor.TargetError", MessageBoxImage.Hand, true);
						argsMayBeNull.IgnoreFurtherEvents = true;
						return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
					}
				}
				this.AdditionalClickMode = false;
				this.DisableMouseFollow(false);
				// Stays -1 when the segmented tooth already has a valid number, and -1 is passed
				// on to SetToothNumber. Only a -2 from FindTargetToothNumber skips the assignment
				// and reports KeptAlreadyExisting.
				int tooth = -1;
				if (this.m_processor.SegmentedTooth.Tooth == null || !ToothSorter.VALID_TOOTH_NUMBER(this.m_processor.SegmentedTooth.Tooth.ToothNumber))
				{
					tooth = this.FindTargetToothNumber(argsMayBeNull.ViewerObject as ToothPart, null);
				}
				if (tooth != -2)
				{
					this.SetToothNumber(tooth);
					return CopyAndPasteToothProcessorControl.MouseUpResult.AddedToothNrToCopy;
				}
				return CopyAndPasteToothProcessorControl.MouseUpResult.KeptAlreadyExisting;
			}
			// Outside mouse follow, a situ model cannot be picked as source when the target type
			// is also situ model.
			if (clickPart.PartType == ToothPartType.SimpleTeethModel && this.m_processor.CurrentTargetType == ToothPartType.SimpleTeethModel)
			{
				SolverenNotification.Show(ConfigBase.Translation.StringFormat("CopyAndPasteToothProcessor.SourceCannotBeTarget", new object[]
				{
					ConfigBase.Translation[Enum.GetName(typeof(ToothPartType), ToothPartType.SimpleTeethModel)]
				}), "CopyAndPasteToothProcessor.TargetError", MessageBoxImage.Hand, true);
				argsMayBeNull.IgnoreFurtherEvents = true;
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			if (!this.AllowedSourceParts.Contains(clickPart.PartType))
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// A part passes either as a source input type or as a reconstruction input type with
			// the checkbox ticked; a reconstruction type with the box unticked is rejected.
			if (!this.m_processor.GetSourceInputParts().Contains(clickPart.PartType) && (!this.m_processor.GetSourceReconstructionInputParts().Contains(clickPart.PartType) || this.chkCopyReconstruction.IsChecked != true))
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// A part this processor already modified and used as a copy result is refused only
			// when CopyAndPasteToothCanCopyReconstructions is negative.
			if (this.m_processor.GetModifiedParts().Contains(clickPart.PartType) && clickPart.GetProcessorsUsed(typeof(CopyAndPasteToothProcessor)) && ApplicationSettings.CopyAndPasteToothCanCopyReconstructions < 0)
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// From here on the event is consumed, even when a later check rejects the click.
			argsMayBeNull.IgnoreFurtherEvents = true;
			if (this.m_processor.SegmentedTeeth.Contains(clickPart))
			{
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// While an action runs, only Ctrl-clicks on the part being processed are queued; every
			// other click is dropped.
			if (base.AsyncAwaitHelper.IsRunning)
			{
				if (additionalMode && this.runningOnPart == clickPart)
				{
					this.enquedClicks.Add(argsMayBeNull);
				}
				return CopyAndPasteToothProcessorControl.MouseUpResult.InvalidInputState;
			}
			// Captured before the await so the lambda below uses this click's point.
			Vec3 clickLocation = argsMayBeNull.ObjectPartInfo.LocationGlobal;
			this.RaisePropertyChanged("DebugLastClickAllowed");
			// Marks the helper as running for the whole block, so clicks arriving meanwhile take
			// the queueing branch above.
			using (base.AsyncAwaitHelper.CreateTemporarySetRunning())
			{
				try
				{
					this.runningOnPart = clickPart;
					// Equality means Shift alone sets raw mode; Shift together with another
					// modifier does not, unless additional mode is on.
					this.RawMode = ((Keys)argsMayBeNull.ModifierKeys == Keys.Shift || additionalMode);
					this.CurrentSegmentIsMultiple = additionalMode;
					Viewer viewer2 = base.GetScene();
					viewer2.OnViewerKeyUp -= this.CopyAndPasteToothProcessorControl_OnViewerKeyUp;
					// Picking the situ model as source while the target is something else marks
					// the copy as taken from the situ.
					if (clickPart.PartType == ToothPartType.SimpleTeethModel && this.m_processor.CurrentTargetType != ToothPartType.SimpleTeethModel)
					{
						this.CopiedFromSitu = true;
						clickPart.SetColorAndOpacityByType();
					}
					// Reconstruction parts are copied synchronously without the async helper and
					// go straight into mouse follow.
					if (this.m_processor.GetSourceReconstructionInputParts().Contains(clickPart.PartType))
					{
						this.m_processor.CopyReconstruction(clickPart);
						this.EnableMouseFollow();
						this.UpdateEnabledModes();
					}
					else
					{
						// ConfigureAwait(true) resumes on the UI thread, which the control updates
						// below rely on.
						bool success = await base.AsyncAwaitHelper.callFuncAsync<bool>(() => this.m_processor.InteractiveProcessAction(clickPart, clickLocation)).ConfigureAwait(true);
						if (success)
						{
							this.UpdateEnabledModes();
							// One queued click is replayed per success. BeginInvoke runs it only
							// after this method returns and the running flag is released, so the
							// replay is not queued again.
							if (this.enquedClicks.Count > 0)
							{
								ViewerMouseEventArgs nextClick = this.enquedClicks.First<ViewerMouseEventArgs>();
								this.enquedClicks.Remove(nextClick);
								_ = this.Dispatcher.BeginInvoke(new Action(() => this.OnMouseUpObject(nextClick)), Array.Empty<object>()).Task;
							}
							else if (this.MouseFollowAllowed)
							{
								this.EnableMouseFollow();
							}
							else if (this.m_processor.CurrentTargetType != ToothPartType.SimpleTeethModel || this.ExtractionModeSelected)
							{
								// Runs when the target is not a situ model, or when extraction
								// mode is selected.
								this.UndoEnabled = true;
								if (!this.ExtractionModeSelected)
								{
									this.CopiedFromSitu = true;
								}
								// -1 means no target number was found, -2 means an existing copy
								// was replaced, and 0 or more is the tooth number to assign. The
								// number is only searched for when the segmented tooth has no
								// valid number; otherwise it stays -3 and the copy is kept.
								int targetToothNumber = -3;
								if (this.m_processor.SegmentedTooth.Tooth == null || !ToothSorter.VALID_TOOTH_NUMBER(this.m_processor.SegmentedTooth.Tooth.ToothNumber))
								{
									targetToothNumber = this.FindTargetToothNumber(argsMayBeNull.ViewerObject as ToothPart, this.m_processor.ObjectsUnderMouseOnClick);
								}
								if (targetToothNumber == -2)
								{
									this.UpdateEnabledModes();
									return CopyAndPasteToothProcessorControl.MouseUpResult.ReplacedAlreadyExisting;
								}
								if (targetToothNumber >= 0)
								{
									this.SetToothNumber(targetToothNumber);
								}
								// With no match and no popup open, the new copy is undone through
								// the undo button handler; with a popup open it falls through and
								// counts as CreatedNewCopy.
								if (targetToothNumber == -1 && !this.PopupIsOpen)
								{
									this.undoClickButton_Click(this, new RoutedEventArgs());
									return CopyAndPasteToothProcessorControl.MouseUpResult.KeptAlreadyExisting;
								}
							}
							this.UpdateEnabledModes();
							return CopyAndPasteToothProcessorControl.MouseUpResult.CreatedNewCopy;
						}
						// A failure discards all queued clicks so none replay against the failed
						// state.
						this.enquedClicks.Clear();
						if (!ignoreErrors)
						{
							// A processor error message leads to the margin tab; without one, a
							// generic segmentation failure leads to the segmentation correction
							// tab.
							if (!string.IsNullOrEmpty(this.m_processor.CreateSegmentError))
							{
								SolverenNotification.Show(this.m_processor.CreateSegmentError, "CopyAndPasteToothProcessor.SourceError", MessageBoxImage.Hand, true);
								this.SwitchToTab(this.tabMargin);
							}
							else
							{
								SolverenNotification.Show(ConfigBase.Translation["ToothSegmentationProcessorControl.AutoSegmentationFailed"], "CopyAndPasteToothProcessor.SourceError", MessageBoxImage.Hand, true);
								this.SwitchToTab(this.tabSegmentationCorrection);
							}
						}
						// Both correction tabs are enabled even when ignoreErrors hides the
						// message.
						this.tabSegmentationCorrection.IsEnabled = true;
						this.tabMargin.IsEnabled = true;
						return CopyAndPasteToothProcessorControl.MouseUpResult.CopyFailed;
					}
				}
				catch (ToothProcessorException ex)
				{
					// After either message, control leaves the try, passes the finally, and
					// returns CopyFailed.
					if (!ignoreErrors)
					{
						if (ex.WhatWentWrong.Contains("InlayNotSupported"))
						{
							SolverenNotification.Show(ConfigBase.Translation["CopyAndPasteProcessor.InlayModelUnsupported.Caption"], ConfigBase.Translation["CopyAndPasteToothProcessor.TargetError"], MessageBoxImage.Hand, true);
						}
						else
						{
							SolverenNotification.Show(ConfigBase.Translation["CopyAndPasteToothProcessor.ErrorOcclusal"], "", MessageBoxImage.Exclamation, true);
						}
					}
				}
				finally
				{
					// Cleared in every case so later Ctrl-clicks are not queued against a part
					// that is no longer being processed.
					this.runningOnPart = null;
				}
			}
			return CopyAndPasteToothProcessorControl.MouseUpResult.CopyFailed;
		}

		public async Task PrepareForStartProcessor()
		{
			// Flags are saved before anything below changes visibility, opacity or mouse
			// colliders.
			this.SaveTransparencyAndMouseColliderFlag();
			base.SaveVisibilityFlags(true);
			base.SetHintPosition();
			// A positive setting forces the box on, while zero or negative derive it from the
			// margin influence distance. Only zero shows the box. Example: setting 0 and distance
			// 0.3 gives checked and visible; a null distance reads as 0 and gives unchecked.
			if (ApplicationSettings.CopyAndPasteToothCanCopyReconstructions > 0)
			{
				this.chkCopyReconstruction.IsChecked = new bool?(true);
			}
			else
			{
				double? influenceDistance = IProcessor.GetCommonParameterForTeeth(base.GetJaw().Teeth, ConstructionParam.MARGIN_LINE_POINTBASED_INFLUENCE_DISTANCE);
				this.chkCopyReconstruction.IsChecked = new bool?(influenceDistance.GetValueOrDefault() > 0.0);
			}
			this.chkCopyReconstruction.Visibility = ((ApplicationSettings.CopyAndPasteToothCanCopyReconstructions == 0) ? Visibility.Visible : Visibility.Collapsed);
			this.ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.VIS3D_MESHTFORM_SURFACE_AVERAGE_NUM_ITERATIONS, this.brushSizeSlider, false);
			this.ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.Vis3DExtractNeighbourMaterial, this.additionalExtractionSlider, false);
			this.ConfigureValueSliderFromParam(this.m_processor.ApplicableTeeth, ConstructionParam.MAX_COLLAPSE_GINGIVA_DISTANCE, this.collapseGingivaSlider, false);
			this.InitializeUndoRedoControls();
			// Source input parts and preparations are shown first so they can be clicked as
			// sources.
			foreach (ToothPart toothPart in base.GetJaw().AllPartsOfTypes(this.m_processor.GetSourceInputParts().Join(ToothPartTypeCollection.Preparations)))
			{
				toothPart.Visible = true;
			}
			Tooth currentTooth = this.CurrentTooth;
			// With a current tooth of known jaw side, parts meant for full opacity get 1.0. Every
			// other part is hidden, except the current tooth's implant parts loaded from the
			// library.
			if (currentTooth != null && currentTooth.IsUpper != null)
			{
				foreach (ToothPart toothPart2 in base.GetJaw().AllParts)
				{
					if (this.IsPartToPrepareWithFullOpacity(toothPart2))
					{
						toothPart2.Opacity = 1.0;
					}
					else if (toothPart2.Tooth != this.CurrentTooth || !ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains(toothPart2.PartType))
					{
						toothPart2.Visible = false;
					}
				}
			}
			else
			{
				Jaw jaw = base.GetJaw();
				ToothPartTypeCollection toothPartTypeCollection = new ToothPartTypeCollection();
				toothPartTypeCollection.Add(ToothPartType.PreparationLine);
				foreach (ToothPart toothPart3 in jaw.AllPartsOfTypes(toothPartTypeCollection))
				{
					toothPart3.Visible = false;
				}
			}
			// Applied after the manual changes above, so these defaults can override them.
			this.ApplyDefaultVisibilitiesOpacitiesAndMouseColliderStates();
			if (ApplicationSettings.ImplantPlanningMode && !ImplantPlanningHelper.DisallowOpeningOfSecondaryViews)
			{
				ImplantPlanningProcessorBase.SetImplantPlanningViewUserArrangementsFromFile(this.m_processor.ProcessorName, ImplantPlanningVisualizationPreset.StandardCAD);
			}
			// Margin lines never take mouse hits, so clicks reach the parts beneath them.
			foreach (ToothPart toothPart4 in base.GetJaw().AllPartsOfType(ToothPartType.MarginLine))
			{
				toothPart4.IsMouseCollider = MouseColliderState.Never;
			}
			this.m_processor.PrepareAction();
			base.ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
			base.ProcessorAsyncSettings.RenderCopiesForModifiedParts = false;
			base.ProcessorAsyncSettings.EnableViewerObjectInteraction = true;
			base.InitializeAsyncHelper();
			// While an action runs, the tab control is disabled, so the user cannot switch tabs
			// mid-action, the apply buttons are hidden and the progress bars are shown.
			base.AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>
			{
				this.tabControl
			};
			base.AsyncAwaitHelper.HideTheseControlsWhileRunning = new List<FrameworkElement>
			{
				this.applyCorrectionButton,
				this.applyMarginButton
			};
			base.AsyncAwaitHelper.ShowTheseControlsWhileRunning = new List<FrameworkElement>
			{
				this.progressBarAuto,
				this.progressBarMargin,
				this.progressBarCorrection
			};
			base.AsyncAwaitHelper.OnIsRunningChanged += this.callAsync_AsyncToggled;
			this.UpdateTouchScreenButtonToCustomStates(true, "", "", null, false);
			base.GetScene().SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates.Down, TouchScreenButtonActivationStates.Manual);
			// Each handler is removed before it is added so repeated preparation never subscribes
			// it twice.
			base.GetScene().MouseDoubleClick -= this.mouseDoubleClick;
			base.GetScene().MouseDoubleClick += this.mouseDoubleClick;
			base.GetScene().MouseLeave -= this.OnMouseLeave;
			base.GetScene().MouseLeave += this.OnMouseLeave;
			base.GetScene().OnTouchScreenInput -= this.LoadSingleToothmodelProcessorNewControl_OnTouchScreenInput;
			base.GetScene().OnTouchScreenInput += this.LoadSingleToothmodelProcessorNewControl_OnTouchScreenInput;
			// Mode 2 is chosen for an active extraction, mode 1 for mirroring and mode 0 for a
			// plain copy, following the active segment's state.
			if (this.m_processor.ActiveSegment != null)
			{
				if (this.m_processor.ActiveSegment.ExtractionModeActive)
				{
					this.SelectedMode = this._modes[2];
				}
				else if (this.m_processor.MouseFollowObject != null)
				{
					this.SelectedMode = (this.m_processor.MouseFollowObject.MirrorMode ? this._modes[1] : this._modes[0]);
				}
				else
				{
					// A segmented tooth stored with CopiedFromSitu set to 1 restores the situ flag
					// through the backing field and recolours the source scan.
					if (this.m_processor.ActiveSegment.SegmentedTooth != null && this.m_processor.ActiveSegment.SegmentedTooth.GetMeshData_Int("CopiedFromSitu") == 1)
					{
						this.SelectedMode = this._modes[0];
						this._CopiedFromSitu = true;
						this.m_processor.ActiveSegment.SourceScan.SetColorAndOpacityByType();
						this.UpdateCopyMirrorMode();
					}
					else
					{
						this.SelectedMode = (this.m_processor.IsMirrorModeSuggested ? this._modes[1] : this._modes[0]);
					}
				}
			}
			else
			{
				this.SelectedMode = (this.m_processor.IsMirrorModeSuggested ? this._modes[1] : this._modes[0]);
			}
			// Extended placement starts open only when it is shown as a checkbox and the
			// application setting asks for it.
			this.AdvancedPlacement = (this.ShowAdvancedAsCheckbox && ApplicationSettings.AlwaysShowExtendedPlacementDialog);
			this.RegisterClickEvents();
			this.SetTargetModeFromApplicationSetting(true);
			this.InitializeToothSelectionControl();
			this.UpdateTransparencyAndVisibilityFlag();
			this.RaisePropertyChanged("DebugLastClickAllowed");
			// In a wizard extraction with a provisional present, the stored segmentation centre is
			// looked up on the library pontic, then on the copied pontic.
			if (ApplicationSettings.ProvisionalPonticExtractInWizard && this.CurrentTooth != null && this.IsInsideWizard && this.m_processor is VirtualToothExtractionProcessor && this.CurrentTooth[ToothPartType.ProvisionalToothModel] != null)
			{
				ToothPart ponticPart = this.CurrentTooth[ToothPartType.LibraryPonticModel];
				Vec3? center = (ponticPart != null) ? ponticPart.GetMeshData_Point("ToothSegmentationCenter_" + this.CurrentTooth.ToothNumber.ToString(), true) : null;
				if (center == null)
				{
					ponticPart = this.CurrentTooth[ToothPartType.CopiedPonticModel];
					center = (ponticPart != null) ? ponticPart.GetMeshData_Point("ToothSegmentationCenter_" + this.CurrentTooth.ToothNumber.ToString(), true) : null;
				}
				if (center != null)
				{
					// The synthetic left click has no screen position (-1, -1) and targets the
					// stored centre, so mouseUp's left-button and hit-point checks pass.
					System.Windows.Forms.MouseEventArgs mouseEventArgs = new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, -1, -1, 0);
					ViewerMouseEventArgs nextClick = new ViewerMouseEventArgs(new ObjectPartInfo(ponticPart, true, center.Value), mouseEventArgs);
					this.m_processor.RestoreFromProvisionalCorrection = true;
					ToothPart provisionalPart = this.CurrentTooth[ToothPartType.ProvisionalToothModel];
					if (provisionalPart != null)
					{
						provisionalPart.Opacity = 0.5;
					}
					// Posted at Input priority, so the click is handled after this method has
					// finished wiring the handlers and the processor state.
					_ = this.Dispatcher.BeginInvoke(new Action(() =>
					{
						this.OnMouseUpObject(nextClick);
					}), DispatcherPriority.Input, Array.Empty<object>()).Task;
				}
			}
			// Awaited last, so the automatic preop step runs on the fully prepared control.
			await this.PrepareAutoPreopIfPossible();
		}

		/// <summary>
		/// Outcome of mouseUp; every rejected or ignored click maps to InvalidInputState, and a
		/// failed or thrown action maps to CopyFailed.
		/// </summary>
		private enum MouseUpResult
		{
			InvalidInputState,
			CreatedNewCopy,
			AddedToothNrToCopy,
			ReplacedAlreadyExisting,
			KeptAlreadyExisting,
			CopyFailed
		}
	}
}
