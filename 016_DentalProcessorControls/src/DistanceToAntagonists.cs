/*
 * A WPF user control for a distance-to-antagonists tool window, bound to itself as its own data
 * context. Three static helpers let a processor view open, reset or close the window through its
 * DentalCADWindow. Opening records the current mode, sets the new mode and commands, and keeps a
 * weak reference to the first caller. Closing restores the recorded mode for any caller, but
 * closes the window only for that first caller. The remaining properties read application settings
 * and the teeth and parts of the stored Jaw to decide which visualization modes and texts the
 * bound interface offers.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalBaseDotNet;
using System.ComponentModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for DistanceToAntagonists.xaml
	/// </summary>
	public partial class DistanceToAntagonists : UserControl, IDisposable, INotifyPropertyChanged, ISelfTest
	{
		/// <summary>
		/// Setting DataContext to the control itself lets the XAML bind straight to the properties
		/// below. The slider's throttling options are copied only when the settings flag is on;
		/// otherwise the slider keeps its own defaults.
		/// </summary>
		public DistanceToAntagonists()
		{
			InitializeComponent();
			DataContext = this;
			if (DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeAnglesToAxisIsValueChangedRaisedByTimerToAvoidInputLag)
			{
				sliderMinMaxAngle.IsValueChangedRaisedByTimerToAvoidInputLag = DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeAnglesToAxisIsValueChangedRaisedByTimerToAvoidInputLag;
				sliderMinMaxAngle.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = DentalData.Config.ApplicationSettings.DistanceToAntagonistsIfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised;
				sliderMinMaxAngle.IfValueChangedRaisedByTimerForceUsingInterval = DentalData.Config.ApplicationSettings.DistanceToAntagonistsIfValueChangedRaisedByTimerForceUsingInterval;
				sliderMinMaxAngle.IfValueChangedRaisedByTimerToAvoidInputLagInterval = DentalData.Config.ApplicationSettings.DistanceToAntagonistsIfValueChangedRaisedByTimerToAvoidInputLagInterval;
				sliderMinMaxAngle.IfValueChangedRaisedByTimerUseWaitCursor = DentalData.Config.ApplicationSettings.DistanceToAntagonistsIfValueChangedRaisedUseWaitCursor;
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so the XAML is built and the DataContext
		/// is set before Jaw is stored. Only this constructor attaches the Loaded handler.
		/// </summary>
		public DistanceToAntagonists(Jaw jaw) : this()
		{
			Jaw = jaw;
			Loaded += DistanceToAntagonists_Loaded;
		}

		/// <summary>
		/// Does nothing unless the setting is on, whatever the argument. With true, the configured
		/// throttle values are copied. With false, throttling and the delayed value update are
		/// turned off, the interval falls back to 200 and the wait cursor is enabled.
		/// </summary>
		public void SetIsValueChangedRaisedByTimerToAvoidInputLag(bool enableElesDisable)
		{
			if (DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeBarDistanceToAnatomicIsValueChangedRaisedByTimerToAvoidInputLag)
			{
				visualizeSpecialModeSlider.IsValueChangedRaisedByTimerToAvoidInputLag = enableElesDisable ? DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeBarDistanceToAnatomicIsValueChangedRaisedByTimerToAvoidInputLag : false;
				visualizeSpecialModeSlider.IfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised = enableElesDisable ? DentalData.Config.ApplicationSettings.DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerToAvoidInputLagThenDoNotEvenUpdateValueUntilRaised : false;
				visualizeSpecialModeSlider.IfValueChangedRaisedByTimerForceUsingInterval = enableElesDisable ? DentalData.Config.ApplicationSettings.DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerForceUsingInterval : false;
				visualizeSpecialModeSlider.IfValueChangedRaisedByTimerToAvoidInputLagInterval = enableElesDisable ? DentalData.Config.ApplicationSettings.DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedByTimerToAvoidInputLagInterval : 200;
				visualizeSpecialModeSlider.IfValueChangedRaisedByTimerUseWaitCursor = enableElesDisable ? DentalData.Config.ApplicationSettings.DistanceToAntagonistsBarDistanceToAnatomicIfValueChangedRaisedUseWaitCursor : true;
			}
		}

		/// <summary>
		/// Returns quietly if sender is null, if no such tool window is open, or if its content is
		/// a different control. The direct cast requires sender to be a ProcessorViewBase; any
		/// other type throws InvalidCastException.
		/// </summary>
		public static void ResetModeReducedPartsVisualizeOnShrinkedParts(IProcessorControl sender, bool? ModeReducedPartsVisualizeOnShrinkedParts)
		{
			if (sender == null)
				return;

			DentalToolWindow distanceToAntagonistsControl = (((ProcessorViewBase)sender).DentalCADWindow as DentalCADWindow).IsToolWindowOpen(typeof(DistanceToAntagonists), true) as DentalToolWindow;

			if (distanceToAntagonistsControl != null && distanceToAntagonistsControl.ControlContent is DistanceToAntagonists)
			{
				(distanceToAntagonistsControl.ControlContent as DistanceToAntagonists).ModeReducedPartsVisualizeOnShrinkedParts = ModeReducedPartsVisualizeOnShrinkedParts;
			}
		}

		/// <summary>
		/// Mode and both commands are overwritten on every call, including with null. Caller is set
		/// only when this call opened the window. A second opener therefore never takes ownership,
		/// and a later CloseDistanceToAntagonistControl from it restores the mode without closing
		/// the window.
		/// </summary>
		public static void OpenDistanceToAntagonistControl(IProcessorControl sender, IDistanceToAntagonistVisualizationMode mode, RelayCommand modeChangedCommand = null, RelayCommand disposeCommand = null, bool? ModeReducedPartsVisualizeOnShrinkedParts = null)
		{
			if (sender == null) 
				return;


			// This must be evaluated before ShowDistanceToAntagonistsControl runs. Once the window
			// is shown, the lookup finds it and openedNow would always be false.
			bool openedNow = ((((ProcessorViewBase)sender).DentalCADWindow as DentalCADWindow).IsToolWindowOpen(typeof(DistanceToAntagonists), true) as DentalToolWindow) == null;

			DistanceToAntagonists control = (((ProcessorViewBase)sender).DentalCADWindow as DentalCADWindow).ShowDistanceToAntagonistsControl(sender, EventArgs.Empty);

			if (control != null)
			{
				// Called while the previous mode is still in place, before Mode is assigned below.
				control.BackupCurrentMode();

				control.ModeReducedPartsVisualizeOnShrinkedParts = ModeReducedPartsVisualizeOnShrinkedParts;
				control.Mode = mode;
				control.ModeChangedCommand = modeChangedCommand;
				control.DisposeCommand = disposeCommand;

				if (openedNow)
					control.Caller = sender;
			}
		}

		/// <summary>
		/// Returns true only if this call closed the window. Example: view A opens the window and
		/// becomes Caller, then view B opens it too. When B closes, the mode is restored but the
		/// window stays open, and the result is false. When A later closes, the window is closed.
		/// </summary>
		public static bool CloseDistanceToAntagonistControl(IProcessorControl sender)
		{
			if (sender == null)
				return false;

			DentalToolWindow distanceToAntagonistViewerControl = (((ProcessorViewBase)sender).DentalCADWindow as DentalCADWindow).IsToolWindowOpen(typeof(DistanceToAntagonists), true) as DentalToolWindow;
			bool result = false;

			if (distanceToAntagonistViewerControl != null)
			{
				var control = distanceToAntagonistViewerControl.Control as DistanceToAntagonists;
				if (control != null)
				{
					control.RestoreBackupMode();

					// only close the distance to control if it was opened and is not opened by a different member 
					// e. g. on file open the files that open the teeth selection windows will open and close the 
					// DistanceToAntagonics control that was openend before on releazd vvdat load. 
					if (control.Caller == sender)
						result = (((ProcessorViewBase)sender).DentalCADWindow as DentalCADWindow).CloseToolWindow(typeof(DistanceToAntagonists));
				}
			}

			return result;
		}

		/// <summary>
		/// Both commands are supplied by whoever last opened the control through
		/// OpenDistanceToAntagonistControl. They may be null.
		/// </summary>
		public ICommand ModeChangedCommand
		{
			get;
			set;
		}

		public ICommand DisposeCommand
		{
			get;
			set;
		}
		
		public bool IsAnglesToAxisModePossible
		{
			get
			{
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeAnglesToAxisAllowed;
			}
		}

		bool _canUpdateGPUAccelerationIconState = true;
		bool? _dynamicChecked = false;

		/// <summary>
		/// Returns null when the XAML fields are not built yet, when the mini-mode toggle is
		/// checked, or when nothing is selected. Otherwise the selected ListBoxItem's string
		/// content is translated and inserted into the translated tooltip format.
		/// </summary>
		public string TiniModeToolTip
		{
			get
			{
				if (comboType == null)
					return null;

				if (tbMiniMode.IsChecked.GetValueOrDefault(false) == true)
					return null;

				if (comboType.SelectedItem != null)
				{
					return ConfigBase.Translation.StringFormat("DistanceToAntagonists.TiniMode.ToolTip", ConfigBase.Translation[(((comboType.SelectedItem as ListBoxItem).Content) as string)]);
				}

				return null;
			}
		}


		/// <summary>
		/// The mapping is inverted: the smaller interface is active whenever the toggle is not
		/// checked, including when IsChecked is null. Setting true unchecks the toggle.
		/// </summary>
		public bool IsInMiniModeWithSmallerUserInterface
		{
			get
			{
				return tbMiniMode.IsChecked != true;
			}
			set
			{
				tbMiniMode.IsChecked = !value;
			}
		}

		/// <summary>
		/// Write-only. The value is dropped without effect while m_IDistanceToAntagonists is still
		/// null.
		/// </summary>
		public bool IgnorePartVisibilityDuringUpdates
		{
			set
			{
				if (m_IDistanceToAntagonists == null)
					return;
				m_IDistanceToAntagonists.IgnorePartVisibilityDuringUpdates = value;
			}
		}

		/// <summary>
		/// A weak reference, so the tool window does not keep the opening view alive. Once that
		/// view is collected, Caller returns null and the Caller == sender test in
		/// CloseDistanceToAntagonistControl no longer matches any sender.
		/// </summary>
		private WeakReference<object> _Caller = null;
		public object Caller
		{
			get 
			{
				object result = null;
				if(_Caller != null)
				{
					_Caller.TryGetTarget(out result);
					return result;
				}

				return result;
			}
			set
			{
				// Null is ignored, so a recorded caller cannot be cleared through this setter.
				if (value != null)
					_Caller = new WeakReference<object>(value);
			}
		}

		bool m_Initialized;

		bool? colorDistanceToNeighborsCheckState = null;
		bool _IsUpdateOnArticulatorResultChangedUpcoming = false;

		Jaw Jaw;
		IDistanceToAntagonists m_IDistanceToAntagonists = null;
		/// <summary>
		/// Static, so every instance of the control shares it.
		/// </summary>
		public static IDistanceToAntagonistVisualizationMode? LastMode = null;
		IDistanceToAntagonistVisualizationMode? BackupMode = null;
		Dictionary<ArticulatorMovementType, bool> BackupArticulatorMovementTypesEnabled = null;


		int supressUpdateFromGUI = 0;

		bool articulatorResultUpdateEventDisabled = false;

		public bool DistanceToAntagonistPreferInside
		{
			get
			{
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistPreferInside;
			}
		}

		public bool DistanceToAntagonistsBarToAnatomicAllowUnsignedDistance
		{
			get
			{
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistsBarToAnatomicAllowUnsignedDistance;
			}
		}

		public bool DistanceToAntagonistAngleMeasureToPlaneOfAxisByDefaultChecked
		{
			get
			{
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistAngleMeasureToPlaneOfAxisByDefault;
			}
		}

		/// <summary>
		/// Without a Jaw no mode is possible. Otherwise the check is delegated to
		/// DistanceToAntagonistsPossible with true as its second argument.
		/// </summary>
		public bool IsDistanceToAntagonistModePossible
		{
			get
			{
				if (Jaw == null)
					return false;

				return DistanceToAntagonistsPossible(Jaw, true);
			}
		}

		/// <summary>
		/// The auto-articulator case can only turn the result to true. Example: the combined-result
		/// setting is on, and one non-null result has CreatedByAutoArticulator set. Then true is
		/// returned even if DistanceToAntagonistShowOnlyOneDynamicCheckbox is false in settings.
		/// </summary>
		public bool DistanceToAntagonistShowOnlyOneDynamicCheckbox
		{
			get
			{
				if(Jaw != null && Jaw.ArticulatorResults != null && Jaw.ArticulatorResults.Count > 0)
				{
					if (DentalData.Config.ApplicationSettings.AutoArticulatorOnlyStoreCombinedArticulatorResultToJaw)
					{
						if(Jaw.ArticulatorResults.Values.Any((r) =>
						{
							return r != null && r.CreatedByAutoArticulator;
						}))
						{
							return true;
						}
					}
				}
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistShowOnlyOneDynamicCheckbox;
			}
		}

		public bool DistanceToAntagonistShowDynamicCheckbox
		{
			get
			{
				return DentalData.Config.ApplicationSettings.DistanceToAntagonistShowDynamicCheckbox || DistanceToAntagonistShowOnlyOneDynamicCheckbox;
			}
		}

		bool? cbDistanceToScanDataUseNearestPointWasChecked = null;
		bool? cbEstimateInnerSurfacesWasChecked = null;

		public bool IsPreOpOrSituModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizePreOpOrSituAllowed)
					return false;

				if (m_IDistanceToAntagonists == null)
					return false;
				if (Jaw == null)
					return false;

				bool result = false;
				// result is reassigned for each tooth and the loop stops at the first match. A
				// tooth only qualifies if it has both a possible situ scan and a part of a
				// SituPreOpTo type. With no teeth the result is false.
				foreach (Tooth t in Jaw.Teeth)
				{
                    result = m_IDistanceToAntagonists.FindPossibleSituScanForTooth(t) != null && t.GetPartsOfTypes(m_IDistanceToAntagonists.SituPreOpTo).Count != 0;
					if (result)
						break;
				}
				return result;
			}
		}

		public bool IsBarDistanceToAnatomicModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeBarToAnatomicAllowed)
					return false;

				if (m_IDistanceToAntagonists == null)
					return false;
				if (Jaw == null)
					return false;


				// Both part kinds need only exist somewhere in the jaw. They may be on different
				// teeth.
				return Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.BarDistanceToAnatomicVisualizeFrom).Count != 0 && Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.BarDistanceToAnatomicVisualizeTo).Count != 0;
			}
		}

		public bool IsDistanceToScanDataModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeDistanceToScanDataAllowed)
					return false;

				if (m_IDistanceToAntagonists == null)
					return false;
				if (Jaw == null)
					return false;
				
				// As with the bar mode, the from and to part types are counted over the whole jaw,
				// not per tooth.
				return Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.DistanceToScanDataVisualizeFrom).Count != 0 && Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.DistanceToScanDataVisualizeTo).Count != 0;
			}
		}

		public bool IsDistanceToAbutmentModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeDistanceToAbutmentAllowed)
					return false;

				if (m_IDistanceToAntagonists == null)
					return false;
				if (Jaw == null)
					return false;

				// True only if at least one part of each of the two abutment type collections
				// exists in the jaw.
				return Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.DistanceToAbutmentVisualizeFrom).Count != 0 && Jaw.AllPartsOfTypes(m_IDistanceToAntagonists.DistanceToAbutmentVisualizeTo).Count != 0;
			}
		}


		public bool IsReducedPartsModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeReductionAllowed)
					return false;

				if (Jaw == null)
					return false;

				bool result = false;
				foreach (Tooth t in Jaw.Teeth)
				{
					List<ToothPart> mergedParts = t.GetPartsOfTypes(ToothPartTypeCollection.MergedParts);
					bool hasMergedToAnatomicParts = mergedParts.Any((tp) =>
						{
							return tp.MergedPartSourceToothPartsGetByType(ToothPartTypeCollection.AnatomicParts, true).Count > 0;
						}
					);
					bool hasMergedToReducedParts = mergedParts.Any((tp) =>
						{
							return tp.MergedPartSourceToothPartsGetByType(ToothPartTypeCollection.ReducedParts, true).Count > 0;
						}
					);
					bool hasAnatomicParts = t.GetPartsOfTypes(ToothPartTypeCollection.AnatomicParts).Count != 0;
					bool hasReducedParts = t.GetPartsOfTypes(ToothPartTypeCollection.ReducedParts).Count != 0;
					// Since && binds tighter than ||, a tooth qualifies through any one of three
					// pairings: a merged part built from anatomic parts plus a reduced part; a
					// merged part built from reduced parts plus an anatomic part; or both an
					// anatomic and a reduced part directly. Example: a tooth with an anatomic part
					// and a merged part whose sources include a reduced part qualifies.
					result = hasMergedToAnatomicParts && hasReducedParts || hasMergedToReducedParts && hasAnatomicParts || hasAnatomicParts && hasReducedParts;

					if (result)
						break;
				}
				return result;
			}
		}

		public bool IsThicknessModePossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.DistanceToAntagonistVisualizeThicknessAllowed)
					return false;

				if (Jaw == null)
					return false;

				bool result = false;
				foreach (Tooth t in Jaw.Teeth)
				{
					List<ToothPart> mergedParts = t.GetPartsOfTypes(ToothPartTypeCollection.MergedParts);

					foreach (ToothPart mergedPart in mergedParts)
					{
						// For each merged part, the helper supplies the bottom part types to
						// measure against. A null or empty collection skips this part.
						ToothPartTypeCollection bottoms = SpaceRulerHelper.GetAccordingTestPartTypeCollectionForDistanseToAntagonist(mergedPart);

						if (bottoms != null && bottoms.Count > 0)
						{
							// Only merged parts of the same tooth are searched. The first hit
							// returns true at once for the whole jaw.
							bool hasMergedPartsContainingBottomTypes = mergedParts.Any((v) => { return v.MergedPartSourceToothPartsGetByType(bottoms, true).Count > 0; });
						
							if(hasMergedPartsContainingBottomTypes)
								return true;

							// A plain part of a bottom type counts only when the helper does not
							// limit the search to merged-part sources.
							if(!SpaceRulerHelper.SearchInMergedPartSourceOnly(bottoms))
							{
								if (t.GetPartsOfTypes(bottoms).Count > 0)
									return true;
							}
						}
					}

					List<ToothPart> Anatomics = t.GetPartsOfTypes(ToothPartTypeCollection.AnatomicParts);
					bool hasAnatomic = Anatomics.Count != 0;

					if (hasAnatomic)
					{
						bool hasCandidatesForthickness = false;
						foreach (ToothPart tp in Anatomics)
						{
							ToothPart outAntagonist = null;
							// Only the returned list matters here; outAntagonist is not read. The
							// first anatomic part with non-empty thickness input ends the inner
							// loop, and a qualifying tooth ends the outer loop.
							List<ObjectPartInfo> findScanForTooth = SpaceRulerHelper.DetermineThicknessInput(new ObjectPartInfo(tp), out outAntagonist, SpaceRulerHelper.Mode.Anatomic);
							if(findScanForTooth != null && findScanForTooth.Count != 0)
							{
								hasCandidatesForthickness = true;
								break;
							}
						}
						
						result = hasAnatomic && hasCandidatesForthickness;

						if(result)
							break;
					}
				}
				return result;
			}
		}

		public bool IsAnyBarEditInterfaceExisting
		{
			get
			{
				if (Jaw == null)
					return false;

				// Bar measurement parts are only looked for in the IntersectionsOnly_WithBarEdit
				// mode. Null teeth are skipped.
				if (Mode != IDistanceToAntagonistVisualizationMode.IntersectionsOnly_WithBarEdit)
					return false;

				foreach (Tooth t in Jaw.Teeth)
				{
					if (t != null && t.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Distance_Measurement_Bar)).Count > 0)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsSpecialMode
		{
			get
			{
				if (m_IDistanceToAntagonists == null)
					return false;

				return m_IDistanceToAntagonists.IsSpecialMode;
			}
		}

		/// <summary>
		/// This and the next two properties share one rule. When the combo box default is Initial,
		/// the configured initial mode decides. Otherwise the fixed mapping is First to
		/// IntersectionsOnly, Second to Proximity and Third to FreeMode, and any other value gives
		/// false.
		/// </summary>
		public bool IsProximityVisualizationModeActive
		{
			get
			{
				if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.Initial)
				{
					return DentalData.Config.ApplicationSettings.AutoShowDistanceToAntagonistsInitialMode == IDistanceToAntagonistVisualizationMode.Proximity;
				}
				else
				{
					if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.Second)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsIntersectionsOnlyVisualizationModeActive
		{
			get
			{
				if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.Initial)
				{
					return DentalData.Config.ApplicationSettings.AutoShowDistanceToAntagonistsInitialMode == IDistanceToAntagonistVisualizationMode.IntersectionsOnly;
				}
				else
				{
					if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.First)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsFreeVisualizationModeActive
		{
			get
			{
				if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.Initial)
				{
					return DentalData.Config.ApplicationSettings.AutoShowDistanceToAntagonistsInitialMode == IDistanceToAntagonistVisualizationMode.FreeMode;
				}
				else
				{
					if (DentalData.Config.ApplicationSettings.DefaultShowDistanceModeComboBox == VisualizeDistanceModeComboBox.Third)
					{
						return true;
					}
				}
				return false;
			}
		}

		public List<ToothPartAxesHolder> PartsWithValidOcclusalAxis
		{
			get
			{
				List<ToothPart> Parts = new List<ToothPart>();
				if (Jaw != null)
				{
					foreach (Tooth t in Jaw.Teeth)
					{
						foreach (ToothPart tp in t.Parts)
						{
                            // Parts whose occlusal axis is NaN, infinite or zero are skipped. The
                            // Contains check keeps each part listed once. With no Jaw, an empty
                            // list is converted.
                            if (!tp.AxisOcclusal.isNaN_Or_Infinity)
								if (!tp.AxisOcclusal.isZeroVector && !Parts.Contains(tp))
									Parts.Add(tp);
						}
					}
				}
				return ToothPartAxesHolder.ToothPartsToToothPartAxesHolders(Parts, true);
			}
		}

		public bool InOrthoAlignmentMode
		{
			get
			{
				if (Jaw == null)
					return false;

				if (!Jaw.Teeth.Any((Tooth t) => { return t[ToothPartType.ToothPos_OrthoAlignment] != null; }))
					return false;

				// Treatment plan options exclude ortho mode only when ortho plans are explicitly
				// false and the initial situation is anything but false. Without options, any
				// ortho alignment part is enough.
				if (Jaw.TreatmentPlanOptions != null && 
					Jaw.TreatmentPlanOptions.InteractiveSessionIncludeOrthoPlans == false && 
					Jaw.TreatmentPlanOptions.InteractiveSessionIncludeInitialSituation != false)
					return false;

				return true;
			}
		}

		public string OrthoToothReductionVisualizationText
		{
			get
			{
				// Text and tooltip switch together on InOrthoAlignmentMode, so both always
				// describe the same reduction source.
				if (InOrthoAlignmentMode)
				{
					return ConfigBase.Translation["DistanceToAntagonists.VisualizeOrthoToothReduction"];
				}
				else
				{
					return ConfigBase.Translation["DistanceToAntagonists.VisualizeInitialToothReduction"];
				}
			}
		}

		public string OrthoToothReductionVisualizationTextToolTip
		{
			get
			{
				if (InOrthoAlignmentMode)
				{
					return ConfigBase.Translation["DistanceToAntagonists.VisualizeOrthoToothReduction.ToolTip"];
				}
				else
				{
					return ConfigBase.Translation["DistanceToAntagonists.VisualizeInitialToothReduction.ToolTip"];
				}
			}
		}

		public bool IsOrthoToothReductionVisualizationPossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.OrthoVirtualPreparationToothReductionVisualizationPossible)
					return false;
			
				// The check passes if any one of these five holds: planning parts are expected or
				// possible for the jaw, or one of the four mode settings is on.
				if (!IDistanceToAntagonists.SolverenOrthoOrPreparationPlanningPartsExpectedOrPossible(Jaw) && !DentalData.Config.ApplicationSettings.SolverenOrthoMode && !DentalData.Config.ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode && !DentalData.Config.ApplicationSettings.OrthoMode && !DentalData.Config.ApplicationSettings.OrthoModeAllowForRestorative)
					return false;


				if (Jaw != null)
				{
					// A tooth qualifies only with both an ortho, prep or reduced part and a target
					// restorative part. A virtual prep counts only in SolverenOrtho mode.
					return Jaw.Teeth.Any((Tooth t) => {

						return (t[ToothPartType.ToothPos_OrthoAlignment] != null || 
								((t[ToothPartType.ToothPos_VirtualPrep] != null && DentalData.Config.ApplicationSettings.SolverenOrthoMode) || 
								t[ToothPartType.ToothReducedPart] != null || 
								t.GetPartByType(ToothPartTypeCollection.OrthoReducedParts) != null)) && DentalHelperLib.Ortho.DataManager.GetOrthoReducedToothTargetRestorativePart(t) != null; } );
				}
				return false;
			}
		}

		public bool IsVirtualPreparationToothReductionVisualizationPossible
		{
			get
			{
				if (!DentalData.Config.ApplicationSettings.VirtualPreparationToothReductionVisualizationPossible)
					return false;

				if (!IDistanceToAntagonists.SolverenOrthoOrPreparationPlanningPartsExpectedOrPossible(Jaw) && !DentalProcessorDLL.PreoperativeRestorativePlanningSupported)
					return false;

				if (Jaw != null)
				{
					// Unlike the ortho variant, a virtual prep counts in any mode. A crown/bridge
					// or mock-up part is also accepted as the target next to the ortho-reduced
					// restorative part.
					return Jaw.Teeth.Any((Tooth t) => { return (t[ToothPartType.ToothPos_VirtualPrep] != null || t[ToothPartType.ToothReducedPart] != null) && 
															   (DentalHelperLib.Ortho.DataManager.GetOrthoReducedToothTargetRestorativePart(t) != null || t[ToothPartType.ToothPos_CrownBridge] != null || t[ToothPartType.ToothPos_MockUp] != null); } );
				}
				return false;
			}
		}

		public bool BiteSplintToothMockupMode
		{
			get
			{
				if (Jaw == null)
					return false;

				// A single tooth with the bite splint mock-up reconstruction type is enough. An
				// empty jaw gives false.
				foreach (Tooth t in Jaw.Teeth)
				{
					if (t.ReconstructionType == ReconstructionType.BiteSplint_ToothMockup)
						return true;
				}
				return false;
			}
		}
	}
}
