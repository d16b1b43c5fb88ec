using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AForge.Video;
using AForge.Video.DirectShow;
using welnodor.Maintenance;
using GalaSoft.MvvmLight;
using System.Linq;
using DentalData.Config;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Drawing.Image;

namespace DentalProcessorControls
{
  public class WebcamViewModel : ViewModelBase
  {
    private readonly string _moniker;
    private VideoCaptureDevice _cameraDevice;
    private Task<Bitmap> _snapshotTask;
    private Bitmap _snapshot;
    private Bitmap _current;
    private volatile bool _isProcessing;
    private int _frameCount;
    private SemaphoreSlim _currentLock = new SemaphoreSlim(1);

    public WebcamViewModel(string moniker, string name)
    {
      _moniker = moniker;
      Name = name;
    }

    public event EventHandler<Bitmap> FrameCaptured;

    public string Name { get; }

    /// <summary>
    /// True between Start and Stop, whether or not frames are flowing.
    /// </summary>
    public bool IsRunning
    {
      get { return !(_cameraDevice is null); }
    }

    public bool IsDeviceReady
    {
      get { return IsRunning && (_frameCount > 0); }
    }

    public string DeviceName
    {
      get { return _cameraDevice.Source; }
    }


    public static WebcamViewModel[] GetAvailableCameras()
    {
      var source = new FilterInfoCollection(FilterCategory.VideoInputDevice);
      return (source?.Cast<FilterInfo>() ?? System.Array.Empty<FilterInfo>())
        .Cast<FilterInfo>()
        .Select(filter => new WebcamViewModel(filter.MonikerString, filter.Name))
        .ToArray();
    }

    private bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string property = "")
    {
      return Set(property, ref field, value);
    }


    private void videoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
    {
      //only if the camera is running
      if (!IsRunning) return;

      // drop frame if we are already processing a frame
      if (_isProcessing)
      {
        if (ReferenceEquals(eventArgs.Frame, _current))
        {
          // `eventArgs.Frame` should be disposed according to AForge
          // We break here to see why AForge did not dispose the frame.
          if (Debugger.IsAttached)
            Debugger.Break();
          return;
        }

        eventArgs.Frame.Dispose();
        return;
      }

      // sometime the AForge video capture hangs and the frame is empty.
      if (eventArgs?.Frame == null || eventArgs.Frame.Size.IsEmpty)

      {
        // We break here to see why the frame is empty and to check if the camera unplugged
        if (Debugger.IsAttached)
          Debugger.Break();
        return;
      }

      _isProcessing = true;
      _frameCount++;
      // The clone outlives the event; the AForge frame is released right away.
      Bitmap current = (Bitmap)eventArgs.Frame.Clone();
      eventArgs.Frame.Dispose();

      if (current != null)
      {
        try
        {
          // The lock is shared with TakeImage, which clones _current under it. The replaced frame
          // is disposed here.
          _currentLock.Wait();
          _current?.Dispose();
          _current = current;
        }
        finally
        {
          _currentLock.Release();
        }

        // Each subscriber gets its own clone and owns it. _current is kept for TakeImage.
        FrameCaptured?.Invoke(this, (Bitmap)current.Clone());
      }

      // ensures that allocated gfx memory is freed by the GC once in a while to ensure a steady memory usage
      // important: do not use GC.Collect() frequently as this can break the UI on hot-plugging cameras
      if (_frameCount % ApplicationSettings.WebcamGCCollectAfterFrames == 0)
        System.GC.Collect();

      // enable frame processing
      _isProcessing = false;
    }

    private void videoSource_SnapshotFrame(object sender, NewFrameEventArgs eventArgs)
    {
      //only if the camera is running
      if (!IsRunning) return;
      var task = Interlocked.Exchange(ref _snapshotTask, null);
      if (task == null) return;
      _snapshot = (Bitmap)eventArgs.Frame.Clone();
      // Starting the task completes the await in TakeImage with the _snapshot set just above.
      task.Start();
    }

    public void Start()
    {
      // start the camera device
      _cameraDevice = new VideoCaptureDevice(_moniker);
      _cameraDevice.ProvideSnapshots = true;
      if (_cameraDevice.VideoCapabilities.Any())
      {
        // set highest resolution
        _cameraDevice.VideoResolution = _cameraDevice.VideoCapabilities.OrderBy(capibility => capibility.FrameSize.Width).Last();
      }
      _cameraDevice.NewFrame -= videoSource_NewFrame;
      _cameraDevice.NewFrame += videoSource_NewFrame;
      _cameraDevice.SnapshotFrame -= videoSource_SnapshotFrame;
      _cameraDevice.SnapshotFrame += videoSource_SnapshotFrame;

      // After a restart IsDeviceReady stays false until the new device delivers a frame.
      _frameCount = 0;
      _cameraDevice.Start();
    }

    public void Stop()
    {
      //stop the device
      if (_cameraDevice != null && _cameraDevice.IsRunning)
      {
        // Note: the device is only signalled to stop instead of calling VideoCaptureDevice.Stop()
        _cameraDevice.SignalToStop();
        _cameraDevice.NewFrame -= videoSource_NewFrame;
        _cameraDevice.SnapshotFrame -= videoSource_SnapshotFrame;

        // drop reference the to camera
        _cameraDevice = null;
      }
    }

    public async Task<Bitmap> TakeImage()
    {
      // check if camera is available
      if (_cameraDevice == null)
      {
        return null;
      }

      // The snapshot path is used only when the device supports snapshots and the setting enables
      // it. Otherwise the latest frame is cloned.
      if ((_cameraDevice.ProvideSnapshots)
        && _cameraDevice.SnapshotCapabilities.Any()
        && ApplicationSettings.WebcamUseAlternativeImageRetrievalMethod)
      {
        var task = new Task<Bitmap>(() => _snapshot);
        _snapshotTask = task;
        _cameraDevice.SimulateTrigger();
        return await task;
      }
      // return current frame
      try
      {
        await _currentLock.WaitAsync();
        // Returns null before the first frame arrives; the caller owns the clone.
        return _current != null ? (Bitmap)_current.Clone() : null;
      }
      finally { _currentLock.Release(); }
    }
  }
}
