/*
 * Holds the available cameras and the selected one, passes each frame of the selected camera on to
 * the overlay and to FrameCaptured, and saves snapshots as JPEG files. Setting Camera stops and
 * unhooks the previous camera, then starts and hooks the new one. The async TakeImage lets one
 * snapshot run at a time and gets a picture from the camera. It then hands the picture to the
 * synchronous TakeImage, which picks an unused numbered file name, encodes the picture in memory
 * and writes it. On success, SnapshotDelegate is posted to the UI thread with the file name and
 * number. On failure, the exception decides which notification is shown, if any.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalConfig.Utils;
using DentalData.Config;
using DentalGUIHelper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using welnodor.Maintenance;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Drawing.Image;

namespace DentalProcessorControls
{
  public class WebcamControlViewModel : ViewModelBase, IDisposable
  {
    private string _pathForSavingSnapshots;
    private string _filenamePrefix;
    private string _filenamePostfix;
    private WebcamViewModel[] _cameras;
    private WebcamViewModel _camera;
    private ImageOverlayViewModelBase _overlay;
    private bool _isDisposed;
    /// <summary>
    /// Initial and maximum count of one: only one snapshot is taken and saved at a time.
    /// </summary>
    private readonly SemaphoreSlim _snapshotSemaphore = new SemaphoreSlim(1, 1);

    public delegate bool SnapshotEventDelegateHandler(string filename, int number);
    /// <summary>
    /// Called on the UI dispatcher after each saved snapshot, with the full file name and its
    /// sequence number; its return value is not used.
    /// </summary>
    public SnapshotEventDelegateHandler SnapshotDelegate;

    public WebcamControlViewModel(string pathForSavingSnapshots, string filenamePrefix, string filenamePostfix)
    {
      _pathForSavingSnapshots = pathForSavingSnapshots;
      _filenamePrefix = filenamePrefix;
      _filenamePostfix = filenamePostfix;

      // init commands
      TakeImageCommand = new RelayCommandAsync(
        async _ => { await TakeImage(); },
        _ => Cameras.Any(),
        false);

      // init cameras
      InitializeCameras();
    }



    public ImageOverlayViewModelBase Overlay
    {
      get { return _overlay; }
      set { Set(ref _overlay, value); }
    }

    public RelayCommandAsync TakeImageCommand { get; }

    public event EventHandler<Bitmap> FrameCaptured;

    
    
    public WebcamViewModel[] Cameras
    {
      get { return _cameras; }
      set
      {
        // Set returns true only when the array reference changed; the command is then
        // re-evaluated, because it can only execute while Cameras is not empty.
        if (Set(ref _cameras, value))
        {
          TakeImageCommand.RaiseCanExecuteChanged();
        }
      }
    }

    //The current camera is deserved by the viewmodel
    //This is used to control the activation of the camera
    public WebcamViewModel Camera
    {
      get { return _camera; }
      set
      {
        // Assigning the same camera again must not stop and restart the device.
        if (ReferenceEquals(_camera, value)) return;
        if (_camera != null)
        {
          // Unhooked before stopping, so frames from the old camera are no longer forwarded.
          _camera.FrameCaptured -= CaptureFrame;
          _camera.Stop();
        }

        Set(ref _camera, value);
        if (_camera != null)
        {
          // The device is started first and hooked up after that.
          _camera.Start();
          _camera.FrameCaptured += CaptureFrame;
        }
      }
    }

    private void CaptureFrame(object sender, Bitmap e)
    {
      // The overlay receives the frame before the FrameCaptured subscribers do.
      _overlay?.NewFrame(e);
      FrameCaptured?.Invoke(sender, e);
    }

    /// <summary>
    /// CallerMemberName passes the calling property's name, so the base Set raises the change
    /// notification for the right property.
    /// </summary>
    private bool Set<T>(ref T field, T value, [CallerMemberName] string property = "")
    {
      return Set(property, ref field, value);
    }
    
    public void Dispose()
    {
      // Calling Dispose again does nothing.
      if (_isDisposed) return;

      // dispose camera    
      if (_camera != null)
      {
        _camera.Stop();
      }

      _camera = null;
      _isDisposed = true;
    }

    private void InitializeCameras()
    {
      Cameras = WebcamViewModel.GetAvailableCameras();

      if (Cameras.Any())
      {
        Camera = Cameras.First();
      }
      else
      {
        // When no camera is found, Camera stays null and an error notification is shown.
        SolverenNotification.Show("SorryNoCameraFound", "DentalProcessorControls.WebcamControl.Title", MessageBoxImage.Error, true);
      }
    }

    

    public async Task<bool> TakeImage()
    {
      // IsDeviceReady needs the camera to be running and at least one frame to have arrived.
      if (Camera == null || !Camera.IsDeviceReady)
      {
        ShowCameraNotReadyNotification(null);
        return false;
      }
      await _snapshotSemaphore.WaitAsync();
      try
      {
        // The camera's picture is disposed once it has been saved or rejected.
        using (var image = await Camera.TakeImage())
        {
          if (image == null)
          {
            ShowCameraNotReadyNotification("WebCamImageNull");
            return false;
          }

          return TakeImage(image);
        }
      }
      finally { _snapshotSemaphore.Release(); }
    }

    public bool TakeImage(Image img)
    {
      SolverenAppInfo.StatisticsLogUsage("WebCamTakeImage.Started");

      if (img == null)
      {
        ShowCameraNotReadyNotification("WebCamImageNull");
        return false;
      }

      if (img.Size.IsEmpty)
      {
        ShowCameraNotReadyNotification("WebCamImageEmpty");
        return false;
      }

      string filename = null;
      int i = 0;

      try
      {
        Directory.CreateDirectory(_pathForSavingSnapshots);

        // Counts up until the file does not exist. Example: with "%n.jpg" as postfix and files 001
        // and 002 present, i ends at 3 and the name ends in "003.jpg".
        do
        {
          filename = _pathForSavingSnapshots + @"\" + _filenamePrefix + _filenamePostfix.Replace("%n", (++i).ToString("000"));
        } while (File.Exists(filename));

        // https://docs.microsoft.com/en-us/dotnet/api/system.drawing.imaging.encoderparameters
        int quality = ApplicationSettings.WebcamJpegEncoderQuality;
        // The configured quality is clamped to 0..100, so 120 becomes 100 and -5 becomes 0.
        long jpegQuality = Math.Max(0,Math.Min(100, quality));
        using (EncoderParameters encoderParameters = new EncoderParameters(1))
        {
          encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, jpegQuality);
          ImageCodecInfo encoder = GetEncoder(ImageFormat.Jpeg);
          using (var ms = new MemoryStream())
          {
            img.Save(ms, encoder, encoderParameters);
            // Output of 100 bytes or less counts as an encoder failure. The ExternalException
            // makes the catch block show the camera-not-ready notification.
            if (ms.Length <= 100)
              throw new ExternalException("GDI encoder did not generate enough image bytes");
            // The file is written only after encoding fully succeeded in memory.
            File.WriteAllBytes(filename, ms.ToArray());
          }
        }

        FileInfo file = new FileInfo(filename);
        long size = file.Length;
        if (size == 0)
          throw new IOException("File size is zero after writing file");

        ErrorReporting.AddSessionEvent($"WebcamTakeImageSuccess(Width={img.Size.Width}, Height={img.Size.Height}, FileSize={size}, FileName =\"{filename}\")");
        SolverenAppInfo.StatisticsLogUsage("WebCamTakeImage.Succeeded");
      }
      catch (Exception exc)
      {
        SolverenAppInfo.StatisticsLogUsage("WebCamTakeImage.Failed");
        // Cancellation-like causes show no message, but the method still returns false.
        if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(exc, true))
        {
          string technicalDetails = ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc);
          // The exception type picks the message: GDI errors get the camera-not-ready
          // notification, file and access errors get a write-error message, and anything else goes
          // to error reporting.
          if (ExceptionHelper.FindInnerExceptionOfType<ExternalException>(exc) != null)
          {
            ShowCameraNotReadyNotification(technicalDetails);
          }
          else if (ExceptionHelper.FindInnerExceptionOfType<IOException>(exc) != null || ExceptionHelper.FindInnerExceptionOfType<UnauthorizedAccessException>(exc) != null)
          {
            ErrorReporting.AddSessionEvent("WebcamShowCameraErrorWriteFile" + "(TechnicalDetails=\"" + technicalDetails + "\")");
            SolverenNotification.Show(
              ConfigBase.Translation["ErrorWritingFile"] + Environment.NewLine +
              ConfigBase.Translation["FileName"] + ": " + (string.IsNullOrWhiteSpace(filename) ? _pathForSavingSnapshots : filename) + Environment.NewLine +
              ConfigBase.Translation["TechnicalDetailsErrorMessagePrefix"] + ": " + ConfigBase.Translation[technicalDetails],
              "DentalProcessorControls.WebcamControl.Title",
              MessageBoxImage.Error,
              true);
          }
          else
          {
            ErrorReporting.HandleException(exc, false);
          }
        }
        return false;
      }

      GC.Collect();

      if (SnapshotDelegate != null)
      {
        // Posted rather than called, so the delegate runs on the UI thread after this method has
        // returned true.
        DispatcherHelper.UIDispatcher.BeginInvoke(new ThreadStart(() =>
        {
          SnapshotDelegate(filename, i);
        }));
      }
      return true;
    }

    public void ShowCameraNotReadyNotification(string technicalDetails)
    {
      string message = ConfigBase.Translation["UnableToTakePicture"];
      string name = Camera?.DeviceName;
      if (name != null)
        message += "\n" + ConfigBase.Translation["Camera"] + ": " + name;

      // technicalDetails is used as a translation key. An exception message that is not a key goes
      // through the same lookup.
      if (!string.IsNullOrEmpty(technicalDetails))
        message += "\n" + ConfigBase.Translation["TechnicalDetailsErrorMessagePrefix"] + ": " + ConfigBase.Translation[technicalDetails];
      ErrorReporting.AddSessionEvent("WebcamShowCameraNotReadyNotification" + "(TechnicalDetails=\"" + technicalDetails + "\")");
      SolverenNotification.Show(message, "CameraNotYetReady", MessageBoxImage.Error, true);
    }


    /// <summary>
    /// Throws when no installed codec has a FormatID equal to the format's GUID.
    /// </summary>
    private ImageCodecInfo GetEncoder(ImageFormat format)
    {
      var codecInfo = ImageCodecInfo.GetImageDecoders()
        .FirstOrDefault(codec => codec.FormatID == format.Guid);
      if (codecInfo == null)
        throw new Exception("GetEncoder failed");

      return codecInfo;
    }
  }
}
