/*
 * Turns mouse events of a bound Scene into rough and full marker matching commands. The control
 * has no visuals of its own. A left press on an object starts a drag, and while it lasts each
 * left-button move over an object and the releasing click send a MarkerClickModel to
 * RoughMatchingCommand. When IsFullMatchingPending is true, the next mouse up, object mouse up or
 * the pointer leaving the scene runs FullMatchingCommand instead and ends the drag. Scene handlers
 * are moved when the Scene property changes and removed by Dispose.
 */
using DentalBaseDotNet;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public class MarkerMatchingControl : FrameworkElement, IDisposable
    {
        /// <summary>
        /// The change callback moves all five scene event subscriptions from the old scene to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty SceneProperty =
           DependencyProperty.Register(
               nameof(Scene),
               typeof(Scene),
               typeof(MarkerMatchingControl),
               new PropertyMetadata(null, (d, e) => d.As<MarkerMatchingControl>().OnSceneChanged(e.OldValue?.As<Scene>())));

        /// <summary>
        /// Executed with a MarkerClickModel holding the hit location, normal and viewer object;
        /// CanExecute is asked first with the same model.
        /// </summary>
        public static readonly DependencyProperty RoughMatchingCommandProperty =
            DependencyProperty.Register(
                nameof(RoughMatchingCommand),
                typeof(ICommand),
                typeof(MarkerMatchingControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Asked and executed with a null parameter.
        /// </summary>
        public static readonly DependencyProperty FullMatchingCommandProperty =
            DependencyProperty.Register(
                nameof(FullMatchingCommand),
                typeof(ICommand),
                typeof(MarkerMatchingControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Read on every mouse up or leave; it decides between running full matching and handling
        /// the click as a rough matching.
        /// </summary>
        public static readonly DependencyProperty IsFullMatchingPendingProperty =
            DependencyProperty.Register(
                nameof(IsFullMatchingPending),
                typeof(bool),
                typeof(MarkerMatchingControl),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Set by a left press on an object; cleared when full matching runs or when the release
        /// cannot be used for rough matching.
        /// </summary>
        private bool _isDraggingScanbody;

        public Scene Scene
        {
            get => (Scene)GetValue(SceneProperty);
            set => SetValue(SceneProperty, value);
        }

        public void Dispose()
        {
            if (Scene is null)
            {
                return;
            }

            Scene.OnMouseUpObject -= OnMouseUpObject;
            Scene.OnMouseDownObject -= OnMouseDownObject;
            Scene.OnMouseMoveOverObject -= OnMoveOverObject;
            Scene.MouseUp -= OnSceneMouseUp;
            Scene.Leave -= OnSceneMouseUp;
            // Setting Scene to null also triggers OnSceneChanged with this scene as the old value.
            Scene = null;
        }

        private void OnSceneChanged(Scene? oldScene)
        {
            if (oldScene is not null)
            {
                oldScene.OnMouseUpObject -= OnMouseUpObject;
                oldScene.OnMouseDownObject -= OnMouseDownObject;
                oldScene.OnMouseMoveOverObject -= OnMoveOverObject;
                oldScene.MouseUp -= OnSceneMouseUp;
                oldScene.Leave -= OnSceneMouseUp;
            }
            if (Scene is not null)
            {
                Scene.OnMouseUpObject += OnMouseUpObject;
                Scene.OnMouseDownObject += OnMouseDownObject;
                Scene.OnMouseMoveOverObject += OnMoveOverObject;
                // Plain mouse up and leave go to the same handler, so a pending full matching also
                // runs when the pointer leaves the scene.
                Scene.MouseUp += OnSceneMouseUp;
                Scene.Leave += OnSceneMouseUp;
            }
        }

        private void OnSceneMouseUp(object? sender, EventArgs e)
        {
            if (!IsFullMatchingPending)
            {
                return;
            }
            PerformFullMatching();
        }

        private void OnMouseUpObject(ViewerMouseEventArgs? argsMayBeNull)
        {
            if (IsFullMatchingPending)
            {
                // A pending full matching is performed on this mouse up instead of handling the click as a rough matching.
                PerformFullMatching();
                return;
            }
            ObjectPartInfo partInfo;
            // A release with no drag or with nothing under the pointer does nothing, and
            // _isDraggingScanbody keeps its value.
            if (!_isDraggingScanbody || GetPartInfoIfOverObject(argsMayBeNull) is not { } partInfoMayBeNull)
            {
                return;
            }
            partInfo = partInfoMayBeNull;
            var model = new MarkerClickModel(partInfo.LocationGlobal, partInfo.NormalGlobal, partInfo.ViewerObject!);
            // A refused model or a non-left button ends the drag without running any command.
            if (RoughMatchingCommand?.CanExecute(model) != true || argsMayBeNull is not { Button: System.Windows.Forms.MouseButtons.Left })
            {
                _isDraggingScanbody = false;
                return;
            }
            if (!IsFullMatchingPending)
            {
                RoughMatchingCommand?.Execute(model);
            }
            // The flag is read again after the rough command, so a full matching that became
            // pending during it runs in the same mouse up.
            if (IsFullMatchingPending)
            {
                PerformFullMatching();
            }
        }

        /// <returns> The part info under the mouse, or null if there is none. </returns>
        private ObjectPartInfo? GetPartInfoIfOverObject(ViewerMouseEventArgs? argsMayBeNull)
        {
            if (argsMayBeNull is null)
            {
                return null;
            }
            var result = argsMayBeNull.ObjectPartInfo;
            if (result is null)
            {
                return null;
            }
            return result;
        }

        private void OnMoveOverObject(ViewerMouseEventArgs? argsMayBeNull)
        {
            ObjectPartInfo partInfo;
            // Rough matching follows the pointer only while dragging, with the left button held,
            // over a part that has a viewer object.
            if (!_isDraggingScanbody || argsMayBeNull is not { Button: System.Windows.Forms.MouseButtons.Left } || GetPartInfoIfOverObject(argsMayBeNull) is not { ViewerObject: not null } partInfoMayBeNull)
            {
                return;
            }
            partInfo = partInfoMayBeNull;
            var model = new MarkerClickModel(partInfo.LocationGlobal, partInfo.NormalGlobal, partInfo.ViewerObject!);
            if (RoughMatchingCommand?.CanExecute(model) != true)
            {
                return;
            }
            RoughMatchingCommand?.Execute(model);
        }

        /// <summary>
        /// Only the left button starts a drag; the hit object is not checked here.
        /// </summary>
        private void OnMouseDownObject(ViewerMouseEventArgs? argsMayBeNull)
        {
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }
            _isDraggingScanbody = true;
        }

        /// <summary>
        /// If the command is missing or refuses, nothing runs and the drag flag stays as it was, so
        /// a later mouse up tries again.
        /// </summary>
        private void PerformFullMatching()
        {
            if (FullMatchingCommand is null || !FullMatchingCommand.CanExecute(null))
            {
                return;
            }
            _isDraggingScanbody = false;
            FullMatchingCommand.Execute(null);
        }

        public ICommand RoughMatchingCommand
        {
            get => (ICommand)GetValue(RoughMatchingCommandProperty);
            set => SetValue(RoughMatchingCommandProperty, value);
        }

        public ICommand FullMatchingCommand
        {
            get => (ICommand)GetValue(FullMatchingCommandProperty);
            set => SetValue(FullMatchingCommandProperty, value);
        }

        public bool IsFullMatchingPending
        {
            get => (bool)GetValue(IsFullMatchingPendingProperty);
            set => SetValue(IsFullMatchingPendingProperty, value);
        }
    }
}
