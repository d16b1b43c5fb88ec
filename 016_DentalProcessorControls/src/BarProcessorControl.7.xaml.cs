/*
 * Drives the bar-design step of a dental CAD workflow as a WPF control wrapped around a
 * BarProcessor and its BarEditInterface objects. PrepareControlAction stores an undo backup,
 * adjusts part visibility and opacity, subscribes to every interface's events and seeds the
 * sliders and checkboxes, then sets m_Initialized, which most handlers check before touching the
 * processor. Edits set remember_mark_as_dirty; Apply builds BarFinal preview parts and
 * ClearResults removes them again, and AcceptAsync runs validation, Apply if needed and
 * FinalizeAction before Dispose. A second area loads attachment parts from library folders or
 * generates them from a profile into a separate preview scene; CurrentLibraryAttachment owns that
 * part and passes it to the interfaces. ignoreNextProfileUpdateEvent is raised around programmatic
 * profile and toggle changes so their events do not reapply profiles to the bars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading.Tasks;
using DentalData;
using DentalConfig;
using Vec3 = DentalBaseDotNet.Vec3;
using DentalBaseDotNet;
using DentalProcessors;
using DentalHelperLib;
using DentalGUIHelper;
using System.Windows.Markup;

namespace DentalProcessorControls
{
	public partial class BarProcessorControl : IProcessorControl
	{
		/// <summary>
		/// Last chosen library folder for each attachment kind, kept in static fields so the choice
		/// carries over to later instances of this control; LastLibrary picks one of the four by
		/// CurrentLibraryAttachmentType.
		/// </summary>
		public static string LastAttachmentLibrary = ApplicationSettings.DefaultAttachmentLibrary;
		public static string LastBoltLibrary = ApplicationSettings.DefaultBoltLibrary;
		public static string LastVisualizerLibrary = ApplicationSettings.DefaultVisualizerLibrary;
		public static string LastRetentionLibrary = ApplicationSettings.DefaultRetentionLibrary;
		/// <summary>
		/// Maps a library folder name to the file last picked in it;
		/// attachmentComboBox2_SelectionChanged writes it after a good load and
		/// PopulateAttachmentComboBox reads it to reselect that file.
		/// </summary>
		private static Dictionary<String, String> _SelectedAttachmentSubtypeForLibrary = new Dictionary<string, string>();
		/// <summary>
		/// Splash screen shown while PrepareControlAction or Apply runs; each finally block closes
		/// it and sets the field back to null.
		/// </summary>
		private SolverenSplashScreen _splashScreen;
		private ViewerHost viewerHost;
		/// <summary>
		/// Set near the end of PrepareControlAction. Slider, profile and mode handlers return early
		/// while it is false, so control events raised during setup leave the processor alone.
		/// </summary>
		private bool m_Initialized;
		private BarProcessor m_processor;
		private BarProcessorProfileWindowControl _BarProcessorProfileWindowControl;
		private DentalToolWindow _BarProcessorProfileWindow;
		private BarProfileConfiguratorControl _BarProfileControl;
		/// <summary>
		/// Profiles saved by the IsAttachmentProfileActive setter when the profile window switches
		/// modes; the outgoing mode's profile is stored and the other one restored.
		/// </summary>
		private BarProfile tab_lastBarProfileMain;
		private BarProfile tab_lastBarProfileAttachment;
		/// <summary>
		/// True while BarTabControl_SelectionChanged rebuilds the attachments tab; it stops
		/// UpdateCurrentLibraryAttachmentToLastIfNeeded from overwriting an existing attachment
		/// during that rebuild.
		/// </summary>
		private bool isAttachmentInitializing;
		/// <summary>
		/// Draw-suppression lock held while an attachment combo box drop-down is open; released
		/// when it closes or in Dispose.
		/// </summary>
		private Viewer.SuppressDrawLock m_SuppressDrawLock;
		/// <summary>
		/// Single-object viewer, taken from viewerHost, that shows the library attachment and lets
		/// the user pick its dock point.
		/// </summary>
		private Scene previewScene;
		private Viewer.ContextMenusDisabledLock m_lockPrevieww;
		/// <summary>
		/// Blue sphere marking the dock point in the preview scene; previewSceneRefreshDockMarker
		/// disposes and recreates it.
		/// </summary>
		private ViewerObject m_previewSceneDockMarker;
		private DentalToolWindow m_SetPlaneWindow;

		public override IProcessor Processor
		{
			get
			{
				return m_processor;
			}
			set
			{
				// The cast throws InvalidCastException for a processor that is not a BarProcessor;
				// null is accepted and clears the reference, which Dispose relies on.
				m_processor = (BarProcessor)value;
			}
		}

		public BarProcessor BarProcessor
		{
			get
			{
				return m_processor;
			}
		}

		public override void ReattachExistingProcessor(IProcessor processor)
		{
			// A reattached processor goes through the same setup as a new one, including a fresh
			// undo backup.
			base.ReattachExistingProcessor(processor);
			PrepareControlAction();
		}

		/// <summary>
		/// Order matters here: the undo backup is taken before any part is changed, the processor's
		/// PrepareAction runs before its edit interfaces are read, and m_Initialized is set before
		/// the mode and checkbox handlers are called directly so they do not return early.
		/// </summary>
		public override void PrepareControlAction()
		{
			_splashScreen = new SolverenSplashScreen("barstart.png", FastMode: false);
			_splashScreen.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = base.DentalCADWindow;
			_splashScreen.Show(false);
			try
			{
				// The backup taken here is what m_processor.UndoAction restores when Reject is
				// chosen.
				m_processor.UndoActionStoreBackup(false);
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.DistanceToGingivaParam, distanceToGingivaSlider);
				base.SaveTransparencyAndMouseColliderFlag();
				ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.BarProfileLibrarySideAngleParam, sliderSideAngle);
				if (ApplicationSettings.ViewShowBrushesOnMeshBar)
				{
					FreeformSettings fs = GetScene().FreeformSettings;
					// Brush weighting for freeform editing is set only when brushes are shown on
					// the bar meshes; otherwise brush display is simply switched off.
					fs.wfnc = WeightFunction.smoothDistribution(3, 0.7, 6.0, 1.1);
					GetScene().FreeformSettings = fs;
					GetScene().ShowBrushOnMeshes = true;
					GetScene().BrushClipValue = 1f;
					GetScene().BrushColorOnMeshes = System.Drawing.Color.LightGreen;
				}
				else
					GetScene().ShowBrushOnMeshes = false;
				using (new HourGlassHolder())
				{
					GetScene().InitMeshAcceleratorsForRays();
					// The jaw is taken from ApplicableTeeth[0], so at least one applicable tooth
					// is required here; indexing an empty list throws.
					foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllParts)
					{
						if ((ToothPartTypeCollection.BarAttachedParts).Contains(part.PartType))
						{
							// The flag is saved before the part is forced visible, so the
							// visibility it had before can be restored afterwards.
							base.SaveVisibilityFlag(part);
							part.Visible = true;
						}
					}
				}
				foreach (Tooth tooth in m_processor.ApplicableTeeth)
				{
					foreach (ToothPart part in tooth.GetAllPartsByType(ToothPartTypeCollection.Pontics))
						part.Opacity = 0.7;

					foreach (ToothPart part in tooth.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
						part.Visible = false;

					// Tapering is in this collection and in the next one; the later loop runs
					// second, so tapering parts end at opacity 0.2.
					foreach (ToothPart part in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.BarFoundation, ToothPartType.BottomPart, ToothPartType.MarginLine, ToothPartType.BoundaryPart, ToothPartType.Tapering)))
						part.Opacity = 0.9;
					foreach (ToothPart part in tooth.GetAllPartsByType(new ToothPartTypeCollection(ToothPartType.SafetyBorder, ToothPartType.Diaphysis, ToothPartType.Tapering)))
						part.Opacity = 0.2;
					foreach (ToothPart part in tooth.GetAllPartsByType(ToothPartType.BarAxis))
						part.Visible = false;
				}
				using (var h = new HourGlassHolder())
				{
					m_processor.PrepareAction();
				}

				// The profile window control is created here, but its tool window is only created
				// and shown in IProcessorControl_Loaded, once an owner window exists.
				_BarProcessorProfileWindowControl = new BarProcessorProfileWindowControl();
				_BarProcessorProfileWindowControl.bC = this;
				_BarProfileControl = _BarProcessorProfileWindowControl.barProfileConfigControl;

				foreach (UndoRedoControl urc in UndoRedoControls)
					urc.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;

				foreach (var bpi in m_processor.BarEditInterfaces)
				{
					// Removing each handler before adding it keeps a single subscription when
					// PrepareControlAction runs again through ReattachExistingProcessor.
					bpi.OnEditInterfaceControlChanged -= bpi_OnEditInterfaceControlChanged;
					bpi.OnEditInterfaceControlChanged += bpi_OnEditInterfaceControlChanged;
					bpi.OnBarEditInterfaceAttachmentChanged -= bpi_OnBarEditInterfaceAttachmentChanged;
					bpi.OnBarEditInterfaceAttachmentChanged += bpi_OnBarEditInterfaceAttachmentChanged;
					bpi.InsertionAxisModificatorFlags = 1;
				}
				bool useSafetyBorder = false;
				CurrentBarProfile = null;
				// The profile shown is the last non-null LastBarProfileInGUI in interface order,
				// and the safety-border checkbox is checked if any interface uses crown border
				// safety.
				foreach (var bpi in BarEditInterfaces)
				{
					if (bpi.LastBarProfileInGUI != null)
						CurrentBarProfile = bpi.LastBarProfileInGUI;
					useSafetyBorder |= bpi.UseCrownBorderSafety;
				}
				// Three-state result: the checkbox takes the shared
				// ForceInsertionAxisToOcclusalPlane value, or stays null (indeterminate) when
				// interfaces disagree or there are none; for example true, true, false ends as
				// null at the third interface.
				cbAxisFromPlane.IsChecked = null;
				foreach (var bpi in m_processor.BarEditInterfaces)
				{
					if (cbAxisFromPlane.IsChecked == null)
						cbAxisFromPlane.IsChecked = bpi.ForceInsertionAxisToOcclusalPlane;
					else if (cbAxisFromPlane.IsChecked != bpi.ForceInsertionAxisToOcclusalPlane)
					{
						cbAxisFromPlane.IsChecked = null;
						break;
					}
				}

				ClearResults();
				foreach (var bpi in BarEditInterfaces)
				{
					bpi.ClearActiveUI(true);
				}

				// Finds one distance to show on the slider. Values that are NaN or not below
				// float.MaxValue are skipped; the rest are rounded to two decimals and compared,
				// e.g. 1.004 and 1.0 both round to 1.0 and agree, while 1.0 and 1.5 differ by more
				// than 0.01 and leave the slider empty (null).
				double? distanceToInitialize = null;
				double maxStepDefaultMin = double.MaxValue;
				double maxStepDefaultMax = double.MinValue;

				foreach (var bpi in BarEditInterfaces)
				{
					double dist = (double)bpi.GetDistanceToGingiva(-1);
					if(!double.IsNaN(dist) && dist < float.MaxValue)
					{
						maxStepDefaultMin = Math.Min(maxStepDefaultMin, dist);
						maxStepDefaultMax = Math.Max(maxStepDefaultMax, dist);
						dist = Math.Round(dist, 2);
						if (distanceToInitialize == null)
							distanceToInitialize = dist;
						else if (Math.Abs((double)distanceToInitialize - dist) > 0.01)
						{
							distanceToInitialize = null;
							// The loop stops at the first disagreeing value, so interfaces after
							// it do not take part in the range widening below.
							break;
						}
					}
				}
				// The slider range is widened to cover the distances found; when none were valid
				// the min and max keep their start values and neither condition is true.
				if (distanceToGingivaSlider.MaxSlider < maxStepDefaultMax)
					distanceToGingivaSlider.MaxSlider = maxStepDefaultMax;
				if (distanceToGingivaSlider.MinSlider > maxStepDefaultMin)
					distanceToGingivaSlider.MinSlider = maxStepDefaultMin;
				distanceToGingivaSlider.Value = distanceToInitialize;
				// Must be set before the direct calls that follow, since onbarModeChanged and the
				// slider handlers return early until it is true.
				m_Initialized = true;
				onbarModeChanged(null, null);
				this.checkBoxUseSafetyBorders.IsChecked = useSafetyBorder;
				attachmentTypeMode_CheckedChanged(null, null);
				bpi_OnEditInterfaceControlChanged(null);

				if (_BarProfileControl != null)
				{
					_BarProfileControl.OnBarProfileParameterChanged -= barProfileConfigControl_OnBarProfileParameterChanged;
					_BarProfileControl.OnBarProfileParameterChanged += barProfileConfigControl_OnBarProfileParameterChanged;
				}
				// The field starts true, so profile parameter events raised while the profile
				// control was being set up are dropped; from here on they are applied.
				ignoreNextProfileUpdateEvent = false;
				// An indeterminate checkbox counts as checked here, so the update-gingiva button
				// stays enabled.
				attachmentButtonUpdateGingiva.IsEnabled = this.distanceToGingivaCheckBox.IsChecked ?? true;
				UpdateTransparencyAndVisibilityFlag();
				UpdateTouchScreenButtonToCustomStates();
				return;
			}
			finally
			{
				// close splashscreen
				if (_splashScreen != null)
				{
					try
					{
						// Closing can throw; in that case a handler is attached to the main
						// window's Activated event that calls Close on whatever _splashScreen
						// holds at that moment.
						_splashScreen.Close(new TimeSpan(TimeSpan.TicksPerMillisecond * 100));
					}
					catch (Exception)
					{
						try
						{
							// close the splashscreen once the main window gets activated
							System.Windows.Window mw = System.Windows.Application.Current.MainWindow;
							EventHandler activated = (s, a) =>
							{
								if (_splashScreen != null)
								{
									try
									{
										_splashScreen.Close(TimeSpan.Zero);
									}
									catch (Exception) { }
								}
							};
							mw.Activated += activated;
						}
						catch (Exception) { }
					}//try
					_splashScreen = null;
				}//if splashscreen
			}//finally
		}


		/// <summary>
		/// Any attachment change marks the preview as stale. The undo record gets an AddPart for
		/// true and a RemovePart for false; a null attachment or null flag records nothing.
		/// </summary>
		private void bpi_OnBarEditInterfaceAttachmentChanged(ToothPart editInterface, ToothPart attachment, Boolean? added_if_true_removed_if_false)
		{
			if (m_processor == null)
				return;
			remember_mark_as_dirty = true;
			if (m_processor.m_UndoRedoControlInformation == null)
				return;
			if (attachment != null && added_if_true_removed_if_false != null)
			{
				if (added_if_true_removed_if_false == false)
				{
					// AllowRemovePartFromToothBackup decides, per attachment, the second argument
					// RemovePart gets on the undo record.
					m_processor.m_UndoRedoControlInformation.RemovePart(attachment, m_processor.AllowRemovePartFromToothBackup(attachment));
				}
				else
				{
					m_processor.m_UndoRedoControlInformation.AddPart(attachment);
				}
			}
		}

		private List<UndoRedoControl> UndoRedoControls
		{
			// A new list is built on every access; the three undo/redo controls are given the
			// processor's shared undo information in PrepareControlAction.
			get { return new List<UndoRedoControl>() { undoRedoControlBarDesignMain, undoRedoControlBarDesignPillars, undoRedoControlBarAttachments }; }
		}

		/// <summary>
		/// True means the BarFinal preview no longer matches the design and Apply must run; only a
		/// successful Apply clears it.
		/// </summary>
		private bool remember_mark_as_dirty = true;
		/// <summary>
		/// MinValue means the preview checkbox has not been checked yet, MaxValue means its Checked
		/// handler is running, and any other value is when that handler last finished;
		/// checkBoxPreview_Click uses this to recognise a click that just checked the box.
		/// </summary>
		private DateTime checkBoxPreview_CheckedLast = DateTime.MinValue;

		/// <summary>
		/// While true, profile parameter and apply-toggle events are ignored; it starts true and
		/// PrepareControlAction clears it.
		/// </summary>
		private bool ignoreNextProfileUpdateEvent = true;

		private BarLibrary BarLibrary
		{
			get
			{
				if (m_processor == null)
					return null;
				return m_processor.barLibrary;
			}
		}

		public override string Title
		{
			get
			{
				return ConfigBase.Translation["DentalProcessors.BarProcessor.Title"];
			}
		}


		public BarProcessorControl()
			: base()
		{
			InitializeComponent();
			// The as-cast leaves viewerHost null if the resource is missing or of another type.
			viewerHost = this.FindResource("viewerHost") as ViewerHost;
		}

		private void buttonSetAxis3Points_Click(object sender, RoutedEventArgs e)
		{
			if (Processor == null || Processor.ApplicableTeeth.Count == 0)
				return;
			Scene scene = GetScene();
			foreach (var bpi in this.BarEditInterfaces)
			{
				// Each interface derives its plane from its active control point and end points,
				// and the scene is redrawn per interface.
				bpi.SetOPlaneByActiveControlPointAndEndPoints(true);
				bpi.Scene.EnforceDrawNow();
			}
			ClearResults();
		}

		/// <summary>
		/// Uses the camera as the insertion axis. The new axis is the reverse of the view
		/// direction, and it is refused when the current axis points into the same half-space as
		/// the view (dot product at least 0): viewing along (0,0,-1) with a current axis (0,0,1)
		/// gives dot -1, so the axis becomes (0,0,1).
		/// </summary>
		private void buttonSetAxisByViewer_Click(object sender, RoutedEventArgs e)
		{
			if (Processor == null || Processor.ApplicableTeeth.Count == 0)
				return;
			Scene scene = GetScene();
			if (scene == null || scene.ViewDirection.isNaN_Or_Infinity)
				return;

			this.cbAxisFromPlane.IsChecked = false;
			Vec3 viewDir = scene.ViewDirection;
			Vec3 insertDir = m_processor.AxisInsertion;
			if (!insertDir.isNaN_Or_Infinity && !insertDir.isZeroVector && insertDir.Dot(viewDir) >= 0)
			{
				SolverenMessageBox.Show(ConfigBase.Translation["InvalidViewAxis"]);
				return;
			}

			// AreAngleLimitsValid returns null when the check is off, so only an explicit false
			// (user cancelled) stops the change.
			if (AreAngleLimitsValid(-viewDir) == false)
				return;

			m_processor.AxisInsertion = -viewDir;
			m_processor.GetScene().EnforceDrawNow();
			ClearResults();
		}

		/// <summary>
		/// Sums the occlusal axes of all teeth and keeps only the sign of z: teeth whose axes add
		/// up to z = -2.5 give -Z; a sum with z of zero or more gives +Z.
		/// </summary>
		private void buttonSetAxisZ_Click(object sender, RoutedEventArgs e)
		{
			if (Processor == null || Processor.ApplicableTeeth.Count == 0)
				return;
			Vec3 insertBarAxis = Vec3.Zero;
			foreach (var bpi in BarEditInterfaces)
			{
				foreach (Tooth tooth in bpi.Teeth)
					insertBarAxis += tooth.AxisOcclusal;
			}
			Vec3 iAv = Vec3.AxisZ * (insertBarAxis.z < 0 ? -1 : 1);
			if (AreAngleLimitsValid(iAv) == false)
				return;

			m_processor.AxisInsertion = iAv;
			m_processor.GetScene().EnforceDrawNow();
			ClearResults();
		}

		public List<BarEditInterface> BarEditInterfaces
		{
			get
			{
				if (m_processor == null)
					return new List<BarEditInterface>();
				return m_processor.BarEditInterfaces;
			}
		}
		/// <summary>
		/// Sets each interface's occlusal plane from its own teeth with no center point (NaN). An
		/// error message is shown once after all interfaces are processed if any of them refused
		/// its axis.
		/// </summary>
		private void buttonSetAxisDefault_Click(object sender, RoutedEventArgs e)
		{
			if (Processor == null || Processor.ApplicableTeeth.Count == 0)
				return;
			bool success = true;
			foreach (var bpi in BarEditInterfaces)
			{
				Vec3 axisOcc = Vec3.Zero;
				foreach (Tooth tooth in bpi.Teeth)
				{
					if (!tooth.AxisOcclusal.isNaN_Or_Infinity)
					{
						if (tooth.IsArticulated == true)
						{
							// to avoid any disturbance that may stem from overbite/overjet - we flip the teeth orientation of sup/inf to only the direction to gingiva.
							axisOcc += tooth.AxisOcclusal.z < 0 ? -Vec3.AxisZ : Vec3.AxisZ;
						}
						else
						{
							axisOcc += tooth.AxisOcclusal;
						}
					}
				}
				// An interface whose axes cancel out or are all NaN normalises to a zero vector
				// and keeps its current plane.
				axisOcc.Normalize();
				if (!axisOcc.isZeroVector)
				{
					success &= bpi.SetOcclusalPlane(axisOcc, Vec3.NaN);
				}
			}
			m_processor.GetScene().EnforceDrawNow();
			ClearResults();
			if (!success)
			{
				SolverenMessageBox.Show(ConfigBase.Translation["InvalidViewAxis"]);
			}
		}

		/// <summary>
		/// Applies a plane chosen in the plane tool to every interface. The normal is flipped per
		/// interface so it points the same way as that interface's summed tooth axes: normal
		/// (0,0,1) against a sum of (0,0,-2) gives a negative dot product and (0,0,-1) is passed
		/// on.
		/// </summary>
		private bool SetOcclusalPlane(Vec3 normalVector, Vec3 centerPoint)
		{
			// The assert only runs in debug builds; release builds continue with any center point.
			Debug.Assert(!centerPoint.isZeroVector);

			if (normalVector.isNaN_Or_Infinity || normalVector.isZeroVector)
				return false;

			bool success = true;
			foreach (var bpi in BarEditInterfaces)
			{
				Vec3 insertBarAxis = Vec3.Zero;
				foreach (Tooth tooth in bpi.Teeth)
				{
					if (!tooth.AxisOcclusal.isNaN_Or_Infinity)
					{
						if (tooth.IsArticulated == true)
						{
							insertBarAxis += tooth.AxisOcclusal.z < 0 ? -Vec3.AxisZ : Vec3.AxisZ;
						}
						else
						{
							insertBarAxis += tooth.AxisOcclusal;
						}
					}
				}
				double mult = 1.0;
				if (!insertBarAxis.isNaN_Or_Infinity && !insertBarAxis.isZeroVector && insertBarAxis.Dot(normalVector) < 0)
					mult = -1.0;

				bool ok = bpi.SetOcclusalPlane(normalVector * mult, centerPoint);
				success &= ok;
			}
			if (!success)
			{
				SolverenMessageBox.Show(ConfigBase.Translation["InvalidViewAxis"]);
			}
			m_processor.GetScene().EnforceDrawNow();
			ClearResults();
			return success;
		}

		/// <summary>
		/// Releases in a fixed order: preview-area objects first, then the edit interfaces and
		/// their BarSafe and Taper parts, which are removed from each tooth before being disposed.
		/// If Processor or the scene is already null the method returns at once and nothing is
		/// released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Scene scene = GetScene();
			if (Processor == null || scene == null)
				return;
			scene.ShowBrushOnMeshes = false;

			if (_lastUsedAttachmentLibraryEntry != null)
			{
				_lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
				_lastUsedAttachmentLibraryEntry = null;
			}

			if (m_SetPlaneWindow != null)
			{
				try
				{
					m_SetPlaneWindow.Close();
				}
				catch (Exception)
				{
				}
				m_SetPlaneWindow = null;
			}
			if (_CurrentLibraryAttachment != null)
			{
				_CurrentLibraryAttachment.Dispose();
				_CurrentLibraryAttachment = null;
			}
			if (m_SuppressDrawLock != null)
			{
				m_SuppressDrawLock.Dispose();
				m_SuppressDrawLock = null;
			}
			if (previewScene != null)
			{
				previewScene.OnMouseDownObject -= previewScene_OnMouseDownObject;
				previewScene.OnMouseMoveOverObject -= previewScene_OnMouseMoveOverObject;
				if (m_previewSceneDockMarker != null)
				{
					m_previewSceneDockMarker.Dispose();
					m_previewSceneDockMarker = null;
				}
				if (m_lockPrevieww != null)
				{
					m_lockPrevieww.Dispose();
					m_lockPrevieww = null;
				}
				previewScene.Dispose();
				previewScene = null;
			}
			viewerHost.Dispose();
			if (_BarProfileControl != null)
			{
				// The ignore flag is raised before unsubscribing so any profile event still in
				// flight during teardown is dropped.
				ignoreNextProfileUpdateEvent = true;
				_BarProfileControl.OnBarProfileParameterChanged -= barProfileConfigControl_OnBarProfileParameterChanged;
			}

			try
			{
				foreach (var bpi in BarEditInterfaces)
				{
					bpi.OnEditInterfaceControlChanged -= bpi_OnEditInterfaceControlChanged;
					bpi.OnBarEditInterfaceAttachmentChanged -= bpi_OnBarEditInterfaceAttachmentChanged;
					bpi.InsertionAxisModificatorFlags = 0;
					List<Tooth> teeth = bpi.Teeth;
					foreach (Tooth tooth in teeth)
					{
						tooth.RemovePart(bpi);
						ToothPart bm = tooth[ToothPartType.BarSafe];
						if (bm != null)
						{
							tooth.RemovePart(bm);
							bm.Dispose();
						}
						ToothPart bs = tooth[ToothPartType.Taper];
						if (bs != null)
						{
							tooth.RemovePart(bs);
							bs.Dispose();
						}
					}
					bpi.Dispose();
				}
				if (_BarProfileControl != null)
				{
					_BarProfileControl.Dispose();
					_BarProfileControl = null;
				}
				if (_BarProcessorProfileWindow != null)
				{
					// The close button was disabled when the window was created, so it is enabled
					// again before Close; an exception from Close is swallowed.
					_BarProcessorProfileWindow.DisableCloseButton = false;
					try
					{
						_BarProcessorProfileWindow.Close();
					}
					catch (Exception) { }
				}
				if (_BarProcessorProfileWindowControl != null)
				{
					_BarProcessorProfileWindowControl.Dispose();
					_BarProcessorProfileWindowControl = null;
				}

				RestoreTransparencyAndMouseColliderFlag();
				base.Dispose(disposing);
			}
			finally
			{
				// Runs even if teardown throws, so later handlers see a null processor and return
				// early.
				Processor = null;
			}
		}

		public override bool Reject()
		{
			if (m_processor == null)
				return true;
			// Declining the question returns false and leaves the control and the design
			// unchanged.
			if (!ShowAskForRejectQuestionNow())
				return false;
			using (new HourGlassHolder())
			{
				// Restores the backup stored by UndoActionStoreBackup in PrepareControlAction
				// before the control is disposed.
				m_processor.UndoAction();
			}
			Dispose();
			return true;
		}

		/// <summary>
		/// Returns null when the abutment angle limit setting is off, false when the user cancels
		/// the warning, and true otherwise. For each interface it tests the given axis, or the
		/// interface's own when none is given, against each tooth's abutment axis and that tooth's
		/// maximum angulation.
		/// </summary>
		private bool? AreAngleLimitsValid(Vec3? forThisNewAxis)
		{
			if (ApplicationSettings.BarUseMaxAngulationAbutmentAdditionalLimit)
			{
				string msg = "";
				foreach (var bpi in BarEditInterfaces)
				{
					Vec3 axisInsert = bpi.AxisInsertion;
					if (forThisNewAxis != null && !forThisNewAxis.Value.isNaN_Or_Infinity && !forThisNewAxis.Value.isZeroVector)
						axisInsert = forThisNewAxis.Value;
					if (!axisInsert.isNaN_Or_Infinity && !axisInsert.isZeroVector)
					{
						foreach (Tooth tooth in bpi.Teeth)
						{
							ToothPart abutment = tooth[ToothPartType.Abutment];
							if (abutment != null)
							{
								if (abutment.AxisOcclusal.isNaN_Or_Infinity == false)
								{
									if (!abutment.AxisOcclusal.isZeroVector)
									{
										double maxAngDegree = AbutmentBottomProcessor.GetMaxAngulationAbutment(tooth, true);
										Vec3 aO = abutment.AxisOcclusal;
										if (!Double.IsNaN(maxAngDegree))
										{
											double innerAngleBefore = axisInsert.CalculateInnerAngle(aO) * 180D / Math.PI;
											// The axis is clamped to just under the limit (limit
											// minus 0.001 degrees) only to measure the overshoot;
											// the clamped value stays in this local copy. With an
											// axis 25 degrees from the abutment and a 20 degree
											// limit, the angle drops to 19.999, the change of
											// about 5 exceeds 0.09, and a line naming 25.0, 20.0
											// and the tooth is added.
											if (Vec3.ClampAxisToAngleLimit(ref axisInsert, aO, Math.Max(0, maxAngDegree - 0.001) / 180D * Math.PI) == true)
											{
												double innerAngleAfter = axisInsert.CalculateInnerAngle(aO) * 180D / Math.PI;
												if (Math.Abs(innerAngleBefore - innerAngleAfter) > 0.09)
												{
													if (!String.IsNullOrEmpty(msg))
														msg += Environment.NewLine;
													msg += ConfigBase.Translation.StringFormat("ErrorInsertionAngleLimitReached", Math.Round(innerAngleBefore, 1), Math.Round(maxAngDegree, 1), tooth.ToothNumberForDisplay);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				if (!String.IsNullOrEmpty(msg))
				{
					// One message box lists every tooth over its limit; OK accepts the axis as it
					// is.
					MessageBoxResult mbr = SolverenMessageBox.Show(msg, Title, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
					if (mbr == MessageBoxResult.Cancel)
						return false;
				}
				return true;
			}
			return null;
		}

		/// <summary>
		/// Continue after selection
		/// </summary>
		/// <returns></returns>
		public override async Task<bool> AcceptAsync()
		{
			// Accept runs in this order: angle limits, attachment insertion-axis check, gingiva
			// check, Apply when the preview is stale, then FinalizeAction. Returning false at any
			// step leaves the control open, some of them with the attachments tab selected.
			using (new HourGlassHolder())
			{
				bool? b = AreAngleLimitsValid(null);
				if (b == false)
					return false;

				if (ApplicationSettings.BarAttachmentWithDifferentInsertionAxisDetectedMessage == true)
				{
					bool somethingIsOverdone = false;
					DentalData.ToothPartTypeCollection btc = new DentalData.ToothPartTypeCollection(ToothPartType.BarAttachment, ToothPartType.BarLocking);
					foreach (var bpi in BarEditInterfaces)
					{
						var insertionAxis = bpi.AxisInsertion;
						foreach (ToothPart tp in bpi.Attachments)
						{
							if (btc.Contains(tp.PartType))
							{
								Vec3 p = Vec3.Zero;
								Vec3 t = Vec3.Zero;
								Vec3 ia = Vec3.Zero;
								bpi.GetAttachmentAxes(tp, out p, out t, out ia);
								// For unit-length axes a dot product below 0.9999 means the
								// attachment axis is about 0.81 degrees or more away from the
								// bar's insertion axis (acos 0.9999 is about 0.0141 radians).
								if (ia.Dot(insertionAxis) < 0.9999) // more then an 0,6 degree difference
								{
									somethingIsOverdone = true;
									break;
								}
							}
						}
						if (somethingIsOverdone)
							break;
					}
					// In AutoRun mode the question is skipped and accept continues. Answer 0 (the
					// first option) sends the user to the attachments tab; any other answer
					// ignores the difference.
					if (somethingIsOverdone && !ApplicationSettings.AutoRun)
					{
						if (MultiMessageBox.Show("BarAttachmentWithDifferentInsertionAxisDetectedManualCorrectQuestion",
							"CorrectManually", "IgnoreInsertion") == 0)
						{
							tabAttachments.IsSelected = true;
							return false;
						}
					}
				}

				if (ApplicationSettings.BarAttachmentAutoCheckGingivaAdaptation)
				{
					bool somethingIsOverdone = false;
					foreach (var bpi in BarEditInterfaces)
					{
						DentalData.ToothPartTypeCollection btc = new DentalData.ToothPartTypeCollection(ToothPartType.BarAttachment, ToothPartType.BarRetentionElement);
						foreach (ToothPart tp in bpi.Attachments)
						{
							if (btc.Contains(tp.PartType))
							{
								// The check stops at the first attachment or retention element for
								// which this call returns true; the final true argument goes to
								// AdaptAttachmentToGingiva with the other arguments.
								if (bpi.AdaptAttachmentToGingiva(tp, Double.NaN, true))
								{
									somethingIsOverdone = true;
									break;
								}
							}
						}
						if (somethingIsOverdone)
							break;
					}
					if (somethingIsOverdone && !ApplicationSettings.AutoRun)
					{
						int ret = MultiMessageBox.Show("BarAttachmentWithGingivaIntersectionDetectedManualCorrectQuestion",
							"CorrectAutomatically", "CorrectGingivaManually", "IgnoreGingivaIntersection");
						// Answer 1 aborts to manual correction, answer 0 adapts every interface's
						// attachments automatically, and any other answer continues unchanged.
						if (ret == 1)
						{
							tabAttachments.IsSelected = true;
							return false;
						}
						else if (ret == 0)
						{
							foreach (var bpi in BarEditInterfaces)
							{
								bpi.AdaptAttachmentsToGingiva(Double.NaN);
							}
						}
					}
				}

				// Apply first clears any existing BarFinal parts; a failed Apply aborts accept
				// without finalizing.
				if (NeedApply)
				{
					ClearResults();
					if (!Apply())
						return false;
				}
				m_processor.FinalizeAction();
			}//using hourglass

			// Autosave runs after the hourglass is released, and only inside the wizard with the
			// setting on; Dispose follows it.
			if (ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
				await AutoSaveSceneToProjectDirForProcessorAsync(true, true);

			this.Dispose();
			return true;
		}

		private void ClearResults()
		{
			ClearResults(false);
		}
		/// <summary>
		/// Clears result in viewer
		/// </summary>
		private void ClearResults(bool calledFromApply)
		{
			if (BarProcessor == null)
				return;

			foreach (Tooth tooth in m_processor.ApplicableTeeth)
			{
				ToothPart final = tooth[ToothPartType.BarFinal];
				if (final != null)
				{
					tooth.RemovePartByType(ToothPartType.BarFinal);
					BarEditInterface to = tooth[ToothPartType.Bar] as BarEditInterface;
					if (to != null)
					{
						{
							to.Visible = true;
							foreach (Tooth toothOfBar in to.Teeth)
							{
								ToothPart bmpTooth = toothOfBar[ToothPartType.Taper];
								if (bmpTooth != null)
									bmpTooth.Visible = true;
								ToothPart bsTooth = toothOfBar[ToothPartType.BarSafe];
								if (bsTooth != null)
									bsTooth.Visible = to.UseCrownBorderSafety;
								foreach (ToothPart tp in toothOfBar.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
								{
									// Parts tagged as merged attachments and attachment
									// definitions are the ones Apply hid; other bar-attached parts
									// keep their visibility.
									if (tp.GetMeshData_Int("BarInterface_Merged_Attachment") == 1 || tp.PartType == ToothPartType.BarAttachmentDefinition)
										tp.Visible = true;
								}
							}
						}
					}
				}
			}
			// Apply calls this with true so it does not untick the preview checkbox that started
			// it; every other caller also leaves preview mode and switches back to editing bar and
			// pillars together.
			if (!calledFromApply)
			{
				if (checkBoxPreview != null)
				{
					if (checkBoxPreview.IsChecked == true)
					{
						checkBoxPreview.IsChecked = false;
						checkBoxMainEditBoth.IsChecked = true;
					}
				}
			}
			if (m_processor.GetScene() != null)
				m_processor.GetScene().EnforceDrawNow();
		}

		/// <summary>
		/// Decides whether Apply must run. It is true while the dirty flag is set and sets that
		/// flag when the main tab is not selected or the preview is not checked. Otherwise each
		/// tooth must hold exactly one BarFinal covering the same teeth as its interface and newer
		/// than the interface's last change: an interface changed at 105 with a BarFinal from 100
		/// marks the result stale.
		/// </summary>
		private bool NeedApply
		{
			get
			{
				if (m_processor == null || tabMain == null)
					return false;
				if (remember_mark_as_dirty)
					return true;
				if (!tabMain.IsSelected ||
					this.checkBoxPreview == null ||
					this.checkBoxPreview.IsChecked != true)
				{
					remember_mark_as_dirty = true;
					return true;
				}
				if (BarEditInterfaces.Count == 0)
					return false;
				foreach (var bpi in BarEditInterfaces)
				{
					foreach (Tooth tooth in bpi.Teeth)
					{
						List<ToothPart> final = tooth.GetAllPartsByType(ToothPartType.BarFinal);
						if (final == null || final.Count != 1
							|| !ToothList.AreEqual(final[0].Teeth, bpi.Teeth)
							|| bpi.LastChangedTIMEVALUE >= final[0].LastChangedTIMEVALUE)
						{
							remember_mark_as_dirty = true;
							// The break leaves only the inner tooth loop; the remaining interfaces
							// are still scanned but the result is already dirty.
							break;
						}
					}
				}
				return remember_mark_as_dirty;
			}
		}

		/// <summary>
		/// Does nothing if already done. Applies changes to selected teeth.
		/// </summary>
		/// <returns></returns>
		private bool Apply()
		{
			if (BarProcessor == null)
				return false;
			try
			{
				if (_splashScreen == null)
				{
					try
					{
						_splashScreen = new SolverenSplashScreen("barstart.png", FastMode: false);
						_splashScreen.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = base.DentalCADWindow;
						_splashScreen.Show(false);
					}
					catch (Exception) { }
				}
				using (new HourGlassHolder())
				{
					ClearResults(true);
					if (BarEditInterfaces.Count == 0)
						return false;
					foreach (var bpi in BarEditInterfaces)
					{
						// The setting is read again for each interface, so the pillar heuristic
						// below decides snapping separately for each bar when the setting is null.
						bool? snapToGingiva = DentalData.Config.ApplicationSettings.BarSelectiveLaserMeltingMode;
						if (snapToGingiva == null)
						{
							foreach (Tooth tooth in bpi.Teeth)
							{
								// Snapping is switched on for the bar if any of its teeth has a
								// pillar part and an insertion type parameter of exactly 0.0.
								if (m_processor.GetPillarPart(tooth) != null &&
									(tooth.GetConstructionParam(ConstructionParam.InsertionTypeParam) == 0.0))
								{
									// This is a heuristic - "if pillar exist and is a default model creation"
									snapToGingiva = true;
									break;
								}
							}
						}
						ToothPart bridge = bpi.CreateBar(true, snapToGingiva == true);
						if (bridge == null)
							throw new Exception("CreateBarFailed for Tooth:" + bpi.Tooth);

						// The plane definition from the plane tool is stored as a string on the
						// new bar so it travels with the result part.
						if (m_processor.m_DefinePlaneInSpaceInformationOcclusal != null)
							bridge.SetMeshData_String("BarDefinePlaneInSpaceInformationOcclusal", m_processor.m_DefinePlaneInSpaceInformationOcclusal.ToNativeString());
						foreach (Tooth tooth in bridge.Teeth)
						{
							// Merged attachments and attachment definitions are hidden under the
							// finished bar; ClearResults shows them again.
							foreach (ToothPart tp in tooth.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
							{
								if (tp.GetMeshData_Int("BarInterface_Merged_Attachment") == 1 || tp.PartType == ToothPartType.BarAttachmentDefinition)
									tp.Visible = false;
							}
						}
					}
					base.AcceptEnabled = true;
					remember_mark_as_dirty = false;
					return true;
				}//hourglass
			}
			catch (Exception)
			{
				ClearResults();
				return false;
			}
			finally
			{
				// close splashscreen
				if (_splashScreen != null)
				{
					try
					{
						_splashScreen.Close(new TimeSpan(TimeSpan.TicksPerMillisecond * 100));
					}
					catch (Exception)
					{
						try
						{
							// close the splashscreen once the main window gets activated
							System.Windows.Window mw = System.Windows.Application.Current.MainWindow;
							EventHandler activated = (s, a) =>
							{
								if (_splashScreen != null)
								{
									try
									{
										_splashScreen.Close(TimeSpan.Zero);
									}
									catch (Exception) { }
								}
							};
							mw.Activated += activated;
						}
						catch (Exception) { }
					}//try
					_splashScreen = null;
				}//if splashscreen
			}
		}

		/// <summary>
		/// Checking the preview builds the result and hides the editing parts. If any tooth already
		/// has a BarFinal, the results are cleared instead, which also unticks the checkbox. The
		/// finally stamp lets checkBoxPreview_Click tell this click from later ones.
		/// </summary>
		private void checkBoxPreview_Checked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
				return;
			try
			{
				checkBoxPreview_CheckedLast = DateTime.MaxValue;
				foreach (Tooth tooth in m_processor.ApplicableTeeth)
				{
					ToothPart tp = tooth[ToothPartType.BarFinal];
					if (tp != null)
					{
						ClearResults();
						return;
					}
				}
				// A failed build unticks the box and returns the interfaces to the selected edit
				// mode.
				if (!Apply())
				{
					checkBoxPreview.IsChecked = false;
					onbarModeChanged(null, null);
				}
				else
				{
					foreach (var bpi in BarEditInterfaces)
					{
						bpi.Visible = false;
						foreach (Tooth tooth in bpi.Teeth)
						{
							ToothPart bmpTooth = tooth[ToothPartType.Taper];
							if (bmpTooth != null)
								bmpTooth.Visible = false;
							ToothPart bsTooth = tooth[ToothPartType.BarSafe];
							if (bsTooth != null)
								bsTooth.Visible = false;
						}
					}
				}
			}
			finally
			{
				checkBoxPreview_CheckedLast = DateTime.Now;
			}
		}

		private void checkBoxPreview_Unchecked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
				return;
			ClearResults();
			onbarModeChanged(null, null);
		}

		/// <summary>
		/// A null slider value means the interfaces had different distances; nothing is written
		/// until the user picks one. Otherwise the distance goes to every interface and is also
		/// stored on each tooth as a construction parameter.
		/// </summary>
		private void distToGingivaSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (m_processor == null)
				return;
			if (!m_Initialized || distanceToGingivaSlider.Value == null)
				return;

			foreach (var bpi in BarEditInterfaces)
			{
				bpi.SetDistanceToGingiva((double)distanceToGingivaSlider.Value, -1);
				foreach (Tooth tooth in bpi.Teeth)
					tooth.SetConstructionParam(ConstructionParam.DistanceToGingivaParam, distanceToGingivaSlider.Value);
			}
		}

		/// <summary>
		/// Both accessors pass through to the profile configurator; without one, get returns null
		/// and set has no effect.
		/// </summary>
		private BarProfile CurrentBarProfile
		{
			get
			{
				if (_BarProfileControl != null)
					return _BarProfileControl.CurrentBarProfile;
				return null;
			}
			set
			{
				if (value == null)
				{
					if (_BarProfileControl != null)
						_BarProfileControl.CurrentBarProfile = null;
				}
				else
				{
					if (_BarProfileControl != null)
						_BarProfileControl.CurrentBarProfile = value;
				}
			}
		}

		/// <summary>
		/// Switches the profile window between bar profiles and the profile type of the current
		/// attachment kind. The getter is true only when both profile controls exist and the window
		/// control is in non-bar mode. The setter swaps the stored profiles: going to attachment
		/// mode saves the bar profile in tab_lastBarProfileMain and restores
		/// tab_lastBarProfileAttachment, and the reverse on the way back.
		/// </summary>
		public bool IsAttachmentProfileActive
		{
			get
			{
				return (_BarProfileControl != null && this._BarProcessorProfileWindowControl != null && _BarProcessorProfileWindowControl.IsNonBarProfileMode);
			}
			set
			{
				if (value == this.IsAttachmentProfileActive)
					return;

				if (value == true)
				{
					// We WANT: ProfileWindowControlType from isNonBarProfileMode == false to true
					if (_BarProfileControl != null && this._BarProcessorProfileWindowControl != null && !_BarProcessorProfileWindowControl.IsNonBarProfileMode)
					{
						if (_BarProfileControl.CurrentBarProfile != null)
							tab_lastBarProfileMain = _BarProfileControl.CurrentBarProfile;

						// The ignore flag is saved and restored rather than cleared, so a caller
						// that already raised it keeps it raised; while raised, changing the
						// window type or profile does not apply that profile to the bars.
						bool temp = ignoreNextProfileUpdateEvent;
						ignoreNextProfileUpdateEvent = true;
						_BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
						ignoreNextProfileUpdateEvent = temp;

						if (tab_lastBarProfileAttachment != null)
						{
							bool temp2 = ignoreNextProfileUpdateEvent;
							ignoreNextProfileUpdateEvent = true;
							_BarProfileControl.CurrentBarProfile = tab_lastBarProfileAttachment;
							ignoreNextProfileUpdateEvent = temp2;
						}
					}
				}
				else
				{
					// We WANT: ProfileWindowControlType from isNonBarProfileMode == true to false
					if (_BarProfileControl != null && this._BarProcessorProfileWindowControl != null && _BarProcessorProfileWindowControl.IsNonBarProfileMode)
					{
						if (_BarProfileControl.CurrentBarProfile != null)
							tab_lastBarProfileAttachment = _BarProfileControl.CurrentBarProfile;

						bool temp = ignoreNextProfileUpdateEvent;
						ignoreNextProfileUpdateEvent = true;
						_BarProcessorProfileWindowControl.ProfileWindowControlType = BarProfileType.Bar;
						ignoreNextProfileUpdateEvent = temp;

						if (tab_lastBarProfileMain != null)
						{
							bool temp2 = ignoreNextProfileUpdateEvent;
							ignoreNextProfileUpdateEvent = true;
							_BarProfileControl.CurrentBarProfile = tab_lastBarProfileMain;
							ignoreNextProfileUpdateEvent = temp2;
						}
					}
				}


				try
				{
					if (_BarProcessorProfileWindow != null)
					{
						// can crash if window is in closing mode
						_BarProcessorProfileWindow.Title = IsAttachmentProfileActive ? ConfigBase.Translation["AttachmentProfileDesigner"] : ConfigBase.Translation["BarProfileWindow"];
						_BarProcessorProfileWindow.Activate();
					}
					if (_BarProcessorProfileWindowControl != null)
					{
						// The profile window stays usable on the main and pillar tabs, and on the
						// attachments tab only while profile design mode is active.
						_BarProcessorProfileWindowControl.IsEnabled = (tabAttachments == null ||
							!tabAttachments.IsSelected ||
							(tabAttachments.IsSelected && IsAttachmentProfileActive));
						if (IsAttachmentProfileActive && _BarProcessorProfileWindowControl.IsNonBarProfileMode)
							_BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
						else
							_BarProcessorProfileWindowControl.ProfileWindowControlType = BarProfileType.Bar;
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// On every tab change the preview is removed and the edit mode recomputed. Entering the
		/// attachments tab reinitialises the preview view, clears legacy attachments, shows all
		/// bar-attached parts and refreshes the library lists; leaving it switches the profile
		/// window back to bar profiles.
		/// </summary>
		private void BarTabControl_SelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			if (m_processor == null || GetScene() == null || !m_Initialized)
				return;

			ClearResults();
			onbarModeChanged(null, null);

			if (this.tabAttachments != null && tabAttachments.IsSelected)
			{
				// Blocks UpdateCurrentLibraryAttachmentToLastIfNeeded while the lists are replayed
				// below, so entering the tab does not overwrite the last placed attachment.
				isAttachmentInitializing = true;
				if (previewScene != null && previewScene.IsInitialized == true)
				{
					previewSceneResetViewDirection();
					previewSceneRefreshDockMarker();
					if (CurrentLibraryAttachment != null && Object.ReferenceEquals(CurrentLibraryAttachment.Viewer, previewScene))
					{
						CurrentLibraryAttachment.ZoomToObject();
					}
				}
				foreach (BarEditInterface bpi in BarEditInterfaces)
				{
					// Reset and remove old legacy attachments (as they will collide with this feature)
					bpi.ClearOldLegacyAttachments();
					foreach (Tooth tooth in bpi.Teeth)
					{
						// unhide any existing attachments
						foreach (ToothPart tp in tooth.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
							if (tp.Visible == false)
								tp.Visible = true;
					}
				}
				attachmentTypeMode_CheckedChanged(null, null);
				// The combo boxes are filled on the first visit; later visits rerun the selection
				// handlers with null arguments so the preview part and profile mode match the
				// current selection.
				if (this.attachmentComboBox1.Items == null || this.attachmentComboBox1.Items.Count == 0)
				{
					attachmentPopulateLibComboBox();
				}
				else
				{
					if (attachmentComboBox1.SelectedItem != null)
					{
						attachmentComboBox1_SelectionChanged(null, null);
					}
					if (attachmentComboBox2.SelectedItem != null)
						attachmentComboBox2_SelectionChanged(null, null);
				}
			}
			else
			{
				this.IsAttachmentProfileActive = false;
			}

			if (_BarProcessorProfileWindowControl != null)
			{
				_BarProcessorProfileWindowControl.IsEnabled = (tabAttachments == null ||
					!tabAttachments.IsSelected ||
					(tabAttachments.IsSelected && IsAttachmentProfileActive));
			}

			bpi_OnEditInterfaceControlChanged(null);
			isAttachmentInitializing = false;
		}

		/// <summary>
		/// Turns the selected tab and edit checkboxes into one DesignMode value for every
		/// interface. A value of 0 (main or pillar tab with the mode grid disabled, or no edit box
		/// checked) turns editing off; any other value clears the preview results and turns editing
		/// on with that value.
		/// </summary>
		private void onbarModeChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || !m_Initialized || tabMain == null || GetScene() == null)
				return;

			int bMode = 0;
			if (tabMain.IsSelected || tabPillars.IsSelected)
			{
				if (gridBarModes.IsEnabled == false)
				{
					bMode = 0;
				}
				else
				{
					// An indeterminate edit-both checkbox counts as checked; profile-side editing
					// is only offered for the bar and bar-with-pillar modes.
					if (checkBoxMainEditBoth.IsChecked ?? true)
					{
						checkBoxProfileSides.IsEnabled = true;
						if (checkBoxProfileSides.IsChecked == true)
							bMode = 4635;
						else
							bMode = 515;

					}
					else if (checkBoxMainEditBar.IsChecked == true)
					{
						checkBoxProfileSides.IsEnabled = true;
						if (checkBoxProfileSides.IsChecked == true)
							bMode = 4123;
						else
							bMode = 3;
					}
					else if (checkBoxMainEditPillars.IsChecked == true)
					{
						checkBoxProfileSides.IsEnabled = false;
						bMode = 513;
					}
					else if (checkBoxEditSafetyBorders.IsChecked == true)
					{
						checkBoxProfileSides.IsEnabled = false;
						bMode = 1025;
					}
				}
			}
			else if (tabAttachments.IsSelected)
			{
				bMode = 33;
			}
			foreach (BarEditInterface bpi in BarEditInterfaces)
			{
				// Interfaces not being edited show their Taper parts and, if crown border safety
				// is used, their BarSafe parts; interfaces being edited outside the attachments
				// tab drop their attachment insert visualisation.
				if (!bpi.IsEditEnabled || bpi.DesignMode == 0)
				{
					foreach (Tooth tooth in bpi.Teeth)
					{
						ToothPart bmpTooth = tooth[ToothPartType.Taper];
						if (bmpTooth != null)
							bmpTooth.Visible = true;

						ToothPart bsTooth = tooth[ToothPartType.BarSafe];
						if (bsTooth != null && bpi.UseCrownBorderSafety)
							bsTooth.Visible = true;
					}
				}
				else
				{
					if (!tabAttachments.IsSelected)
						bpi.DestroyCurrentAttachmentInsertVisualization();
				}
				if (bMode == 0)
				{
					bpi.IsEditEnabled = false;
				}
				else
				{
					ClearResults();
					bpi.IsEditEnabled = true;
					bpi.DesignMode = bMode;
				}
			}
			GetScene().EnforceDrawNow();
		}

		private ToggleButton buttonProfileApplyToLast
		{
			get
			{
				// Read through the profile window control on each access.
				return this._BarProcessorProfileWindowControl.buttonProfileApplyToLast;
			}
		}

		private ToggleButton buttonProfileApplyToAll
		{
			get
			{
				return this._BarProcessorProfileWindowControl.buttonProfileApplyToAll;
			}
		}

		/// <summary>
		/// Applies the configurator's current profile to the current interface, or to all of them
		/// when none is current. Without a current interface the target flag is forced to
		/// int.MaxValue, the value the apply-to-all button uses; apply-to-last passes -1.
		/// </summary>
		private void ApplyBarProfile(BarProfile bp, int whereFlag)
		{
			if (BarProcessor == null)
				return;
			if (BarProcessor.BarEditInterfaceCurrentOrNull == null)
				whereFlag = int.MaxValue;
			foreach (BarEditInterface bm in BarProcessor.BarEditInterfaceCurrentOrAll)
			{
				bm.ApplyBarProfile(CurrentBarProfile, whereFlag);
				bm.Scene.EnforceDrawNow();
			}
		}

		private void buttonProfileApplyToAll_Click(object sender, RoutedEventArgs e)
		{
			ApplyBarProfile(CurrentBarProfile, int.MaxValue);
		}

		private void buttonProfileApplyToLast_Click(object sender, RoutedEventArgs e)
		{
			ApplyBarProfile(CurrentBarProfile, -1);
		}

		/// <summary>
		/// Regenerates the preview attachment from the profile being designed. It returns unless
		/// the profile window is in non-bar mode with a profile selected; bolt and retention modes
		/// use GenerateBolt, the other modes GenerateAttachment with the configurator's STL
		/// extension distance.
		/// </summary>
		private void attachmentbarProfileConfigControl_OnBarProfileParameterChanged(Object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param)
		{
			Scene scene = GetScene();
			if (scene == null)
				return;

			if (_BarProcessorProfileWindowControl == null ||
				!_BarProcessorProfileWindowControl.IsNonBarProfileMode ||
				_BarProfileControl == null ||
				_BarProfileControl.CurrentBarProfile == null)
			{
				return;
			}
			using (new HourGlassHolder())
			{
				// Ensures previewScene exists, since both generators build the part in it.
				InitializeSceneControl();
				try
				{
					ToothPart k = null;
					if (this.attachmentModeBolt.IsSelected || this.attachmentModeRetention.IsSelected)
						k = BarEditInterface.GenerateBolt(previewScene, _BarProfileControl.CurrentBarProfile);
					else
						k = BarEditInterface.GenerateAttachment(previewScene, _BarProfileControl.CurrentBarProfile, _BarProfileControl.SaveToSTLExtensionDistance);

					if (k != null)
					{
						k.SetMeshData_String("BarAttachmentLibrary", "AttachmentProfileDesigner");
						// The tags name the designer instead of a library folder, so placed
						// attachments can be told apart from file-based ones.
						k.SetMeshData_String("BarAttachmentLibraryFile", @"AttachmentProfileDesigner\" + _BarProfileControl.CurrentBarProfile.Name);

						LoadAttachmentProcessor.AttachmentInitCurrentLoadedLibraryAttachmentMetaData(k, m_processor);
						// Assigning disposes the previous preview part; generation errors are
						// reported and the old part stays.
						CurrentLibraryAttachment = k;
					}
				}
				catch (Exception ex)
				{
					ErrorReporting.HandleException(new Exception("BarAttachmentGenerationError", ex));
				}
			}
		}

		private void attachmentModeRider_Click(object sender, RoutedEventArgs e)
		{
		}


		/// <summary>
		/// Raised by an interface after any edit, and called with null during setup and tab changes
		/// to resync the controls. It drops the preview, marks the design dirty and sets the
		/// snap-to-gingiva checkbox to the shared value, or to null when an interface reports null
		/// or two interfaces disagree.
		/// </summary>
		private void bpi_OnEditInterfaceControlChanged(ToothPart editInterface)
		{
			if (tabMain == null)
				return;
			if (m_processor == null)
				return;

			if (checkBoxPreview != null)
			{
				if (checkBoxPreview.IsChecked == true)
				{
					checkBoxPreview.IsChecked = false;
					ClearResults();
					checkBoxMainEditBoth.IsChecked = true;
				}
			}
			this.remember_mark_as_dirty = true;
			if (checkboxSnapToGingiva != null)
			{
				bool? snapToGingiva = null;
				foreach (var bpi in BarEditInterfaces)
				{
					var appliedSnapToGingiva = bpi.GetSnapToGingivaFlag();
					if (appliedSnapToGingiva == null)
					{
						snapToGingiva = null;
						break;
					}
					if (snapToGingiva == null)
						snapToGingiva = appliedSnapToGingiva;
					else if (snapToGingiva != appliedSnapToGingiva)
					{
						snapToGingiva = null;
						break;
					}
				}
				checkboxSnapToGingiva.IsChecked = snapToGingiva;
			}
		}

		/// <summary>
		/// Each interface stores an undo backup before its control points are reset, so a reset can
		/// be undone; the reset buttons pass whatFlag -1, 1 or 2 with the all target int.MaxValue.
		/// </summary>
		public void ResetControlPointPositions(int whatFlag, int whereFlag)
		{
			if (BarProcessor == null)
				return;
			foreach (var bm in BarProcessor.BarEditInterfaceCurrentOrAll)
			{
				bm.Backup_StoreData(true);
				bm.ResetControlPointPositions(whatFlag, whereFlag);
				bm.Scene.EnforceDrawNow();
			}
		}

		private void checkBoxProfileSides_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			onbarModeChanged(sender, e);
		}

		private void buttonReset_Click(object sender, RoutedEventArgs e)
		{
			ResetControlPointPositions(-1, int.MaxValue);
		}

		private void buttonResetHeight_Click(object sender, RoutedEventArgs e)
		{
			ResetControlPointPositions(1, int.MaxValue);
		}

		private void buttonResetMDBL_Click(object sender, RoutedEventArgs e)
		{
			ResetControlPointPositions(2, int.MaxValue);
		}
		private void checkBPillars_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			onbarModeChanged(sender, e);
		}
		/// <summary>
		/// Applies the checkbox to interfaces whose setting differs and shows or hides every
		/// BarSafe part to match. Turning safety off also disables its edit mode and, if that mode
		/// was active, switches to bar editing.
		/// </summary>
		private void checkBoxUseSafetyBorders_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null || tabPillars == null)
				return;
			bool state = checkBoxUseSafetyBorders.IsChecked == true;
			foreach (var bm in BarEditInterfaces)
			{
				if (bm.UseCrownBorderSafety != state)
					bm.UseCrownBorderSafety = state;
			}

			foreach (Tooth tooth in m_processor.ApplicableTeeth)
			{
				ToothPart bsTooth = tooth[ToothPartType.BarSafe];
				if (bsTooth != null)
					bsTooth.Visible = state;
			}
			GetScene().EnforceDrawNow();

			checkBoxEditSafetyBorders.IsEnabled = state;
			if (!state)
			{
				if (checkBoxEditSafetyBorders.IsChecked == true)
					checkBoxMainEditBar.IsChecked = true;
			}
		}

		/// <summary>
		/// Each Taper part that is a pillar edit interface stores a backup and gets its standard
		/// shape back; every interface then reapplies its occlusal plane and refreshes its
		/// controls.
		/// </summary>
		private void buttonResetPillars_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (Tooth tooth in m_processor.ApplicableTeeth)
			{
				BarPillarEditInterface bmpTooth = tooth[ToothPartType.Taper] as BarPillarEditInterface;
				if (bmpTooth != null)
				{
					bmpTooth.Backup_StoreData(true);
					bmpTooth.ResetShapeToStandard();
				}
			}
			foreach (var bpi in BarEditInterfaces)
			{
				bpi.ApplyAxisOcclusalPlane();
				bpi.UpdateGUI();
			}
			GetScene().EnforceDrawNow();
		}

		private void IProcessorControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The handler removes itself, so the profile tool window is created only on the first
			// Loaded event.
			if (sender is FrameworkElement)
				(sender as FrameworkElement).Loaded -= IProcessorControl_Loaded;

			Window owner = Window.GetWindow(this);
			if (owner != null)
			{
				// The tool window needs an owner, so it is created only once this control is in a
				// window; when there is none, no profile window is shown.
				_BarProcessorProfileWindow = new DentalToolWindow(owner, GetScene(), _BarProcessorProfileWindowControl, ConfigBase.Translation["BarProfileWindow"], "BarProfileWindow", true);
				_BarProcessorProfileWindow.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
				_BarProcessorProfileWindow.Width = 260;
				_BarProcessorProfileWindow.DisableCloseButton = true;
				VisualTreeConfigurator.Walk(_BarProcessorProfileWindow);
				_BarProcessorProfileWindow.Show();
			}
			// set default to attachment axis rotation
			checkBoxAttachmentRotationAxis.IsSelected = true;
		}

		private void _BarProcessorProfileWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_processor == null)
				return;
			// prevent profile window from closing while bar processor is running
			if (_BarProcessorProfileWindowControl != null)
			{
				// The profile window is kept open while a processor is attached and its control
				// exists.
				e.Cancel = true;
			}
		}

		private void checkVisualizePlane_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (var bpi in this.BarEditInterfaces)
				bpi.VisualizeOcclusalPlane = (checkVisualizePlane.IsChecked ?? true) ? 1 : 0;
			GetScene().EnforceDrawNow();
		}

		private void checkVisualizeForces_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (var bpi in this.BarEditInterfaces)
				bpi.VisualizeForces = (checkVisualizeForces.IsChecked ?? true) ? 1 : 0;
			GetScene().EnforceDrawNow();
		}

		/// <summary>
		/// On a change of attachment kind, an active profile designer switches to that kind's
		/// profile type and regenerates the preview; the preview part is retyped and the library
		/// list reloaded from the matching folder.
		/// </summary>
		private void attachmentTypeMode_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
				return;

			if (IsAttachmentProfileActive)
			{
				_BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
				attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
			}
			UpdateCurrentLibraryAttachment();
			attachmentPopulateLibComboBox();
		}

		private void checkboxSnapToGingiva_Checked(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;

			bool snapToGingiva;
			{
				bool? tmp = checkboxSnapToGingiva.IsChecked;
				// An indeterminate state comes from interfaces disagreeing and changes nothing.
				if (!tmp.HasValue)
					return;
				snapToGingiva = checkboxSnapToGingiva.IsChecked ?? false;
				// Manual levelling to the gingiva is offered only while snapping is off.
				buttonLevelToGingiva.IsEnabled = !snapToGingiva;
				foreach (var bpi in BarEditInterfaces)
				{
					var appliedSnapToGingiva = bpi.GetSnapToGingivaFlag();
					// An interface that reports null is always updated: with the box checked, null
					// ?? false differs from true, so SetSnapToGingivaFlag(true) is called.
					if ((appliedSnapToGingiva ?? !snapToGingiva) != snapToGingiva)
						bpi.SetSnapToGingivaFlag(snapToGingiva);
				}
			}
			GetScene().EnforceDrawNow();
		}

		/// <summary>
		/// Checked means the gingiva is used: each interface's IgnoreGingiva is set to the
		/// opposite, and the update button is enabled if at least one interface uses it. The slider
		/// distance and the attachment gingiva adaptation are then reapplied.
		/// </summary>
		private void distanceToGingivaCheckBox_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;

			attachmentButtonUpdateGingiva.IsEnabled = false;
			foreach (var bpi in BarEditInterfaces)
			{
				bpi.IgnoreGingiva = !(distanceToGingivaCheckBox.IsChecked ?? false);
				attachmentButtonUpdateGingiva.IsEnabled |= !bpi.IgnoreGingiva;
			}
			checkboxSnapToGingiva.IsEnabled = (distanceToGingivaCheckBox.IsChecked ?? false);
			distToGingivaSliderChanged(null, null);
			attachmentButtonUpdateGingiva_Click(null, null);
			GetScene().EnforceDrawNow();
		}

		private void buttonBarEdgy_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (var bpi in this.BarEditInterfaces)
				bpi.SetStraightShapeFlag(true);
			GetScene().EnforceDrawNow();
		}

		private void buttonBarRound_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (var bpi in this.BarEditInterfaces)
				bpi.SetStraightShapeFlag(false);
			GetScene().EnforceDrawNow();
		}


		private void angleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (m_processor == null || GetScene() == null || !m_Initialized)
				return;

			// The side angle is stored on every tooth and, where the tooth has a pillar edit
			// interface, written into it straight away after an undo backup.
			foreach (var bpi in BarEditInterfaces)
			{
				foreach (Tooth t in bpi.Teeth)
				{
					t.SetConstructionParam(ConstructionParam.BarProfileLibrarySideAngleParam, sliderSideAngle.Value);

					// update bar angle already
					BarPillarEditInterface bpii = t[ToothPartType.Taper] as BarPillarEditInterface;
					if (bpii != null)
					{
						bpii.Backup_StoreData(true);
						bpii.WriteAbutmentTopConstructionParamsFromToothToAbutmentObject(false,
							ConstructionParam.BarProfileLibrarySideAngleParam);
					}
				}
			}

			GetScene().EnforceDrawNow();
		}

		/// <summary>
		/// Keeps the apply-to-all and apply-to-last toggles exclusive. The other toggle is unticked
		/// with the ignore flag raised so its own event does nothing; the profile is then applied
		/// unless a caller had already raised the flag.
		/// </summary>
		public void buttonProfileApplyToAll_Checked(object sender, RoutedEventArgs e)
		{
			if (buttonProfileApplyToLast == null)
				return;
			if (!m_Initialized || m_processor == null)
				return;
			if (buttonProfileApplyToLast.IsChecked == true)
			{
				bool temp = ignoreNextProfileUpdateEvent;
				ignoreNextProfileUpdateEvent = true;
				buttonProfileApplyToLast.IsChecked = false;
				ignoreNextProfileUpdateEvent = temp;
			}
			if (ignoreNextProfileUpdateEvent)
				return;
			buttonProfileApplyToAll_Click(sender, e);
		}

		public void buttonProfileApplyToLast_Checked(object sender, RoutedEventArgs e)
		{
			if (buttonProfileApplyToAll == null)
				return;

			if (!m_Initialized || m_processor == null)
				return;
			if (buttonProfileApplyToAll.IsChecked == true)
			{
				bool temp = ignoreNextProfileUpdateEvent;
				ignoreNextProfileUpdateEvent = true;
				buttonProfileApplyToAll.IsChecked = false;
				ignoreNextProfileUpdateEvent = temp;
			}
			if (ignoreNextProfileUpdateEvent)
				return;
			buttonProfileApplyToLast_Click(sender, e);
		}

		/// <summary>
		/// Profile edits from the configurator are dropped while the ignore flag is set or before
		/// setup. In non-bar mode they regenerate the preview attachment; otherwise they go to all
		/// bars or the last bar, depending on which toggle is on.
		/// </summary>
		private void barProfileConfigControl_OnBarProfileParameterChanged(Object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param)
		{
			if (ignoreNextProfileUpdateEvent ||
				!m_Initialized || m_processor == null)
			{
				return;
			}

			if (_BarProcessorProfileWindowControl == null)
				return;
			if (_BarProcessorProfileWindowControl.IsNonBarProfileMode)
			{
				attachmentbarProfileConfigControl_OnBarProfileParameterChanged(sender, bp, param);
				return;
			}
			if (buttonProfileApplyToAll.IsChecked == true)
				buttonProfileApplyToAll_Click(null, null);
			if (buttonProfileApplyToLast.IsChecked == true)
				buttonProfileApplyToLast_Click(null, null);
		}

		/// <summary>
		/// When apply-to-last is unticked with apply-to-all also off, it is ticked again, which
		/// raises its Checked event; only switching to apply-to-all turns it off.
		/// </summary>
		public void buttonProfileApplyToLast_Unchecked(object sender, RoutedEventArgs e)
		{
			if (ignoreNextProfileUpdateEvent ||
				!m_Initialized || m_processor == null)
			{
				return;
			}
			if (buttonProfileApplyToAll == null || buttonProfileApplyToAll.IsChecked == true)
				return;
			// Force another apply, b/c UI may be in inconsistent state (e.g. link to "last" is checked, and a change is made before unchecking "last
			buttonProfileApplyToLast.IsChecked = true;
		}

		/// <summary>
		/// Resets heights (whatFlag 1) for the last target (-1) when apply-to-last is on, and for
		/// all otherwise.
		/// </summary>
		public void AutoLevelToGingiva(object sender, RoutedEventArgs e)
		{
			if (ignoreNextProfileUpdateEvent ||
				!m_Initialized || m_processor == null)
			{
				return;
			}

			if (buttonProfileApplyToAll == null || buttonProfileApplyToLast == null)
				return;
			if (buttonProfileApplyToLast.IsChecked == true)
			{
				ResetControlPointPositions(1, -1);
				return;
			}
			ResetControlPointPositions(1, int.MaxValue);
		}

		public void checkBoxAutoLevel_Unchecked(object sender, RoutedEventArgs e)
		{
		}


		private void attachmentComboBox_DropDownOpened(object sender, EventArgs e)
		{
			Scene scene = GetScene();
			// Only one lock is held even if several drop-downs open; DropDownClosed or Dispose
			// releases it.
			if (scene != null && m_SuppressDrawLock == null)
			{
				m_SuppressDrawLock = scene.GetSuppressDrawLock();
			}
		}

		private void attachmentComboBox_DropDownClosed(object sender, EventArgs e)
		{
			if (m_SuppressDrawLock != null)
			{
				m_SuppressDrawLock.Dispose();
				m_SuppressDrawLock = null;
			}
		}

		/// <summary>
		/// Library root for the current attachment kind, ending in a separator; any kind not listed
		/// uses the attachments folder.
		/// </summary>
		private string LibraryDir
		{
			get
			{
				switch (CurrentLibraryAttachmentType)
				{
					default:
					case ToothPartType.BarAttachment:
						return ApplicationSettings.LibDir + @"\attachments\";
					case ToothPartType.BarRetentionElement:
						return ApplicationSettings.LibDir + @"\retentions\";
					case ToothPartType.BarLocking:
						return ApplicationSettings.LibDir + @"\bolts\";
					case ToothPartType.BarAttachmentDefinition:
						return ApplicationSettings.LibDir + @"\visualizers\";
				}
			}
		}

		/// <summary>
		/// Fills the file list from the library folder chosen in the first combo box with files
		/// whose lowercased extension is supported. The file last used in that folder is
		/// reselected, else the first file; a missing folder is reported and leaves the list empty.
		/// </summary>
		private void PopulateAttachmentComboBox()
		{
			this.attachmentComboBox2.Items.Clear();
			if (attachmentComboBox1.SelectedItem == null)
				return;
			string lastPickedFileName;
			_SelectedAttachmentSubtypeForLibrary.TryGetValue(((ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content.ToString(), out lastPickedFileName);
			try
			{
				DirectoryInfo di = new DirectoryInfo(LibraryDir + @"\" + (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content);
				foreach (System.IO.FileInfo file in di.GetFiles())
				{
					ComboBoxItem item = new ComboBoxItem();
					if (LoadAttachmentProcessorControl.SupportedExtensions.Contains(file.Extension.ToLowerInvariant()))
					{
						item.Content = file.Name;
						attachmentComboBox2.Items.Add(item);
						if (lastPickedFileName != null)
						{
							if (file.Name.Equals(lastPickedFileName))
							{
								attachmentComboBox2.SelectedItem = item;
							}
						}
					}
				}
				if (attachmentComboBox2.SelectedItem == null && attachmentComboBox2.Items.Count > 0)
					attachmentComboBox2.SelectedItem = attachmentComboBox2.Items[0];
			}
			catch (Exception ex)
			{
				ErrorReporting.HandleException(ex);
			}
		}

		/// <summary>
		/// Reads and writes the static last-library field for the current attachment kind, so each
		/// kind keeps its own choice.
		/// </summary>
		private string LastLibrary
		{
			get
			{
				switch (CurrentLibraryAttachmentType)
				{
					default:
					case ToothPartType.BarAttachment:
						return LastAttachmentLibrary;
					case ToothPartType.BarRetentionElement:
						return LastRetentionLibrary;
					case ToothPartType.BarAttachmentDefinition:
						return LastVisualizerLibrary;
					case ToothPartType.BarLocking:
						return LastBoltLibrary;
				}
			}
			set
			{
				switch (CurrentLibraryAttachmentType)
				{
					default:
					case ToothPartType.BarAttachment:
						LastAttachmentLibrary = value;
						break;
					case ToothPartType.BarRetentionElement:
						LastRetentionLibrary = value;
						break;
					case ToothPartType.BarAttachmentDefinition:
						LastVisualizerLibrary = value;
						break;
					case ToothPartType.BarLocking:
						LastBoltLibrary = value;
						break;
				}
			}
		}

		/// <summary>
		/// Fills the first combo box with the library subfolders and puts the profile designer
		/// entry at index 0 in bold. That entry is recognised by its Tag referring to
		/// tabAttachments, not by its text. The last library for this kind is reselected by name,
		/// else the first item, which is the designer entry.
		/// </summary>
		private void attachmentPopulateLibComboBox()
		{
			System.Windows.Controls.ComboBox cb1 = this.attachmentComboBox1;
			System.Windows.Controls.ComboBox cb2 = this.attachmentComboBox2;
			try
			{
				cb1.Items.Clear();
				cb2.Items.Clear();
				DirectoryInfo di = new DirectoryInfo(LibraryDir);
				foreach (System.IO.DirectoryInfo dir in di.GetDirectories())
				{
					ComboBoxItem item = new ComboBoxItem();
					item.Content = dir.Name;
					cb1.Items.Add(item);
					if (LastLibrary != null)
					{
						if (item.Content.ToString() == LastLibrary)
							cb1.SelectedItem = item;
					}
				}
				{
					ComboBoxItem item = new ComboBoxItem();
					item.Content = ConfigBase.Translation["AttachmentProfileDesigner"];
					item.Tag = tabAttachments;
					cb1.Items.Insert(0, item);
					item.FontWeight = FontWeights.Bold;
					if (LastLibrary != null)
					{
						if (item.Content.ToString() == LastLibrary)
							cb1.SelectedItem = item;
					}

					if (cb1.SelectedItem == null)
					{
						if (cb1.Items.Count > 0)
							cb1.SelectedItem = cb1.Items[0];
					}
				}
			}
			catch (Exception ex)
			{
				ErrorReporting.HandleException(ex);
			}
		}

		/// <summary>
		/// Before the template has created attachmentModeAttachment the kind defaults to
		/// attachment; otherwise retention, rider and bolt are checked in that order.
		/// </summary>
		public ToothPartType CurrentLibraryAttachmentType
		{
			get
			{
				if (attachmentModeAttachment == null)
					return ToothPartType.BarAttachment;
				if (attachmentModeRetention.IsSelected == true)
					return ToothPartType.BarRetentionElement;
				else if (attachmentModeRider.IsSelected == true)
					return ToothPartType.BarAttachmentDefinition;
				else if (attachmentModeBolt.IsSelected == true)
					return ToothPartType.BarLocking;
				else
					return ToothPartType.BarAttachment;
			}
		}

		/// <summary>
		/// Uses the same selection order as CurrentLibraryAttachmentType; the two mappings have to
		/// stay in step.
		/// </summary>
		public BarProfileType CurrentLibraryAttachmentBarProfileType
		{
			get
			{
				if (attachmentModeAttachment == null)
					return BarProfileType.AbutmentAttachment;
				if (attachmentModeRetention.IsSelected == true)
					return BarProfileType.Retention;
				else if (attachmentModeRider.IsSelected == true)
					return BarProfileType.Visualizer;
				else if (attachmentModeBolt.IsSelected == true)
					return BarProfileType.Bolt;
				else
					return BarProfileType.AbutmentAttachment;
			}
		}

		/// <summary>
		/// Brings the preview part in line with the current attachment kind and passes it to every
		/// interface as the object to insert. A change of kind retypes and recolours the part and
		/// selects axis rotation for attachments and free rotation for the other kinds.
		/// </summary>
		private void UpdateCurrentLibraryAttachment()
		{
			if (CurrentLibraryAttachment != null)
			{
				if (CurrentLibraryAttachment.PartType != CurrentLibraryAttachmentType)
				{
					CurrentLibraryAttachment.PartType = CurrentLibraryAttachmentType;
					CurrentLibraryAttachment.SetColorAndOpacityByType();
					CurrentLibraryAttachment.Viewer.EnforceDrawNow();
					CurrentLibraryAttachment.FlatShadingOnly = true;
					if (CurrentLibraryAttachmentType == ToothPartType.BarAttachment)
					{
						checkBoxAttachmentRotationAxis.IsSelected = true;
					}
					else
					{
						checkBoxAttachmentRotationFree.IsSelected = true;
					}
				}
				CurrentLibraryAttachment.Opacity = 0.8;
			}
			previewSceneRefreshDockMarker();
			if (BarEditInterfaces != null)
			{
				foreach (var b in BarEditInterfaces)
					b.CurrentAttachmentInsertCopyObject = CurrentLibraryAttachment;
				UpdateCurrentLibraryAttachmentToLastIfNeeded();
			}
		}

		/// <summary>
		/// Pushes the preview part onto the last placed attachment only when update-last is ticked,
		/// the attachments tab is selected and no tab rebuild is running. The loop assigns the part
		/// to interfaces up to the current-or-first one, updates that one's last attachment and
		/// stops there.
		/// </summary>
		private void UpdateCurrentLibraryAttachmentToLastIfNeeded()
		{
			if (m_processor == null)
				return;
			if (attachmentUpdateLast != null && attachmentUpdateLast.IsChecked == true && !this.isAttachmentInitializing && this.tabAttachments != null && this.tabAttachments.IsSelected)
			{
				if (BarEditInterfaces != null)
				{
					// set only for current or only for first
					foreach (var b in BarEditInterfaces)
					{
						b.CurrentAttachmentInsertCopyObject = CurrentLibraryAttachment;
						if (object.ReferenceEquals(m_processor.BarEditInterfaceCurrentOrFirst, b))
						{
							b.CurrentAttachmentInsertCopyObject_UpdateLastAttachment();
							b.Scene.EnforceDrawNow();
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Owned preview part; the setter disposes the part it replaces, so parts handed to it must
		/// not be disposed elsewhere.
		/// </summary>
		private ToothPart _CurrentLibraryAttachment;

		public ToothPart CurrentLibraryAttachment
		{
			get
			{
				return _CurrentLibraryAttachment;
			}
			set
			{
				// Assigning the same part again only refreshes it.
				if (ReferenceEquals(_CurrentLibraryAttachment, value))
				{
					UpdateCurrentLibraryAttachment();
					return;
				}
				if (_CurrentLibraryAttachment != null)
				{
					_CurrentLibraryAttachment.Dispose();
					_CurrentLibraryAttachment = null;
				}

				// A null part or one without triangles leaves no preview part; a part in the
				// preview scene is shown, coloured for the current kind, zoomed to and made the
				// rotation center.
				if (value != null && value.TriangleCount > 0)
				{
					_CurrentLibraryAttachment = value;
					if (previewScene != null && ReferenceEquals(_CurrentLibraryAttachment.Viewer, previewScene))
					{
						_CurrentLibraryAttachment.IsAddedToViewer = true;
						_CurrentLibraryAttachment.Visible = true;
						_CurrentLibraryAttachment.PartType = CurrentLibraryAttachmentType;
						_CurrentLibraryAttachment.SetColorAndOpacityByType();
						_CurrentLibraryAttachment.ZoomToObject();
						previewScene.SetRotationCenter(_CurrentLibraryAttachment.Location, false);
					}
				}
				if (previewScene != null)
				{
					previewScene.EnforceDrawNow();
				}
				UpdateCurrentLibraryAttachment();
				if (attachmentPanelDockClick != null)
					attachmentPanelDockClick.IsEnabled = !(CurrentLibraryAttachment == null);
			}
		}

		/// <summary>
		/// Library entry whose supplier tooltip is open; it is closed when the library selection
		/// changes and in Dispose.
		/// </summary>
		BarProfileFileXML.AttachmentLibraryEntry _lastUsedAttachmentLibraryEntry = null;
		private void attachmentComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e != null)
				e.Handled = true;

			if (_lastUsedAttachmentLibraryEntry != null)
			{
				_lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
				_lastUsedAttachmentLibraryEntry = null;
			}
			groupBoxAttachment.ToolTip = null;
			if (attachmentComboBox2 == null)
				return;
			// The designer entry enters profile mode, clears the preview part, hides the file list
			// and generates the part from the profile; any other library leaves profile mode and
			// lists its files.
			if ((this.attachmentComboBox1.SelectedItem != null) &&
				(this.attachmentComboBox1.SelectedItem is ComboBoxItem) &&
				(ReferenceEquals((this.attachmentComboBox1.SelectedItem as ComboBoxItem).Tag, this.tabAttachments)))
			{
				if (!IsAttachmentProfileActive)
				{
					IsAttachmentProfileActive = true;
					CurrentLibraryAttachment = null;
				}
				LastLibrary = (this.attachmentComboBox1.SelectedItem as ComboBoxItem).Content.ToString();
				this.attachmentComboBox2.Items.Clear();
				attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
				labelHelpProfileDesign.Visibility = Visibility.Visible;
				this.label3.Visibility = Visibility.Hidden;
				this.attachmentComboBox2.Visibility = Visibility.Hidden;
			}
			else
			{
				labelHelpProfileDesign.Visibility = Visibility.Hidden;
				this.label3.Visibility = Visibility.Visible;
				this.attachmentComboBox2.Visibility = Visibility.Visible;
				if (IsAttachmentProfileActive)
				{
					CurrentLibraryAttachment = null;
					IsAttachmentProfileActive = false;
				}
				this.PopulateAttachmentComboBox();
			}
		}

		private void attachmentComboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e != null)
				e.Handled = true;

			// In profile mode a file selection does not apply; the part is regenerated from the
			// profile instead.
			if (IsAttachmentProfileActive == true)
			{
				attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
				return;
			}

			if (this.attachmentComboBox2.SelectedItem == null || this.attachmentComboBox1.SelectedItem == null)
			{
				if (CurrentLibraryAttachment != null)
				{
					this.CurrentLibraryAttachment = null;
				}
				return;

			}
			// Path is LibraryDir, then the library folder, a separator and the file name; a path
			// that does not exist leaves the current preview part unchanged.
			string combined = LibraryDir + (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content + @"\"
				+ (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox2.SelectedItem).Content;
			System.Diagnostics.Debug.WriteLine("combined=" + combined);
			if (File.Exists(combined))
			{
				using (new HourGlassHolder())
				{
					InitializeSceneControl();
					ToothPart k = null;
					try
					{
						if (previewScene != null)
						{
							Vec3 dock = Vec3.NaN;
							BarProfileFileXML.AttachmentLibraryEntry bale = null;
							// GetAttachment also returns the dock point and the library entry for
							// the file, either of which may be empty (NaN dock, null entry).
							k = BarLibrary.GetAttachment(previewScene,
								combined, CurrentLibraryAttachmentType, out dock, out bale);
							k.SetMeshData_String("BarAttachmentLibrary", (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content);
							k.SetMeshData_String("BarAttachmentLibraryFile", (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content + @"\"
								+ (String)((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox2.SelectedItem).Content
								);
							k.FileName = combined;
							if (bale != null)
							{
								// The supplier tooltip is shown only when this control is loaded,
								// the attachments tab is selected and the setting allows it; a
								// previously open one is closed first.
								if (this.IsLoaded && tabAttachments.IsSelected && ApplicationSettings.ShowSupplierInfoInfo)
								{
									if (_lastUsedAttachmentLibraryEntry != null)
									{
										_lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
									}
									bale.ShowToolTipIfRequired(Window.GetWindow(this), ApplicationSettings.SupplierInfoVisibilityDuration, ApplicationSettings.AllowUserCloseSupplierInfo);
									groupBoxAttachment.ToolTip = bale.GetToolTip();
									_lastUsedAttachmentLibraryEntry = bale;
								}
							}
							else
							{
								groupBoxAttachment.ToolTip = null;
							}
							// Signature state stored on the part: -1 without a library entry, 1
							// signed, 0 unsigned.
							k.SetMeshData_Int("BarAttachmentLibrarySigned", bale == null ? -1 : bale.IsSigned ? 1 : 0);

							if (k.IsConfidential)
							{
								if (bale == null || !bale.IsSigned)
								{
									// With the signature setting on, a confidential part without a
									// signed entry is removed and disposed, and the exception goes
									// to the catch below, which shows the broken-file message and
									// clears the preview.
									if (ApplicationSettings.AttachmentLfCrSgn)
									{
										k.RemovePart();
										k.Dispose();
										throw new Exception("Encrypted signature check failed failed");
									}
								}
							}
							k.SetColorAndOpacityByType();
							if (!dock.isNaN_Or_Infinity)
							{
								BarEditInterface.SetAttachmentDockPoint(k, dock);
							}
							LoadAttachmentProcessor.AttachmentInitCurrentLoadedLibraryAttachmentMetaData(k, m_processor);
							k.FlatShadingOnly = true;
							// Remembers this file for the library folder so
							// PopulateAttachmentComboBox can reselect it later.
							_SelectedAttachmentSubtypeForLibrary[((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox1.SelectedItem).Content.ToString()] = String.Concat(((System.Windows.Controls.ComboBoxItem)this.attachmentComboBox2.SelectedItem).Content); // remember last selected from all lists
							LastLibrary = (this.attachmentComboBox1.SelectedItem as ComboBoxItem).Content.ToString();
						}
					}
					catch (Exception ex)
					{
						SolverenMessageBox.Show(ConfigBase.Translation["AttachmentFileBroken"] + ": " + combined + Environment.NewLine + Environment.NewLine + "(" + ex.Message + ")");
						CurrentLibraryAttachment = null;
						return;
					}

					// If previewScene was null, k is still null here and the preview part is
					// cleared.
					CurrentLibraryAttachment = k;
				}
			}
		}

		/// <summary>
		/// Creates the preview viewer at most once. An existing scene that never finished
		/// initialising is disposed first, and without a scene container nothing is created. A
		/// WinForms-based host initialises at once; a D3D host waits for the container's Loaded
		/// event, because it needs the window handle.
		/// </summary>
		private void InitializeSceneControl()
		{
			if (previewScene != null && previewScene.IsInitialized)
				return;
			if (previewScene != null)
				previewScene.Dispose();

			if (this.viewerHost == null || this.viewerHost.SceneContainer == null)
				return;

			previewScene = this.viewerHost.Scene as Scene;
			Scene s = previewScene;
			s.Input3DMouseEnabled = 0;
			s.BorderStyle = System.Windows.Forms.BorderStyle.None;
			if (!this.viewerHost.IsUsingD3D)
			{
				s.Initialize();
			}
			else
			{
				this.viewerHost.SceneContainer.Loaded += InitializeWPFSceneControl;
			}
			s.IsSingleObjectModeViewer = true;
			s.BackColor = DentalData.Config.ColorParams.GetColor("DialogBackground");
			// Context menus stay disabled in the preview until Dispose releases this lock.
			m_lockPrevieww = s.GetContextMenusDisabledLock();
			previewScene.MouseEnter += previewScene_MouseEnter;
			previewScene.OnMouseDownObject += previewScene_OnMouseDownObject;
			previewScene.OnMouseMoveOverObject += previewScene_OnMouseMoveOverObject;
			if (!this.viewerHost.IsUsingD3D)
			{
				previewSceneResetViewDirection();
			}
			s.Refresh();
		}

		void InitializeWPFSceneControl(System.Object sender, EventArgs e)
		{
			// The D3D scene is bound to the handle of the window holding this control, which
			// exists only once the control is loaded.
			System.Windows.Window window = System.Windows.Window.GetWindow(this);
			WindowInteropHelper helper = new WindowInteropHelper(window);
			this.viewerHost.InitializeWPFScene(helper.Handle);
			previewSceneResetViewDirection();
		}

		void previewScene_MouseEnter(object sender, EventArgs e)
		{
			// Zooms back to the part when the mouse enters and the part is out of view.
			if (previewScene != null && CurrentLibraryAttachment != null && !CurrentLibraryAttachment.Visible_InDrawArea)
				CurrentLibraryAttachment.ZoomToObject();
		}

		private void previewSceneRefreshDockMarker()
		{
			if (previewScene == null)
				return;
			if (m_previewSceneDockMarker != null)
			{
				m_previewSceneDockMarker.Dispose();
				m_previewSceneDockMarker = null;
			}
			Vec3 vec = Vec3.NaN;
			if (CurrentLibraryAttachment != null)
			{
				vec = BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
			}
			if (vec.isNaN_Or_Infinity)
			{
				previewScene.EnforceDrawNow();
				return;
			}
			// The marker is a blue sphere of radius 0.02 at the dock point; with no attachment or
			// a NaN dock point only a redraw happens.
			this.m_previewSceneDockMarker = previewScene.AddSphereMarker(vec, 0.02, System.Drawing.Color.Blue, true);
			previewScene.EnforceDrawNow();
		}

		/// <summary>
		/// Dragging with the left button over the preview part moves its dock point to the surface
		/// point under the cursor. It is ignored while the viewer is in mouse-view mode, when
		/// nothing was hit, or when the part belongs to another viewer or is disposed; the change
		/// is then passed on to the last placed attachment if required.
		/// </summary>
		void previewScene_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (argsMayBeNull == null)
				return;
			if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
				return;
			if (previewScene == null || !previewScene.IsInitialized || previewScene.IsMouseViewIsActivated)
				return;
			if (argsMayBeNull.ObjectPartInfo == null)
				return;
			if (argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity)
				return;
			if (CurrentLibraryAttachment == null || !object.ReferenceEquals(CurrentLibraryAttachment.Viewer, previewScene) || CurrentLibraryAttachment.IsDisposedViewerObject)
				return;

			BarEditInterface.SetAttachmentDockPoint(CurrentLibraryAttachment, argsMayBeNull.ObjectPartInfo.LocationGlobal);
			previewSceneRefreshDockMarker();
			UpdateCurrentLibraryAttachmentToLastIfNeeded();
		}

		void previewScene_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
		{
			previewScene_OnMouseMoveOverObject(argsMayBeNull);
		}

		private void previewSceneResetViewDirection()
		{
			if (previewScene == null)
				return;
			previewScene.SetViewAxes(Vec3.AxisX, Vec3.AxisZ, Vec3.AxisY);
			// With axes X, Z, Y the view direction is -0.2X - 0.2Z + Y, i.e. (-0.2, 1, -0.2):
			// mostly along Y, tilted slightly toward negative X and Z.
			previewScene.ViewDirection = -Vec3.AxisX * 0.2 - Vec3.AxisZ * 0.2 + Vec3.AxisY;
			previewScene.EnforceDrawNow();
		}

		/// <summary>
		/// Each reset button edits the dock point in its own way: the zero buttons clear one
		/// coordinate, e.g. (1.2, 0.5, 3.0) with Zero Z becomes (1.2, 0.5, 0), Center uses the
		/// bounding-box center, and any other sender or a NaN dock point gives the origin.
		/// </summary>
		private void attachmentButtonResetClick_Click(object sender, RoutedEventArgs e)
		{
			if (previewScene == null)
				return;
			if (CurrentLibraryAttachment == null)
				return;
			Vec3 vec = BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
			if (vec.isNaN_Or_Infinity == false)
			{
				if (object.ReferenceEquals(sender, attachmentButtonResetClickZeroZ))
					vec.z = 0;
				else if (object.ReferenceEquals(sender, attachmentButtonResetClickZeroX))
					vec.x = 0;
				else if (object.ReferenceEquals(sender, attachmentButtonResetClickZeroY))
					vec.y = 0;
				else if (object.ReferenceEquals(sender, attachmentButtonResetClickCenter))
					vec = CurrentLibraryAttachment.BoundingBox.Center;
				else
					vec = Vec3.Zero;
			}
			else
			{
				vec = Vec3.Zero;
			}
			BarEditInterface.SetAttachmentDockPoint(CurrentLibraryAttachment, vec);
			previewSceneRefreshDockMarker();
			UpdateCurrentLibraryAttachmentToLastIfNeeded();
		}

		private void attachmentButtonUpdateGingiva_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || m_processor.GetScene() == null)
				return;
			foreach (var b in m_processor.BarEditInterfaceCurrentOrAll)
			{
				// NaN is passed when the distance checkbox is checked or indeterminate and
				// double.MaxValue when it is unchecked.
				b.AdaptAttachmentsToGingiva(distanceToGingivaCheckBox.IsChecked ?? true ? Double.NaN : Double.MaxValue);
			}
			m_processor.GetScene().EnforceDrawNow();
		}

		private void attachmentCreateNew_Checked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || m_processor.GetScene() == null)
				return;
			foreach (var b in m_processor.BarEditInterfaceCurrentOrAll)
			{
				// Only the current interface, or all when none is current, rebuild their insert
				// visualisation.
				b.UpdateCurrentAttachmentInsertVisualization(true);
			}
			UpdateCurrentLibraryAttachment();
			m_processor.GetScene().EnforceDrawNow();
		}

		private void attachmentUpdateLast_Checked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || m_processor.GetScene() == null)
				return;
			{
				UpdateCurrentLibraryAttachment();
				m_processor.GetScene().EnforceDrawNow();
			}
		}

		private void checkBoxAttachmentRotation_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || m_processor.GetScene() == null)
				return;

			// 0 = free rotation
			int mode = 0;
			if (this.checkBoxAttachmentRotationAxis.IsSelected)
				mode = 1;
			else if (this.checkBoxAttachmentRotationView.IsSelected)
				mode = 5;
			foreach (var at in m_processor.BarEditInterfaces)
				at.AttachmentRotationMode = mode;

			m_processor.GetScene().EnforceDrawNow();

		}

		private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
		}

		private void cbAxisFromPlane_CheckedChanged(Object sender, RoutedEventArgs e)
		{
			if (m_processor == null || !m_Initialized)
				return;
			bool? b = cbAxisFromPlane.IsChecked;
			// Indeterminate means the interfaces differ and nothing is changed until the user
			// picks a state.
			if (b == null)
				return;
			using (new HourGlassHolder())
			{
				foreach (BarEditInterface bi in m_processor.BarEditInterfaces)
				{
					bi.ForceInsertionAxisToOcclusalPlane = (bool)this.cbAxisFromPlane.IsChecked;
				}
			}
		}

		/// <summary>
		/// A plane window that is already open is shown and focused again. If that throws, the
		/// window is closed and dropped and a new one is created; the start axis is always +Z
		/// because insertMetaAxis is the zero vector.
		/// </summary>
		private void buttonSetOcclusalNow_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				if (m_SetPlaneWindow != null)
				{
					m_SetPlaneWindow.Show();
					m_SetPlaneWindow.BringIntoView();
					m_SetPlaneWindow.Focus();
					return;
				}
			}
			catch (Exception)
			{
				try
				{
					m_SetPlaneWindow.Close();
					m_SetPlaneWindow = null;
				}
				catch (Exception)
				{
				}
			}

			Vec3 insertMetaAxis = Vec3.Zero;

			SetPlaneInSpaceTool spt = new SetPlaneInSpaceTool(GetScene(), insertMetaAxis.isNaN_Or_Infinity || insertMetaAxis.isZeroVector ? Vec3.AxisZ : insertMetaAxis.GetNormalized(),
				m_processor.m_DefinePlaneInSpaceInformationOcclusal);
			spt.OnApplyPlaneDelegate += spt_OnApplyPlaneDelegate;
			m_SetPlaneWindow = new DentalToolWindow(Window.GetWindow(this), GetScene(), spt, "BarPlaneSettings", "BarPlaneSettings");
			m_SetPlaneWindow.Show();
			m_SetPlaneWindow.Closed += m_SetPlaneWindow_Closed;
		}

		/// <summary>
		/// Called when the plane tool applies a plane. On success the tool's plane definition is
		/// stored on the processor and copied to every interface, and Apply later writes it onto
		/// each bar.
		/// </summary>
		bool spt_OnApplyPlaneDelegate(SetPlaneInSpaceTool st, Vec3 normalVector, Vec3 centerPoint)
		{
			if (m_processor == null || !m_Initialized)
				return false;

			if (m_SetPlaneWindow == null)
				return false;
			bool success = SetOcclusalPlane(normalVector, centerPoint);
			if (success)
			{
				m_processor.m_DefinePlaneInSpaceInformationOcclusal = st.DefinePlaneInSpaceInformation;
				if (m_processor.m_DefinePlaneInSpaceInformationOcclusal != null)
				{
					foreach (var bpi in BarEditInterfaces)
						bpi.m_DefinePlaneInSpaceInformationOcclusal = m_processor.m_DefinePlaneInSpaceInformationOcclusal;
				}
			}
			return success;
		}

		void m_SetPlaneWindow_Closed(object sender, EventArgs e)
		{
			// Clearing the field lets the next button press open a fresh plane window.
			m_SetPlaneWindow = null;
		}

		private void buttonDropdownPlaneDefinition_Click(object sender, RoutedEventArgs e)
		{
			// Menu texts are set from the translation table each time the drop-down opens.
			resetToDefault.Header = ConfigBase.Translation["ResetToDefault"];
			resetToDefault.ToolTip = ConfigBase.Translation["BarAxisDefault.ToolTip"];
			defineByThreePoints.Header = ConfigBase.Translation["DefineByThreePoints"];
			dropdownPlaneDefinition.PlacementTarget = buttonDropdownPlaneDefinition;
			dropdownPlaneDefinition.Placement = PlacementMode.Bottom;
			dropdownPlaneDefinition.IsOpen = true;
		}

		/// <summary>
		/// A Checked run that finished within the last 0.5 seconds, one still running (MaxValue) or
		/// none yet (MinValue) leaves the box alone. Otherwise a click that leaves the box checked
		/// turns the preview off and returns to editing bar and pillars together.
		/// </summary>
		private void checkBoxPreview_Click(object sender, RoutedEventArgs e)
		{
			if (checkBoxPreview != null)
			{
				if (checkBoxPreview.IsChecked == true)
				{
					if (checkBoxPreview_CheckedLast != DateTime.MinValue &&
						checkBoxPreview_CheckedLast != DateTime.MaxValue &&
						DateTime.Now - checkBoxPreview_CheckedLast > TimeSpan.FromSeconds(0.5))
					{
						checkBoxPreview.IsChecked = false;
						ClearResults();
						checkBoxMainEditBoth.IsChecked = true;
					}
				}
			}
		}

		private void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void AttachmentDockGroupBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (previewScene == null || CurrentLibraryAttachment == null)
				return;
			// Shift+Ctrl+Alt with a right-click shows the raw dock point of the preview part.
			if (System.Windows.Forms.Control.ModifierKeys == (System.Windows.Forms.Keys.Shift | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt))
			{
				Vec3 vec = BarEditInterface.GetAttachmentDockPoint(CurrentLibraryAttachment);
				SolverenMessageBox.Show("Current DockPoint:" + vec);
			}
		}
	}
}
