/*
 * Implements a cut view for tooth mass-loss inspection in which callers mark tooth part types as
 * highlighted. Parts of other types are mixed toward the scene background colour. Highlighted
 * parts and their child objects get a small extra render depth offset. It listens to object add
 * and remove events on both scenes and to colour changes on the jaw, so highlighting is reapplied
 * as the scene changes. Zoom on the secondary scene, whether from the mouse wheel or ZoomToObject,
 * is published through ZoomChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.ToothMassLossInspection
{
	internal class ToothMassLossCutView : ToothCutView
	{
		/// <summary>
		/// Holds the ResetZoom handler attached by ZoomToObject so Dispose can detach it if no
		/// frame finished first; ResetZoom clears it when it runs.
		/// </summary>
		private OnFinishedFrameEvent _toRemoveFromSceneOnFinishedFrame;

		public bool IsAnyToothPartTypeHighlighted => _highlightedToothPartTypes.Any();

		/// <summary>
		/// An empty set means nothing is highlighted, and OverrideColors then leaves every colour
		/// unchanged. SetToothPartHighlights replaces this set entirely.
		/// </summary>
		private HashSet<ToothPartType> _highlightedToothPartTypes = new HashSet<ToothPartType>();

		/// <summary>
		/// Objects that currently have a higher render priority.
		/// </summary>
		private readonly HashSet<ViewerObject> _objectsWithHigherRenderPriority = new HashSet<ViewerObject>();

		public ToothMassLossCutView(Scene scene, Jaw jaw, Window ownerWindow, double width, double height,
			ToggleSettingsWindowDelegate toggleSettings) : base(scene, jaw, ownerWindow, toggleSettings)
		{
			ResizeButton.Visibility = Visibility.Collapsed;
			MainDockPanel.Margin = new Thickness(0, 0, 0, 0);
			
			// Width, Height, the hidden grid and the cut rectangle update are applied only once
			// the control has loaded.
			Loaded += (sender, args) =>
			{
				Width = width;
				Height = height;

				ShowGrid(false);
				UpdateCutRectangleFromCutView();
			};

			this.toothBowSlider.Description = ConfigBase.Translation["ToothMassLossInspector.ToothBowSlider"];
		}

		public event Action<double> ZoomChanged;

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Only a still-pending ResetZoom needs detaching; the zoom handler detaches itself
				// after one frame.
				if(_cutView?.SceneSecondary != null && _toRemoveFromSceneOnFinishedFrame != null)
				{
					_cutView.SceneSecondary.OnFinishedFrame -= _toRemoveFromSceneOnFinishedFrame;
				}
			}
			
			base.Dispose(disposing);
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();

			if(_cutView?.ScenePrimary != null)
			{
				_cutView.ScenePrimary.OnAddObject += OnSceneObjectAdded;
				_cutView.ScenePrimary.OnRemoveObject += OnSceneObjectRemove;
			}

			if(_cutView?.SceneSecondary != null)
			{
				_cutView.SceneSecondary.OnAddObject += OnSceneObjectAdded;
				_cutView.SceneSecondary.OnRemoveObject += OnSceneObjectRemove;
				// The wheel only schedules a report; the zoom factor is read after the next
				// finished frame.
				_cutView.SceneSecondary.MouseWheel += OnMouseWheel;
			}

			if(_jaw != null)
			{
				_jaw.OnToothPartChanged += OnMassLossToothPartChanged;
			}
		}

		private void OnMouseWheel(object sender, System.Windows.Forms.MouseEventArgs eventArgs)
		{
			// Unregister it first, so the handler is registered only once
			_cutView.SceneSecondary.OnFinishedFrame -= OnFrameFinishedForZoom;
			_cutView.SceneSecondary.OnFinishedFrame += OnFrameFinishedForZoom;
		}

		/// <summary>
		/// Runs once per scheduling. It detaches itself, then publishes the secondary zoom factor
		/// and notifies the alignment edit interface.
		/// </summary>
		private void OnFrameFinishedForZoom(Viewer viewer)
		{
			_cutView.SceneSecondary.OnFinishedFrame -= OnFrameFinishedForZoom;

			var zoomFactor = _cutView.SceneSecondary.ZoomFactor;
			ZoomChanged?.Invoke(zoomFactor);
			InvokeOnAlignmentEditInterfaceChanged();
		}

		public void ZoomToObject(ToothPart toothPart)
		{
			if(toothPart != null)
			{
				// The factor read right after ZoomToObjects is published at once. ResetZoom writes
				// that same factor back after the next finished frame and then detaches itself.
				_cutView.SceneSecondary.ZoomToObjects(new List<ToothPart>() { toothPart });
				double newZoomFactor = _cutView.SceneSecondary.ZoomFactor;
				this.ZoomChanged?.Invoke(newZoomFactor);

				void ResetZoom(Viewer viewer)
				{
					_cutView.SceneSecondary.ZoomFactor = newZoomFactor;
					_cutView.SceneSecondary.OnFinishedFrame -= ResetZoom;
					_toRemoveFromSceneOnFinishedFrame = null;
				}
				_cutView.SceneSecondary.OnFinishedFrame -= ResetZoom;
				_cutView.SceneSecondary.OnFinishedFrame += ResetZoom;
				// Recorded so Dispose can detach this closure if the view is disposed before a
				// frame finishes.
				_toRemoveFromSceneOnFinishedFrame = ResetZoom;
			}
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();

			if(this._cutView?.ScenePrimary != null)
			{
				this._cutView.ScenePrimary.OnAddObject -= OnSceneObjectAdded;
				this._cutView.ScenePrimary.OnRemoveObject -= OnSceneObjectRemove;
			}

			if(this._cutView?.SceneSecondary != null)
			{
				this._cutView.SceneSecondary.OnAddObject -= OnSceneObjectAdded;
				this._cutView.SceneSecondary.OnRemoveObject -= OnSceneObjectRemove;
				this._cutView.SceneSecondary.MouseWheel -= OnMouseWheel;
			}

			if(_jaw != null)
			{
				_jaw.OnToothPartChanged -= OnMassLossToothPartChanged;
			}
		}

		/// <summary>
		/// Unlike wheel zooming, this does not raise ZoomChanged.
		/// </summary>
		public void SetZoom(double zoom)
		{
			this._cutView.SceneSecondary.ZoomFactor = zoom;
			this.UpdateOrientationMarker();
		}

		public double GetZoom()
		{
			return this._cutView.SceneSecondary.ZoomFactor;
		}

		public Matrix4 GetAlignmentEditInterfaceMatrix()
		{
			return _alignmentEditInterface.MatrixToWorld;
		}

		public void SetViewMatrix(Matrix4 matrix)
		{
			this._cutView.ScenePrimary.ViewMatrix = matrix;
		}

		public Matrix4 GetViewMatrix()
		{
			return this._cutView.ScenePrimary.ViewMatrix;
		}

		public void ResetViewMatrix()
		{
			this._cutView.ScenePrimary.ResetView();
		}

		private void OnSceneObjectAdded(ViewerObject obj)
		{
			// Walks the object's parents in any viewer. If no ToothPart is found, tooth is null,
			// IsToothPartHighlighted returns false and the object keeps normal priority.
			var hasToothAnchestor = obj.ChildObjectsParentsRecursiveInAnyViewer.FirstOrDefault(viewerObject => viewerObject is ToothPart);
			var tooth = hasToothAnchestor as ToothPart;

			SetHighRenderPriority(obj, IsToothPartHighlighted(tooth));
		}

		private void OnSceneObjectRemove(ViewerObject obj)
		{
			SetHighRenderPriority(obj, false);
			// Also drops entries that are null or disposed, or whose disposal is in progress, so
			// objects removed without this event do not linger in the set.
			_objectsWithHigherRenderPriority.RemoveWhere(viewerObject => viewerObject == null || viewerObject.IsDisposedViewerObjectOrIsDisposalInProgress);
		}

		private void OnMassLossToothPartChanged(object sender, ChangedEventArgs changedEvent)
		{
			// Only colour changes trigger re-evaluation; other change reasons are ignored.
			if(changedEvent.Reasons.HasFlag(DentalData.ChangedType.ColorChange))
			{
				OnHighlightStateChange();
			}
		}

		/// <summary>
		/// Adding a type twice or removing an absent one leaves the set unchanged, but
		/// OnHighlightStateChange still runs.
		/// </summary>
		public void SetToothPartHighlightState(ToothPartType partType, bool isHighlighted)
		{
			if(isHighlighted)
			{
				this._highlightedToothPartTypes.Add(partType);
			}
			else
			{
				this._highlightedToothPartTypes.Remove(partType);
			}

			OnHighlightStateChange();
		}

		public void SetToothPartHighlights(IEnumerable<ToothPartType> partTypes)
		{
			// ToHashSet builds a new set, so later changes to the passed sequence have no effect;
			// duplicates collapse.
			_highlightedToothPartTypes = partTypes.ToHashSet();
			OnHighlightStateChange();
		}

		public bool IsToothPartTypeHighlighted(ToothPartType type)
		{
			return this._highlightedToothPartTypes.Contains(type);
		}

		public bool IsToothPartHighlighted(ToothPart tooth)
		{
			return tooth != null && IsToothPartTypeHighlighted(tooth.PartType);
		}

		private void OnHighlightStateChange()
		{
			// Before the control has loaded, VisualizationModeChanged is skipped; render
			// priorities below are updated either way.
			if(this.IsLoaded)
			{
				this.VisualizationModeChanged(this, null);
			}

			// increase render depth offset for some parts
			foreach(var toothPart in _scene.ViewerObjects.Where(viewerObject => viewerObject is ToothPart).Cast<ViewerObject>())
			{
				if(toothPart is ToothPart tooth)
				{
					var isHighlighted = IsToothPartHighlighted(tooth);

					SetHighRenderPriority(tooth, isHighlighted);

					// Child objects take the same priority as their tooth part, so they move
					// forward together.
					foreach(var childObject in tooth.ChildObjectsRecursiveInAnyViewer)
					{
						SetHighRenderPriority(childObject, isHighlighted);
					}
				}
			}
		}

		private void SetHighRenderPriority(ViewerObject viewerObject, bool isHighPriority)
		{
			// little hack to make objects with higher render priority rendered in front
			// the if statement checks changes the state to detect whether toggling is required
			if(viewerObject == null)
			{
				return;
			}

			// HashSet Add returns true only for a new entry, and Remove returns true only for a
			// present one, so the offset changes once per transition. Marking an object high twice
			// adds 0.01 once, and unmarking it subtracts 0.01, restoring the original offset.
			bool hasPriorityChanged = isHighPriority
				? this._objectsWithHigherRenderPriority.Add(viewerObject)
				: this._objectsWithHigherRenderPriority.Remove(viewerObject);

			if(!hasPriorityChanged)
			{
				return;
			}

			viewerObject.RenderDepthOffsetInWorldUnits += isHighPriority ? 0.01 : -0.01;
		}

		protected override Color OverrideColors(ToothPartType partType, Color originalColor)
		{
			var baseColor = base.OverrideColors(partType, originalColor);

			// With no highlights, or for a highlighted type, the base colour is returned
			// unchanged.
			if(!this.IsAnyToothPartTypeHighlighted || this.IsToothPartTypeHighlighted(partType))
			{
				return baseColor;
			}

			var backColor = this._scene.BackColor;
			var fadeFactor = 0.1;

			// Non-highlighted types are mixed with the scene back colour using a factor of 0.1.
			return DentalConfig.Utils.ColorUtil.Mix(baseColor, backColor, fadeFactor);
		}
	}
}
