/*
 * A WPF control for editing a dental reconstruction before nesting. The constructor that takes a
 * reconstruction stores a backup, registers it for undo, prepares it, and records a text snapshot
 * of its part axes. It then shows the reconstruction in a secondary scene view. When the control
 * loads, it attaches to the hosting tool window and picks an initial mode from the edit margins
 * and the bridge axis. On the window's first render it queues RunWizard. The OK button leaves any
 * active tool, validates, accepts, closes the window and disposes the control. The _closed flag,
 * set by Dispose or by the window closing, stops the queued wizard from running after the window
 * has gone.
 */
namespace DentalProcessorControls.NestingControls
{
	/// <summary>
	/// Interaction logic for EditReconstructionControl.xaml
	/// </summary>
	public partial class EditReconstructionControl : System.Windows.Controls.UserControl, System.IDisposable, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Set by Dispose and w_Closed and checked by the action queued in w_ContentRendered, so a
		/// wizard queued before the window closed returns without running.
		/// </summary>
		private bool _closed = false;

		/// <summary>
		/// Named elements from the control's XAML, assigned when InitializeComponent connects the
		/// markup through IComponentConnector; they are null before that call.
		/// </summary>
		internal global::System.Windows.Controls.Button closeImportButton;

		internal global::System.Windows.Controls.StackPanel panelOptions;

		internal global::System.Windows.Controls.Button buttonDefaultViewGUI;

		/// <summary>
		/// In one-line mode the constructor removes the nested grids gridDefaultView2 and
		/// gridDefaultView3 from this grid and moves their six buttons into it directly.
		/// </summary>
		internal global::System.Windows.Controls.Primitives.UniformGrid gridDefaultView;

		internal global::System.Windows.Controls.Primitives.UniformGrid gridDefaultView2;

		internal global::System.Windows.Controls.Button buttonDefaultView6;

		internal global::System.Windows.Controls.Image DownArrowIcon;

		internal global::System.Windows.Controls.Button buttonDefaultView5;

		internal global::System.Windows.Controls.Image UpArrowIcon;

		internal global::System.Windows.Controls.Primitives.UniformGrid gridDefaultView3;

		internal global::System.Windows.Controls.Button buttonDefaultView1;

		internal global::System.Windows.Controls.Image InArrowIcon;

		internal global::System.Windows.Controls.Button buttonDefaultView2;

		internal global::System.Windows.Controls.Image OutArrowIcon;

		internal global::System.Windows.Controls.Button buttonDefaultView3;

		internal global::System.Windows.Controls.Image LeftArrowIcon;

		internal global::System.Windows.Controls.Button buttonDefaultView4;

		internal global::System.Windows.Controls.Image RightArrowIcon;

		internal global::System.Windows.Controls.Grid controlHostGrid;

		internal global::System.Windows.Controls.TextBlock helpTextAbutment;

		internal global::System.Windows.Controls.TextBlock helpText;

		internal global::System.Windows.Controls.StackPanel spButtons;

		/// <summary>
		/// Each click on OK first makes sure this "none" mode is checked, so any active edit tool
		/// is left before the reconstruction is accepted.
		/// </summary>
		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_SetNoneButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_SetInsertionDirectionButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_ModifyMarginsButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_SetOcclusalDirectionButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_AddPreparationMarginButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_AddImplantButton;

		internal global::DentalGUIHelper.IconAndTextRadioButton Nesting_EditReconstruction_MatchPremillButton;

		internal global::System.Windows.Controls.Button bAddToothWithMargin;

		internal global::System.Windows.Controls.Label helpTextAxis;

		internal global::System.Windows.Controls.Label helpTextAxisSeconary;

		internal global::DentalHelperLib.FalseColorBar falseColors;

		internal global::System.Windows.Controls.Button buttonSetFromView;

		internal global::System.Windows.Controls.Button buttonSetFromAxisZ;

		internal global::System.Windows.Controls.Button buttonUndo;

		internal global::System.Windows.Controls.Button NestingGenericCAMAutoDetectionTypeButton;

		internal global::DentalGUIHelper.ImageAndTextButton buttonOk;

		internal global::DentalGUIHelper.ImageAndTextButton bNext;

		/// <summary>
		/// Order matters: _closed is set first so a still-queued wizard does nothing. If
		/// _control.Dispose throws, the wrapped exception leaves Dispose at once, and none of the
		/// later cleanup (control host, edit objects, secondary view, undo data) runs.
		/// </summary>
		public void Dispose()
		{
			this._closed = true;
			global::DentalHelperLib.IProcessorControl control = this._control;
			if ((control != null))
			{
				try
				{
					this._control.Dispose();
				}
				catch (global::System.Exception ex)
				{
					throw new global::System.Exception("EditReconstructionControl dispose crashed due to _constrol.Dispose", ex);
				}

				this._control = null;
			}

			// Only the reference is dropped; the reconstruction object itself is not disposed
			// here.
			if ((this._Reconstruction != null))
			{
				this._Reconstruction = null;
			}

			this.CloseCurrentControlHost();
			this.ClearEditObjects();
			if ((this.secondaryView != null))
			{
				this.secondaryView.Dispose();
			}

			// Nulled after disposal so a second Dispose call skips it.
			if ((this._UndoRedoControlInformation != null))
			{
				this._UndoRedoControlInformation.Dispose();
				this._UndoRedoControlInformation = null;
			}
		}

		/// <summary>
		/// The user used the undo/redo function of the edit reconstruction
		/// </summary>
		private global::DentalHelperLib.UndoRedoControlInformation _UndoRedoControlInformation = new global::DentalHelperLib.UndoRedoControlInformation();

		/// <summary>
		/// Nullable flags: null means the state was never determined, which is distinct from an
		/// explicit false.
		/// </summary>
		public global::System.Nullable<bool> ClosedDialogWithInputPreparationTypesMissing = default(global::System.Nullable<bool>);

		/// <summary>
		/// Data information for margin edit tools
		/// </summary>
		public global::System.Collections.Generic.List<EditReconstructionControl.EditMargin> EditMargins = new global::System.Collections.Generic.List<EditReconstructionControl.EditMargin>();

		private global::System.Nullable<bool> _ClearModePending = default(global::System.Nullable<bool>);

		/// <summary>
		/// Reset to null by the reconstruction constructor; UpdateMayHaveChangedAxes only ever sets
		/// it to true, and once it is true further checks return early.
		/// </summary>
		public global::System.Nullable<bool> MayHaveMarginChanges = default(global::System.Nullable<bool>);

		/// <summary>
		/// Gets a value indicating whether the current reconstruction axes may have changed.
		/// </summary>
		/// <value>
		///   <c>true</c> if may have changed axes; otherwise, <c>false</c>.
		/// </value>
		public global::System.Nullable<bool> MayHaveChangedAxes = default(global::System.Nullable<bool>);

		public global::System.Nullable<bool> PremillAbutmentImportDone = default(global::System.Nullable<bool>);

		/// <summary>
		/// Nullable so that "no type chosen yet" is kept apart from every enum value.
		/// </summary>
		private global::System.Nullable<global::DentalData.ReconstructionType> m_NestingPreparationMarginReconstructionType = default(global::System.Nullable<global::DentalData.ReconstructionType>);

		private global::System.Nullable<global::DentalBaseDotNet.SurfaceType> m_NestingPreparationMarginSurfaceType = default(global::System.Nullable<global::DentalBaseDotNet.SurfaceType>);

		private global::System.Nullable<global::DentalProcessorControls.NestingControls.EditReconstructionControl.ReconstructionSelectionFlags> m_NestingPreparationMarginReconstructionSelectionFlags = default(global::System.Nullable<global::DentalProcessorControls.NestingControls.EditReconstructionControl.ReconstructionSelectionFlags>);

		/// <summary>
		/// InitializeComponent must run first so the named fields and the "secondaryView" resource
		/// exist; the "as" cast leaves secondaryView null if the resource has another type.
		/// </summary>
		public EditReconstructionControl()
		{
			this.InitializeComponent();
			this.secondaryView = (this.FindResource("secondaryView") as DentalHelperLib.SecondarySceneViewControl);
			// In the designer the control stops here, so no Loaded handler is attached and the
			// layout setting is not read.
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			this.Loaded += this.EditReconstructionControl_Loaded;
			if (DentalData.Config.ApplicationSettings.NestingShowDefaultViewInOneLine)
			{
				// The nested grids are dropped from the outer grid, but each button must still be
				// removed from its nested grid before the Add below, because a WPF element can
				// have only one logical parent and adding it while it still has one throws.
				this.gridDefaultView.Children.Remove(this.gridDefaultView2);
				this.gridDefaultView.Children.Remove(this.gridDefaultView3);
				global::System.Collections.Generic.List<global::System.Windows.Controls.Button> list = new global::System.Collections.Generic.List<global::System.Windows.Controls.Button>();
				list.Add(this.buttonDefaultView1);
				list.Add(this.buttonDefaultView2);
				list.Add(this.buttonDefaultView3);
				list.Add(this.buttonDefaultView4);
				list.Add(this.buttonDefaultView5);
				list.Add(this.buttonDefaultView6);
				foreach (global::System.Windows.Controls.Button button in list)
				{
					this.gridDefaultView2.Children.Remove(button);
					this.gridDefaultView3.Children.Remove(button);
					// Buttons are added in list order, so in the 1×6 grid buttonDefaultView1 lands
					// in column 0 and buttonDefaultView6 in column 5.
					this.gridDefaultView.Children.Add(button);
				}

				this.gridDefaultView.Rows = 1;
				this.gridDefaultView.Columns = 6;
			}

			// Runs after the optional rearrangement, so it visits the final element tree.
			global::DentalConfig.VisualTreeConfigurator.Walk(this);
		}

		private void EditReconstructionControl_Loaded(object sender, global::System.Windows.RoutedEventArgs e)
		{
			// Unhooked first so that loading the control again does not attach the window handlers
			// a second time.
			this.Loaded -= new global::System.Windows.RoutedEventHandler(this.EditReconstructionControl_Loaded);
			global::DentalHelperLib.DentalToolWindow dentalToolWindow = global::System.Windows.Window.GetWindow(this) as global::DentalHelperLib.DentalToolWindow;
			if (dentalToolWindow != null)
			{
				dentalToolWindow.Closing += this.w_Closing;
				dentalToolWindow.Closed += this.w_Closed;
				dentalToolWindow.ContentRendered += this.w_ContentRendered;
			}

			// With no edit margins only the help text is set: the CAM button keeps the visibility
			// chosen in the constructor and no mode is started.
			if (this.EditMargins == null || this.EditMargins.Count == 0)
			{
				this.helpText.Text = global::DentalConfig.ConfigBase.Translation["ObjectLoadedWithoutMargins"];
				return;
			}

			// Hidden whenever margins exist, which overrides the Visible state the constructor set
			// when AllowAutoDetectINCAM is true.
			this.NestingGenericCAMAutoDetectionTypeButton.Visibility = global::System.Windows.Visibility.Collapsed;

			// Without a usable combined bridge axis the control restarts the mode; otherwise it
			// goes straight to the final step.
			if (!this.IsMainBridgeAxisDefined)
			{
				this.RestartMode();
				return;
			}

			this.TransitionToFinalStep();
		}

		/// <summary>
		/// This function is used to continue after step load contents completed
		/// </summary>
		private void w_ContentRendered(object sender, global::System.EventArgs e)
		{
			// Guarded so that only the first ContentRendered of the window starts the wizard.
			if (!this.contentRenderedForFirstTime)
			{
				this.contentRenderedForFirstTime = true;
				global::System.Windows.Threading.Dispatcher dispatcher = global::System.Windows.Window.GetWindow(this).Dispatcher;
				global::System.Action action = delegate ()
				{
					if (this._closed)
					{
						return;
					}

					this.RunWizard();
				};

				// BeginInvoke defers RunWizard until the dispatcher has finished the current
				// rendering work; the window may close in that gap, which is why the action checks
				// _closed.
				dispatcher.BeginInvoke(action, new object[0]);
			}
		}

		public global::DentalBaseDotNet.Vec3 MainBridgeAxis
		{
			get
			{
				global::DentalBaseDotNet.Vec3 vec = global::DentalBaseDotNet.Vec3.Zero;
				// Sums axisInsertionForBridge over all parts, skipping NaN, infinite and zero
				// vectors, then normalizes. Example: two parts with (0,0,1) give (0,0,2) and then
				// (0,0,1); parts with (0,0,1) and (0,0,-1) cancel to the zero vector.
				foreach (global::DentalNesting.Reconstruction.Part part in this.Reconstruction.PartsInGlobalCS)
				{
					global::DentalBaseDotNet.Vec3 axisInsertionForBridge = part.axisInsertionForBridge;
					if (!axisInsertionForBridge.isNaN_Or_Infinity)
					{
						global::DentalBaseDotNet.Vec3 axisInsertionForBridge2 = part.axisInsertionForBridge;
						if (!axisInsertionForBridge2.isZeroVector)
						{
							vec += part.axisInsertionForBridge;
						}
					}
				}

				vec.Normalize();
				return vec;
			}
		}

		public bool IsMainBridgeAxisDefined
		{
			get
			{
				global::DentalBaseDotNet.Vec3 mainBridgeAxis = this.MainBridgeAxis;
				// Both NaN/infinity and the zero vector count as undefined, so a sum that cancels
				// out, or one with no usable part axes, is treated as no axis whatever Normalize
				// yields for zero.
				return !mainBridgeAxis.isNaN_Or_Infinity && !mainBridgeAxis.isZeroVector;
			}
		}

		/// <summary>
		/// Does the Wizard import/edit
		/// </summary>
		private void RunWizard()
		{
			global::DentalNesting.Reconstruction reconstruction = this.Reconstruction;
			// A missing reconstruction or one with no triangles is reported as a
			// NullReferenceException naming "Reconstruction".
			if (((reconstruction == null) || (reconstruction.TriangleCount == 0)))
			{
				throw new global::System.NullReferenceException("Reconstruction");
			}

			if (!this.IsMainBridgeAxisDefined)
			{
				this.RestartMode();
				return;
			}

			// Missing implant margins are handled first; only when
			// ContinueWithNextMissingImplantMargin returns false does the wizard move on to the
			// next general step.
			if (!ContinueWithNextMissingImplantMargin(null))
			{
				this.ContinueWithNextStep();
			}
		}

		private void w_Closed(object sender, global::System.EventArgs e)
		{
			// Closing the window does not dispose the control; it only blocks the queued wizard
			// and closes any open control host.
			this._closed = true;
			this.CloseCurrentControlHost();
		}

		/// <summary>
		/// Accepts the edited reconstruction and closes the window.
		/// </summary>
		private void ButtonOk_Click(object sender, global::System.Windows.RoutedEventArgs e)
		{
			if ((Nesting_EditReconstruction_SetNoneButton != null))
			{
				// An indeterminate (null) state counts as checked. If another tool is active, the
				// first click only switches to "none" and returns, so a second click is needed to
				// accept.
				if ((!((global::System.Windows.Controls.Primitives.ToggleButton)(Nesting_EditReconstruction_SetNoneButton)).IsChecked.GetValueOrDefault(true)))
				{
					((global::System.Windows.Controls.Primitives.ToggleButton)(Nesting_EditReconstruction_SetNoneButton)).IsChecked = true;
					return;
				}
			}

			((global::System.Windows.Controls.Primitives.ToggleButton)(Nesting_EditReconstruction_SetNoneButton)).IsChecked = true;
			// The open-host check applies only when e is non-null, so a programmatic call with
			// null arguments skips it.
			if ((currentControlHostWindow != null) && (Reconstruction != null) && (e != null))
			{
				global::DentalConfig.SolverenMessageBox.Show(global::DentalConfig.ConfigBase.Translation["PleaseCloseWindow"] + ": " + currentControlHostWindow.Title);
				return;
			}

			// When EditMargins is non-null, ForceInputPreparationTypes must succeed before Accept
			// runs; a false result from either keeps the window open.
			if (((EditMargins != null)
							&& (!ForceInputPreparationTypes())))
			{
				return;
			}

			if (!Accept())
			{
				return;
			}

			// The window is closed before Dispose, so w_Closed also runs CloseCurrentControlHost
			// before Dispose does it again.
			global::System.Windows.Window parentWindow = global::System.Windows.Window.GetWindow(this);
			if ((parentWindow != null))
			{
				parentWindow.Close();
			}

			this.Dispose();
		}

		private string Generate_MayHaveChangedAxesCheckInfo(global::DentalNesting.Reconstruction rec)
		{
			// Returns null for a missing or disposed reconstruction, which
			// UpdateMayHaveChangedAxes treats as "cannot compare".
			if (((rec == null)
						|| (rec.IsDisposedViewerObject)))
			{
				return null;
			}

			global::System.Text.StringBuilder info = new global::System.Text.StringBuilder();
			// Builds a fingerprint by appending the string form of each part's axes, centres,
			// types and bridge index in part order; any change in those texts, or in the number or
			// order of parts, changes the string.
			foreach (global::DentalNesting.Reconstruction.Part part in rec.PartsInGlobalCS)
			{
				info.Append(part.axisInsertion);
				info.Append(part.axisInsertionForBridge);
				info.Append(part.axisSecondary);
				info.Append(part.centerOfGravity);
				info.Append(part.centerOfBottom);
				info.Append(part.surfaceType);
				info.Append(part.recoType);
				info.Append(part.recoTypeString);
				info.Append(part.ToothPartType);
				info.Append(part.ElementIndexInBridge);
			}
			return info.ToString();
		}

		private void UpdateMayHaveChangedAxes()
		{
			global::DentalNesting.Reconstruction reco = this._Reconstruction;
			if (((reco == null)
						|| (reco.IsDisposedViewerObject)))
			{
				return;
			}

			// No snapshot means the control was not built from a reconstruction, so nothing is
			// compared.
			if (this._MayHaveChangedAxesCheckInfo == null)
			{
				return;
			}

			if (this.MayHaveChangedAxes.GetValueOrDefault(false))
			{
				return;
			}

			string info2 = this.Generate_MayHaveChangedAxesCheckInfo(this._Reconstruction);
			if (info2 == null)
			{
				return;
			}

			// Only ever sets the flag to true, so a later edit that restores the original axes
			// does not clear it.
			if (!string.Equals(this._MayHaveChangedAxesCheckInfo, info2))
			{
				this.MayHaveChangedAxes = true;
			}
		}

		/// <summary>
		/// Loads the reconstruction.
		/// </summary>
		/// <param name="rec">The reconstruction.</param>
		/// <param name="AllowAutoDetectINCAM">if set to <c>true</c> the CAM auto detection button is shown.</param>
		public EditReconstructionControl(global::DentalNesting.Reconstruction rec, bool AllowAutoDetectINCAM)
			: this()
		{
			this.AllowAutoDetectINCAM = AllowAutoDetectINCAM;
			this._Reconstruction = rec;
			// The flag and the snapshot are cleared here and the snapshot is rebuilt only after
			// preparation, so changes made by preparation itself are not reported as axis changes.
			this.MayHaveChangedAxes = default(global::System.Nullable<bool>);
			this._MayHaveChangedAxesCheckInfo = null;
			if (AllowAutoDetectINCAM)
			{
				this.NestingGenericCAMAutoDetectionTypeButton.Visibility = global::System.Windows.Visibility.Visible;
			}
			else
			{
				this.NestingGenericCAMAutoDetectionTypeButton.Visibility = global::System.Windows.Visibility.Collapsed;
			}

			this.CloseCurrentControlHost();
			this.ClearEditObjects();
			this.Nesting_EditReconstruction_AddPreparationMarginButton.Visibility = global::System.Windows.Visibility.Collapsed;
			this.Nesting_EditReconstruction_ModifyMarginsButton.Visibility = global::System.Windows.Visibility.Collapsed;
			if ((this._Reconstruction != null))
			{
				// The backup is stored once before and once after Refresh,
				// PrepareEditReconstruction and ApplyTransformationToMesh, so the last stored
				// backup holds the prepared state.
				this._Reconstruction.Backup_StoreData(true);
				this._UndoRedoControlInformation.AddPart(this._Reconstruction, true);
				this._Reconstruction.Refresh(true, true, true, true);
				global::DentalNesting.DataImport.PrepareEditReconstruction(this._Reconstruction);
				this._Reconstruction.ApplyTransformationToMesh();
				this._Reconstruction.Backup_StoreData(true);
				this._MayHaveChangedAxesCheckInfo = this.Generate_MayHaveChangedAxesCheckInfo(this._Reconstruction);
				// The secondary scene is set up only once. Each handler is removed before it is
				// added, so it is never attached twice.
				if ((this.secondaryView.SceneSecondary == null)
							|| !this.secondaryView.SceneSecondary.IsInitialized)
				{
					this.secondaryView.InitializeSceneViewControl(this._Reconstruction.Scene, null, false, true, default(global::System.IntPtr), true);
					this.SecondaryScene.GetContextMenuStripContent -= this.SecondaryScene_GetContextMenuStripContent;
					this.SecondaryScene.GetContextMenuStripContent += this.SecondaryScene_GetContextMenuStripContent;
					this.SecondaryScene.OnMouseDownObject -= this.SecondaryScene_OnMouseDownObject;
					this.SecondaryScene.OnMouseDownObject += this.SecondaryScene_OnMouseDownObject;
				}

				// A second ToothPart for the same reconstruction is placed in the secondary scene,
				// zoomed to, and given its own mouse and context-menu handlers.
				global::DentalData.ToothPart toothPartSecondary = new global::DentalData.ToothPart(global::DentalData.ToothPartType.ToothComplete, this.SecondaryScene);
				this.secondaryView.AddObjectManualCreatedSecondary(this._Reconstruction, toothPartSecondary);
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).SharedPropertyReferenceObject = null;
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).IsAddedToViewer = true;
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).ZoomToObject();
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).OnMouseDownObject += this.vo_OnMouseDownObject;
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).GetContextMenuStripContent += this.RecoSecondary_GetContextMenuStripContentEvent;
				((global::DentalBaseDotNet.ViewerObject)(toothPartSecondary)).FlatShadingOnly = true;
				this.ReloadDataFromReconstruction();
			}

			// Passing null sender and args runs the click handlers as plain setup calls.
			this.buttonDefaultViewGUI_Click(null, null);
			this.ShowOcclusalDirections(false, false);
			this.buttonModeChanged(null, null);
			// Cleared after the setup calls above so that none of them counts as a user
			// modification.
			this._HasUserModificationManual = false;
		}

		/// <summary>
		/// Returns true if there was a modification made by the user
		/// </summary>
		public bool HasUserModification
		{
			get
			{
				// True if the manual flag is set or any edit margin reports a change; a null or
				// empty EditMargins with no manual flag gives false.
				if (this._HasUserModificationManual)
				{
					return true;
				}

				if ((this.EditMargins != null))
				{
					foreach (EditReconstructionControl.EditMargin editMargin in this.EditMargins)
					{
						if (editMargin.HasUserModification)
						{
							return true;
						}
					}
				}

				return false;
			}
		}

		public static global::System.String GetReconstructionTypeString(DentalData.ReconstructionType rt)
		{
			global::System.String result = default(global::System.String);
			if ((rt == DentalData.ReconstructionType.Undefined))
			{
				result = global::DentalConfig.ConfigBase.Translation["Nesting.UndefinedReconstructionType"];
			}
			else
			{
				global::System.String translation = rt.ToString();
				// For a value named X the key "X.ReconstructionType" is tried first; if it has no
				// translation, the indexer is used with the bare name "X".
				if ((!global::DentalConfig.ConfigBase.Translation.TryTranslate(translation + ".ReconstructionType", out translation)))
				{
					translation = global::DentalConfig.ConfigBase.Translation[rt.ToString()];
				}

				result = translation;
			}

			return result;
		}


		/// <summary>
		/// Occurs when edit reconstruction is about to be closed and modifications may have ben made by the user
		/// </summary>
		public event OnEditReconstructionControlModifiedReconstructionEventHandler OnEditReconstructionControlModifiedReconstructionEvent;

		#region NestingEditReconstructionXamlAPIPublicCalls

		/// <summary>true once the hosting window has rendered its content for the first time</summary>
		private bool contentRenderedForFirstTime;

		/// <summary>
		/// Part of the function "MayHaveChangedAxes" to allow updating of property only within the class itself
		/// </summary>
		private string _MayHaveChangedAxesCheckInfo;

		private DentalNesting.Reconstruction _Reconstruction;

		/// <summary>
		/// You can only set this value to true but never back to false. This value indicates if there was a modification made to this reconstruction by the user using this control
		/// </summary>
		private bool _HasUserModificationManual;

		/// <summary>
		/// Set by the constructor to show or hide the CAM auto-detection button, though Loaded
		/// hides that button again whenever edit margins exist.
		/// </summary>
		public bool AllowAutoDetectINCAM;

		private bool acceptDone;

		private global::DentalHelperLib.SecondarySceneViewControl secondaryView;

		private global::DentalProcessorControls.NestingControls.EditReconstructionControl.NestingAxisEditInterface m_InsertionAxisForBridgeEditInterface;

		private global::DentalData.Jaw m_Jaw;

		/// <summary>
		/// While this is set, an OK click from the UI is refused with a message that names this
		/// window's title.
		/// </summary>
		public global::DentalHelperLib.DentalToolWindow currentControlHostWindow;

		private global::System.Collections.Generic.List<global::DentalBaseDotNet.Vec3> m_NestingPreparationMarginResultPoints;

		private global::DentalProcessorControls.NestingControls.EditReconstructionControl.EditMargin m_NestingPreparationMarginEditExistingEditMargin;

		private global::DentalProcessorControls.NestingControls.EditReconstructionControl.EditMargin m_NestingPreparationMarginBaseMarginObject;

		private global::DentalData.Tooth m_NestingPreparationMarginCurrentTooth;

		private bool in_ShowEditMarginTool;

		/// <summary>
		/// Disposed and then nulled by Dispose; a failure in its Dispose is rethrown wrapped, with
		/// the original as the inner exception.
		/// </summary>
		private global::DentalHelperLib.IProcessorControl _control;

		private bool _continueWithNextStepRunning;

		#endregion
	}
}
