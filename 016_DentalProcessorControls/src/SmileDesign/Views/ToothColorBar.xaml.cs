using DentalConfig;
using DentalConfig.MathUtils;
using DentalData;
using DentalGUIHelper;
using DentalProcessorControls.ExtensionMethods;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ToothColorPicker;
using DentalProcessorControls.SmileDesign.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace DentalProcessorControls.SmileDesign.Views
{
    /// <summary>
    /// Interaction logic for ToothColorBar.xaml
    /// </summary>
    public partial class ToothColorBar : UserControl, INotifyPropertyChanged
    {
        #region private members

        private DentalHelperLib.DentalToolWindow _toolWindow;
        private bool _isGingivaColorBar;

        private MouseButtonState _lastLeftButtonState;

        /// <summary>
        /// Written on pin mouse-down and read on every drag move.
        /// </summary>
        private Point _dragInitialColorPinPosition;
        private Point _dragInitialMousePosition;

        private ColorSelectionPin _dragPin;

        private Bitmap _colorPickerImage; // for performance we cache the color picker image in memory.

        /// <summary>
        /// The unit is Euclidean distance over 0-255 R, G and B channels.
        /// </summary>
        private const float _colorPinMaxColorDifference = 3; // absoulte RGB

        #endregion //private members

        #region events

        /// <summary>
        /// Event raised whn user closes ToothColorPicker ToolWindow with the close button in the titlebar
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Event raised when ResetGingivaColorsCheckBox is pushed
        /// </summary>
        public event EventHandler ResetGingivaColors;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // events

        public ToothColorPickerViewModel ViewModel
        {
            // Null when DataContext is unset or of another type. The handlers dereference it
            // without checking.
            get { return DataContext as ToothColorPickerViewModel; }
        }

        /// <summary>
        /// Answers true if the color bar is to be rotated by RotateTransform.Angle = -90
        /// </summary>
        public bool IsColorBarRotated => DentalData.Config.ApplicationSettings.SmileDesign2DColorBarIsRotated;

        /// <summary>
        /// Answers true if the ToothColorBar window is resizeable,
        /// in which case it retains relative size information of its contents too.
        /// </summary>
        public bool IsColorBarResizable => DentalData.Config.ApplicationSettings.SmileDesign2DColorBarAllowResize;

        /// <summary>
        /// If true the we're rendering the gingiva color bar
        /// </summary>
        public bool IsGingivaColorBar
        {
            get => _isGingivaColorBar;
            set => SetValue(ref _isGingivaColorBar, value);
        }

        public ToothColorBar()
        {
            InitializeComponent();
            // Closing from the title bar raises Closed, which runs CloseDialog to clear the active
            // picker and drop the window reference.
            Closed += (s, e) => { CloseDialog(); };
        }

        /// <summary>
        /// Attach the ColorSelectionPin visual element inside the color picker.
        /// </summary>
        /// <param name="colorPin">ColorSelectionPin visual element to overlay on the color picker.</param>
        /// <param name="colorViewModel">Color view model whose color this ColorSelectionPin shows.</param>
        private void AttachColorSelectionPin(ColorSelectionPin colorPin, ToothColorViewModel colorViewModel)
        {
            // The pin starts hidden when there is no stored position. InitCanvasPosition may show
            // it afterwards.
            colorPin.Visibility = colorViewModel.PinPosition == null ? Visibility.Collapsed : Visibility.Visible;

            // mouse down event handler initiates drag
            MouseButtonEventHandler previewMouseDown = (s, e) =>
            {
                _dragPin = colorPin;
                ViewModel.ActiveColorPicker = colorViewModel;
                _dragInitialMousePosition = e.GetPosition(TheCanvas);
                _dragInitialColorPinPosition = new Point(Canvas.GetLeft(colorPin), Canvas.GetTop(colorPin));
                // Marks the event handled so the canvas handlers don't also treat this press as a
                // non-drag pick. The start positions let the drag move the pin by mouse
                // displacement rather than jumping it to the cursor.
                e.Handled = true;
            };
            colorPin.PreviewMouseDown += previewMouseDown;

            // Monitor event to change color picker symbol for active/inactive
            EventHandler<EventArgs> isActiveChanged = (s, e) =>
            {
                Brush color;
                // This is a reference comparison: only the pin whose view model instance is active
                // gets the accent brush.
                if (ViewModel.ActiveColorPicker == colorViewModel)
                {
                    DentalData.Config.ColorParams.TryGetBrushFromXamlOrConfig("SecondaryAccentBrush", out color);
                }
                else
                {
                    color = new SolidColorBrush(Colors.White);
                }
                colorPin.PinBackground.Fill = color;
            };
            colorViewModel.IsActiveChanged += isActiveChanged;


            // Monitor event to reposition color selection pin on the color picker pane.
            EventHandler<EventArgs> pinPositionChanged = (s, e) =>
            {
                if (colorViewModel.PinPosition == null)
                {
                    colorPin.Visibility = Visibility.Collapsed;
                    return;
                }

                colorPin.Visibility = Visibility.Visible;
                SetCanvasPosition(colorPin, colorViewModel);
            };
            colorViewModel.PinPositionChanged += pinPositionChanged;

            // Monitor the Viewbox size changed event to scale the transform of the color pin
            // so that it doesn't block our view of the responsive colors on the canvas.
            // We need to do it manually using Render Transforms.
            TheViewbox.SizeChanged += (s, e) =>
            {
                // 537x296 is the reference bar size. The scale is the inverse of the current
                // viewbox size, so the pin keeps its on-screen size while the viewbox scales the
                // canvas. For example, a viewbox 1074 wide gives scaleX 0.5. When rotated by -90,
                // the viewbox width and height swap roles.
                var originalBarSize = new Size(537, 296);
                var scaleX = originalBarSize.Width / e.NewSize.Width;
                var scaleY = originalBarSize.Height / e.NewSize.Height;
                if (IsColorBarRotated)
                {
                    scaleX = originalBarSize.Width / e.NewSize.Height;
                    scaleY = originalBarSize.Height / e.NewSize.Width;
                }

                var transformGroup = new TransformGroup();
                // TransformGroup applies its children in order. The -16,-32 offset is therefore in
                // the pin's own unscaled units, and rotation and scaling come after it.
                transformGroup.Children.Add(new TranslateTransform(-16, -32));
                if (IsColorBarRotated)
                {
                    transformGroup.Children.Add(new RotateTransform(-90));
                }
                transformGroup.Children.Add(new ScaleTransform(scaleX, scaleY));
                colorPin.RenderTransform = transformGroup;
            };

            // memory management clean-up
            colorPin.Unloaded += (s, e) =>
            {
                // Removes the handlers on the view models and the pin, so the view models no
                // longer reference this pin through those delegates.
                colorPin.PreviewMouseDown -= previewMouseDown;
                colorViewModel.IsActiveChanged -= isActiveChanged;
                colorViewModel.PinPositionChanged -= pinPositionChanged;
            };
        }

        /// <summary>
        /// Reset pin position on the color bar using our image-color matching method
        /// </summary>
        public void ResetPinPositionByFindingMatchingColor(ColorSelectionPin colorPin,
            ToothColorViewModel colorViewModel)
        {
            // PinPosition is overwritten with null when no pixel is close enough. The view model
            // then carries no position for this pin.
            var position = GetCanvasPosition(colorViewModel.Color);
            colorViewModel.PinPosition = position;
            if (position == null)
            {
                colorPin.Visibility = Visibility.Collapsed;
                return;
            }

            colorPin.Visibility = Visibility.Visible;
            SetCanvasPosition(colorPin, position);
        }

        /// <summary>
        /// Place the color palette's color pin on top of its position in the color picker.
        /// </summary>
        private void InitCanvasPosition(ColorSelectionPin colorPin, ToothColorViewModel colorViewModel)
        {
            //Retrieve the postion of the selected colour pin marked on the canvas
            var position = colorViewModel.PinPosition ?? GetCanvasPosition(colorViewModel.Color);
            // A stored PinPosition takes precedence over colour matching, so a pin the user placed
            // stays where it was dropped.
            if(position != null)
            {
                colorPin.Visibility = Visibility.Visible;
                SetCanvasPosition(colorPin, position);
            }
            else
            {
                colorPin.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the canvas position of the color pin in the color picker canvas.
        /// We should never set Canvas Top and Left properties outside of this method.
        /// </summary>
        /// <param name="colorPin">Visual element where we need to set the color canvas position for</param>
        /// <param name="colorViewModel">Visual element's view model object whose PinPosition field holds the position data.</param>
        private void SetCanvasPosition(ColorSelectionPin colorPin, ToothColorViewModel colorViewModel)
        {
            var position = colorViewModel.PinPosition;
            SetCanvasPosition(colorPin, position);
        }

        /// <summary>
        /// Sets the canvas position of the color pin in the color picker canvas.
        /// We should never set Canvas Top and Left properties outside of this method.
        /// </summary>
        /// <param name="colorPin">Visual element where we need to set the color canvas position for</param>
        /// <param name="position">Canvas position in relative units.</param>
        private void SetCanvasPosition(ColorSelectionPin colorPin, PointF? position)
        {
            if (position == null)
            {
                return;
            }
            // Multiplied by Width/Height, the same values used when the relative position was
            // computed.
            Canvas.SetLeft(colorPin, position.Value.X * TheCanvas.Width);
            Canvas.SetTop(colorPin, position.Value.Y * TheCanvas.Height);
        }

        /// <summary>
        /// Handle mouse move on canvas to capture hover color
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            HandleMouseInput(e.LeftButton, e);
        }

        /// <summary>
        /// Handle mouse down on canvas to capture color;
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleMouseInput(e.LeftButton, e);
        }

        /// <summary>
        /// Handle mouse up on canvas to capture color
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HandleMouseInput(e.LeftButton, e);
        }

        /// <summary>
        /// Process mouse input and check if we're picking color from the color picker.
        /// </summary>
        private void HandleMouseInput(MouseButtonState leftButton, MouseEventArgs e)
        {
            var colorViewModel = ViewModel.ActiveColorPicker;
            if (colorViewModel == null)
            {
                return;
            }

            // handle regular mouse movements
            if (_dragPin == null)
            {
                HandleMouseInputNoDrag(leftButton, colorViewModel, e);
                return;
            }

            // handle drag events
            HandleMouseInputWithDrag(leftButton, colorViewModel, e);
        }

        private void HandleMouseInputWithDrag(MouseButtonState leftButton,
            ToothColorViewModel colorViewModel, MouseEventArgs e)
        {
            if (leftButton == MouseButtonState.Pressed)
            {
                var mousePosition = e.GetPosition(TheCanvas);
                var displacement = new Point(
                    mousePosition.X - _dragInitialMousePosition.X,
                    mousePosition.Y - _dragInitialMousePosition.Y);
                // The int casts truncate to whole canvas units before clamping.
                var newPosition = new Point(
                    (int)(_dragInitialColorPinPosition.X + displacement.X),
                    (int)(_dragInitialColorPinPosition.Y + displacement.Y));
                newPosition = GetMousePostionClipedToCanvas(newPosition);

                Canvas.SetLeft(_dragPin, mousePosition.X);
                Canvas.SetTop(_dragPin, mousePosition.Y);
                colorViewModel.Color = GetColor(newPosition);
                // Positions are stored relative to canvas Width/Height (0..1). SetCanvasPosition
                // multiplies them back.
                colorViewModel.PinPosition = new PointF(
                    (float)(newPosition.X / TheCanvas.Width),
                    (float)(newPosition.Y / TheCanvas.Height));

                return;
            }

            // if left button dropped then stop dragging
            _dragPin = null;
            // Any button state other than pressed ends the drag.
            e.Handled = true;
        }

        /// <summary>
        /// The draggable Color selection pin can only be placed where its color can be obtained from the Color Picker.
        /// </summary>
        private PointF? GetCanvasPosition(System.Drawing.Color color)
        {
            if (_colorPickerImage == null)
            {
                // With no image yet, this returns (0,0) rather than null, so callers show the pin
                // at the canvas origin instead of hiding it.
                return PointF.Empty; // "empty" but not "null".
            }

            var minColorDifference = double.MaxValue;
            PointF? closestPosition = null;
            // Every pixel is scanned with GetPixel. With the 512x512 image that is 262,144 reads
            // per lookup. Because the comparison is strict, a tie keeps the first pixel found,
            // scanning column by column.
            for (var x = 0; x < _colorPickerImage.Width; x++)
            {
                for (var y = 0; y < _colorPickerImage.Height; y++)
                {
                    var imageColor = _colorPickerImage.GetPixel(x, y);
                    var r = color.R - imageColor.R;
                    var g = color.G - imageColor.G;
                    var b = color.B - imageColor.B;
                    var difference = Math.Sqrt(r * r + g * g + b * b);
                    if (difference < minColorDifference)
                    {
                        minColorDifference = difference;
                        // Stored as a fraction of the image size so it maps onto a canvas of any
                        // size. For example, pixel (256,128) in a 512x512 image gives (0.5,0.25).
                        closestPosition = new PointF(
                            x / (float)_colorPickerImage.Width,
                            y / (float)_colorPickerImage.Height);
                    }
                }
            }

            // Accepts a match only within Euclidean RGB distance 3. For example, colour
            // (200,150,100) against pixel (201,152,102) gives sqrt(1+4+4) = 3 and is accepted.
            // Anything farther returns null, and callers hide the pin.
            return minColorDifference <= _colorPinMaxColorDifference ? closestPosition : null;
        }

        private void HandleMouseInputNoDrag(MouseButtonState leftButton,
            ToothColorViewModel colorViewModel, MouseEventArgs e)
        {
            if (leftButton == MouseButtonState.Pressed)
            {
                // Live color preview.
                var mousePosition = e.GetPosition(TheCanvas);
                var color = GetColor(mousePosition);
                colorViewModel.Color = color;
            }

            // A pick is committed only on a pressed-to-released transition. That transition is
            // detected from _lastLeftButtonState, so moves with the button up only update the
            // cursor.
            if (leftButton == MouseButtonState.Released && _lastLeftButtonState == MouseButtonState.Pressed)
            {
                // when user releases the mouse at the point he stopped hovering at
                // need to clip to the canvas so that pin will aways be inside the canvas
                var newPosition = GetMousePostionClipedToCanvas(e.GetPosition(TheCanvas));
                colorViewModel.Color = GetColor(newPosition);
                colorViewModel.PinPosition = new PointF(
                    (float)(newPosition.X / TheCanvas.Width),
                    (float)(newPosition.Y / TheCanvas.Height));
            }

            TheCanvas.Cursor = leftButton == MouseButtonState.Pressed
               && (colorViewModel != ViewModel.BaseColorViewModel || colorViewModel != ViewModel.HighlightColorViewModel)
                ? Cursors.Cross
                : Cursors.Arrow;
            // This must stay the last step, so the release check above compares against the state
            // from the previous event.
            _lastLeftButtonState = leftButton;
        }

        private BitmapSource RenderColorPickerImage()
        {
            // This size sets both the resolution of the lookup image and the cost of the full scan
            // in GetCanvasPosition.
            var imageSize = new Size(512, 512);
            var picker = new ToothColorBarPickerImage();
            picker.IsGingivaColorBar = IsGingivaColorBar;
            picker.InitalizeGradiants();
            picker.Width = imageSize.Width;
            picker.Height = imageSize.Height;
            var viewbox = new Viewbox();
            viewbox.Child = picker;
            return ImageHelper.RenderFrameworkElement(picker, imageSize.Width, imageSize.Height, false);
        }

        //Retrieve color from the colour picker image in the canvas, based on the givin position
        private System.Drawing.Color GetColor(Point mousePosition)
        {
            // Converts canvas coordinates to image pixels. For example, a canvas 256 wide, mouse x
            // 128 and a 512-pixel image give pixel 256.
            var x = (mousePosition.X * _colorPickerImage.Width) / TheCanvas.ActualWidth;
            var y = (mousePosition.Y * _colorPickerImage.Height) / TheCanvas.ActualHeight;

            // Clamping to 0..Width-1 keeps GetPixel in range, since Bitmap.GetPixel throws for
            // coordinates outside the image. The lower bound covers negative positions when the
            // mouse is left of or above the canvas.
            x = MathExtensions.Clamp<double>(x, 0, _colorPickerImage.Width - 1);
            y = MathExtensions.Clamp<double>(y, 0, _colorPickerImage.Height - 1);

            return _colorPickerImage.GetPixel((int)x, (int)y);
        }

        /// <summary>
        /// Clips mouse position
        /// </summary>
        private Point GetMousePostionClipedToCanvas(Point p)
        {
            // clip in x and y dimensions to fit the color pin onto the canvas.
            var x = MathExtensions.Clamp<double>(p.X, 0, TheCanvas.Width - 1);
            // The upper bound of Height-1 keeps the relative position below 1.0, so the pin stays
            // inside the canvas.
            var y = MathExtensions.Clamp<double>(p.Y, 0, TheCanvas.Height - 1);
            return new Point(x, y);
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        public void ShowDialog(string title)
        {
            // Closing first prevents a second tool window. It also prevents subscribing the
            // main-window handlers twice.
            CloseDialog();

            _toolWindow = new DentalHelperLib.DentalToolWindow(null, null, this, title, "", true)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                SizeToContent = SizeToContent.Manual,
                ShowTitleBar = true,

                // we'll keep the same style as the messagebox
                AllowsTransparency = true,
                PositionRememberingWindow_AutoReloadOnInitialize = false,
            };
            if (IsColorBarResizable)
            {
                _toolWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
            }
            else
            {
                // prevent resizing.
                _toolWindow.ResizeMode = ResizeMode.NoResize;
            }
            // The handler added in the constructor then runs CloseDialog, which detaches the
            // main-window handlers.
            _toolWindow.Closed += (o, e) => Closed?.Invoke(this, EventArgs.Empty);

            // we need to set our location and dimensions when window loads with our ToothColorBar content.
            // The window is hidden while this happens.
            _toolWindow.Opacity = 0;
            // The window is shown at zero opacity so it isn't seen before DockWindow moves it.
            // Window opacity takes effect only because AllowsTransparency is set above.
            _toolWindow.Show();
            DockWindow();
            _toolWindow.Opacity = 1;

            // be docking with SmileDesignView window all of the time.
            Application.Current.MainWindow.LocationChanged += MainWindow_LocationChanged;
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void CloseDialog()
        {
            // With no active picker, HandleMouseInput ignores all further canvas input.
            ViewModel.ActiveColorPicker = null;

            // Removing a handler that was never added does nothing, so CloseDialog may run before
            // any ShowDialog.
            Application.Current.MainWindow.LocationChanged -= MainWindow_LocationChanged;
            Application.Current.MainWindow.SizeChanged -= MainWindow_SizeChanged;
            Application.Current.MainWindow.StateChanged -= MainWindow_StateChanged;

            if (_toolWindow != null)
            {
                _toolWindow.Close();
                _toolWindow = null;
            }
        }

        /// <summary>
        /// Repositions window when SD main window is resized
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DockWindow();
        }

        /// <summary>
        /// Repositions window when SD main window is moved
        /// </summary>
        private void MainWindow_LocationChanged(object sender, EventArgs e)
        {
            DockWindow();
        }

        /// <summary>
        /// Repositions window when SD main window state changes
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            DockWindow();
        }

        /// <summary>
        /// Dock the tool window all the time with the smile design window because we are not modal
        /// i.e user can still access other parts of the SDCADWindow while the tool window is up
        /// we can't just restrict our window inside the DentalCADWindow rect
        /// as moving main window will move our tool window out of SDCADWindow bounds.
        /// So, we listen to main window events and keep our dental tool window docked to it
        /// </summary>
        private void DockWindow()
        {
            if (_toolWindow == null)
            {
                return;
            }

            Window dentalCADWindow = GetSmileDesignWindow();
            Rect rect = WindowExtensions.GetInnerRect(Application.Current.MainWindow);
            Rect windowRect = WindowExtensions.GetWindowRect(dentalCADWindow);

            // we only set our properties if the window is actually visible (has dimensions).
            if ((rect.Height > 0) && (rect.Width > 0))
            {
                if (IsGingivaColorBar)
                {
                    // Min and actual sizes are set to the same fixed values, so the window cannot
                    // be shrunk below them. The rotated layout uses a taller window.
                    _toolWindow.MinWidth = _toolWindow.Width = IsColorBarRotated ? 520 : 563;
                    _toolWindow.MinHeight = _toolWindow.Height = IsColorBarRotated ? 700 : 520;
                }
                else
                {
                    _toolWindow.MinWidth = _toolWindow.Width = IsColorBarRotated ? 420 : 563;
                    _toolWindow.MinHeight = _toolWindow.Height = IsColorBarRotated ? 640 : 420;
                }

                // Docks against the right edge of the smile design window, with the bottom edges
                // aligned.
                _toolWindow.Left = windowRect.Right;
                _toolWindow.Top = windowRect.Bottom - _toolWindow.Height;
            }
        }

        /// <summary>
        /// Retrieves the open SmileDesignView tool window of the DentalCADWindow.
        /// </summary>
        /// <returns></returns>
        private Window GetSmileDesignWindow()
        {
            DentalCADWindow mainWindow = SmileDesignModel.Instance?.MainWindow;
            if (mainWindow == null)
            {
                return null;
            }
            return mainWindow.IsToolWindowOpen(typeof(SmileDesignView), true, int.MaxValue, false);
        }

        /// <summary>
        /// Handles clicks on the reset gingiva colors button.
        /// </summary>
        private void ResetGingivaColorsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Unchecked immediately so the checkbox behaves as a push button. The event is raised
            // after the reset.
            ResetGingivaColorsCheckBox.IsChecked = false; // make it pop up after push
            ResetGingivaColors?.Invoke(this, e);
        }

        #region Image-based color matching

        /// <summary>
        /// Match color to position by matching the closest color on our color image canvas.
        /// This is memory & cpu intensive but it's okay because we don't do it often.
        /// </summary>
        private void TheCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // We do the image-color mapping here realtime
            // This can take some time to load first time.
            var baseImage = RenderColorPickerImage();
            using (var outStream = new MemoryStream(ImageHelper.ToByteArray(baseImage)))
            using (var streamImage = new Bitmap(outStream))
            {
                _colorPickerImage = new Bitmap(streamImage);
            }
            // The same rendered image serves as the canvas background and the lookup bitmap, so
            // the colour under a pin is the colour that was matched.
            var brush = new ImageBrush(baseImage);
            TheCanvas.Background = brush;
            // Now that we have the colors, place our color pins on their position in our color picker.
            // Attach our color pins to the visual element
            if (IsGingivaColorBar)
            {
                // Pins are attached and placed only here, after _colorPickerImage exists, because
                // GetCanvasPosition falls back to (0,0) without it. The pins of the other mode are
                // hidden.
                AttachColorSelectionPin(GingivaColorConcavePin, ViewModel.GingivaConcaveColorViewModel);
                AttachColorSelectionPin(GingivaColorConvexPin, ViewModel.GingivaConvexColorViewModel);
                AttachColorSelectionPin(GingivaColorMainPin, ViewModel.GingivaMainColorViewModel);
                InitCanvasPosition(GingivaColorConcavePin, ViewModel.GingivaConcaveColorViewModel);
                InitCanvasPosition(GingivaColorConvexPin, ViewModel.GingivaConvexColorViewModel);
                InitCanvasPosition(GingivaColorMainPin, ViewModel.GingivaMainColorViewModel);
                BaseColorPin.Visibility = Visibility.Collapsed;
                HighlightColorPin.Visibility = Visibility.Collapsed;
            }
            else
            {
                AttachColorSelectionPin(BaseColorPin, ViewModel.BaseColorViewModel);
                AttachColorSelectionPin(HighlightColorPin, ViewModel.HighlightColorViewModel);
                InitCanvasPosition(BaseColorPin, ViewModel.BaseColorViewModel);
                InitCanvasPosition(HighlightColorPin, ViewModel.HighlightColorViewModel);
                GingivaColorConcavePin.Visibility = Visibility.Collapsed;
                GingivaColorConvexPin.Visibility = Visibility.Collapsed;
                GingivaColorMainPin.Visibility = Visibility.Collapsed;
            }
        }

        #endregion // Image-based color matching

        #region INotifyPropertyChanged

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false without raising PropertyChanged when the value is unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion // INotifyPropertyChanged
    }
}
