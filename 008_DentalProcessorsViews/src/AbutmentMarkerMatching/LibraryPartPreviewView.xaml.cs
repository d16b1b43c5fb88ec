/*
 * Hosts a 3D viewer that previews one library part with a fixed camera and optional uniform colour
 * and opacity. The control owns its Scene and hands it to the ILibraryPreviewViewModel data
 * context on load or on a data context change, then takes it back on unload. Once the viewer is
 * initialized, the camera axes and the object colour and opacity are applied again after the
 * dependency properties change, after each scene invalidation and after the next size change
 * following an invalidation. The scene is released when the parent window closes. If that never
 * happens, the finalizer releases it on the UI thread instead.
 */
using DentalBaseDotNet;
using DentalConfig.TypeExtensions;
using DentalData;
using DentalProcessors.ViewModels.Interface.AbutmentMarkerMatching;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Component = System.ComponentModel.Component;

namespace DentalProcessors.Views.AbutmentMarkerMatching
{
    public partial class LibraryPartPreviewView : UserControl
    {
        /// <summary>
        /// Camera axes default to right = -X, view direction = -Y and up = Z. Any change calls
        /// UpdateCamera, which only acts once the scene is initialized.
        /// </summary>
        private static readonly DependencyProperty RightAxisProperty =
            DependencyProperty.Register(
                nameof(RightAxis), typeof(Vec3), typeof(LibraryPartPreviewView),
                new FrameworkPropertyMetadata(-Vec3.AxisX, OnCameraChanged));

        private static readonly DependencyProperty ViewDirectionProperty =
            DependencyProperty.Register(
                nameof(ViewDirection), typeof(Vec3), typeof(LibraryPartPreviewView),
                new FrameworkPropertyMetadata(-Vec3.AxisY, OnCameraChanged));

        private static readonly DependencyProperty UpAxisProperty =
            DependencyProperty.Register(
                nameof(UpAxis), typeof(Vec3), typeof(LibraryPartPreviewView),
                new FrameworkPropertyMetadata(Vec3.AxisZ, OnCameraChanged));

        /// <summary>
        /// Null leaves each viewer object's own opacity untouched; other values are clamped by
        /// CoerceOpacity.
        /// </summary>
        private static readonly DependencyProperty ViewerObjectOpacityProperty =
            DependencyProperty.Register(
                nameof(ViewerObjectOpacity), typeof(double?), typeof(LibraryPartPreviewView),
                new FrameworkPropertyMetadata(null, OnViewerObjectVisualChanged, CoerceOpacity));

        /// <summary>
        /// Null leaves each viewer object's own diffuse colour untouched.
        /// </summary>
        private static readonly DependencyProperty ViewerObjectColorProperty =
            DependencyProperty.Register(
                nameof(ViewerObjectColor), typeof(Color?), typeof(LibraryPartPreviewView),
                new FrameworkPropertyMetadata(null, OnViewerObjectVisualChanged));

        /// <summary>
        /// Held for the control's whole lifetime so the preview never shows context menus; released
        /// when the window closes, or on the UI thread after finalization.
        /// </summary>
        private readonly Viewer.ContextMenusDisabledLock _contextMenusDisabledLock;
        /// <summary>
        /// Created and owned by this control; the view model only borrows it between load and
        /// unload.
        /// </summary>
        private readonly Scene _scene = new();

        public LibraryPartPreviewView()
        {
            InitializeComponent();
            Loaded += LibraryPartsPreviewControl_Loaded;
            DataContextChanged += LibraryPartsPreviewControl_DataContextChanged;
            Unloaded += LibraryPartsPreviewControl_Unloaded;
            viewer.SetScene(_scene, createDefaultCamera: true); //create default camera to have the default top viewAxes, which are needed for the correct calculation of all prosthetic sizes
            // Camera and visuals cannot be applied until the viewer is initialized, so this
            // handler does it once that happens.
            _scene.OnViewerInitializationStateChanged += OnViewerInitializationStateChanged;
            _contextMenusDisabledLock = _scene.GetContextMenusDisabledLock();
        }

        ~LibraryPartPreviewView()
        {
            // Finalizers run on the finalizer thread, so the release is posted to the control's
            // dispatcher.
            Dispatcher.InvokeAsync(ReleaseScene);
        }

        /// <summary>
        /// Event handlers are detached before the scene is disposed, so a late size or invalidation
        /// event does not call into a disposed scene.
        /// </summary>
        private void ReleaseScene()
        {
            _scene.SizeChanged -= Scene_SizeChanged;
            _scene.Invalidated -= Scene_Invalidated;

            _contextMenusDisabledLock.Dispose();

            _scene.Dispose();
        }

        public Vec3 RightAxis
        {
            get => (Vec3)GetValue(RightAxisProperty);
            set => SetValue(RightAxisProperty, value);
        }

        public Vec3 ViewDirection
        {
            get => (Vec3)GetValue(ViewDirectionProperty);
            set => SetValue(ViewDirectionProperty, value);
        }

        public Vec3 UpAxis
        {
            get => (Vec3)GetValue(UpAxisProperty);
            set => SetValue(UpAxisProperty, value);
        }

        public double? ViewerObjectOpacity
        {
            get => (double?)GetValue(ViewerObjectOpacityProperty);
            set => SetValue(ViewerObjectOpacityProperty, value);
        }

        public Color? ViewerObjectColor
        {
            get => (Color?)GetValue(ViewerObjectColorProperty);
            set => SetValue(ViewerObjectColorProperty, value);
        }

        private static void OnCameraChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            sender.As<LibraryPartPreviewView>()?.UpdateCamera();
        }

        private static void OnViewerObjectVisualChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            sender.As<LibraryPartPreviewView>()?.UpdateAllViewerObjectsVisual();
        }

        /// <summary>
        /// Example: 1.4 becomes 1.0 and -0.2 becomes 0.0; any non-double value, null included,
        /// becomes null.
        /// </summary>
        private static object? CoerceOpacity(DependencyObject sender, object baseValue)
        {
            if (baseValue is double opacity)
            {
                return Math.Clamp(opacity, 0.0, 1.0);
            }
            return null;
        }

        /// <summary>
        /// Without a data context there is no view model to give the scene to, so neither the scene
        /// nor the window is hooked.
        /// </summary>
        private void LibraryPartsPreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is null)
            {
                return;
            }
            _scene.Invalidated -= Scene_Invalidated; // make sure not to register twice in case of reconnect
            _scene.Invalidated += Scene_Invalidated;
            // Throws if the data context is not an ILibraryPreviewViewModel, because As is
            // dereferenced without a null check.
            DataContext.As<ILibraryPreviewViewModel>().Scene = _scene;
            Window? parentWindow = Window.GetWindow(this);
            if (parentWindow is not null)
            {
                parentWindow.Closing -= Window_Closing; // unregister in case the parent window stays open but the control is unloaded and loaded again 
                parentWindow.Closing += Window_Closing;
            }
        }

        /// <summary>
        /// Runs on the window's closing and is the normal release path. Suppressing finalization
        /// afterwards keeps the finalizer from releasing the scene a second time.
        /// </summary>
        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // this code should be invoked only if form closed by the user
            if (e.Cancel)
            {
                return;
            }
            if (sender is Window window)
            {
                window.Closing -= Window_Closing; // unregister for the case that the user decides the cancel the closing afterwards
            }
            ReleaseScene();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same hand-over as in Loaded, for a view model that arrives or is replaced while the
        /// control is already loaded.
        /// </summary>
        private void LibraryPartsPreviewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is null)
            {
                return;
            }
            _scene.Invalidated -= Scene_Invalidated; // make sure not to register twice in case of reconnect
            _scene.Invalidated += Scene_Invalidated;
            DataContext.As<ILibraryPreviewViewModel>().Scene = _scene;
        }

        /// <summary>
        /// Only detaches and clears the view model's reference. The scene itself stays alive so a
        /// later Loaded can hand it out again.
        /// </summary>
        private void LibraryPartsPreviewControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is null)
            {
                return;
            }
            _scene.Invalidated -= Scene_Invalidated;
            DataContext.As<ILibraryPreviewViewModel>().Scene = null;
        }

        /// <summary>
        /// One-shot: the handler removes itself once the scene reports initialized, then hides the
        /// axes and applies the camera and visuals for the first time.
        /// </summary>
        private void OnViewerInitializationStateChanged(Viewer viewer, OnViewerInitializationState stateChange)
        {
            if (!_scene.IsInitialized)
            {
                return;
            }
            _scene.ShowAxes = false;
            _scene.OnViewerInitializationStateChanged -= OnViewerInitializationStateChanged;
            UpdateCamera();
            UpdateAllViewerObjectsVisual();
        }

        /// <summary>
        /// Each invalidation reapplies camera and visuals and re-arms a single SizeChanged handler;
        /// the -=/+= pair keeps it from being added twice.
        /// </summary>
        private void Scene_Invalidated(object? sender, System.Windows.Forms.InvalidateEventArgs e)
        {
            UpdateCamera();
            UpdateAllViewerObjectsVisual();
            _scene.SizeChanged -= Scene_SizeChanged;
            _scene.SizeChanged += Scene_SizeChanged;
        }

        private void Scene_SizeChanged(object? sender, EventArgs e)
        {
            _scene.SizeChanged -= Scene_SizeChanged; // momentarily unregister event handler as UpdateCamera might trigger further SizeChanged events without this this may end in an endless loop
            UpdateCamera();
            UpdateAllViewerObjectsVisual();
        }

        /// <summary>
        /// Sets the fixed axes, zooms to fit the whole scene without changing them, then centres
        /// the rotation pivot.
        /// </summary>
        private void UpdateCamera()
        {
            if (!_scene.IsInitialized)
            {
                return;
            }
            _scene.SetViewAxes(RightAxis, UpAxis, ViewDirection);
            _scene.ZoomToFullScene(keepViewAxes: true);
            _scene.ViewRotationPivotSetToSceneCenter();
        }

        private void UpdateAllViewerObjectsVisual()
        {
            if (!_scene.IsInitialized)
            {
                return;
            }
            _scene.ViewerObjects.ForEach(UpdateViewerObjectVisual);
        }

        /// <summary>
        /// Flat shading is set on every object each time. Colour and opacity are only written when
        /// set, so setting either property back to null leaves the last applied value in place.
        /// </summary>
        private void UpdateViewerObjectVisual(DentalBaseDotNet.ViewerObject viewerObject)
        {
            viewerObject.FlatShadingOnly = true;
            if (ViewerObjectOpacity is { } opacity)
            {
                viewerObject.Opacity = opacity;
            }
            if (ViewerObjectColor is { } color)
            {
                viewerObject.ColorDiffuse = color;
            }
        }
    }
}
