/*
 * Shows the live picture of the selected camera, gives one toggle button per camera for choosing
 * it, and keeps the picture at a fixed aspect ratio when the control is resized. Frames come from
 * the view model's FrameCaptured event into NewFrame. NewFrame keeps only the newest bitmap and
 * queues at most one background-priority UI operation at a time, which turns that bitmap into a
 * frozen BitmapSource through a GDI handle. StopCamera stops the camera, aborts the queued
 * operation and disposes the frame still waiting. The close button and Dispose both end up in
 * StopCamera.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DentalConfig;
using DentalGUIHelper;
using GalaSoft.MvvmLight.Threading;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
  /// <summary>
  /// Interaktionslogik für WebcamControl.xaml
  /// </summary>
  public partial class WebcamControl : UserControl, IDisposable
  {
    /// <summary>
    /// The width-to-height ratio that ChnageSize fits the frame holder and overlay to.
    /// </summary>
    private double _aspectRatio = 16.0 / 9;
    private List<System.Windows.Controls.Primitives.ToggleButton> _cameraButtonss;
    /// <summary>
    /// Set while a frame is passed to NewFrame; a frame that arrives during that time is skipped.
    /// </summary>
    private bool _isProcessing = false;
    /// <summary>
    /// Newest frame not yet drawn. NewFrame writes it and the queued UI operation takes it, both
    /// through Interlocked.Exchange.
    /// </summary>
    private Bitmap _imgToDisplayLast = null;
    /// <summary>
    /// Kept so that no more than one conversion is pending and so StopCamera can abort it.
    /// </summary>
    private DispatcherOperation _lastFrameDispatcherOperation = null;
    private DateTimeOffset _lastFrameTime = DateTimeOffset.MinValue;
    /// <summary>
    /// Set by the close button or Dispose, so a later Dispose does not stop the camera again.
    /// </summary>
    private bool closedOrDisposed = false;

    public WebcamControl()
    {
      if (DispatcherHelper.UIDispatcher == null)
        DispatcherHelper.Initialize();

      InitializeComponent();

      _cameraButtonss = new List<System.Windows.Controls.Primitives.ToggleButton>();
      //add button event to the model
      DataContextChanged += (sender, args) =>
      {
        var viewModel = (WebcamControlViewModel)DataContext;
        AddWebcamButtons(viewModel.Cameras);
        viewModel.FrameCaptured += (_, e) =>
        {
          // Frames that still arrive after the selected camera has stopped are ignored.
          if (viewModel.Camera?.IsRunning != true)
            return;

          if (!_isProcessing)
          {
            _isProcessing = true;

            NewFrame(e);

            _isProcessing = false;
          }
        };
      };
      //add resize changed event
      this.SizeChanged += this.ChnageSize;
    }

    public WebcamControlViewModel ViewModel
    {
      get { return DataContext as WebcamControlViewModel; }
    }

    private void ChnageSize(object sender, SizeChangedEventArgs e)
    {
      //the desired widht
      double w = e.NewSize.Width - 32;
      //the desired height
      double h = e.NewSize.Height - 110;

      if (e.NewSize.Width <= 0 || e.NewSize.Height <= 0)
        return;

      // Example: a size of 1000x600 leaves 968x490; 16/9*490 = 871.1 is smaller, so the frame
      // becomes 871.1x490.
      double width = Math.Min(w, _aspectRatio * h);
      double height = Math.Min(h, width / _aspectRatio);
      width = height * _aspectRatio;

      frameholder.Width = width;
      frameholder.Height = height;
      if (Overlay != null)
      {
        Overlay.Width = width;
        Overlay.Height = height;
      }
    }
    //handles the new frame from the webcam and recieves events
    private void NewFrame(Bitmap imgToDisplayNew)
    {
      //only process the most up-to-date frame if rendering is slow
      if (imgToDisplayNew == null || imgToDisplayNew.Size.IsEmpty)
      {
        return;
      }

      // Disposes a frame that was replaced before it was drawn, so slow rendering drops frames in
      // between instead of queuing them.
      Interlocked.Exchange(ref _imgToDisplayLast, imgToDisplayNew)?.Dispose();

      // A pending operation has not yet taken its frame, so it will draw the one just stored and
      // no second operation is needed.
      if (_lastFrameDispatcherOperation != null && _lastFrameDispatcherOperation.Status == DispatcherOperationStatus.Pending)
      {
        return;
      }

      _lastFrameDispatcherOperation = DispatcherHelper.UIDispatcher.BeginInvoke(new ThreadStart(() =>
      {
        try
        {
          BitmapSource? frameholderSource = null;
          // Clears the slot so that NewFrame cannot dispose this bitmap while it is being
          // converted.
          Bitmap? imgToDisplay = Interlocked.Exchange(ref _imgToDisplayLast, null);

          if (imgToDisplay == null || imgToDisplay.Size.IsEmpty) return;


          var hBitmap = imgToDisplay.GetHbitmap();
          // A zero handle means GDI created no bitmap, so the conversion is skipped.
          if (hBitmap.ToInt64() != 0)
          {
            try
            {
              frameholderSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
              hBitmap,
              IntPtr.Zero,
              Int32Rect.Empty,
              BitmapSizeOptions.FromEmptyOptions());
              //BitmapMemoryUtility.AddMemoryPressure() indicates to the garbage collector
              //that a lot of memory has already been allocated
              BitmapMemoryUtility.AddMemoryPressure(frameholderSource, 1048576);
              // Freezing makes the source read-only and usable as the image source.
              frameholderSource.Freeze();
            }
            catch (Exception)
            {
              // Suppress exception
            }
            // GetHbitmap creates a GDI object the garbage collector does not free, so it is
            // deleted here whether or not the conversion worked.
            _ = DeleteObject(hBitmap);
          }

          if (frameholderSource != null) frameholder.Source = frameholderSource;
          imgToDisplay.Dispose();
        }
        catch (Exception exc)
        {
          ErrorReporting.HandleException(new Exception("WebCamNewFrameConversionException", exc), true);
        }
      }), DispatcherPriority.Background);
    }

    private void AddWebcamButtons(WebcamViewModel[] cameras)
    {
      // Buttons are 30 px when there are more than three cameras, otherwise 40 px.
      int size = cameras.Count() > 3 ? 30 : 40;
      for (int i = 0; i < cameras.Count(); ++i)
      {
        WebcamViewModel camera = cameras[i];

        var btn = WebcamButton(camera, i, size);

        _cameraButtonss.Add(btn);

        this.buttons.Children.Add(btn);
      }

      if (_cameraButtonss.Any())
      {
        // Checking the first button fires webcamButton_Checked, which makes its camera the view
        // model's current camera.
        _cameraButtonss.First().IsChecked = true;
      }

      // fixup the UI for additional languages
      VisualTreeConfigurator.Walk(this);
    }

    private System.Windows.Controls.Primitives.ToggleButton WebcamButton(WebcamViewModel camera, int index, int size)
    {
      var button = new System.Windows.Controls.Primitives.ToggleButton
      {
        Name = "webcam" + index.ToString(),
        ToolTip = camera.Name,
        Margin = new Thickness(0, 0, 4, 0),
        Height = size,
        Width = size,
      };
      System.Windows.Controls.Image cameraIcon = new();
      cameraIcon.Name = "CameraIcon";
      cameraIcon.Height = (0.8 * size);
      cameraIcon.Width = (0.8 * size);
      button.Content = cameraIcon;
      //set checked on the default camera
      button.IsChecked = camera.IsRunning;
      button.DataContext = camera;
      button.Checked += this.webcamButton_Checked;
      button.Unchecked += this.webcamButton_Unchecked;

      return button;
    }

    public void StopCamera()
    {
      if (ViewModel.Camera != null)
      {
        ViewModel.Camera.Stop();
      }

      if (_lastFrameDispatcherOperation != null)
      {
        // Any failure while aborting is ignored; the reference is cleared either way.
        try { _lastFrameDispatcherOperation.Abort(); } catch { }
        _lastFrameDispatcherOperation = null;
      }

      if (_imgToDisplayLast != null)
      {
        _imgToDisplayLast.Dispose();
        _imgToDisplayLast = null;
      }
    }

    private void buttonClose_Click(object sender, RoutedEventArgs e)
    {
      StopCamera();
      closedOrDisposed = true;
      Window.GetWindow(this).Close();
    }

    public void Dispose()
    {
      if (!closedOrDisposed)
      {
        closedOrDisposed = true;

        try
        {
          this.StopCamera();
        }
        catch
        {

        }
      }
    }

[System.Runtime.InteropServices.DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    private void webcamButton_Checked(object sender, RoutedEventArgs e)
    {
      if (sender is System.Windows.Controls.Primitives.ToggleButton b)
      {
        ViewModel.Camera = b.DataContext as WebcamViewModel;
      }

      foreach (var button in _cameraButtonss)
      {
        if (sender != button)
        {
          // Unchecking the other buttons fires webcamButton_Unchecked. Because Camera already
          // points to the sender's camera, those buttons stay unchecked.
          button.IsChecked = false;
        }
      }
    }

    private void webcamButton_Unchecked(object sender, RoutedEventArgs e)
    {
      // Re-checks the button of the active camera, so clicking it again cannot leave every button
      // unchecked.
      if (sender is System.Windows.Controls.Primitives.ToggleButton b && b.DataContext == ViewModel.Camera)
        b.IsChecked = true;
    }
  }
}
