/*
 * Hosts the editing of a reconstruction's margins, reconstruction types and bridge insertion axis
 * inside a WPF tool window. The constructor that takes a reconstruction does several things: it
 * backs up and prepares the reconstruction, registers it for undo, records a snapshot of its axis
 * properties, and shows it in a secondary scene view. When the control is loaded it subscribes to
 * the host window's Closing, Closed and ContentRendered events. After the first render the wizard
 * is queued on the window dispatcher and picks a step: RestartMode while no bridge axis is
 * defined, otherwise the next drill-hole, implant-margin or general step. Closing through OK or
 * through the window walks the user through reconstruction types that are still undefined and
 * through accepting or rejecting changes, and the _closed flag stops queued actions once the
 * window is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DentalData;
using DentalHelperLib;
using DentalBaseDotNet;
using Welnodor.WebPortalClient;

#pragma warning disable IDE0290 // Vereinfachen Sie den Primärkonstruktor

namespace DentalProcessorControls.NestingControls {
	public partial class EditReconstructionControl : UserControl, IDisposable {
		/// <summary>
		/// Set by Dispose and by the window's Closed handler; BeginInvokeOnWindowDispatcher reads
		/// it when a queued action runs, so nothing queued runs against a closed control.
		/// </summary>
		bool _closed = false;
		private DentalHelperLib.SecondarySceneViewControl secondaryView;
		/// <summary>
		/// Ensures the wizard and the debug dialog are queued only on the first ContentRendered
		/// event, not on later re-renders.
		/// </summary>
		bool contentRenderedForFirstTime;
		
		/// <summary>
		/// Please set MayHaveChangedAxes in conjunction with this object
		/// </summary>
		private string? _MayHaveChangedAxesCheckInfo;

		/// <summary>
		/// True if the dialog was closed while reconstruction types were still undefined.
		/// </summary>
		public bool? ClosedDialogWithInputPreparationTypesMissing;

		/// <summary>
		/// The reconstruction handed to the constructor; Dispose only drops this reference and does
		/// not dispose the reconstruction itself.
		/// </summary>
		DentalNesting.Reconstruction? _Reconstruction;
		
		/// <summary>
		/// The constructor registers the reconstruction here right after the first backup; Dispose
		/// disposes it and sets the field to null so a second Dispose skips it.
		/// </summary>
		private DentalHelperLib.UndoRedoControlInformation _UndoRedoControlInformation = new DentalHelperLib.UndoRedoControlInformation();

		/// <summary>
		/// When true, HasUserModification reports a change whatever the margins say; the
		/// constructor resets it to false as its last step, so nothing set while building the
		/// control counts as a user change.
		/// </summary>
		private bool _HasUserModificationManual = false;

		/// <summary>
		/// Copied from the constructor argument and used there to show or collapse the
		/// auto-detection button.
		/// </summary>
		public bool AllowAutoDetectINCAM;

		private bool? _ClearModePending;

		public bool? MayHaveMarginChanges;

		/// <summary>
		/// This boolean is set in conjunction with MayHaveChangedAxesCheckInfo
		/// Please set MayHaveChangedAxesCheckInfo in conjunction with this object
		/// </summary>
		public bool? MayHaveChangedAxes;

		public bool? PremillAbutmentImportDone;

		enum NestingAxisEditInterface { None, AxisDown, AxisBridge }
		NestingAxisEditInterface m_InsertionAxisForBridgeEditInterface;

		Jaw? m_Jaw;

		/// <summary>
		/// While this is non-null, both the OK button and window closing show the
		/// "PleaseCloseWindow" message with this window's title and refuse to go on.
		/// </summary>
		public DentalHelperLib.DentalToolWindow currentControlHostWindow;

		/// <summary>
		/// While false and HasUserModification is true, closing the window asks whether to accept
		/// or reject the changes; when true that question is skipped.
		/// </summary>
		bool acceptDone;

		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		List<DentalBaseDotNet.Vec3>? m_NestingPreparationMarginResultPoints = null;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		DentalData.ReconstructionType? m_NestingPreparationMarginReconstructionType;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		EditReconstructionControl.EditMargin? m_NestingPreparationMarginEditExistingEditMargin;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		DentalBaseDotNet.SurfaceType? m_NestingPreparationMarginSurfaceType;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		ReconstructionSelectionFlags? m_NestingPreparationMarginReconstructionSelectionFlags;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		DentalData.Tooth? m_NestingPreparationMarginCurrentTooth;
		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		private bool in_ShowEditMarginTool = false;

		/// <summary>
		/// To store data for "viewer object" during edit margin
		/// </summary>
		EditReconstructionControl.EditMargin? m_NestingPreparationMarginBaseMarginObject;

		private DentalHelperLib.IProcessorViewModel? _control;

		/// <summary>
		/// The parameterless constructor sets this helper to disable the whole control while an
		/// operation it runs is in progress.
		/// </summary>
		DentalHelperLib.AsyncAwaitHelper AsyncAwaitHelper = new DentalHelperLib.AsyncAwaitHelper();
		
		/// <summary>
		/// Empty or null on Loaded means help text is shown instead of starting a step; on close,
		/// any margin with an undefined type triggers the type question, and any margin with
		/// HasUserModification counts as a change.
		/// </summary>
		public List<EditMargin> EditMargins = new List<EditMargin>();

		/// <summary>
		/// Static, so the last selected implant configuration is shared by every instance of this
		/// control.
		/// </summary>
		public static ImplantConfig? NestingAbutmentMarker_LastSelectedImplantConfig;
		
		private bool _continueWithNextStepRunning = false;

		public event OnEditReconstructionControlModifiedReconstructionEventHandler? OnEditReconstructionControlModifiedReconstructionEvent;

		/// <summary>
		/// Sets _closed first so queued dispatcher actions become no-ops, then releases the view
		/// model, child host, edit objects, secondary view and undo information in that order. An
		/// exception from the view model's Dispose is wrapped and rethrown, so the later steps do
		/// not run in that case.
		/// </summary>
		public void Dispose() {
			_closed = true;
			if (_control != null) {
				try {
					_control.Dispose();
				} catch (Exception ex) {
					throw new Exception("EditReconstructionControl dispose crashed due to _constrol.Dispose", ex);
				}
				_control = null;
			}
			if (_Reconstruction != null) {
				_Reconstruction = null;
			}
			CloseCurrentControlHost();
			ClearEditObjects();
			if (secondaryView != null) {
				secondaryView.Dispose();
			}
			if (_UndoRedoControlInformation != null) {
				_UndoRedoControlInformation.Dispose();
				// Set to null so that a repeated Dispose call skips this block.
				_UndoRedoControlInformation = null!;
			}
		}

		/// <summary>
		/// In design mode the constructor returns right after loading the secondary view resource,
		/// so Loaded is never hooked and the visual tree is not configured.
		/// </summary>
		public EditReconstructionControl() {
			InitializeComponent();
			secondaryView = (this.FindResource("secondaryView") as DentalHelperLib.SecondarySceneViewControl)!;
			if (DesignerProperties.GetIsInDesignMode(this)) return;

			Loaded += EditReconstructionControl_Loaded;

			DentalConfig.VisualTreeConfigurator.Walk(this);

		
			// Lists this control itself, so all of its children are disabled together while the
			// helper runs.
			AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>() { this };
		}

		void EditReconstructionControl_Loaded(object sender, RoutedEventArgs e) {
			// Unsubscribes itself so the window hooks are added only once, even if the control is
			// loaded again.
			Loaded -= EditReconstructionControl_Loaded;
			// Window events are hooked only when the host is a DentalToolWindow; in any other
			// host, neither the wizard nor the closing checks run.
			DentalHelperLib.DentalToolWindow? window = Window.GetWindow(this) as DentalHelperLib.DentalToolWindow;
			if (window != null) {
				window.Closing += new System.ComponentModel.CancelEventHandler(w_Closing);
				window.Closed += new EventHandler(w_Closed);
				window.ContentRendered += w_ContentRendered;
			}
			// With no margins, only the help text is shown. Otherwise the auto-detection button is
			// hidden, and the step depends on the bridge axis: RestartMode when it is undefined,
			// TransitionToFinalStep when it is defined.
			if (EditMargins == null || EditMargins.Count == 0) {
				// If an object was loaded without Margins
				helpText.Content = DentalConfig.ConfigBase.Translation["ObjectLoadedWithoutMargins"];
				helpText.Visibility = Visibility.Visible;
			} else {
				// Deactivate AutoDetectionButton
				NestingGenericCAMAutoDetectionTypeButton.Visibility = Visibility.Collapsed;
				if (!IsMainBridgeAxisDefined) {
					RestartMode();
				} else {
					TransitionToFinalStep();
				}
			}
		}

		void w_ContentRendered(object? sender, EventArgs e) {
			if (contentRenderedForFirstTime == false) {
				contentRenderedForFirstTime = true;

				// Queued rather than called directly, so the wizard runs after this event handler
				// returns, and not at all if the control is closed by then.
				BeginInvokeOnWindowDispatcher(RunWizard);

				// A case-insensitive substring test on the whole command line turns on a debug
				// path that opens the selection dialog at start-up.
				if (System.Environment.CommandLine.IndexOf("/DebugNestingEditReconstructionShowReconstructionSelectionOnStart", StringComparison.OrdinalIgnoreCase) >= 0) {
					BeginInvokeOnWindowDispatcher(() => {
						try {
							// Uses the first margin if one exists; otherwise it passes a null
							// margin with placeholder text. The dialog result is discarded, and
							// any exception is only written to the trace output.
							var debugMargin = (EditMargins != null && EditMargins.Count > 0) ? EditMargins[0] : null;
							string debugToothInfo = debugMargin != null ? debugMargin.LineNameForDisplay : "Debug tooth";
							ShowReconstructionSelectionMessageBox(
								debugToothInfo,
								DentalData.ReconstructionType.Premill_NemoInlayInCrown,
								debugMargin,
								allowAdditionalDrillHole: true);
						} catch (Exception ex) {
							System.Diagnostics.Trace.WriteLine("Debug show-dialog failed: " + ex);
						}
					});
				}
			}
		}

		/// <summary>
		/// Does nothing when the control is not inside a window. The _closed check happens when the
		/// action runs, not when it is queued.
		/// </summary>
		void BeginInvokeOnWindowDispatcher(Action action) {
			Window w = Window.GetWindow(this);
			if (w == null) return;
			w.Dispatcher.BeginInvoke(new Action(() => {
				if (_closed == true) return;
				action();
			}));
		}
		/// <summary>
		/// Adds up every part's bridge insertion axis that is finite and non-zero, then normalizes
		/// the sum. For example, axes (0,0,1) and (0,1,0) sum to (0,1,1), which normalizes to about
		/// (0,0.707,0.707); opposite axes (0,0,1) and (0,0,-1) sum to zero.
		/// </summary>
		public Vec3 MainBridgeAxis {
			get {
				Vec3 ret = Vec3.Zero;
				foreach (DentalNesting.Reconstruction.Part p in Reconstruction!.PartsInGlobalCS) {
					if (p.axisInsertionForBridge.isNaN_Or_Infinity == false && p.axisInsertionForBridge.isZeroVector == false) {
						ret += p.axisInsertionForBridge;
					}
				}
				ret.Normalize();
				return ret;
			}
		}
		public bool IsMainBridgeAxisDefined {
			// Treats a zero or NaN/infinite result as undefined, which covers parts with no valid
			// axis as well as valid axes that cancel each other out.
			get { var ret = MainBridgeAxis; return !(ret.isNaN_Or_Infinity || ret.isZeroVector); }
		}

		/// <summary>
		/// Throws when there is no reconstruction or it has no triangles. A missing bridge axis
		/// always leads to RestartMode first; after that, a true result from the drill-hole step or
		/// from the implant-margin step ends the call before the general next step is reached.
		/// </summary>
		void RunWizard() {
			if (Reconstruction == null || Reconstruction.TriangleCount == 0) {
				throw new System.NullReferenceException("Reconstruction");
			}
			if (!IsMainBridgeAxisDefined) {
				RestartMode();
				return;
			}
			if (ContinueWithNextCAMDrillHoleTopOrBottom(null, true)) {
				return;
			} else if (ContinueWithNextMissingImplantMargin(null)) {
				return;
			} else {
				ContinueWithNextStep();
			}
		}

		/// <summary>
		/// Marks the control closed and closes any child host window, but does not call Dispose.
		/// </summary>
		void w_Closed(object? sender, EventArgs e) {
			_closed = true;
			CloseCurrentControlHost();
		}

		/// <summary>
		/// If the "set none" mode button is explicitly unchecked, the first click only re-checks it
		/// and returns, so a second click is needed; a null IsChecked counts as checked.
		/// </summary>
		private void ButtonOk_Click(object sender, RoutedEventArgs e) {
			if (Nesting_EditReconstruction_SetNoneButton != null) {
				if (Nesting_EditReconstruction_SetNoneButton.IsChecked ?? true) {
					// good
				} else {
					Nesting_EditReconstruction_SetNoneButton.IsChecked = true;
					return;
				}
			}
			Nesting_EditReconstruction_SetNoneButton.IsChecked = true;
			// Close edit margin if opened
			if (currentControlHostWindow != null && Reconstruction != null && e != null) {
				// Edit margin is currently open, the user must first close the child window before closing this window
				DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["PleaseCloseWindow"] + ": " + currentControlHostWindow.Title);
				return;
			} else {
				// Edit margin was closed, no problem
			}

			// The order matters: all reconstruction types must first be forced to defined values,
			// then Accept must succeed, and only after both is the window closed and the control
			// disposed.
			if (EditMargins != null) {
				if (!ForceInputPreparationTypes()) {
					return;
				}
			}

			if (Accept() == false) {
				return;
			}

			Window? w = Window.GetWindow(this);
			if (w != null) {
				w.Close();
			}
			Dispose();
		}

		/// <summary>
		/// Handles closing the window by the title bar or by code; e.Cancel keeps the window open.
		/// </summary>
		async void w_Closing(object? sender, System.ComponentModel.CancelEventArgs e) {
			// Computed before any other step: if the mode button is explicitly unchecked and a
			// bridge axis exists, closing is cancelled and the final step is shown instead.
			bool goBackToMain = Nesting_EditReconstruction_SetNoneButton != null && !(Nesting_EditReconstruction_SetNoneButton.IsChecked ?? true) && IsMainBridgeAxisDefined;
			if (currentControlHostWindow != null && Reconstruction != null && e != null && !e.Cancel) {
				DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["PleaseCloseWindow"] + " : " + currentControlHostWindow.Title);
				e.Cancel = true;
				return;
			}
			bool closedControl = false;
			if (_control != null) {
				closedControl = true;
				// First tries closing the active view model with true, then with false; if both
				// fail, the failure is reported without cancelling the close.
				if (!await CloseCurrentControl(true)) {
					if (!await CloseCurrentControl(false)) {
						DentalConfig.ErrorReporting.HandleException(new Exception("NestingEditReconstructionControlCloseCurrentControlFailed"), false);
					}
				}
			}
			if (goBackToMain) {
				TransitionToFinalStep();
				e.Cancel = true;
			} else
				// The editmargin window was not opened.
				// But maybe there haven't been any import preparation types (reconstruction types) defined. Tell the user.

				if (Reconstruction != null && e != null && !e.Cancel && SecondaryObject != null) {
					// But maybe there haven't been any import preparation types (reconstruction types) defined. Tell the user.
					if (EditMargins != null) {
						// Stops at the first margin whose reconstruction type is undefined, which
						// is enough to trigger the question below.
						bool anyEditMarginTypeIsUndefined = false;
						foreach (EditReconstructionControl.EditMargin em in EditMargins) {
							if (em.IsReconstructionTypeDefined == false) {
								anyEditMarginTypeIsUndefined = true;
								break;
							}
						}
						if (anyEditMarginTypeIsUndefined == true) {
							ClosedDialogWithInputPreparationTypesMissing = true;
							// Answer indices follow the button array: 0 opens the type input, 1
							// rejects the changes, and 2 cancels the close.
							var answer = DentalConfig.MultiMessageBox.Show(DentalConfig.ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined"] + Environment.NewLine + DentalConfig.ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined.Description"], new string[] { "Nesting.ChangeConstructionType", "Nesting.EditReconstructionControl.RejectChanges", "Cancel" });
							if (answer == 2) {
								// User cancelled
								e.Cancel = true;
							} else if (answer == 1) {
								// Reject changes
								if (HasUserModification == true) {
									// When the user has made modifications, rejecting them needs
									// an extra OK confirmation; Cancel there keeps the window
									// open.
									if (DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined.Ignore"], DentalConfig.ConfigBase.Translation["NestingNotAllConstructionTypesAreDefined"], MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.Cancel) {
										// User canceled
										e.Cancel = true;
									}
								}
								if (e.Cancel || Reject() == false) {
									// User canceled
									e.Cancel = true;
								} else {
									// Only recno types undefined, everything else went okay, rejected changes. Close edit recon control.
									return;
								}
							} else if (answer == 0) {
								// Open edit reconstruction window
								if (ForceInputPreparationTypes() == false) {
									// User canceled
									e.Cancel = true;
								} else {
									// Only recno types undefined, everything else went okay and recno was changed by the user. Close edit recon control.
									return;
								}
							}
						} else {
							// every margin is defined
							ClosedDialogWithInputPreparationTypesMissing = false;
						}
					}
					// This second question is asked only when the close has not already been
					// cancelled and Accept has not already run.
					if (HasUserModification == true && acceptDone == false) {
						if (e.Cancel == false) {
							var answer = DentalConfig.MultiMessageBox.Show("Nesting.EditReconstructionControl.ClosingQuestion", new string[] { "Nesting.EditReconstructionControl.AcceptChanges", "Nesting.EditReconstructionControl.RejectChanges", "Cancel" });
							if (answer == 2) {
								// user canceled
								e.Cancel = true;
							}
							if (answer == 0) {
								// Accept changes
								if (Accept() == false) {
									// user canceled
									e.Cancel = true;
								} else {
									// Changes accepted
									return;
								}
							}
							if (answer == 1) {
								// Reject changes
								if (Reject() == false) {
									// user canceled
									e.Cancel = true;
								} else {
									// Changes rejected
									return;
								}
							}
						}
					}
					// Both operands are bool, so & behaves like a logical AND. If closing was
					// cancelled after the active control had been closed above, RestartMode
					// restores an editing state.
					if (e.Cancel & closedControl) {
						// Restore control
						RestartMode();
					}
				}
		}

		/// <summary>
		/// Returns null if the reconstruction is missing or disposed.
		/// </summary>
		string? Generate_MayHaveChangedAxesCheckInfo(DentalNesting.Reconstruction rec) {
			// Concatenates each part's axes, centers, surface and reconstruction types and bridge
			// index into one string. Two snapshots are equal only when every part's values produce
			// the same text.
			if (rec == null || rec.IsDisposedViewerObject) { return null; }
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (DentalNesting.Reconstruction.Part p in rec.PartsInGlobalCS) {
				sb.Append(p.axisInsertion);
				sb.Append(p.axisInsertionForBridge);
				sb.Append(p.axisSecondary);
				sb.Append(p.centerOfGravity);
				sb.Append(p.centerOfBottom);
				sb.Append(p.surfaceType);
				sb.Append(p.recoType);
				sb.Append(p.recoTypeString);
				sb.Append(p.ToothPartType);
				sb.Append(p.ElementIndexInBridge);
			}
			string s = sb.ToString();
			return s;
		}
		/// <summary>
		/// Can only switch MayHaveChangedAxes to true, never back. It does nothing without a
		/// baseline snapshot or once the flag is already true.
		/// </summary>
		void UpdateMayHaveChangedAxes() {
			var rec = _Reconstruction;
			if (rec == null || rec.IsDisposedViewerObject) { return; }
			if (_MayHaveChangedAxesCheckInfo == null) { return; }
			if (MayHaveChangedAxes == true) { return; }
			string? axisProperties = Generate_MayHaveChangedAxesCheckInfo(_Reconstruction);
			if (axisProperties == null) { return; }
			if (!string.Equals(_MayHaveChangedAxesCheckInfo, axisProperties)) {
				MayHaveChangedAxes = true;
			}
		}

		/// <summary>
		/// Builds the full editing session for the given reconstruction; it chains to the
		/// parameterless constructor first, so the components and secondary view already exist
		/// here.
		/// </summary>
		public EditReconstructionControl(DentalNesting.Reconstruction rec, bool AllowAutoDetectINCAM)
						: this() {

			this.AllowAutoDetectINCAM = AllowAutoDetectINCAM;

			this._Reconstruction = rec;
			// Both change-tracking fields start cleared, so UpdateMayHaveChangedAxes has no
			// baseline until the snapshot taken below.
			this.MayHaveChangedAxes = null;
			this._MayHaveChangedAxesCheckInfo = null;
			// Activate / Deactivate AutoDetectionButton
			if (AllowAutoDetectINCAM) {
				NestingGenericCAMAutoDetectionTypeButton.Visibility = Visibility.Visible;
			} else {
				NestingGenericCAMAutoDetectionTypeButton.Visibility = Visibility.Collapsed;
			}

			CloseCurrentControlHost();
			ClearEditObjects();
			Nesting_EditReconstruction_AddPreparationMarginButton.Visibility = Visibility.Collapsed;
			Nesting_EditReconstruction_ModifyMarginsButton.Visibility = Visibility.Collapsed;
			if (_Reconstruction != null) {
				// The first backup is taken before the undo registration and preparation; the
				// second, after preparing and applying the mesh transformation, stores the
				// prepared state.
				_Reconstruction.Backup_StoreData(true);
				_UndoRedoControlInformation.AddPart(_Reconstruction, true);
				_Reconstruction.Refresh(true, true, true, true);
				DentalNesting.DataImport.PrepareEditReconstruction(_Reconstruction);
				_Reconstruction.ApplyTransformationToMesh();
				_Reconstruction.Backup_StoreData(true);
				// The axis snapshot is taken after preparation, so changes made by preparation
				// itself do not set MayHaveChangedAxes.
				_MayHaveChangedAxesCheckInfo = Generate_MayHaveChangedAxesCheckInfo(_Reconstruction);
				// Scene and SceneSecondary must be initialized after setting _reconstruction
				if (secondaryView.SceneSecondary == null || secondaryView.SceneSecondary.IsInitialized == false) {
					secondaryView.InitializeSceneViewControl(_Reconstruction.Scene, null, false, true, 0, true);
					SecondaryScene!.GetContextMenuStripContent -= SecondaryScene_GetContextMenuStripContent;
					SecondaryScene!.GetContextMenuStripContent += SecondaryScene_GetContextMenuStripContent;
					SecondaryScene!.OnMouseDownObject -= SecondaryScene_OnMouseDownObject;
					SecondaryScene!.OnMouseDownObject += SecondaryScene_OnMouseDownObject;
					SecondaryScene!.OnContextMenuShown -= Scene_OnContextMenuShown;
					SecondaryScene!.OnContextMenuShown += Scene_OnContextMenuShown;
				}

				// A flat-shaded viewer object for the reconstruction is added to the secondary
				// scene and zoomed to, with its own mouse-down and context-menu handlers.
				ToothPart vo = new DentalData.ToothPart(DentalData.ToothPartType.FromBridgeWithoutAntagonist, SecondaryScene);
				secondaryView.AddObjectManualCreatedSecondary(_Reconstruction, vo);
				vo.SharedPropertyReferenceObject = null;
				vo.IsAddedToViewer = true;
				vo.ZoomToObject();
				vo.OnMouseDownObject += vo_OnMouseDownObject;
				vo.GetContextMenuStripContent += RecoSecondary_GetContextMenuStripContentEvent;
				vo.FlatShadingOnly = true;
				ReloadDataFromReconstruction();
				bool isFromWelnodorConstruction = this._Reconstruction.NestingDataImportIsFromWelnodor;

				if (DentalData.Config.ApplicationSettings.NestingEditReconstructionAllowAddPreparationMargin == true
					&& DentalData.Config.ApplicationSettings.NestingEditReconstructionAllowAddPreparationMarginOnWelnodorConstructions == false) {
				}

				bool allowAddPreparationMarginAllTypes = DentalData.Config.ApplicationSettings.NestingEditReconstructionAllowAddPreparationMarginOnWelnodorConstructions;
				bool allowEditPreparationMargin = DentalData.Config.ApplicationSettings.NestingEditReconstructionAllowEditPreparationMarginOnWelnodorConstructions;
				if (allowEditPreparationMargin == false) {
				}
			}

			// These handlers are called with null sender and null arguments, so they must not
			// depend on either.
			buttonDefaultViewGUI_Click(null, null);

			ShowOcclusalDirections(false, false);

			buttonModeChanged(null, null);
			// Runs last, so the setup steps above never count as a user modification.
			_HasUserModificationManual = false;
		}

		/// <summary>
		/// True when the manual flag is set or any margin reports its own modification; a null or
		/// empty margin list gives false.
		/// </summary>
		public bool HasUserModification {
			get {
				if (_HasUserModificationManual == true) {
					return true;
				}
				if (EditMargins != null) {
					foreach (EditMargin em in EditMargins) {
						if (em.HasUserModification == true) {
							return true;
						}
					}
				}
				return false;
			}
		}
		/// <summary>
		/// Undefined maps to a fixed translation. Any other value is looked up as
		/// "&lt;name&gt;.ReconstructionType" and, if that key is missing, as the bare enum name;
		/// for example Bar tries "Bar.ReconstructionType" first.
		/// </summary>
		public static string GetReconstructionTypeString(DentalData.ReconstructionType rt) {
			string? ret;
			if (rt == DentalData.ReconstructionType.Undefined) {
				ret = DentalConfig.ConfigBase.Translation["Nesting.UndefinedReconstructionType"];
			} else {
				string s = rt.ToString();
				if (!DentalConfig.ConfigBase.Translation.TryTranslate(s + ".ReconstructionType", ref s)) {
					s = DentalConfig.ConfigBase.Translation[s];
				}
				ret = s;
			}
			return ret;
		}


		/// <summary>
		/// Shows modular reconstruction selection:
		/// - one costum type can be selected per element,
		/// - abutment is applied separately by a checkbox
		/// </summary>
		public (ReconstructionType? Type, ReconstructionSelectionScrewHoleType ScrewHole, bool IsPremillAbutment) ShowReconstructionSelectionMessageBox(string toothDescription, ReconstructionType? preselectedReconstructionType, EditReconstructionControl.EditMargin? forEditMargin, bool allowAdditionalDrillHole, ReconstructionFeatureSelection initialFeature = ReconstructionFeatureSelection.Default) {
			// Both bar checks leave out the margin being edited, so a margin's own bar type does
			// not count as "another" bar margin.
			bool anyOtherBarMargin =
				EditMargins != null &&
				EditMargins.Any(em => em != forEditMargin && em.MarginSurfaceType == SurfaceType.BarBridgeSurface);

			bool anyOtherMilledBarMargin =
				EditMargins != null &&
				EditMargins.Any(em => em != forEditMargin && em.MarginSurfaceType == SurfaceType.MilledOrPressedBarSurface);

			bool supportsPremillAbutment = IsPremillAbutmentSupported();

			// A cemented bar margin on a prep or transfer coping opens the dialog with the
			// no-screw-hole feature, overriding the caller's initialFeature.
			if (forEditMargin != null &&
				forEditMargin.MarginSurfaceType != SurfaceType.Unknown &&
				forEditMargin.ReconstructionTypeKnown == ReconstructionType.Bar &&
				!forEditMargin.IsScrewRetained &&
				forEditMargin.MarginSurfaceType == SurfaceType.OtherPrepOrTransferCoping)
			{
				initialFeature = ReconstructionFeatureSelection.CementedNoScrewHole;
			}

			var groups = ReconstructionSelectionGroupsBuilder.BuildGroups(
				anyOtherBarMargin,
				anyOtherMilledBarMargin,
				supportsPremillAbutment,
				allowAdditionalDrillHole);

			var ownerWindow = Window.GetWindow(this);

			// The message is the translated prompt, then the tooth description if one is given,
			// then the currently selected type if one is known.
			string message = DentalConfig.ConfigBase.Translation["Nesting.ShowReconstructionSelectionMessageBox"];
			if (string.IsNullOrEmpty(toothDescription) == false) {
				message += Environment.NewLine + toothDescription;
			}
			if (preselectedReconstructionType != null) {
				string rts = GetReconstructionTypeString(preselectedReconstructionType.Value);
				if (string.IsNullOrEmpty(rts) == false) {
					message += Environment.NewLine + DentalConfig.ConfigBase.Translation["Nesting.ShowReconstructionSelectionMessageBox.CurrentSelected"] + " : " + rts;
				}
			}

			var result = ReconstructionSelectionDialog.Show(
				message,
				preselectedReconstructionType,
				groups,
				ownerWindow,
				initialFeature);

			// A null dialog result, for example when the dialog is cancelled, maps to no type, the
			// Default screw hole and no premill abutment.
			if (result == null) {
				return (null, ReconstructionSelectionScrewHoleType.Default, false);
			}

			return (result.Type, result.ScrewHole, result.IsPremillAbutment);
		}

		/// <summary>
		/// Both application settings must be on. If the reconstruction belongs to a nesting, its
		/// current machine descriptor must also report premill support, and a missing descriptor
		/// counts as no support. Without a nesting, the settings alone decide.
		/// </summary>
		private bool IsPremillAbutmentSupported() {
			bool supportsPremillAbutment =
				DentalData.Config.ApplicationSettings.NestingSupportPremillAbutments &&
				DentalData.Config.ApplicationSettings.NestingSupportPremillAbutmentsSTLImport;

			if (supportsPremillAbutment &&
				Reconstruction?.Nesting != null) {
				var machineDescriptor = Reconstruction.Nesting.CurrentMachineDescriptor;

				if (machineDescriptor == null ||
					machineDescriptor.IsPremillAbutmentSupportInThisMachineOrAnyOfItsHolders == false) {
					supportsPremillAbutment = false;
				}
			}

			return supportsPremillAbutment;
		}
		/// <summary>
		/// A Default screw hole is first resolved to the builder's default for the given type.
		/// IsScrewRetained is set only for WithScrewHole or WithScrewHoleAngulated, and
		/// IsPremillAbutment only when requested; otherwise the result is None.
		/// </summary>
		internal static EditReconstructionControl.ReconstructionSelectionFlags ConvertScrewHoleTypeToReconstructionSelectionFlags(DentalData.ReconstructionType type, EditReconstructionControl.ReconstructionSelectionScrewHoleType screwHole, bool isPremillAbutment) {
			var effectiveScrewHole = screwHole == EditReconstructionControl.ReconstructionSelectionScrewHoleType.Default
				? ReconstructionSelectionGroupsBuilder.GetDefaultScrewHoleTypeForReconstructionType(type)
				: screwHole;

			var flags = EditReconstructionControl.ReconstructionSelectionFlags.None;

			if (effectiveScrewHole == ReconstructionSelectionScrewHoleType.WithScrewHole ||
				effectiveScrewHole == ReconstructionSelectionScrewHoleType.WithScrewHoleAngulated) {
				flags |= EditReconstructionControl.ReconstructionSelectionFlags.IsScrewRetained;
			}

			if (isPremillAbutment) {
				flags |= EditReconstructionControl.ReconstructionSelectionFlags.IsPremillAbutment;
			}

			return flags;
		}
	}
}
