/*
 * Handles the GroupSelector's right-click menus, the SollaDor render-effect toggle and its
 * draw-mode menu, checkbox drags that hand off to a slider, and mouse-over highlighting in both
 * directions between the tree items and the 3D viewer objects. Hovering a tree item's expander
 * acquires Highlighted illuminations for its leaf viewer objects and keeps them in _illumns. A
 * timer tick, mouse leave, slider change or drag start disposes them again. In the other
 * direction, OnInitialize subscribes to a viewer object's 3D mouse events, which recolor the
 * header text of matching tree items. SollaDor handlers store DrawMode in RenderEffectProvider
 * before applying it, then resync the button. SelectAllVisibileViewerObjectsWithBackgroundColor
 * maps viewer objects to their tree path of names and colors.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System;
using System.Linq;
using DentalBaseDotNet;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;

using DentalGUIHelper;
using DentalHelperLib;
using Brush = System.Windows.Media.Brush;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Vector = System.Windows.Vector;
using ApplicationSettings = DentalData.Config.ApplicationSettings;
using DentalConfig;
using DentalData;
using DentalProcessors;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler
    {
        /// <summary>
        /// Shows a context menu for all jaw parts when the teeth expander is right-clicked. It does
        /// nothing when an inner element already handled the event, and it marks the event handled
        /// so outer handlers skip it.
        /// </summary>
        private void toothExpanderTeeth_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e?.Handled == true)
                return;

            if (Jaw != null)
            {
                ShowContextMenuForParts(Jaw.AllParts.Cast<ViewerObject>().ToList(), Jaw.Teeth, null, "Teeth");
                if (e != null) e.Handled = true;
            }
        }

        /// <summary>
        /// Shows the hidden tree's context menu only when a jaw and a hidden list both exist, and
        /// marks the event handled like the teeth handler does.
        /// </summary>
        private void toothExpanderHidden_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e?.Handled == true)
                return;

            if (Jaw != null && _hiddenList != null)
            {
                ShowTreeViewContextMenu(hiddentree, _hiddenList);
                if (e != null) e.Handled = true;
            }
        }

		#region SollaDor
		/// <summary>
		/// Rebuilds the toggle's visibility, checked and enabled state and its icon from
		/// RenderEffectProvider. SollaDor counts as supported only when a jaw is loaded and both
		/// the provider and the processor DLL report support.
		/// </summary>
		public void UpdateSollaDorButton()
		{
			if (gridSollaDor == null)
				return;

			// SollaDor Toolbar Buttons
			bool supported = _jaw != null && (RenderEffectProvider.SollaDorSupported && DentalProcessorDLL.SollaDorSupported);

			gridSollaDor.Visibility = supported ? Visibility.Visible : Visibility.Collapsed;

			toggleButtonSollaDor.IsChecked = null;

			if (!supported)
			{
				toggleButtonSollaDor.IsChecked = false;
				toggleButtonSollaDor.IsEnabled = false;

				SollaDorStateIcon = ConfigBase.Icon["SollaDorOff"];
			}
			else
			{
				// The button shows checked only when the effect is enabled and not temporarily
				// disabled. A temporary disable also greys the button out, so the user cannot turn
				// the effect back on.
				toggleButtonSollaDor.IsChecked = RenderEffectProvider.SollaDorEnabled && !RenderEffectProvider.SollaDorTemporaryDisabled;
				toggleButtonSollaDor.IsEnabled = !RenderEffectProvider.SollaDorTemporaryDisabled;

				if (toggleButtonSollaDor.IsChecked.GetValueOrDefault())
				{
					// While checked, the icon follows the draw mode. None still shows the off
					// icon, and a mode not listed here leaves the previous icon in place.
					switch (RenderEffectProvider.DrawMode)
					{
						case RenderEffectDrawMode.None:
							SollaDorStateIcon = ConfigBase.Icon["SollaDorOff"];
							break;
						case RenderEffectDrawMode.On:
							SollaDorStateIcon = GetSollaDorOnIcon();
							break;
						case RenderEffectDrawMode.Plaster:
							SollaDorStateIcon = ConfigBase.Icon["SollaDorPlaster"];
							break;
					}
				}
				else
				{
					SollaDorStateIcon = ConfigBase.Icon["SollaDorOff"];
				}
			}
		}

		/// <summary>
		/// Syncs the check marks to the current DrawMode each time the menu opens. Items whose Tag
		/// is not a RenderEffectDrawMode are left untouched.
		/// </summary>
		private void toggleButtonSollaDor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (toggleButtonSollaDor.ContextMenu != null)
			{
				foreach (System.Windows.Controls.MenuItem mi in toggleButtonSollaDor.ContextMenu.Items)
				{
					if (mi.Tag is RenderEffectDrawMode)
					{
						if ((RenderEffectDrawMode)mi.Tag == RenderEffectProvider.DrawMode)
						{
							mi.IsChecked = true;
						}
						else
						{
							mi.IsChecked = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one item per RenderEffectDrawMode value. Plaster is skipped unless
		/// SollaDorAllowAllPlaster is set. Each header is the enum name with a "SollaDor." prefix,
		/// so On gives "SollaDor.On". The value itself goes in Tag so the click handler can read it
		/// back.
		/// </summary>
		private ContextMenu CreateAndConfigureSollaDorRenderEffectDrawModeMenu()
		{
			ContextMenu cm = new ContextMenu();

			foreach (var it in ListUtils.GetEnumValuesWithNames<RenderEffectDrawMode>())
			{
				if (it.Key == RenderEffectDrawMode.Plaster && !ApplicationSettings.SollaDorAllowAllPlaster)
				{
					continue;
				}

				System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
				mi.Header = "SollaDor." + it.Value;
				mi.Tag = it.Key;
				mi.Click += RenderEffectDrawModeChanged;

				cm.Items.Add(mi);
			}

			VisualTreeConfigurator.Walk(cm);

			return cm;
		}

		/// <summary>
		/// Applies the mode picked in the menu. Every mode except None turns the effect on; the
		/// button is resynced at the end.
		/// </summary>
		private void RenderEffectDrawModeChanged(object sender, RoutedEventArgs e)
		{
			if (sender is System.Windows.Controls.MenuItem)
			{
				System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
				if (mi.Tag is RenderEffectDrawMode)
				{
					RenderEffectDrawMode rem = (RenderEffectDrawMode)mi.Tag;
					// DrawMode is stored first so SetSollaDor and RefreshSollaDor apply the chosen
					// mode; None turns the effect off.
					RenderEffectProvider.DrawMode = rem;

					// SetSollaDor runs only when Scene is a DentalData.Scene; for any other scene
					// type, only the refresh below takes effect.
					if (Scene is DentalData.Scene)
					{
						RenderEffectProvider.SetSollaDor(Scene as DentalData.Scene, Jaw, rem != RenderEffectDrawMode.None);
					}

					RenderEffectProvider.RefreshSollaDor(Jaw, true);

					UpdateSollaDorButton();
				}
			}
		}

		/// <summary>
		/// Forces an immediate redraw so a checkbox change shows in the scene at once.
		/// </summary>
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (Scene != null)
			{
				Scene.EnforceDrawNow();
			}
		}

		/// <summary>
		/// Records where the press happened, per checkbox, so PreviewMouseMove can tell a drag from
		/// a click.
		/// </summary>
		private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			var cb = sender as CheckBox;
			if (cb == null)
				return;

			ControlService.SetLastMouseDownPosition(cb, e.GetPosition(this));
		}

		/// <summary>
		/// Lets a drag that starts on a checkbox move the slider stored in the checkbox's Tag. The
		/// checkbox's own toggle is undone when the drag begins near the slider's thumb.
		/// </summary>
		private void CheckBox_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			var cb = sender as CheckBox;
			if (e.LeftButton != MouseButtonState.Pressed || cb == null)
				return;

			Vector diff = ControlService.GetLastMouseDownPosition(cb) - e.GetPosition(this);
			// A move counts as a drag only when it differs from the press point on both axes.
			if (diff.X == 0 || diff.Y == 0)
				return;

			var slider = (sender as CheckBox).Tag as Slider;
			if (slider == null)
				return;

			// Thumb position in pixels: with width 200, range 0 to 10 and value 5, it is 200 * 0.5
			// = 100. Only a mouse X between 80 and 120 on the slider continues.
			double value = slider.ActualWidth * ((slider.Value - slider.Minimum) / (slider.Maximum - slider.Minimum));
			var mousePositionOnSlider = Mouse.GetPosition(slider);
			if (Math.Abs(value - mousePositionOnSlider.X) > 20)
				return;

			// undo 'add'
			var oldValue = cb.IsChecked;
			if (cb.IsMouseCaptured) { cb.ReleaseMouseCapture(); }
			// Capture is released before the stored check state is restored at Input priority, so
			// the checkbox ends with the state it had before the press.
			cb.Dispatcher.Invoke(new Action(() => { cb.IsChecked = oldValue; }), System.Windows.Threading.DispatcherPriority.Input);

			// handle slider
			slider.Dispatcher.Invoke(new Action(() => { SliderService.HandleMove(slider, mousePositionOnSlider); }), System.Windows.Threading.DispatcherPriority.Input);
		}

		/// <summary>
		/// Sets the icon from the new checked state right away. It then sets DrawMode to On or None
		/// before SetSollaDor and RefreshSollaDor apply it.
		/// </summary>
		private void toggleButtonSollaDor_Click(object sender, RoutedEventArgs e)
		{
			bool oldMode = RenderEffectProvider.SollaDorEnabled;

			bool newMode = toggleButtonSollaDor.IsChecked.GetValueOrDefault();
			if (toggleButtonSollaDor.IsChecked.GetValueOrDefault())
			{
				SollaDorStateIcon = GetSollaDorOnIcon();
			}
			else
			{
				SollaDorStateIcon = ConfigBase.Icon["SollaDorOff"];
			}
			// DrawMode must be set before SetSollaDor and RefreshSollaDor, which apply the current
			// mode to the scene.
			RenderEffectProvider.DrawMode = newMode ? RenderEffectDrawMode.On : RenderEffectDrawMode.None;

			if (Scene is DentalData.Scene)
			{
				RenderEffectProvider.SetSollaDor(Scene as DentalData.Scene, Jaw, newMode);
			}

			RenderEffectProvider.RefreshSollaDor(Jaw, true);

			// Usage is logged only when the state really flipped and the provider kept the
			// requested state. Turning on from off, with SollaDorEnabled left true afterwards,
			// logs "SollaDorOnClick".
			if (oldMode != newMode && newMode == RenderEffectProvider.SollaDorEnabled)
			{
				if (newMode)
				{
					SolverenAppInfo.StatisticsLogUsage("SollaDorOnClick");
				}
				else
				{
					SolverenAppInfo.StatisticsLogUsage("SollaDorOffClick");
				}
			}
		}

		/// <summary>
		/// The SollaDorLite setting selects a separate icon for the on state.
		/// </summary>
		private BitmapSource GetSollaDorOnIcon()
		{
			if (ApplicationSettings.SollaDorLite)
			{
				return ConfigBase.Icon["SollaDorOnLite"];
			}
			else
			{
				return ConfigBase.Icon["SollaDorOn"];
			}
		}

		/// <summary>
		/// Stored in SollaDorStateIconProperty, so bindings to the icon update whenever it is set.
		/// </summary>
		public BitmapSource SollaDorStateIcon
		{
			get { return (BitmapSource)GetValue(SollaDorStateIconProperty); }
			set { SetValue(SollaDorStateIconProperty, value); }
		}
		#endregion

		/// <summary>
		/// Highlights in 3D the viewer objects under the hovered tree item's expander. It acts only
		/// when the timer exists and GroupSelectorVisualizeMouseOverIn3D is on.
		/// </summary>
		private void sliderCtrl_MouseEnter(object sender, MouseEventArgs e)
		{
			if (_IlluminationAcquirationTimer == null)
				return;

			if (!ApplicationSettings.GroupSelectorVisualizeMouseOverIn3D)
				return;

			var el = TreeViewHelper.GetTreeViewItemUnderMouse(e);
			if (el == null)
				return;
			var tpvv = el.Header as ToothPartVisibilityView;
			if (tpvv == null)
				return;

			AcquireIllumination(tpvv);

			// Restarting the timer makes it tick one full interval after the latest enter. That
			// tick clears the highlight.
			_IlluminationAcquirationTimer.Stop();
			_IlluminationAcquirationTimer.Start();
		}

		/// <summary>
		/// Recurses down the view tree. A node with no children that has a viewer object gets a
		/// Highlighted illumination, and its handle is kept in _illumns for later disposal. A
		/// childless node without a viewer object adds nothing.
		/// </summary>
		private void AcquireIllumination(ToothPartVisibilityView tpvv)
		{
			if (tpvv == null)
				return;

			if (tpvv.Count == 0 && tpvv.ViewerObject != null)
			{
				// Acquire illumination
				_illumns.Add(tpvv.ViewerObject.AcquireIllumination(ViewerObject.IlluminationAcquirationType.Highlighted));
			}
			else
			{
				// Go deeper
				foreach (var ch in tpvv)
				{
					AcquireIllumination(ch);
				}
			}
		}

		/// <summary>
		/// Leaving the expander clears the highlight at once, through the same path as a timer
		/// tick.
		/// </summary>
		private void sliderCtrl_MouseLeave(object sender, MouseEventArgs e)
		{
			_IlluminationAcquirationTimer_Tick(sender, e);
		}
		/// <summary>
		/// When the timer field is null, the timer that raised this tick stops itself so it does
		/// not keep firing.
		/// </summary>
		private void _IlluminationAcquirationTimer_Tick(object sender, EventArgs e)
		{
			// Disable everything
			if (_IlluminationAcquirationTimer == null)
			{
				var dt = sender as DispatcherTimer;
				if (dt != null)
					dt.Stop();

				return;
			}

			DisableIlluminationAcquiration();
		}

		private void DisableIlluminationAcquiration()
		{
			if (_IlluminationAcquirationTimer == null)
				return;

			_IlluminationAcquirationTimer.Stop();
			// Disposes a copy of the handles, so the loop is unaffected if _illumns changes during
			// Dispose, then empties the list.
			var illumns = new List<ViewerObject.IlluminationAcquiration>(_illumns);
			foreach (var illumn in illumns)
			{
				// Disable illumination
				illumn.Dispose();
			}
			_illumns.Clear();
		}

		/// <summary>
		/// Applies the template so item containers exist, then hooks each container's expander
		/// through OnContainersGenerated.
		/// </summary>
		private void treeView_Loaded(object sender, RoutedEventArgs e)
		{
			var tview = sender as TreeView;
			if (tview == null || tview.Items == null)
				return;

			tview.ApplyTemplate();
			TreeViewHelper.TraverseTree(tview, OnContainersGenerated);
		}

		/// <summary>
		/// Subscribes to the node's 3D mouse events when GroupSelectorVisualizeMouseOverFrom3D is
		/// on. Removing each handler before adding it keeps a single subscription when this runs
		/// more than once for the same object.
		/// </summary>
		public void OnInitialize(ToothPartVisibilityView tpvv)
		{
			if (tpvv == null || tpvv.ViewerObject == null)
				return;

			if (!ApplicationSettings.GroupSelectorVisualizeMouseOverFrom3D)
				return;

			tpvv.ViewerObject.OnMouseEnterObject -= ViewerObject_OnMouseEnterObject;
			tpvv.ViewerObject.OnMouseEnterObject += ViewerObject_OnMouseEnterObject;
			tpvv.ViewerObject.OnMouseLeaveObject -= ViewerObject_OnMouseLeaveObject;
			tpvv.ViewerObject.OnMouseLeaveObject += ViewerObject_OnMouseLeaveObject;

			tpvv.ViewerObject.OnMouseMoveOverObject -= ViewerObject_OnMouseMoveOverObject;
			tpvv.ViewerObject.OnMouseMoveOverObject += ViewerObject_OnMouseMoveOverObject;
		}

		/// <summary>
		/// Acts as a one-shot enter. The first move while _doOnMouseEnterObject is set runs the
		/// enter logic, then clears the flag, so later moves do nothing until the flag is set
		/// again.
		/// </summary>
		private void ViewerObject_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (!_doOnMouseEnterObject)
				return;

			if (_doOnMouseEnterObject)
			{
				ViewerObject_OnMouseEnterObject(argsMayBeNull);
			}
			_doOnMouseEnterObject = false;
		}

		/// <summary>
		/// Restores the default foreground on matching items in both the group tree and the tooth
		/// tree.
		/// </summary>
		private void ViewerObject_OnMouseLeaveObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (argsMayBeNull == null || argsMayBeNull.ViewerObject == null)
				return;

			var defaultForegroundBrush = Application.Current.MainWindow.TryFindResource("GroupSelectorForegroundBrush") as Brush;
			ChangeTextColorOnMouseEnterOrLeave(grouptree, argsMayBeNull.ViewerObject, defaultForegroundBrush);
			ChangeTextColorOnMouseEnterOrLeave(toothtree, argsMayBeNull.ViewerObject, defaultForegroundBrush);
		}

		/// <summary>
		/// Highlights matching items in both trees, only while the mouse is inside the scene.
		/// </summary>
		private void ViewerObject_OnMouseEnterObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (argsMayBeNull == null || argsMayBeNull.ViewerObject == null || !_IsMouseInTheScene)
				return;

			var highlightedForegroundBrush = Application.Current.MainWindow.TryFindResource("GroupSelectorHighlightedForegroundBrush") as Brush;
			ChangeTextColorOnMouseEnterOrLeave(grouptree, argsMayBeNull.ViewerObject, highlightedForegroundBrush);
			ChangeTextColorOnMouseEnterOrLeave(toothtree, argsMayBeNull.ViewerObject, highlightedForegroundBrush);
		}

		/// <summary>
		/// Recolors every tree container that stands for vo. When the bring-into-view setting is on
		/// and Alt is held, it also scrolls the first match into view.
		/// </summary>
		private void ChangeTextColorOnMouseEnterOrLeave(ItemsControl tv, ViewerObject vo, Brush br)
		{
			if (tv == null || vo == null || br == null)
				return;

			List<TreeViewItem> erg = new List<TreeViewItem>();
			FindTreeItem(tv, vo, ref erg);

			foreach (TreeViewItem tvi in erg)
			{
				ApplyForegroundBrush(tvi, br);
			}

			if (ApplicationSettings.GroupSelectorVisualizeMouseOverIn3DBringIntoView && erg.Count > 0 && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) != 0)
			{
				erg[0].BringIntoView();
			}
		}

		/// <summary>
		/// Finds the TextBlock named "text" inside the PART_Header presenter's content template and
		/// sets its foreground. If any piece is missing, the call does nothing.
		/// </summary>
		private void ApplyForegroundBrush(ItemsControl ic, Brush br)
		{
			if (ic == null || br == null)
				return;

			ContentPresenter cp = ic.Template.FindName("PART_Header", ic) as ContentPresenter;
			if (cp == null)
				return;

			DataTemplate test = cp.ContentTemplate;
			if (test == null)
				return;

			TextBlock tbTest = test.FindName("text", cp) as TextBlock;
			if (tbTest == null)
				return;

			tbTest.Foreground = br;
		}

		/// <summary>
		/// Searches generated containers depth-first. It adds the item whose viewer object equals
		/// vo, plus any collapsed item whose subtree contains vo, so a hidden match is shown
		/// through its visible collapsed ancestor. Items with no generated container are skipped
		/// together with their subtrees.
		/// </summary>
		public void FindTreeItem(ItemsControl ic, ViewerObject vo, ref List<TreeViewItem> erg)
		{
			foreach (ToothPartVisibilityView child in ic.Items)
			{
				TreeViewItem tvi = ic.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
				if (tvi == null)
					continue;

				if (child.HasThisContentInSubtree(vo) && !tvi.IsExpanded)
				{
					erg.Add(tvi);
				}

				if (child.ViewerObject != null && child.ViewerObject.Equals(vo))
				{
					erg.Add(tvi);
				}

				// Continue to another subtree
				FindTreeItem(tvi, vo, ref erg);
			}
		}

		/// <summary>
		/// Applies the brush to every generated container, recursing through the same containers
		/// that FindTreeItem visits.
		/// </summary>
		public void ResetTextColor(ItemsControl ic, Brush br)
		{
			foreach (ToothPartVisibilityView child in ic.Items)
			{
				TreeViewItem tvi = ic.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
				if (tvi == null)
					continue;

				ApplyForegroundBrush(tvi, br);

				// Continue to another subtree
				ResetTextColor(tvi, br);
			}
		}

		/// <summary>
		/// A container that is not loaded has no template yet. It gets a Loaded handler instead,
		/// removed before being added so it is attached only once.
		/// </summary>
		private void OnContainersGenerated(ItemsControl treeViewItem)
		{
			if (treeViewItem == null)
				return;

			if (!treeViewItem.IsLoaded)
			{
				treeViewItem.Loaded -= treeViewItem_Loaded;
				treeViewItem.Loaded += treeViewItem_Loaded;
				return;
			}

			InitMouseEnterAndLeaveEvents(treeViewItem);
		}

		private void InitMouseEnterAndLeaveEvents(ItemsControl treeViewItem)
		{
			if (treeViewItem == null)
				return;

			var fel = (ToggleButton)treeViewItem.Template.FindName("Expander", treeViewItem);
			if (fel == null)
				return;

			fel.MouseEnter -= sliderCtrl_MouseEnter;
			fel.MouseEnter += sliderCtrl_MouseEnter;
			fel.MouseLeave -= sliderCtrl_MouseLeave;
			fel.MouseLeave += sliderCtrl_MouseLeave;
		}

		private void treeViewItem_Loaded(object sender, RoutedEventArgs e)
		{
			var tview = sender as ItemsControl;
			if (tview == null)
				return;

			InitMouseEnterAndLeaveEvents(tview);
		}

		/// <summary>
		/// A value change made while a thumb drag is in progress is ignored. Any other change
		/// clears the highlight.
		/// </summary>
		private void sliderCtrl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Avoid triggering change when the value is not changed by user very intentionally
			if (_SliderIsBeingDragged)
				return;

			DisableIlluminationAcquiration();
		}

		/// <summary>
		/// Clears the highlight when a drag starts and sets the flag that makes ValueChanged ignore
		/// the drag's changes.
		/// </summary>
		private void sliderCtrl_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			DisableIlluminationAcquiration();

			// Keep from sliderCtrl_ValueChanged syndrome
			_SliderIsBeingDragged = true;
		}

		private void sliderCtrl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// Keep from sliderCtrl_ValueChanged syndrome
			_SliderIsBeingDragged = false;
		}

		/// <summary>
		/// Walks the group tree depth-first with an explicit stack and returns null when there is
		/// no TreeGroupRoot. A viewer object qualifies if it is a ToothPart, if it is visible with
		/// opacity above 0, or if visibleOnly is false. The first node reached for each object
		/// wins.
		/// </summary>
		public Dictionary<ViewerObject, List<Tuple<string, System.Drawing.Color>>> SelectAllVisibileViewerObjectsWithBackgroundColor(
			Dictionary<ViewerObject, Tuple<string, double>> annotations,
			bool visibleOnly, bool translatedNameElseBeforeTranslation = true)
		{
			Dictionary<ViewerObject, List<Tuple<string, System.Drawing.Color>>> erg = null;

			if (TreeGroupRoot != null)
			{
				erg = new Dictionary<ViewerObject, List<Tuple<string, System.Drawing.Color>>>();
				Stack<ToothPartVisibilityView> stack = new Stack<ToothPartVisibilityView>();
				stack.Push(TreeGroupRoot);

				while (stack.Count > 0)
				{
					ToothPartVisibilityView node = stack.Pop();
					foreach (ToothPartVisibilityView nd in node.Children)
					{
						stack.Push(nd);
					}

					var vo = node.ViewerObject;

					if (vo != null && (vo is ToothPart || (vo.Visible && vo.Opacity > 0 || !visibleOnly)))
					{
						if (!erg.ContainsKey(vo))
						{
							var names = new List<Tuple<string, System.Drawing.Color>>();

							var co = new BackgroundConverter();

							// Reassigning node is safe because its children were already pushed.
							// The walk climbs to the child of TreeGroupRoot and leaves the root
							// itself out.
							while (node != null && node != TreeGroupRoot)
							{
								// Ordinal exoviewer objects take their color without contrast
								// adjustment.
								var br = (co.Convert(node, null, node.IsOrdinalExoviewerObject
									? "withoutAdjustingContrast" : null, null) as SolidColorBrush);

								names.Add(new Tuple<string, System.Drawing.Color>
									(
										translatedNameElseBeforeTranslation
										? node.Name
										: ToothPartVisibilityView.GetNameBeforTranslation(vo, node.Name, node.NameBeforeTranslation),
										System.Drawing.Color.FromArgb(
											br.Color.A, br.Color.R, br.Color.G, br.Color.B)));
								// For path A -> B -> C the loop collects C, B, A; the Reverse
								// below turns that into A, B, C.
								node = node.Parent;
							}
							// A -> B -> C so it was created in reverse order
							names.Reverse();

							erg[vo] = names;

							DentalMarkupObject dmo = vo as DentalMarkupObject;
							// A markup object's arrow shares the same path, and its text and font
							// size are written into the caller's annotations dictionary.
							if (dmo != null && dmo.Arrow != null)
							{
								erg[dmo.Arrow] = names;

								annotations[dmo.Arrow] = new Tuple<string, double>(dmo.Text, dmo.FontSize);
							}
						}
					}
				}
			}

			return erg;
		}

		/// <summary>
		/// Returns true when the part type is one of the types in
		/// ToothPartTypeCollection.ScanDataAll.
		/// </summary>
		private static bool IsScanDataPart(ToothPartType pt)
		{
			return ToothPartTypeCollection.ScanDataAll.Contains(pt);
		}
	}
}
