using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalHelperLib;
using Color = System.Drawing.Color;

namespace DentalProcessorControls
{
	/// <summary>
	/// The members of <see cref="ToothCutView"/> that none of its rests holds: creation and removal of the cut view and
	/// its objects, the handlers <see cref="RegisterEvents"/> hooks, the part type colours and disposal.
	/// </summary>
	public partial class ToothCutView
	{
		/// <summary>
		/// A colour that replaces the colour of a tooth part type in the cut's intersection lines.
		/// </summary>
		private class OverrideColor
		{
			public OverrideColor(Color color)
			{
				Color = color;
			}

			public Color Color { get; }
		}

		/// <summary>
		/// Reads the configured intersection line colour of each tooth part type; types without one keep their own colour.
		/// </summary>
		private void InitOverrideColors()
		{
			overrideColors.Clear();
			foreach (ToothPartType partType in Enum.GetValues(typeof(ToothPartType)))
			{
				Color color = Config.ColorParams.GetColor("ToothCutView.OverrideColor." + partType, Color.Empty);
				if (!color.IsEmpty)
				{
					overrideColors[partType] = new OverrideColor(color);
				}
			}
		}

		/// <summary>
		/// The colour a part of the given type is drawn with in the cut: its override colour, or the original one.
		/// </summary>
		protected virtual Color OverrideColors(ToothPartType partType, Color originalColor)
		{
			return overrideColors.TryGetValue(partType, out OverrideColor overrideColor) ? overrideColor.Color : originalColor;
		}

		/// <summary>
		/// Decides which viewer objects of the main scene are copied into the cut view.
		/// </summary>
		public delegate bool ViewerObjectsToAddFilterDelegate(ViewerObject viewerObject);

		public ViewerObjectsToAddFilterDelegate ViewerObjectsToAddFilter { get; set; }

		#region Cut view and its objects
		/// <summary>
		/// Creates the secondary view that shows the cut, puts it into the control and adds the (invisible) click rectangle
		/// that receives clicks on empty parts of the cut.
		/// </summary>
		private void AddCutViewsToMainWindow()
		{
			_cutView = new CutViewControl(_scene, _jaw, true, this)
			{
				rect = _cutRectangle
			};
			// The screenshot button takes the shown cut view; its viewer is shown inside this control (its WpfControl is
			// this control itself).
			cutViewControl = _cutView;
			viewerContentControl.Content = _cutView.SceneContainer;

			_clickRectangle = new RectangleObject(_cutView.SceneSecondary, Vec3.Zero, Vec3.AxisX, Vec3.AxisY)
			{
				Opacity = 0,
				IsMouseCollider = MouseColliderState.Yes,
				SerializationDisabled = true,
				NameShort = "CutViewClickRectangle",
				IsAddedToViewer = true
			};
			_cutView.SceneSecondary.AddObject(_clickRectangle);

			ConfigureScale();
		}

		/// <summary>
		/// The marker at the corner of the cut rectangle that shows which side is up; <see cref="UpdateOrientationMarker"/>
		/// places it.
		/// </summary>
		private ViewerObject AddCornerMarker(Scene scene)
		{
			return new ViewerObject(scene)
			{
				ColorDiffuse = _cutCornerMarkerColor,
				SerializationDisabled = true,
				IsMouseCollider = MouseColliderState.NoMouseCollider,
				NameShort = "CutViewCornerMarker"
			};
		}

		/// <summary>
		/// The markers that show in both views where a click would move the cut (move by click).
		/// </summary>
		private void InitMouseHint()
		{
			_mouseHintPrimary = _scene.AddCylinderMarker(Vec3.Zero, 0.1, Vec3.AxisZ, 0, _cutColor, true);
			_mouseHintPrimary.Visible = false;
			_mouseHintPrimary.SerializationDisabled = true;
			_mouseHintPrimary.IsMouseCollider = MouseColliderState.NoMouseCollider;
			_ignoredViewerObjectsPrimary.Add(_mouseHintPrimary);
			toDisposeInMainViewer.Add(_mouseHintPrimary);

			_mouseHintSecondary = _cutView.SceneSecondary.AddCylinderMarker(Vec3.Zero, 0.1, Vec3.AxisZ, 0, _cutColor, true);
			_mouseHintSecondary.Visible = false;
			_mouseHintSecondary.SerializationDisabled = true;
			_mouseHintSecondary.IsMouseCollider = MouseColliderState.NoMouseCollider;
		}

		private void HideMouseHints()
		{
			if (_mouseHintPrimary != null)
			{
				_mouseHintPrimary.Visible = false;
			}
			if (_mouseHintSecondary != null)
			{
				_mouseHintSecondary.Visible = false;
			}
		}

		/// <summary>
		/// Copies a mesh object of the main scene into the cut view as a shared mesh and follows its changes. Objects of
		/// the cut itself, objects the filter refuses and (unless the settings add them) objects that are no tooth parts
		/// stay out; an object whose copy cannot be made yet is tried again on a later frame.
		/// </summary>
		private void TryAddViewerObjectToCutview(ViewerObject vobj)
		{
			if (vobj == null || _cutView == null || vobj.IsDisposedViewerObject || !vobj.IsMeshObject)
			{
				return;
			}
			if (_ignoredViewerObjectsPrimary.Contains(vobj) || vobj == _cutRectangle || vobj == _alignmentEditInterface || vobj.Tag is IntersectionCurveObjectTag)
			{
				return;
			}
			if (!(vobj is ToothPart) && !DentalData.Config.ApplicationSettings.ToothCutViewAddAdditionalViewerObjects)
			{
				return;
			}
			if (ViewerObjectsToAddFilter != null && !ViewerObjectsToAddFilter(vobj))
			{
				return;
			}

			ViewerObject existing = _cutView.GetSecondary(vobj);
			if (existing != null && existing.IsSharedMeshOf(vobj))
			{
				return;
			}
			if (existing != null)
			{
				RemoveFromCutview(vobj);
			}

			ViewerObject secondary = MeshFactoryDotNet.CreateSharedMesh(vObjToMirrorShared: vobj, meshToHarden: null);
			if (secondary == null)
			{
				objectsToRetryAdding.Add(new WeakReference<ViewerObject>(vobj));
				return;
			}
			secondary.SerializationDisabled = true;
			secondary.MatrixToWorld = vobj.MatrixToWorld;
			secondary.IsAddedToViewer = true;
			_cutView.SceneSecondary.AddObject(secondary);
			_cutView.AddObjectManualCreatedSecondary(vobj, secondary);
			_addedViewerObjectsPrimary.Add(vobj);
			_addedViewerObjectsSecondary.Add(secondary);

			vobj.OnVisibilityChanged -= OnViewerObjectVisibilityChanged;
			vobj.OnVisibilityChanged += OnViewerObjectVisibilityChanged;
			vobj.OnOpacityChanged -= OnViewerObjectOpacityChanged;
			vobj.OnOpacityChanged += OnViewerObjectOpacityChanged;
			if (vobj is ToothPart toothPart)
			{
				toothPart.OnMeshChanged -= OnViewerObjectMeshChanged;
				toothPart.OnMeshChanged += OnViewerObjectMeshChanged;
			}

			ApplyOpacityFromPrimaryToSecondaryObject(vobj, secondary);
			UpdateRenderEffect(secondary);
			AddMainViewerIntersectionCurveObject(vobj);
		}

		/// <summary>
		/// Removes the copy of a main scene object from the cut view and stops following the object.
		/// </summary>
		private void RemoveFromCutview(ViewerObject vobj)
		{
			if (vobj == null || _cutView == null)
			{
				return;
			}

			vobj.OnVisibilityChanged -= OnViewerObjectVisibilityChanged;
			vobj.OnOpacityChanged -= OnViewerObjectOpacityChanged;
			if (vobj is ToothPart toothPart)
			{
				toothPart.OnMeshChanged -= OnViewerObjectMeshChanged;
			}

			ViewerObject secondary = _cutView.GetSecondary(vobj);
			if (secondary != null)
			{
				_cutView.SceneSecondary.RemoveObject(secondary);
				_cutView.RemovePrimary(vobj);
				_addedViewerObjectsSecondary.Remove(secondary);
				secondary.Dispose();
			}
			_addedViewerObjectsPrimary.Remove(vobj);
			RemoveMainViewerIntersectionCurveObject(vobj);
		}

		/// <summary>
		/// An object that is no mesh any more keeps no shared copies.
		/// </summary>
		private void RemoveSharedObjects(ViewerObject objThatChanged)
		{
			RemoveFromCutview(objThatChanged);
		}

		private void RemoveMainViewerIntersectionCurveObject(ViewerObject vobjInMainScene)
		{
			if (vobjInMainScene == null || !_mainViewIntersectionCurveObjects.TryRemove(vobjInMainScene, out ViewerObject cutMesh) || cutMesh == null)
			{
				return;
			}
			vobjInMainScene.ChildObjectRemove(cutMesh);
			cutMesh.IsAddedToViewer = false;
			cutMesh.Dispose();
		}

		/// <summary>
		/// DICOM volumes are cut by the host's renderer itself; the cut view only needs to be drawn again.
		/// </summary>
		private void AddDicomObject(DicomScan dicomScan)
		{
			if (dicomScan == null || _cutView == null)
			{
				return;
			}
			_cutView.SceneSecondary.EnforceDrawSoon();
		}

		private void RemoveDicomObject(DicomScan dicomScan)
		{
			AddDicomObject(dicomScan);
		}

		private void AddAllObjects()
		{
			if (_scene == null || _cutView == null)
			{
				return;
			}
			foreach (ViewerObject vobj in _scene.ViewerObjects.ToList())
			{
				TryAddViewerObjectToCutview(vobj);
			}
			UpdateClipPlanes();
			UpdateViews(true);
		}

		private void RemoveAllObjects()
		{
			foreach (ViewerObject vobj in _addedViewerObjectsPrimary.ToList())
			{
				RemoveFromCutview(vobj);
			}
			objectsToRetryAdding.Clear();
		}

		/// <summary>
		/// Objects whose copy could not be made yet are tried again.
		/// </summary>
		private void RetryAddingObjects()
		{
			if (objectsToRetryAdding.Count == 0)
			{
				return;
			}
			List<WeakReference<ViewerObject>> retry = objectsToRetryAdding.ToList();
			objectsToRetryAdding.Clear();
			foreach (WeakReference<ViewerObject> reference in retry)
			{
				if (reference.TryGetTarget(out ViewerObject vobj))
				{
					TryAddViewerObjectToCutview(vobj);
				}
			}
		}
		#endregion

		#region Cut position
		/// <summary>
		/// Puts the cut at the origin with the given in-plane axes (its normal is their cross product). With
		/// keepMoveByClick false, following the mouse ends, as for every change of the axes from outside.
		/// </summary>
		public void SetCut(Vec3 origin, Vec3 axisX, Vec3 axisY, bool updateViews = true, bool keepMoveByClick = true)
		{
			if (_alignmentEditInterface == null || axisX.isZeroVector || axisY.isZeroVector)
			{
				return;
			}
			if (!keepMoveByClick)
			{
				MoveByClickButton.IsChecked = false;
			}

			Vec3 x = axisX.GetNormalized();
			Vec3 y = axisY.GetNormalized();
			Matrix4 target = Matrix4.TransformationToCoordinateSystem(axisX: x, axisY: y, axisZ: x.Cross(y).GetNormalized(), origin: origin);
			_alignmentEditInterface.Transform(_alignmentEditInterface.MatrixFromWorld * target);
			_alignmentEditInterface.UpdateRotationCenter();

			UpdateSliderValue(origin);
			UpdateClipPlanes();
			if (updateViews)
			{
				UpdateViews(true);
			}
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
		}

		/// <summary>
		/// Drops what a previous cut definition left (two point markers, the bow position).
		/// </summary>
		private void ResetCutControls()
		{
			for (int i = 0; i < _clickMarkers.Length; i++)
			{
				if (_clickMarkers[i] != null)
				{
					_clickMarkers[i].Dispose();
					_clickMarkers[i] = null;
				}
			}
			_commitTwoPointDefinition = false;
			_lastBowParam = 0.5;
		}

		/// <summary>
		/// Menu entries that turn the cut to the main view's orientation.
		/// </summary>
		private void CreateRotateToMainViewEntries(ToolStripMenuItem submenu, string descriptionKey)
		{
			if (_scene == null || _cutRectangle == null)
			{
				return;
			}
			var item = new ToolStripMenuItem(ConfigBase.Translation[descriptionKey], null, (sender, args) =>
			{
				using (new IgnoreAutoRotationLock())
				{
					SetCut(_cutRectangle.Location, _scene.ViewAxisRight, _scene.ViewAxisUp, true, false);
				}
			});
			item.Enabled = EnableGroupSelectorRotitonControl(_scene.ViewAxisRight, _scene.ViewAxisUp);
			submenu.DropDownItems.Add(item);
		}
		#endregion

		#region Views
		private void OnViewerDrawingViewChanged(Viewer viewer)
		{
			ViewerDrawingViewChanged(viewer);
		}

		/// <summary>
		/// Follows a change of the main view: front/back colours of the cut, the auto rotation of the cut in its plane and,
		/// while the views are kept synchronized, the cut facing the main view. Returns true when the cut was moved (its
		/// clip planes, views and change event are then already updated).
		/// </summary>
		private bool ViewerDrawingViewChanged(Viewer viewer)
		{
			if (_scene == null || _cutRectangle == null || _alignmentEditInterface == null || IsTemporaryDisabled)
			{
				return false;
			}

			UpdateCutFrontBackColor();
			OnViewMatrixChanged?.Invoke(this, _scene.ViewMatrix);

			if (KeepViewsSyncronizedButton.IsChecked == true && !_scene.ViewAxisRight.isZeroVector && !_scene.ViewAxisUp.isZeroVector)
			{
				SetCut(_cutRectangle.Location, _scene.ViewAxisRight, _scene.ViewAxisUp);
				return true;
			}

			if (autoOrientationMode == AutoOrientationMode.None || IgnoreAutoRotationLock.counter > 0)
			{
				return false;
			}

			// The cut is turned in its plane so that its up axis follows the main view's up axis: smoothly, or (discrete)
			// to the nearest of its four in-plane directions.
			CPlane plane = _cutRectangle.GetPlane();
			Vec3 desiredUp = plane.projectVector(_scene.ViewAxisUp);
			if (desiredUp.isZeroVector || desiredUp.isNaN_Or_Infinity)
			{
				return false;
			}
			desiredUp.Normalize();
			Vec3 currentUp = _cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisY).GetNormalized();
			Vec3 currentRight = _cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisX).GetNormalized();
			Vec3 targetUp = desiredUp;
			if (autoOrientationMode == AutoOrientationMode.LeftRightUpDown)
			{
				targetUp = new[] { currentUp, -currentUp, currentRight, -currentRight }.OrderByDescending(v => v.Dot(desiredUp)).First();
			}
			if (targetUp.isAlmostEqual_SinglePrecision(currentUp))
			{
				return false;
			}
			_alignmentEditInterface.Transform(Matrix4.Rotation(currentUp, targetUp, _alignmentEditInterface.Location));
			UpdateClipPlanes();
			UpdateViews(true);
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
			return true;
		}

		/// <summary>
		/// After the cut view drew a frame with a changed view height (zoom), the cut rectangle is fitted to it again.
		/// </summary>
		private void UpdateAfterSceneSecondaryFinishedFrame(Scene cutViewScene, bool triggerRedrawSoon)
		{
			if (cutViewScene == null || _cutRectangle == null)
			{
				return;
			}
			double halfHeight = _cutRectangle.BoundingBoxO.AxisLengths.y;
			if (Math.Abs(cutViewScene.ViewHeight * 0.5 - halfHeight) > 1e-6 && cutViewScene.ViewHeight > 0)
			{
				UpdateCutRectangleFromCutView();
			}
			if (triggerRedrawSoon)
			{
				cutViewScene.EnforceDrawSoon();
			}
		}

		/// <summary>
		/// Shows or hides the grid of the cut view.
		/// </summary>
		public void ShowGrid(bool show)
		{
			if (_cutView == null || _cutView.SceneSecondary == null)
			{
				return;
			}
			ScaleSettings ss = _cutView.SceneSecondary.ScaleSettings;
			if (ss == null)
			{
				return;
			}
			ss.Visible = show;
			_cutView.SceneSecondary.ScaleSettings = ss;
		}

		/// <summary>
		/// Applies the visualization mode chosen in the settings (clipped meshes, intersection lines or clip caps).
		/// </summary>
		public void VisualizationModeChanged(object sender, RoutedEventArgs e)
		{
			if (_toothCutViewSettings == null)
			{
				return;
			}
			_clippedMeshDrawingEnabled = _toothCutViewSettings.ClippedMeshEnabled;
			_intersectionLineDrawingEnabled = _toothCutViewSettings.IntersectionLineEnabled;
			_clipCapDrawingEnabled = _toothCutViewSettings.ClipCapEnabled;

			if (_cutView == null || _cutRectangle == null)
			{
				return;
			}
			ReapplyOpacityToAllSecondaryParts();
			ConfigureScale();
			UpdateClipPlanes();
			UpdateViews(true);
		}

		/// <summary>
		/// Measuring in the cut view is on while the box is checked and enabled (an open space ruler disables it).
		/// </summary>
		public void allowMeasuringCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if (_toothCutViewSettings == null || _cutView == null || _cutRectangle == null)
			{
				return;
			}
			bool on = _toothCutViewSettings.allowMeasuringCheckBox.IsChecked == true && _toothCutViewSettings.allowMeasuringCheckBox.IsEnabled;
			if (on && _quickMeasureHelper == null)
			{
				_quickMeasureHelper = new QuickMeasureHelper(_cutView, _cutRectangle, () => _addedViewerObjectsSecondary.ToList());
			}
			if (_quickMeasureHelper != null)
			{
				_quickMeasureHelper.Enabled = on;
			}
		}

		public void _scene_BackColorChanged(object sender, EventArgs e)
		{
			// Background changes matter only while intersection lines are drawn.
			if (!_intersectionLineDrawingEnabled || _cutView == null)
				return;

			foreach (ViewerObject vobj in _cutView.PrimaryViewObjects)
			{
				ViewerObject secondaryPart = _cutView.GetSecondary(vobj);
				if (!vobj.IsDisposedViewerObject)
				{
					if (DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithBorder)
					{
						if (secondaryPart.RenderEffectName != "IntersectionLineWithBorder")
							secondaryPart.SetRenderEffect("IntersectionLineWithBorder");

						SetIntersectionLineBorderValues(secondaryPart);
					}
					else
					{
						RenderMaterial rm = vobj.RenderMaterial;
						AdjustIntersectionLineColorToBackground(ref rm);
						secondaryPart.RenderMaterial = rm;
					}
				}
			}
		}

		private void _scene_OnVisibilityGroupNameChanged(object sender, EventArgs e)
		{
			if (!DentalData.Config.ApplicationSettings.ToothCutViewAddAdditionalViewerObjects)
				return;

			TryAddViewerObjectToCutview(sender as ViewerObject);
		}

		private void SetIntersectionLineBorderValues(ViewerObject vobj)
		{
			if (!DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithBorder) return;
			Color color = DentalData.Config.ColorParams.GetColorFromXamlOrConfig("ViewerForeground", "ViewerForeground");

			if (DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithAutoAdaptBorder)
			{
				color = ColorUtil.IsHighLuminanceColor(ColorUtil.ToWPFColor(_scene.BackColor))
					? Color.Black
					: Color.LightGray;
			}
			vobj.SetRenderEffectParameter("borderColor", new Vec3(color.R / 255f, color.G / 255f, color.B / 255f));
			vobj.SetRenderEffectParameter("borderWidth", DentalData.Config.ApplicationSettings.ToothCutViewIntersectionLineBorderWidth);
		}

		private void AdjustIntersectionLineColorToBackground(ref RenderMaterial mat)
		{
			var contrastValue = _toothCutViewSettings.GetContrastValue();
			Color adjustedColor = ColorUtil.CalculateContrastingColor(mat.ColorDiffuse, _scene.BackColor, contrastValue);
			mat.ColorDiffuse = adjustedColor;
		}
		#endregion

		#region Main scene handlers
		private void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The cut view stays within the (smaller) window.
			SetCutViewDimensions(ActualWidth, ActualHeight);
		}

		/// <summary>
		/// Clicks in the main scene define the cut: two points while defining by two points, the clicked point with the
		/// left button in move-by-click mode, and with the positioning button at any time.
		/// </summary>
		private void OnMouseDownBeforeProcessingObject(ViewerMouseEventArgs args)
		{
			if (args == null || args.ObjectPartInfo == null || IsTemporaryDisabled || _alignmentEditInterface == null)
			{
				return;
			}
			Vec3 location = args.ObjectPartInfo.LocationGlobal;

			if (defineByTwoPointsButton.IsChecked == true)
			{
				if (args.Button != MouseButtons.Left)
				{
					return;
				}
				DefineByTwoPointsClick(location);
				args.IgnoreFurtherEvents = true;
				return;
			}

			if (MoveByClickButton.IsChecked == true && !_moveByClickLocked && args.Button == MouseButtons.Left ||
				args.Button == mouseButtonToUseForPositioning)
			{
				SetCutsFromPosition(location);
				OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
				args.IgnoreFurtherEvents = true;
			}
		}

		/// <summary>
		/// The first click marks a point; the second puts the cut through both points, upright in the main view.
		/// </summary>
		private void DefineByTwoPointsClick(Vec3 location)
		{
			if (_clickMarkers[0] == null)
			{
				_clickMarkers[0] = _scene.AddSphereMarker(location, 0.1, _cutColor, true);
				_clickMarkers[0].SerializationDisabled = true;
				_ignoredViewerObjectsPrimary.Add(_clickMarkers[0]);
				HintTextBlock.Text = ConfigBase.Translation["ToothCutView.DefineByClicksSecondHint"];
				return;
			}

			Vec3 first = _clickMarkers[0].Location;
			_clickMarkers[0].Dispose();
			_clickMarkers[0] = null;
			Vec3 axisX = location - first;
			Vec3 axisY = axisX.Cross(_scene.ViewDirection);
			if (axisX.isZeroVector || axisY.isZeroVector)
			{
				return;
			}
			_commitTwoPointDefinition = true;
			SetCut(first + axisX * 0.5, axisX, axisY);
			defineByTwoPointsButton.IsChecked = false;
		}

		/// <summary>
		/// Ends defining by two points: without a committed definition the cut goes back to where it was.
		/// </summary>
		private void OnDefineByTwoPointsButtonUnchecked(object sender, RoutedEventArgs e)
		{
			if (_clickMarkers[0] != null)
			{
				_clickMarkers[0].Dispose();
				_clickMarkers[0] = null;
			}
			if (_alignmentEditInterface != null)
			{
				if (!_commitTwoPointDefinition)
				{
					_alignmentEditInterface.Transform(_alignmentEditInterface.MatrixFromWorld * _alignmentEditInterfaceMatrixBackup);
					UpdateClipPlanes();
					UpdateViews(true);
				}
				_alignmentEditInterface.Enabled = true;
			}
			_commitTwoPointDefinition = false;
			DisableToothSelection = false;
			HintTextBlock.Visibility = Visibility.Hidden;
			HintTextBlock.Text = "";
			toothBowSlider.Visibility = _mainwindow == null ? Visibility.Hidden : Visibility.Visible;
		}

		private void OnMouseUpBeforeProcessingObject(ViewerMouseEventArgs args)
		{
			// The click that moved the cut selects nothing.
			if (args != null && MoveByClickButton.IsChecked == true && !_moveByClickLocked && args.Button == MouseButtons.Left)
			{
				args.IgnoreFurtherEvents = true;
			}
		}

		/// <summary>
		/// In move-by-click mode the hint shows where a click would put the cut; locked, the cut follows the mouse.
		/// </summary>
		private void OnSceneMouseMoveOverObject(ViewerMouseEventArgs args)
		{
			if (args == null || args.ObjectPartInfo == null || IsTemporaryDisabled || MoveByClickButton.IsChecked != true)
			{
				return;
			}
			Vec3 location = args.ObjectPartInfo.LocationGlobal;
			if (_moveByClickLocked)
			{
				SetCutsFromPosition(location);
				return;
			}
			if (_mouseHintPrimary != null)
			{
				_mouseHintPrimary.Location = location;
				_mouseHintPrimary.Visible = true;
			}
		}

		private void OnSceneMouseMove(object sender, MouseEventArgs e)
		{
			if (MoveByClickButton.IsChecked != true)
			{
				HideMouseHints();
			}
		}

		private void OnMainSceneMouseUp(object sender, MouseEventArgs e)
		{
			// A right click ends defining by two points.
			if (e != null && e.Button == MouseButtons.Right && defineByTwoPointsButton.IsChecked == true)
			{
				CancelDefineByTowPoints();
			}
		}

		private void OnSceneLostFocus(object sender, EventArgs e)
		{
			HideMouseHints();
		}

		private void OnMainViewerBeginFrame(Viewer viewer)
		{
			RetryOpacityChanged();
			RetryAddingObjects();
		}

		private void OnSceneKeyDown(object sender, KeyEventArgs e)
		{
			// Escape ends defining by two points and moving by click.
			if (e == null || e.KeyCode != Keys.Escape)
			{
				return;
			}
			if (defineByTwoPointsButton.IsChecked == true)
			{
				CancelDefineByTowPoints();
			}
			if (MoveByClickButton.IsChecked == true)
			{
				MoveByClickButton.IsChecked = false;
			}
		}

		private void OnMouseDownObject(ViewerMouseEventArgs args)
		{
			// While the cut is placed by clicks, clicks do not select teeth.
			if (args != null && DisableToothSelection)
			{
				args.IgnoreFurtherEvents = true;
			}
		}

		private void OnCreateMainSceneCutViewContextMenu(ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
		{
			if (items == null || _cutRectangle == null)
			{
				return;
			}
			var submenu = new ToolStripMenuItem(ConfigBase.Translation["RotateCutViewTo"]);
			CreateRotateToMainViewEntries(submenu, "RotateToMainView");
			if (submenu.DropDownItems.Count > 0)
			{
				items.Add(submenu);
			}
		}

		/// <summary>
		/// A tooth change moves the tooth bow; it is estimated again once the changes are over (timer).
		/// </summary>
		private void OnToothChanged(object sender, ChangedEventArgs e)
		{
			StopBowUpdateTimer();
			_bowUpdateTimer = new DispatcherTimer
			{
				Interval = new TimeSpan(0, 0, 0, 0, _updateTimerInterval),
			};
			_bowUpdateTimer.Tick += (timer, args) =>
			{
				StopBowUpdateTimer();
				OnBowUpdateTimerElapsed(timer, args);
			};
			_bowUpdateTimer.Start();
		}

		private void StopBowUpdateTimer()
		{
			if (_bowUpdateTimer == null)
			{
				return;
			}
			_bowUpdateTimer.Stop();
			_bowUpdateTimer = null;
		}

		private void OnCutViewTemporaryDisabledChanged(bool disabled)
		{
			if (_disposed)
			{
				return;
			}
			TemporarilyDisableCutView(disabled);
		}
		#endregion

		#region Edit interface and cut view handlers
		private void OnAlignmentEditInterfaceEditActionStepEvent(object sender, EventArgs e)
		{
			UpdateClipPlanes();
			UpdateViews(true);
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
		}

		private void OnAlignmentEditInterfaceEditActionFinishedEvent(object sender, EventArgs e)
		{
			UpdateSliderValue();
			UpdateCutRectangleFromCutView();
			UpdateClipPlanes();
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
		}

		private void OnSceneSecondaryMouseDown(object sender, MouseEventArgs e)
		{
			if (e == null || e.Button != MouseButtons.Right)
			{
				return;
			}
			isRightBTNDown = true;
			cutViewLastMousePosition = new System.Windows.Point(e.X, e.Y);
			accumulatedMouseDelta = new Vector();
			mouseSecondaryViewMoveRotateChangeThreshold = new Vector(initialMouseSecondaryViewMoveRotateChangeThreshold, initialMouseSecondaryViewMoveRotateChangeThreshold);
		}

		/// <summary>
		/// Dragging with the right button in the cut view moves the cut along its normal (up moves it forward) once the
		/// drag passed the threshold.
		/// </summary>
		private void OnSceneSecondaryMouseMove(object sender, MouseEventArgs e)
		{
			if (e == null || !isRightBTNDown || _cutView == null || _alignmentEditInterface == null || _cutRectangle == null)
			{
				return;
			}
			var position = new System.Windows.Point(e.X, e.Y);
			Vector delta = position - cutViewLastMousePosition;
			cutViewLastMousePosition = position;
			accumulatedMouseDelta += delta;
			if (Math.Abs(accumulatedMouseDelta.Y) < mouseSecondaryViewMoveRotateChangeThreshold.Y)
			{
				return;
			}
			mouseSecondaryViewMoveRotateChangeThreshold = new Vector(secondMouseSecondaryViewMoveRotateChangeThreshold, 0);

			Scene cutViewScene = _cutView.SceneSecondary;
			int pixelHeight = cutViewScene.ClientSize.Height;
			if (pixelHeight <= 0)
			{
				return;
			}
			double distance = -delta.Y * cutViewScene.ViewHeight / pixelHeight;
			Vec3 normal = _cutRectangle.GetPlane().Normal;
			_alignmentEditInterface.Transform(Matrix4.Translation(normal * distance));
			UpdateSliderValue();
			UpdateClipPlanes();
			UpdateViews(true);
			OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
		}

		private void OnSecondarySceneMouseUp(object sender, MouseEventArgs e)
		{
			if (e != null && e.Button == MouseButtons.Right)
			{
				isRightBTNDown = false;
				accumulatedMouseDelta = new Vector();
			}
		}

		private void OnSceneMouseWheel(object sender, MouseEventArgs e)
		{
			// The zoom of the cut view changes its visible height, which the rectangle follows after the frame.
			if (_cutView != null)
			{
				UpdateAfterSceneSecondaryFinishedFrame(_cutView.SceneSecondary, true);
			}
		}

		private void OnSceneSecondaryViewerFinishedFrame(Viewer viewer)
		{
			UpdateAfterSceneSecondaryFinishedFrame(viewer as Scene, false);
		}

		private void OnSecondarySceneBeginFrame(Viewer viewer)
		{
			// The space ruler's markers in the cut view are filtered again after the cut moved.
			if (_spaceRulerMarkerUpdateNeeded && _cutView != null)
			{
				_spaceRulerMarkerUpdateNeeded = false;
				_cutView.OnSpaceRulerMarkerUpdateNeeded();
			}
		}

		private void OnSceneSecondaryCreateContextMenu(ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
		{
			if (items == null || _cutView == null)
			{
				return;
			}
			items.Add(new ToolStripMenuItem(ConfigBase.Translation["ToothCutView.ZoomToFullScene"], null, (s, args) => ZoomCutViewToFullScene()));
			OnCreateMainSceneCutViewContextMenu(items, objectPartInfo);
		}
		#endregion

		/// <summary>
		/// Removes every handler <see cref="RegisterEvents"/> attaches (removing one that is not attached does nothing).
		/// </summary>
		protected virtual void UnregisterEvents()
		{
			if (_ownerWindow != null)
			{
				_ownerWindow.SizeChanged -= OnMainWindowSizeChanged;
			}

			if (_scene != null)
			{
				_scene.OnMouseDownObjectBeforeProcessingObjects -= OnMouseDownBeforeProcessingObject;
				_scene.OnMouseUpObjectBeforeProcessingObjects -= OnMouseUpBeforeProcessingObject;
				_scene.OnMouseMoveOverObjectBeforeProcessingObjects -= OnSceneMouseMoveOverObject;
				_scene.MouseUp -= OnMainSceneMouseUp;
				_scene.LostFocus -= OnSceneLostFocus;
				_scene.OnBeginFrame -= OnMainViewerBeginFrame;
				_scene.OnViewerDrawingViewChanged -= OnViewerDrawingViewChanged;
				_scene.MouseMove -= OnSceneMouseMove;
				_scene.OnViewerKeyDown -= OnSceneKeyDown;
				_scene.OnMouseDownObject -= OnMouseDownObject;
				_scene.OnCreateCutViewContextMenu -= OnCreateMainSceneCutViewContextMenu;
				_scene.OnAddObject -= OnMainSceneViewerObjectAdded;
				_scene.OnRemoveObject -= OnMainSceneViewerObjectRemoved;
				_scene.BackColorChanged -= _scene_BackColorChanged;
				_scene.OnVisibilityGroupNameChanged -= _scene_OnVisibilityGroupNameChanged;
			}

			if (_jaw != null)
			{
				_jaw.OnToothChanged -= OnToothChanged;
				_jaw.OnToothPartChanged -= OnToothChanged;
			}

			if (_alignmentEditInterface != null)
			{
				_alignmentEditInterface.EditActionStepEvent -= OnAlignmentEditInterfaceEditActionStepEvent;
				_alignmentEditInterface.EditActionFinishedEvent -= OnAlignmentEditInterfaceEditActionFinishedEvent;
			}

			if (_materialUpdateTimer != null)
			{
				_materialUpdateTimer.Tick -= OnUpdateSecondaryColorsTimerElapsed;
			}

			if (_cutView != null && _cutView.SceneSecondary != null)
			{
				_cutView.SceneSecondary.MouseMove -= OnSceneSecondaryMouseMove;
				_cutView.SceneSecondary.MouseDown -= OnSceneSecondaryMouseDown;
				_cutView.SceneSecondary.MouseUp -= OnSecondarySceneMouseUp;
				_cutView.SceneSecondary.OnFinishedFrame -= OnSceneSecondaryViewerFinishedFrame;
				_cutView.SceneSecondary.MouseWheel -= OnSceneMouseWheel;
				_cutView.SceneSecondary.OnBeginFrame -= OnSecondarySceneBeginFrame;
				_cutView.SceneSecondary.OnCreateContextMenu -= OnSceneSecondaryCreateContextMenu;
				_cutView.SceneSecondary.OnContextMenuImmediatlyBeforeShow -= OnSecondarySceneContextMenuImmediatlyBeforeShow;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;

			if (!disposing)
			{
				return;
			}

			CutViewDisabledLock.OnCutViewDisabledChanged -= OnCutViewTemporaryDisabledChanged;
			UnregisterEvents();
			StopBowUpdateTimer();
			if (_materialUpdateTimer != null)
			{
				_materialUpdateTimer.Stop();
				_materialUpdateTimer = null;
			}
			if (_quickMeasureHelper != null)
			{
				_quickMeasureHelper.Dispose();
				_quickMeasureHelper = null;
			}
			RemoveAllObjects();
			ResetCutControls();
			if (_polygonSelectionDisabledLock != null)
			{
				_polygonSelectionDisabledLock.Dispose();
				_polygonSelectionDisabledLock = null;
			}
			_cutViewDrawLock?.Dispose();
			_cutViewDrawLock = null;
			_cutViewInputLock?.Dispose();
			_cutViewInputLock = null;
			foreach (IDisposable disposable in toDisposeInMainViewer)
			{
				disposable.Dispose();
			}
			toDisposeInMainViewer.Clear();
			_toothBow?.Dispose();
			_toothBow = null;
			_orientationMarker?.Dispose();
			_cutRectangle?.Dispose();
			_alignmentEditInterface?.Dispose();
			_cutView?.Dispose();
			_cutView = null;
		}
	}
}
