/*
 * Holds the mode, target-type and view-default state of the copy-and-paste tooth control. Three
 * modes (copy, mirror, extract) and four target types sit in fixed-order collections. Modes
 * exposes only enabled modes, and each Mode's IsActive flag marks the current selection.
 * UpdateEnabledModes recomputes IsEnabled and IsCurrentlyEnabled for modes and targets from
 * application settings, the processor type, the current teeth and the active segment. It then
 * repairs the selected mode and target and raises change notifications. The hint properties derive
 * text and an icon key from click, popup and mouse-follow state, and UpdateHints pushes them to
 * the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
	{
		private bool _segmentationPaintingRunning = false;

		/// <summary>
		/// The setter casts, so an IProcessor that is not a CopyAndPasteToothProcessor throws
		/// InvalidCastException. It then raises UndoRedoControlInformation so bindings re-read undo
		/// state for the new processor.
		/// </summary>
		public override IProcessor Processor
		{
			get
			{
				return m_processor;
			}
			set
			{
				m_processor = (CopyAndPasteToothProcessor)value;

				RaisePropertyChanged("UndoRedoControlInformation");
			}
		}

		public override string Title
		{
			get
			{
				// Exact type comparison, so a subclass of VirtualToothExtractionProcessor gets the
				// copy-and-paste title. Requires Processor to be set first.
				if (m_processor.GetType() == typeof(VirtualToothExtractionProcessor))
				{
					return DentalConfig.ConfigBase.Translation["DentalProcessors.VirtualToothExtractionProcessor.Title"];
				}

				return DentalConfig.ConfigBase.Translation["DentalProcessors.CopyAndPasteToothProcessor.Title"];
			}
		}

		/// <summary>
		/// Order is relied on by index: 0 is copy, 1 is mirror, 2 is extract. UpdateCopyMirrorMode,
		/// MirrorModeEnabled and UpdateEnabledModes address entries this way. Mirror starts as the
		/// active mode. The translations and the extraction setting are read once, when the control
		/// is constructed.
		/// </summary>
		List<Mode> _modes = new List<Mode> {
			new Mode { ModeType = ModeType.Copy, ImageKey = "CopyTooth", Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.ModeCopy"]},
			new Mode { ModeType = ModeType.Mirror, ImageKey="MirrorTooth", Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.ModeMirror"], IsActive = true},
			new Mode { ModeType = ModeType.Extract, ImageKey="ExtractToothIcon", Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.ModeExtract"], IsEnabled = DentalData.Config.ApplicationSettings.CopyAndPasteExtractionModesEnabled},
		};

		public List<Mode> Modes
		{
			get
			{
				if (_modes == null)
				{
					return new List<Mode>();
				}

				// A new filtered list is built on each read, so SelectedMode only ever sees
				// enabled modes.
				return _modes.Where(m => m.IsEnabled).ToList();
			}
		}

		public Mode SelectedMode
		{
			get
			{
				// Returns null when the mode flagged active has been disabled, because disabled
				// modes are filtered out first.
				return Modes.FirstOrDefault(m => m.IsActive == true);
			}
			set
			{
				// Values that are not enabled modes are ignored. This includes null, since the
				// list built from _modes holds no null entries.
				if (Modes.Contains(value) == false)
				{
					return;
				}
				// Clears IsActive on disabled modes too, so at most one mode stays flagged active.
				foreach (var mode in _modes)
				{
					mode.IsActive = false;
				}
				if (value != null)
				{
					value.IsActive = true;
				}
			}
		}
		private CopyAndPasteToothProcessor m_processor;
		private bool _ignoreUncheckEvent = false;

        bool IUndoRedo.Undo()
        {
			// Forwards to the undo button's handler only when the control and the button are both
			// visible and enabled. In every other case it reports the undo as not handled.
			if(!IsVisible || !IsEnabled || undoClickButton.IsVisible == false || undoClickButton.IsEnabled == false)
			{ return false; }

			undoClickButton_Click(null, null);
			return true;
        }
        bool IUndoRedo.Redo()
        {
			// Redo is never handled here.
			return false;
        }

        bool _CopiedFromSitu = false;
		public bool CopiedFromSitu
		{
			get { return _CopiedFromSitu; }
			set
			{
				// UpdateCopyMirrorMode runs on every assignment, even when the value does not
				// change.
				_CopiedFromSitu = value;

				UpdateCopyMirrorMode();
			}
		}

		public bool MouseFollow
		{
			get
			{
				if (m_processor == null ||
					mouseFollowObject == null ||
					mouseFollowObject.Part == null)
				{
					return false;
				}
				// True only while the follow object is active and carries this processor's
				// segmented tooth. Any other part means no follow.
				return mouseFollowObject.IsActive && mouseFollowObject.Part == m_processor.SegmentedTooth;
			}
			set
			{
				if (value == true)
				{
					EnableMouseFollow();
				}
				else
				{
					DisableMouseFollow(false);
				}
			}
		}

		public bool MouseFollowAllowed
		{
			get
			{
				// Mouse follow is not offered for teeth copied from the situ scan or in
				// extraction.
				return !CopiedFromSitu && !ExtractionModeSelected;
			}
		}

		public override ToothPartTypeCollection DefaultInvisibleToothParts
		{
			get
			{
				ToothPartTypeCollection invisible = base.DefaultInvisibleToothParts;
				// In implant planning mode the base set is replaced. Every part except the source
				// input parts is hidden, the segmentation line is kept visible, and meshes
				// extracted from DICOM data are hidden.
				if (DentalData.Config.ApplicationSettings.ImplantPlanningMode == true)
				{
					invisible = ToothPartTypeCollection.All.Minus(m_processor.GetSourceInputParts());
					invisible.Remove(ToothPartType.SegmentationLine);
					invisible.AddRange((IEnumerable<ToothPartType>)ToothPartTypeCollection.MeshesExtractedFromDicomData);
				}
				return invisible;
			}
		}

		public override ToothPartTypeCollection DefaultVisibleToothParts
		{
			get
			{
				// Complement of DefaultInvisibleToothParts: source input parts plus the
				// segmentation line, without the DICOM-extracted meshes.
				ToothPartTypeCollection visible = base.DefaultVisibleToothParts;
				if (DentalData.Config.ApplicationSettings.ImplantPlanningMode == true)
				{
					visible = m_processor.GetSourceInputParts();
					visible.Add(ToothPartType.SegmentationLine);
					visible.RemoveCollection(ToothPartTypeCollection.MeshesExtractedFromDicomData);
				}
				return visible;
			}
		}

		public override List<Type> DefaultInvisibleViewerObjects
		{
			get
			{
				List<Type> invisible = base.DefaultInvisibleViewerObjects;
				if (DentalData.Config.ApplicationSettings.ImplantPlanningMode == true)
				{
					invisible.Add(typeof(DicomScan));
					invisible.Add(typeof(SplineCurveDrawingInterface));
					invisible.Add(typeof(TextObject));
					invisible.Add(typeof(CanvasObject));
				}
				return invisible;
			}
		}

		public override Dictionary<ToothPartType, Double> DefaultOpacitiesToothParts
		{
			get
			{
				// Dictionary.Add throws ArgumentException if the base dictionary already holds an
				// opacity for one of the source input parts.
				Dictionary<ToothPartType, Double> opacities = base.DefaultOpacitiesToothParts;
				if (DentalData.Config.ApplicationSettings.ImplantPlanningMode == true)
				{
					foreach (var item in m_processor.GetSourceInputParts())
					{
						opacities.Add(item, 0.9);
					}
				}
				return opacities;
			}
		}

			private List<ViewerMouseEventArgs> enquedClicks = new List<ViewerMouseEventArgs>();

		public CopyAndPasteToothProcessorControl()
		{
			this.InitializeComponent();

			// Bindings in the markup resolve against this control's own properties, such as Modes
			// and ActiveHint.
			DataContext = this;
		}

		private Thumb thumb = new Thumb { Width = 0, Height = 0 };

		public void ConfigureIcon(object sender, EventArgs args)
		{
			// The image key comes from the Image's Tag.
			var image = sender as Image;
			VisualTreeConfigurator.CreateAndConfigureImageSource(image, image.Tag as String);
		}

		public Boolean ExtractionModeChanged
		{
			get
			{
				// Compares the last applied mode, _ActiveMode, with the current selection. Copy to
				// Mirror gives false. Mirror to Extract or Extract to Copy gives true. With
				// nothing applied yet, any selection counts as a change.
				if (_ActiveMode == null && SelectedMode != null)
				{
					return true;
				}
				else if (_ActiveMode != null && SelectedMode != null)
				{
					if (_ActiveMode.ModeType != SelectedMode.ModeType && (_ActiveMode.ModeType == ModeType.Extract || SelectedMode.ModeType == ModeType.Extract))
					{
						return true;
					}
				}
				else
				{
					// With no current selection, it reports a change only when the previous mode
					// was extract.
					if (_ActiveMode != null && _ActiveMode.ModeType == ModeType.Extract)
					{
						return true;
					}
					else if (SelectedMode != null && SelectedMode.ModeType == ModeType.Extract)
					{
						return true;
					}
				}
				return false;
			}
		}

		public Boolean MultipleModesAvailable
		{
			get
			{
				return Modes.Count() > 1;
			}
		}

		public Boolean CopyModeActive
		{
			get
			{
				return SelectedMode != null && SelectedMode.ModeType == ModeType.Copy;
			}
		}

		public Boolean MirrorModeActive
		{
			get
			{
				return SelectedMode != null && SelectedMode.ModeType == ModeType.Mirror;
			}
		}

		public Boolean MirrorModeEnabled
		{
			get
			{
				// Reads the mirror entry's IsEnabled flag, not IsCurrentlyEnabled.
				return _modes[1].IsEnabled;
			}
		}

		public Boolean ExtractionModeSelected
		{
			get
			{
				// Uses "is", so subclasses of the extraction processor count too, unlike the exact
				// type check in Title.
				if (m_processor != null && m_processor is VirtualToothExtractionProcessor)
				{
					return true;
				}
				return SelectedMode != null && SelectedMode.ModeType == ModeType.Extract;
			}
		}

		/// <summary>
		/// The last mode that ExtractionModeChanged compares against.
		/// </summary>
		private Mode _ActiveMode = null;
		/// <summary>
		/// While true, UpdateEnabledModes returns without changing anything.
		/// </summary>
		private Boolean _updateModesLocked = false;
		private bool additionalClickMode;

		private void UpdateCopyMirrorMode()
		{
			// A situ copy forces copy mode and greys out mirror. The copy selection only takes
			// effect if copy is enabled, because the SelectedMode setter ignores other values.
			if (_CopiedFromSitu)
			{
				SelectedMode = _modes[0];
				_modes[1].IsCurrentlyEnabled = false;
			}
			else
			{
				_modes[1].IsCurrentlyEnabled = true;

				if (!ExtractionModeSelected)
				{
					SetMouseFollowObjectBinding(true);
				}
			}
		}

		async private void RadioButtonMode_Checked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
			{ return; }

			// Each radio button's DataContext is the Mode it represents. Clicks are ignored until
			// a processor is assigned.
			RadioButton rb = sender as RadioButton;

			SelectedMode = (Mode)rb.DataContext;
		}

		public void UpdateEnabledModes()
		{
			if (_updateModesLocked)
			{
				return;
			}

			// Every target starts enabled each call and is then narrowed down by the steps below.
			foreach (CPTargetType tt in _targetTypes)
			{
				tt.IsEnabled = true;
			}

			// The "None" target at index 0 is offered only in extraction.
			_targetTypes[0].IsEnabled = ExtractionModeSelected;

			// Falls back to the processor's applicable teeth. This and the ActiveSegment access
			// below require a processor.
			List<Tooth> teeth = this.CurrentTeeth == null ? m_processor.ApplicableTeeth : this.CurrentTeeth;

			if (DentalData.Config.ApplicationSettings.CopyAndPasteLibraryModelEnabled == false)
			{
				foreach (CPTargetType tt in _targetTypes)
				{
					if (tt.TargetType == ToothPartType.LibraryModel)
					{
						tt.IsEnabled = false;
					}
				}
			}
			else
			{
				if (DentalData.Config.ApplicationSettings.CopyAndPasteInlayModelEnabled == false)
				{
					// With inlay models off, the library model target is disabled when every tooth
					// is an inlay. An empty tooth list also disables it, because Any returns
					// false.
					bool inOneIsNoInlay = teeth.Any(t => ReconstructionTypeCollection.Inlays.Contains(t.ReconstructionType) == false);

					if (inOneIsNoInlay == false) // every tooth is reconstructed with an inlay
					{
						foreach (CPTargetType tt in _targetTypes)
						{
							if (tt.TargetType == ToothPartType.LibraryModel)
							{
								tt.IsEnabled = false;
							}
						}
					}
				}
			}
			// The extraction processor leaves extract as the only enabled mode.
			if (m_processor != null && m_processor.GetType() == typeof(VirtualToothExtractionProcessor))
			{
				_modes[0].IsEnabled = false;
				_modes[1].IsEnabled = false;
			}

#pragma warning disable 0618 //xamarin studio erroneously reports this message as error
			// Extract is enabled when the general setting is on and either the control is outside
			// the wizard or the mode is not restricted to expert use. It is always enabled for the
			// extraction processor.
			_modes[2].IsEnabled =
					(DentalData.Config.ApplicationSettings.CopyAndPasteExtractionModesEnabled &&//check if enabled in general
					 (!IsInsideWizard || !DentalData.Config.ApplicationSettings.CopyAndPasteExtractionModesEnabled_OnlyInExpert)) || //if it is only enabled in expert mode (call only then in expert mode..+
					(m_processor != null && m_processor.GetType() == typeof(VirtualToothExtractionProcessor));

			// Extract is greyed out when the segment spans several teeth.
			_modes[2].IsCurrentlyEnabled = !CurrentSegmentIsMultiple;

			if (CurrentTooth != null && DentalData.ReconstructionTypeCollection.PreparedTeeth.Contains(CurrentTooth.ReconstructionType) && m_processor != null && m_processor.GetType() != typeof(VirtualToothExtractionProcessor) && IsInsideWizard)
			{
				_modes[2].IsEnabled = false;
			}

			// For a provisional pontic under the extraction processor, only the "None" target
			// stays enabled.
			if (DentalData.Config.ApplicationSettings.ProvisionalPonticExtractInWizard && CurrentTooth != null && CurrentTooth[ToothPartType.Ponticandcollar] != null && m_processor is VirtualToothExtractionProcessor)
			{
				foreach (CPTargetType tt in _targetTypes)
				{
					tt.IsEnabled = tt.TargetType == ToothPartType.Invalid;
				}
			}

			// Assigned outright, so this result overrides all earlier steps for the waxup entry.
			bool existingWaxups = DentalData.Config.ApplicationSettings.CopyAndPasteWaxupEnabled && teeth.Any(t => DentalData.ReconstructionTypeCollection.Waxups.Contains(t.ReconstructionType));
			_targetTypes[3].IsEnabled = existingWaxups;

			// 0 is copy, 1 is mirror, 2 is extraction. Extraction is checked last so that it wins.
			int modeType = 0;

			if (MirrorModeActive)
			{ modeType = 1; }
			if (ExtractionModeSelected)
			{ modeType = 2; }

			foreach (var tt in _targetTypes)
			{
				// A target stays enabled if at least one tooth passes FilterValidTeeth on its own.
				// An empty or whitespace result means the tooth is valid.
				bool canBeTransformed = teeth.Any(t =>
				{
					IEnumerable<Tooth> list = new List<Tooth> { t };
					return String.IsNullOrWhiteSpace(FilterValidTeeth(ref list, tt)) == true;
				});

				if (canBeTransformed == false)
				{
					tt.IsEnabled = false;
				}
			}

			foreach (var tt in _targetTypes)
			{
				// Reset each call, then greyed out for any of four reasons: a disallowed source
				// scan part, a multi-tooth library selection with the STRG setting off, a
				// disallowed tooth number for the mode, or the full tooth list failing the filter.
				tt.IsCurrentlyEnabled = true;
				if (m_processor.ActiveSegment.SourceScan != null && AllowedSourceParts.Contains(m_processor.ActiveSegment.SourceScan.PartType) == false)
				{
					tt.IsCurrentlyEnabled = false;
				}

				if (DentalData.Config.ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled == false && CurrentSegmentIsMultiple && tt.TargetType == ToothPartType.LibraryModel)
				{
					tt.IsCurrentlyEnabled = false;
				}

				if (m_processor.SegmentedTooth != null && ToothNumberAllowedForMode(m_processor.SegmentedTooth.Teeth, tt, modeType) == false)
				{
					tt.IsCurrentlyEnabled = false;
				}
				IEnumerable<Tooth> list;
				list = teeth;

				string filterResult = FilterValidTeeth(ref list, tt);
				if (!String.IsNullOrWhiteSpace(filterResult))
				{
					tt.IsCurrentlyEnabled = false;
				}
			}

			// Keeps a valid mode selected. The result is null if no mode is enabled.
			if (SelectedMode == null || SelectedMode.IsEnabled == false)
			{
				SelectedMode = Modes.FirstOrDefault();
			}

			if (SelectedTargetType == null || SelectedTargetType.IsEnabled == false || SelectedTargetType.IsCurrentlyEnabled == false)
			{
				// Offset by one because index 0 is "None". A setting of 0 picks situ scan, 1 picks
				// the library model and 2 picks waxup. Values outside that range throw.
				CPTargetType selectionFromConfig = _targetTypes[DentalData.Config.ApplicationSettings.CopyAndPasteDefaultTargetType + 1];
				if (selectionFromConfig.IsEnabled == false || selectionFromConfig.IsCurrentlyEnabled == false)
				{
					// Falls back to the first currently enabled active target when the configured
					// default cannot be used.
					SelectedTargetType = ActiveTargetTypes.Where(tt => tt.IsCurrentlyEnabled).FirstOrDefault();
				}
				else
				{
					SelectedTargetType = selectionFromConfig;
				}
			}

			// Bindings re-read these properties because the lists and flags were changed in place.
			RaisePropertyChanged("Modes");
			RaisePropertyChanged("ActiveTargetTypes");
			RaisePropertyChanged("ActiveTargetTypesCount");
			RaisePropertyChanged("MultipleModesAvailable");
		}

		public bool IsCalculationNotRunning
		{
			get
			{
				// A missing helper counts as not running.
				return !(AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState);
			}
		}

		public String ActiveHintImageKey
		{
			get
			{
				// Shows the click icon only while clicks are awaited and no popup covers the view.
				if (_clickEventsRegistered && PopupIsOpen == false)
				{
					return "clickScan";
				}
				else
				{
					return "InfoIcon";
				}
			}
		}

		public String ActiveHint
		{
			get
			{
				// Priority order: popup, then click hints (mouse follow, extraction, additional
				// click, default). Otherwise the text is "is running" during a calculation, or
				// null.
				if (PopupIsOpen == true)
				{
					return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.SelectToothNumber"];
				}
				else if (_clickEventsRegistered)
				{
					if (MouseFollow)
					{
						return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.MouseFollowHint"];
					}
					if (ExtractionModeSelected)
					{
						return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectExtractionHint1"];
					}

					if (AdditionalClickMode)
					{
						return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectAdditionalHint"];
					}

					return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.AutoDetectHint1"];
				}
				else
				{
					if (IsCalculationNotRunning == false)
					{
						return "is running";
					}
				}
				return null;
			}
		}

		public String ActiveHintAddition
		{
			get
			{
				if (MouseFollow)
				{
					// Bridges are looked for in the source scan's jaw, or across all teeth when
					// that jaw is unknown. A bridge counts only with more than one tooth.
					bool? isupper = m_processor.SourceScandata?.IsUpper;
					List<ToothList> bridges = ToothSorter.FindBridges(isupper == null ? GetJaw().Teeth : isupper.Value ? GetJaw().UpperTeeth : GetJaw().LowerTeeth);
					bool hasBridges = bridges.Any(b => b.Count > 1);
					// No addition appears without a target, in extraction, with fewer than two
					// applicable teeth, or while the popup is open.
					if (SelectedTargetType == null || ExtractionModeSelected == true || m_processor.ApplicableTeeth.Count < 2 || PopupIsOpen == true)
					{
						return null;
					}
					if (SelectedTargetType.TargetType != ToothPartType.LibraryModel || DentalData.Config.ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled == true)
						{
						// A setting can suppress the hint when the project contains no bridge.
						if (DentalData.Config.ApplicationSettings.CopyAndPasteDontShowBridgeHintWithoutBridgesInProject == false || hasBridges)
						{
							return DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.DetectAdditional"];
						}
					}
				}
				return null;
			}
		}

		private void UpdateHints()
		{
			// Hints are refreshed only while the automatic tab is shown.
			if (tabAuto.IsSelected == false)
			{ return; }

			// Compared before the change is raised so that a changed key is caught. ConfigureIcon
			// then rebuilds the image from the Tag.
			bool iconChanged = hintIcon.Tag as String != ActiveHintImageKey;

			RaisePropertyChanged("ActiveHintImageKey");
			if (iconChanged)
			{
				ConfigureIcon(hintIcon, new EventArgs());
			}
			RaisePropertyChanged("ActiveHint");
			RaisePropertyChanged("ActiveHintAddition");
		}

		/// <summary>
		/// Fixed order used by index: 0 is none, 1 is situ scan (marked by Upperjaw), 2 is library
		/// model, 3 is waxup.
		/// </summary>
		private CPTargetType[] _targetTypes = new CPTargetType[] {
			new CPTargetType { Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.Target.None"], TargetType = ToothPartType.Invalid, IsEnabled = false, IsCurrentlyEnabled = false },
			new CPTargetType { Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.Target.SituScan"], TargetType = ToothPartType.Upperjaw, IsEnabled = true, IsCurrentlyEnabled = true },
			new CPTargetType { Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.Target.LibraryModel"], TargetType = ToothPartType.LibraryModel, IsEnabled = true, IsCurrentlyEnabled = true },
			new CPTargetType { Name = DentalConfig.ConfigBase.Translation["CopyAndPasteToothProcessor.Target.Waxup"], TargetType = ToothPartType.Wax, IsEnabled = false, IsCurrentlyEnabled = false }
		};

		bool _toothSelectionInitialized = false;
		private Boolean _clickEventsRegistered = false;
        private bool _isFreeforming = false;
		private ToothPart runningOnPart;
		private bool _hintIsOnTop = true;
		private Boolean _UndoEnabled = false;
		private Boolean _freeformingEnabled;
		private Boolean RawMode = false;
		private AngleEditInterface editInterface;
		private double? _opacityBackup = null;

		///TSC Selection Popup///
		private Boolean _CorrectPlacementVisible = false;

		private IProcessor _CorrectSituCachedInstance;
		private IProcessor _CorrectPlacementCachedInstance;

		private RelayCommand _GoToAdvancedPlacementCommand;

		private bool _AdvancedPlacement;

		private bool tscSelectionConfirmed = false;
		private bool msgBoxOpen = false;
		private bool popUpIsOpen = false;

		private UpdateAdditionalExtractionAreaManaged additionalAreaUpdater;

		private bool segmentationPaintingChanged = false;
		private bool segmentationPaintingChangedSinceLastBackup = false;
	}
}
