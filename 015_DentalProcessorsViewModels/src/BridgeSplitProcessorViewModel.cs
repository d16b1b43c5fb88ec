/*
 * Drives the bridge-splitting step, keeping its state in the processor's SplitModel and reading it
 * through injected services. Construction prepares the processor, selects the first movement mode
 * and keeps accept off until a split succeeds. PrepareControlActionAsync warns about unsuitable
 * bridges and decides whether existing splitters are reused, reapplied or cleared, and choosing a
 * splitter name loads and places one. SplitBridge splits the bridge and switches splitters off,
 * and UndoSplit reverses that. AcceptAsync restores part opacity, saves modified parts and may
 * resave the scene.
 */
using DentalProcessors.Models.Interface.BridgeSplit;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.BridgeSplit.Service;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.BridgeSplit.Services;
using DentalProcessors.ViewModels.Interface.BridgeSplit;
using DentalConfig.ViewModels;
using DentalConfig.Ioc;
using DentalProcessors.ViewModels.Interface;
using System.Collections.Generic;
using System;
using DentalData;
using DentalHelperLib;
using System.Windows.Input;
using DentalConfig;
using DentalGUIHelper;
using System.Threading.Tasks;
using DentalBaseDotNet;
using System.Linq;
using DentalConfig.Services.UI;
using System.ComponentModel;

namespace DentalProcessors.ViewModels
{
	public class BridgeSplitProcessorViewModel : ProcessorViewModelBase<IBridgeSplitProcessor>,
		IBridgeSplitProcessorViewModel, IUndoRedo
	{
		/// <summary>
		/// Each service is fetched from DependencyLocator when the object is built, and the
		/// internal setters allow another instance to be assigned afterwards.
		/// </summary>
		internal IBridgeSplitterFreeformingService SplitterFreeformingService { get; set; } = DependencyLocator.GetDependency<IBridgeSplitterFreeformingService>();
		internal IBridgeSplittingService BridgeSplittingService { get; set; } = DependencyLocator.GetDependency<IBridgeSplittingService>();
		internal ISaveModifiedPartsForConstructionService BridgeSplitSavingService { get; set; } = DependencyLocator.GetDependency<ISaveModifiedPartsForConstructionService>();
		internal IBridgeSplitterLoadingService BridgeSplitterLoadingService { get; set; } = DependencyLocator.GetDependency<IBridgeSplitterLoadingService>();
		internal IBridgeSplitterInBridgeService BridgeSplitterInBridgeService { get; set; } = DependencyLocator.GetDependency<IBridgeSplitterInBridgeService>();
		internal IUIMessagingService MessagingService { get; set; } = DependencyLocator.GetDependency<IUIMessagingService>();
		internal ITranslationProvider Translation { get; set; } = DependencyLocator.GetDependency<ITranslationProvider>();
		internal IBridgeSplitConfigService ConfigService { get; set; } = DependencyLocator.GetDependency<IBridgeSplitConfigService>();

		public IBridgeSplitDirectionSelectionViewModel DirectionSelectionViewModel { get; set; } = DependencyLocator.GetDependency<IBridgeSplitDirectionSelectionViewModel>();
		public IEnumerable<IBridgeSplitterMovementModeViewModel> MovementModes { get; set; } = DependencyLocator.GetDependency<IEnumerable<IBridgeSplitterMovementModeViewModel>>();

		public BridgeSplitProcessorViewModel(IBridgeSplitProcessor processor) : base(processor)
		{
			ConstructorInit();
		}

		/// <summary>
		/// The property initializers still run first and query DependencyLocator, but the passed
		/// values replace them before ConstructorInit reads them.
		/// </summary>
		internal BridgeSplitProcessorViewModel(IBridgeSplitProcessor processor,
			IBridgeSplitDirectionSelectionViewModel directionSelectionViewModel,
			IEnumerable<IBridgeSplitterMovementModeViewModel> movementModes) : base(processor)
		{
			this.DirectionSelectionViewModel = directionSelectionViewModel;
			this.MovementModes = movementModes;
			ConstructorInit();
		}

		/// <summary>
		/// MovementModes must hold at least one entry, since First throws on an empty sequence.
		/// Only the first mode is selected and subscribed, so only its Selected changes reach the
		/// handler that calls PrepareSplitterForFreeforming.
		/// </summary>
		private void ConstructorInit()
		{
			this.m_processor.PrepareAction();

			this.MovementModes.First().Selected = true;
			this.MovementModes.First().PropertyChanged += BridgeSplitProcessorViewModel_PropertyChanged;

			this.DirectionSelectionViewModel.Load(this.m_processor.SplitModel);

			AcceptEnabled = false;
		}

		/// <summary>
		/// Freeform settings on the split model are reset first. Base disposal and clearing
		/// Processor sit in finally, so they happen even if that reset throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (null == this.m_processor)
			{
				return;
			}

			try
			{
				this.SplitterFreeformingService.ResetFreeformSettings(this.m_processor.SplitModel);
			}
			finally
			{
				base.Dispose(disposing);

				this.Processor = null;
			}
		}

		/// <summary>
		/// The suitability warning does not stop the flow. With no existing splitters the method
		/// returns before any property notification. Clear removes the bridge's splitters. Reuse
		/// and Reapply reactivate them and switch them on, using movement mode 0 when none is
		/// selected, and Reapply then splits at once.
		/// </summary>
		public override async Task PrepareControlActionAsync()
		{
			if (!BridgeSplittingService.PartIsValidForBridgeSplit(this.m_processor.SplitModel))
				MessagingService.SolverenNotificationShow("FreeformAttachmentTargetNotSuitableWarningHelp",
					"FreeformAttachmentTargetNotSuitableWarning", PromptImage.Warning, true);

			var reUseOption = this.AskUserToReuseSplitters();

			switch (reUseOption)
			{
				case BridgeSplitReuseOption.NoneExisting:
					// When no Splitter already exists -> default 
					return;
				case BridgeSplitReuseOption.Clear:
					BridgeSplitterInBridgeService.ClearExistingSplittersForBridge(this.m_processor.SplitModel.CurrentBridge);
					break;
				case BridgeSplitReuseOption.Reuse:
				case BridgeSplitReuseOption.Reapply:
					this.SplitterFreeformingService.ReactivateExistingSplitters(this.m_processor.SplitModel);
					this.SplitterFreeformingService.ToggleExistingSplitters(true, this.m_processor.SplitModel, this.SelectedMovementMode ?? 0);
					RaisePropertyChanged(nameof(this.IsSplitterActive));
					break;
			}

			if (reUseOption == BridgeSplitReuseOption.Reapply)
			{
				await this.SplitBridge();
			}

			RaisePropertyChanged(nameof(this.CanSetInsertionDirection));
			RaisePropertyChanged(nameof(this.AppliedSplitterLibraryIsUnknown));
			RaisePropertyChanged(nameof(this.MultipleSplittersAppliedHint));
		}

		/// <summary>
		/// The passed processor's ApplicableTeeth are copied into the split model before
		/// PrepareControlActionAsync runs, and that method asks the reuse question again.
		/// </summary>
		public override async Task ReattachExistingProcessorAsync(IProcessor processor)
		{
			this.ReattachExistingProcessor(processor);
			this.m_processor.SplitModel.ApplicableTeeth = processor.ApplicableTeeth;
			await PrepareControlActionAsync();
		}

		public override bool Reject()
		{
			this.m_processor.UndoAction();
			return true;
		}

		/// <summary>
		/// Parts that are null or already disposed as viewer objects are skipped when resetting
		/// opacity. Saving runs through AsyncAwaitHelper with its WatchDog and is keyed by the
		/// processor's type name. The scene is resaved only if saving returned true and
		/// ResaveSceneAfterSaveModifiedParts is set. The method returns true even when saving
		/// fails.
		/// </summary>
		public override async Task<bool> AcceptAsync()
		{
			if (null != this.Processor)
			{
				var containedParts = this.m_processor.GetAllPartsToModify();

				foreach (var containedPart in containedParts)
				{
					if (null == containedPart || containedPart.IsDisposedViewerObject)
						continue;

					// Reset transparency
					containedPart.Opacity = 1.0;
				}
			}

			var saved = await this.AsyncAwaitHelper.callFuncAsync(
				() => BridgeSplitSavingService.SaveModifiedParts(this.m_processor.GetType().ToString(),
				this.m_processor.GetModifiedParts(), this.m_processor.GetAllPartsToModify(),
				AsyncAwaitHelper.WatchDog));

			if (saved && ConfigService.ResaveSceneAfterSaveModifiedParts)
			{
				await this.AutoSaveSceneToProjectDirForProcessorAsync();
			}

			return true;
		}

		/// <summary>
		/// Returns false when there is no processor or either bridge part is missing. Returns true
		/// without asking when askUserQuestion is false. Otherwise returns the answer to the save
		/// question for both parts.
		/// </summary>
		public override bool? DoesControlWriteDataToHardDiscOnAccept(bool askUserQuestion)
		{
			if (null == this.Processor ||
				null == this.m_processor.SplitModel.BridgePart1
				|| null == this.m_processor.SplitModel.BridgePart2)
				return false;

			if (askUserQuestion == false) return true;

			return ShowAskSaveModifiedPartsToOutputFilesQuestion(new List<ToothPart>
			{
				m_processor.SplitModel.BridgePart1,
				m_processor.SplitModel.BridgePart2
			});
		}

		public bool CanSetInsertionDirection
		{
			get => ConfigService.BridgeSplitEnableSetInsertionFromView && !this.m_processor.SplitModel.ReappliedSplits;
		}

		public object Model
		{
			get => this.m_processor.SplitModel;
		}

		public ToothPart CurrentBridge
		{
			get => this.m_processor.SplitModel.CurrentBridge;
		}

		/// <summary>
		/// The splitter names are loaded on first read and cached for the life of this object.
		/// </summary>
		private IEnumerable<string> _splitters;
		public IEnumerable<string> Splitters
		{
			get => _splitters ??= BridgeSplitterLoadingService.GetSplitterNames();
		}

		/// <summary>
		/// The getter reads the name found on the current bridge rather than a stored value, so
		/// after a failed load the final notification makes the view show the splitter that is
		/// actually found there.
		/// </summary>
		public string SelectedSplitter
		{
			get => BridgeSplitterInBridgeService.FindExistingSplitterNameForBridge(this.m_processor.SplitModel.CurrentBridge);

			set
			{
				// Null or empty names are ignored without any notification.
				if (value == null || string.IsNullOrEmpty(value))
					return;

				using var wait = new HourGlassHolder();

				try
				{
					this.SplitterFreeformingService.ResetFreeformSettings(this.m_processor.SplitModel);

					BridgeSplitterLoadingService.LoadAndPlaceSplitter(this.m_processor.SplitModel, GetScene(), value);

					// Splitters are switched on only when loading left a BridgeSplitter in the
					// model.
					this.SplitterFreeformingService.ToggleExistingSplitters(this.m_processor.SplitModel.BridgeSplitter != null,
						this.m_processor.SplitModel, this.SelectedMovementMode ?? 0);

					RaisePropertyChanged(nameof(this.IsSplitterActive));
				}
				catch (ToothProcessorException)
				{
					this.MessagingService.ShowMessageBox(Translation["BridgeSplitterFileInvalid"] + "\n" + value);
				}
				catch (Exception)
				{
					this.MessagingService.ShowMessageBox(Translation["BridgeSplitterFileBroken"] + ":" + value);
				}

				RaisePropertyChanged(nameof(this.SelectedSplitter));
			}
		}

		/// <summary>
		/// The check is made per processor type name, the same key that is used when saving.
		/// </summary>
		public bool IsSplitterActive
		{
			get => this.SplitterFreeformingService.IsAnySplitterActive(this.m_processor.SplitModel, this.m_processor.GetType().ToString());
		}

		/// <summary>
		/// The value is null when no movement mode is selected, and callers then fall back to mode
		/// 0.
		/// </summary>
		public BridgeSplitterMovementMode? SelectedMovementMode
		{
			get => this.MovementModes.FirstOrDefault(mode => mode.Selected)?.MovementType;
		}

		/// <summary>
		/// True when splits were reapplied or when the service reports the model as split. If
		/// BridgeSplittingService is null, this part counts as false.
		/// </summary>
		public bool IsSplit
		{
			get => this.m_processor.SplitModel.ReappliedSplits || (BridgeSplittingService?.IsSplit(this.m_processor.SplitModel) ?? false);
		}

		public bool IsSplitWithoutReapply
		{
			get => this.IsSplit && !this.m_processor.SplitModel.ReappliedSplits;
		}

		public string MultipleSplittersAppliedHint
		{
			get => this.BridgeSplitterInBridgeService.SplitterNamesWithToothNumberForBridgeIfMultipleExisting(this.m_processor.SplitModel.CurrentBridge);
		}

		public bool ReappliedMultipleSplitsWithKnownLibrary
		{
			get => this.m_processor.SplitModel.ReappliedSplits && !this.AppliedSplitterLibraryIsUnknown;
		}

		/// <summary>
		/// Example: splits were reapplied but no splitter name can be found for the bridge, so the
		/// library is unknown and ReappliedMultipleSplitsWithKnownLibrary is false.
		/// </summary>
		public bool AppliedSplitterLibraryIsUnknown
		{
			get => this.SelectedSplitter == null && this.m_processor.SplitModel.ReappliedSplits;
		}

		public void UpdateSplitterAfterMouseInteraction()
		{
			this.SplitterFreeformingService.UpdateSplitterOrientationFromTransformation(this.m_processor.SplitModel);
		}

		public void SetSplitterWasRotatedFreely()
		{
			this.m_processor.SplitModel.SplitterWasRotatedFreely = true;
		}

		/// <summary>
		/// Undo maps onto UndoSplitCommand and succeeds only when IsSplit allows it. Redo is never
		/// supported here.
		/// </summary>
		bool IUndoRedo.Undo()
		{
			if (!this.UndoSplitCommand.CanExecute(null))
			{
				return false;
			}

			this.UndoSplitCommand.Execute(null);
			return true;
		}

		bool IUndoRedo.Redo()
		{
			return false;
		}

		/// <summary>
		/// Reacts only to Selected changes, and ignores them when no mode ends up selected, such as
		/// after the only selected mode is cleared.
		/// </summary>
		private void BridgeSplitProcessorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(IBridgeSplitterMovementModeViewModel.Selected))
				return;

			if (!this.SelectedMovementMode.HasValue)
				return;

			this.SplitterFreeformingService.PrepareSplitterForFreeforming(this.SelectedMovementMode.Value, this.m_processor.SplitModel);
			RaisePropertyChanged(nameof(this.IsSplitterActive));
		}

		/// <summary>
		/// The number returned by MultiMessageBoxShow is cast to this type, so 0, 1 and 2 become
		/// Reuse, Reapply and Clear. The value -1 marks a bridge without splitters, where no dialog
		/// is shown.
		/// </summary>
		internal enum BridgeSplitReuseOption
		{
			NoneExisting = -1,
			Reuse = 0,
			Reapply = 1,
			Clear = 2
		}

		/// <summary>
		/// With BridgeSplitReapplyMessageBoxOptions set to 2 the first item gets a true fourth
		/// argument, and with 1 the second item does. With 0 or less no dialog is shown and Clear
		/// is returned, so existing splitters are removed.
		/// </summary>
		private BridgeSplitReuseOption AskUserToReuseSplitters()
		{
			var reuseSplittersForBridge = BridgeSplitterInBridgeService.FindExistingSplittersForBridge(this.m_processor.SplitModel.CurrentBridge);
			if (reuseSplittersForBridge == null || reuseSplittersForBridge.Count() < 1)
			{
				// No splitter exists yet for this bridge
				return BridgeSplitReuseOption.NoneExisting;
			}

			var reapplyOption = new MultiMessageBoxItemData(Translation["BridgeSplitProcessor.Reapply.Reuse.Title"], Translation["BridgeSplitProcessor.Reapply.Reuse.Description"], ConfigBase.Icon["Redo"], ConfigService.BridgeSplitReapplyMessageBoxOptions == 2);
			var reuseOption = new MultiMessageBoxItemData(Translation["BridgeSplitProcessor.Reapply.Ok.Title"], Translation["BridgeSplitProcessor.Reapply.Ok.Description"], ConfigBase.Icon["Redo"], ConfigService.BridgeSplitReapplyMessageBoxOptions == 1);
			var clearOption = new MultiMessageBoxItemData(Translation["BridgeSplitProcessor.Reapply.Clear.Title"], Translation["BridgeSplitProcessor.Reapply.Clear.Description"], ConfigBase.Icon["ClearIcon"]);
			var options = new List<MultiMessageBoxItemData>
			{
				reapplyOption,
				reuseOption,
				clearOption
			};

			if (ConfigService.BridgeSplitReapplyMessageBoxOptions > 0)
				return (BridgeSplitReuseOption)this.MessagingService.MultiMessageBoxShow(Translation["BridgeSplitProcessor.Reapply.Title"], Translation["BridgeSplitProcessor.Reapply.Description"], options);

			return BridgeSplitReuseOption.Clear;
		}

		/// <summary>
		/// The command can execute only while a splitter is active.
		/// </summary>
		private ICommand _splitBridgeCommand;
		public ICommand SplitBridgeCommand
		{
			get => _splitBridgeCommand
				?? (_splitBridgeCommand = new RelayCommand(
					async obj => await this.SplitBridge(),
					obj => this.IsSplitterActive));
		}

		/// <summary>
		/// Splitting runs through AsyncAwaitHelper with its WatchDog. A non-OK result only shows a
		/// message and leaves accept off. Success switches splitters off, refreshes the split flags
		/// and enables accept. A user break returns quietly, while a ToothProcessorException first
		/// undoes the action and then reports the failure.
		/// </summary>
		private async Task SplitBridge()
		{
			if (!this.IsSplitterActive || null == this.m_processor.SplitModel.CurrentBridge)
			{
				return;
			}

			try
			{
				var retVal = await this.AsyncAwaitHelper.callFuncAsync(() =>
				this.BridgeSplittingService.SplitBridge(this.m_processor.SplitModel,
					AsyncAwaitHelper.WatchDog));

				if (retVal != RetVal.OK)
				{
					this.MessagingService.ShowMessageBox(Translation["BridgeSplitFailed"]);
					return;
				}

				this.SplitterFreeformingService.ToggleExistingSplitters(false, this.m_processor.SplitModel, this.SelectedMovementMode ?? 0);
				RaisePropertyChanged(nameof(this.IsSplitterActive));
				RaisePropertyChanged(nameof(this.IsSplit));
				RaisePropertyChanged(nameof(this.IsSplitWithoutReapply));

				AcceptEnabled = true;
			}
			catch (UserBreakException)
			{
				return;
			}
			catch (ToothProcessorException)
			{
				this.m_processor.UndoAction(true);
				this.MessagingService.ShowMessageBox(Translation["BridgeSplitFailed"]);
			}
		}

		private ICommand _undoSplitCommand;
		public ICommand UndoSplitCommand
		{
			get => _undoSplitCommand
				?? (_undoSplitCommand = new RelayCommand(
					obj => this.UndoSplit(),
					obj => IsSplit));
		}

		/// <summary>
		/// Undoes the split, reactivates the splitters and clears ReappliedSplits so that IsSplit
		/// then depends only on the splitting service. It then switches the splitters back on with
		/// the selected movement mode.
		/// </summary>
		private void UndoSplit()
		{
			if (null == this.m_processor?.SplitModel.CurrentBridge)
			{
				return;
			}

			using var wait = new HourGlassHolder();

			this.m_processor.UndoAction(true);
			this.SplitterFreeformingService.ReactivateExistingSplitters(this.m_processor.SplitModel);

			this.m_processor.SplitModel.ReappliedSplits = false;

			this.SplitterFreeformingService.ToggleExistingSplitters(true, this.m_processor.SplitModel, this.SelectedMovementMode ?? 0);
			RaisePropertyChanged(nameof(this.IsSplitterActive));
			RaisePropertyChanged(nameof(this.IsSplit));
			RaisePropertyChanged(nameof(this.IsSplitWithoutReapply));
		}
	}
}
