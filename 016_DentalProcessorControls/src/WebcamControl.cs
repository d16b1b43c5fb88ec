/*
 * Shows a live webcam preview in a WPF control through AForge DirectShow capture and saves JPEG
 * snapshots into a folder. Construction lists the video input devices. With one device, that
 * device starts at once. With several, one toggle button is built per device, and checking a
 * button stops the running camera and starts the chosen one. Each preview frame is cloned into the
 * shared _current bitmap under _threadSyncObject on the capture thread, then turned into a frozen
 * BitmapSource on the dispatcher, and isProcessed drops frames while a conversion is pending.
 * Snapshots come from the device's snapshot trigger or from _current, are saved under a numbered
 * name, and then SnapshotDelegate is raised on the dispatcher.
 */
using DentalBaseDotNet;
using DentalData;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace DentalProcessorControls
{
    public partial class WebcamControl : UserControl, IDisposable
    {
        private Scene _scene;
        private string _pathForSavingSnapshots;
        private string _filenamePrefix;
        /// <summary>
        /// The postfix may contain "%n", which TakeSnapshot replaces with a three-digit counter to
        /// build each filename.
        /// </summary>
        private string _filenamePostfix;
        /// <summary>
        /// The one started device. It stays null until InitializeCamera runs and is set back to
        /// null by FreeWebcam once a running device is stopped.
        /// </summary>
        private AForge.Video.DirectShow.VideoCaptureDevice _currentCamera;

        //--------------------------------------

        private List<ToggleButton> _cameras;
        /// <summary>
        /// Maps each selector button back to the device that checking it starts.
        /// </summary>
        private Dictionary<ToggleButton, AForge.Video.DirectShow.FilterInfo> _cameraDictionary;

        //--------------------------------------

        private bool isDisposed = false;
        /// <summary>
        /// Name of the last initialized device, added to the "unable to take picture" notification.
        /// </summary>
        private string _webcamName;

        /// <summary>
        /// Once set, frame and snapshot callbacks and queued dispatcher work return without doing
        /// anything.
        /// </summary>
        private bool closing = false;

        /// <summary>
        /// Latest cloned preview frame, owned by this control. Each accepted frame disposes and
        /// replaces it, and the take-image button saves it. Read and replaced under
        /// _threadSyncObject.
        /// </summary>
        private Bitmap _current = null;
        /// <summary>
        /// False from the moment a frame is accepted until the dispatcher work for it finishes. It
        /// is written on both the capture thread and the dispatcher thread, hence volatile.
        /// </summary>
        private volatile bool isProcessed = true;
        private object _threadSyncObject = new object();

        /// <summary>
        /// Receives the saved path and the counter value. The returned bool is not read here.
        /// </summary>
        public delegate bool SnapshotEventDelegateHandler(string filename, int number);
        public SnapshotEventDelegateHandler SnapshotDelegate = null;

        private long frameImageSyncCounter = 0;
        /// <summary>
        /// frameno counts accepted frames and drives the forced collection on every tenth one.
        /// dropped counts frames skipped while busy.
        /// </summary>
        private int frameno = 0;
        private int dropped = 0;

        //----------------------------------------

        public WebcamControl()
        {
            InitializeComponent();

            _cameras = new List<ToggleButton>();
            _cameraDictionary = new Dictionary<ToggleButton, AForge.Video.DirectShow.FilterInfo>();           
            // Camera setup writes to frameholder, the guide lines and the buttons panel, so it
            // must run after InitializeComponent has created them.
            InitializeCameras();

            DentalConfig.VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// this() runs first, so a camera may already be capturing when the directory check throws.
        /// </summary>
        public WebcamControl(Scene scene, string pathForSavingSnapshots, string filenamePrefix, string filenamePostfix)
            : this()
        {
            this._scene = scene;
            this._pathForSavingSnapshots = pathForSavingSnapshots;
            if(!Directory.Exists(_pathForSavingSnapshots))
            {
                throw new DirectoryNotFoundException("WebcamControl _pathForSavingSnapshots not found");
            }
            this._filenamePrefix = filenamePrefix;
            this._filenamePostfix = filenamePostfix;

        }

        public void Dispose()
        {
            if(!isDisposed)
            {
                // Set before stopping the device so frames still arriving during shutdown are
                // ignored.
                closing = true;
                                
                FreeWebcam();

                if (_current != null)
                {
                    // Disposing under the lock keeps a pending dispatcher conversion or snapshot
                    // from using the bitmap while it is being freed.
                    lock (_threadSyncObject)
                    {
                        _current.Dispose();
                        _current = null;
                    }
                }
                
                isDisposed = true;
            }
        }

        // Returns the image codec info object for the given format
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();

            // Matches on FormatID and returns null when no listed codec has that format.
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Called with _current from the button, which must stay alive, and with a clone from the
        /// snapshot event, which is disposed after saving. A null image only shows a notification,
        /// and no file is written.
        /// </summary>
        public void TakeSnapshot(System.Drawing.Image img, bool disposeImageAfterSaving)
        {
            string filename;

            if(img == null)
            {
                string text = DentalConfig.ConfigBase.Translation["UnableToTakePicture"];
                if(_webcamName != null)
                {
                    text += "\n" + DentalConfig.ConfigBase.Translation["Camera"] + ": " + _webcamName;
                }
                DentalGUIHelper.SolverenNotification.Show(text, "CameraNotYetReady", MessageBoxImage.Hand, true);
                return;
            }

            filename = null;
            // Picks the first unused number. Example: prefix "p_", postfix "%n.jpg", with p_001
            // and p_002 present. The loop tries 001, 002 and 003, then saves p_003.jpg, leaving i
            // at 4, which is the value passed to SnapshotDelegate.
            int i = 1;

            // Holding the lock keeps the frame handler from disposing _current during encoding.
            // The button handler already holds it, and C# lock is re-entrant for the same thread.
            lock (_threadSyncObject)
            {
                if (img.Width == 0 || img.Height == 0)
                {
                    throw new Exception("TakeSnapshot was called on empty image");
                }

                GC.Collect(); //ska finnas med för att GDI objects ska bli ordentligt rensat!
                do
                {
                    filename = _pathForSavingSnapshots + "\\" + _filenamePrefix + _filenamePostfix.Replace("%n", i.ToString("000"));
                    i++;
                } while (File.Exists(filename));

                EncoderParameters eps = new EncoderParameters(1);
                // JPEG quality comes from the application settings as a long encoder parameter.
                eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)DentalData.Config.ApplicationSettings.WebcamJpegEncoderQuality);
                ImageCodecInfo imageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                if (imageCodecInfo == null)
                {
                    throw new Exception("GetEncoder failed");
                }
                img.Save(filename, imageCodecInfo, eps);

                if(disposeImageAfterSaving)
                {
                    img.Dispose();
                }
            }

            // Raised asynchronously on the dispatcher after the file is written, so a handler may
            // touch UI even when the snapshot came from the capture thread.
            if (SnapshotDelegate != null)
            {
                this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate
                {
                    SnapshotDelegate.Invoke(filename, i);
                }), new object[] { });
            }
        }

        private void InitializeCameras()
        {
            // Zero devices shows a notification. One device is started directly with no buttons.
            // Several devices get buttons, and the first is checked.
            AForge.Video.DirectShow.FilterInfoCollection videosources = new AForge.Video.DirectShow.FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);

            if (videosources != null)
            {
                if (videosources.Count < 1)
                {
                    //No cameras
                    DentalGUIHelper.SolverenNotification.Show("SorryNoCameraFound");
                    return;
                }

                if (videosources.Count == 1)
                {
                    //If there is only one camera - skip selection alternative and initialize it directly.
                    InitializeCamera(videosources[0]);
                    return;
                }

                //multiple cameras found. Add buttons and pick first one.
                AddWebcamButtons(videosources);
                // Setting IsChecked raises Checked, whose handler starts device 0.
                _cameras[0].IsChecked = true;
            }
        }

        private void InitializeCamera(AForge.Video.DirectShow.FilterInfo fi)
        {

            _webcamName = fi.Name;

            // ProvideSnapshots enables the separate snapshot stream used by the alternative
            // retrieval path.
            _currentCamera = new AForge.Video.DirectShow.VideoCaptureDevice(fi.MonikerString);
            _currentCamera.ProvideSnapshots = true;

            try
            {
                //We're not interested in the preview resolution, but the resolution of the saved image - set max resoultion
                if (_currentCamera.VideoCapabilities.Length > 0)
                {
                    // Packs "width;index" into one string. The strict > keeps the first capability
                    // among equal widths. Widths 640, 1280, 1280 give "1280;1", so index 1 is
                    // selected.
                    string highestSolution = "0;0";
                    for (int i = 0; i < _currentCamera.VideoCapabilities.Length; i++)
                    {

                        if (_currentCamera.VideoCapabilities[i].FrameSize.Width > Convert.ToInt32(highestSolution.Split(';')[0]))
                        {
                            highestSolution = _currentCamera.VideoCapabilities[i].FrameSize.Width.ToString() + ";" + i.ToString();
                        }
                    }

                    _currentCamera.VideoResolution = _currentCamera.VideoCapabilities[Convert.ToInt32(highestSolution.Split(';')[1])];

                    //Preview    
                    frameholder.Width = 480;
                    // The preview is 480 wide with height scaled by the capture aspect: 1920x1080
                    // gives 1080*480/1920 = 270.
                    frameholder.Height = _currentCamera.VideoResolution.FrameSize.Height * frameholder.Width / _currentCamera.VideoResolution.FrameSize.Width;

                    CondyleVerticalLeft.Y2 = frameholder.Height;
                    CondyleVerticalRight.Y2 = frameholder.Height;
                    VerticalCenter.Y2 = frameholder.Height;

                    // The vertical guides span the full preview height, and the occlusion line
                    // sits at two thirds of it: 270*2/3 = 180.
                    OcclusionPlane.Y1 = frameholder.Height * 2 / 3;
                    OcclusionPlane.Y2 = frameholder.Height * 2 / 3;
                }
            }
            catch (Exception x)
            {
                // A failure while reading capabilities is shown in a message box, and capture
                // still starts below at the device's default resolution.
                DentalConfig.SolverenMessageBox.Show(x.ToString());
            }

            // Removing before adding leaves each handler attached once.
            _currentCamera.NewFrame -= new AForge.Video.NewFrameEventHandler(videoSource_NewFrame);
            _currentCamera.NewFrame += new AForge.Video.NewFrameEventHandler(videoSource_NewFrame);
            _currentCamera.SnapshotFrame -= new AForge.Video.NewFrameEventHandler(videoSource_SnapshotFrame);
            _currentCamera.SnapshotFrame += new AForge.Video.NewFrameEventHandler(videoSource_SnapshotFrame);
            // Starts the capture thread that raises NewFrame and SnapshotFrame.
            _currentCamera.Start();

            
        }

        private void FreeWebcam()
        {
            // Acts only on a running device. SignalToStop returns without waiting, so a frame may
            // still arrive afterwards, which the closing flag and null checks tolerate.
            if (_currentCamera != null && _currentCamera.IsRunning)
            {
                _currentCamera.SignalToStop();
                _currentCamera.NewFrame -= new AForge.Video.NewFrameEventHandler(videoSource_NewFrame);
                _currentCamera.SnapshotFrame -= new AForge.Video.NewFrameEventHandler(videoSource_SnapshotFrame);
                _currentCamera = null;
            }
        }

        private void AddWebcamButtons(AForge.Video.DirectShow.FilterInfoCollection videosources)
        {
            ToggleButton camButton;
            for (int i = 0; i < videosources.Count; i++)
            {
                int buttonSize = 0;

                // Buttons shrink from 40 to 30 when more than three devices are found.
                if (videosources.Count > 3)
                {
                    buttonSize = 30;
                }
                else
                {
                    buttonSize = 40;
                }

                AForge.Video.DirectShow.FilterInfo fi = videosources[i];

                camButton = this.WebcamButton(videosources[i], i, buttonSize);
                _cameras.Add(camButton);
                _cameraDictionary[camButton] = fi;
                buttons.Children.Add(camButton);
            }
        }

        private ToggleButton WebcamButton(AForge.Video.DirectShow.FilterInfo fi, int no, int size)
        {
            ToggleButton webcamButton = new ToggleButton();
            webcamButton.Name = "webcam" + no;
            webcamButton.ToolTip = fi.Name;
            webcamButton.Margin = new Thickness(0,
                                                        0,
                                                        4,
                                                        0);
            webcamButton.Height = size;
            webcamButton.Width = size;

            System.Windows.Controls.Image imgFLX = new System.Windows.Controls.Image();
            imgFLX.Name = "CameraIcon";
            imgFLX.Height = 32;
            imgFLX.Width = 32;
            webcamButton.Content = imgFLX;

            // Only Checked is handled, so unchecking a button does not stop its camera.
            webcamButton.Checked += new RoutedEventHandler(webcamButton_Checked);
            return webcamButton;
        }

        //---------------------------------------
        // Webkamera manipulation
        //---------------------------------------
        private void buttonTakeImage_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot path needs a device with snapshots enabled, at least one snapshot
            // capability and the setting turned on. SimulateTrigger makes the device deliver a
            // frame to videoSource_SnapshotFrame. Otherwise the latest preview frame is saved.
            if (_currentCamera != null && _currentCamera.ProvideSnapshots && _currentCamera.SnapshotCapabilities.Length > 0 && DentalData.Config.ApplicationSettings.WebcamUseAlternativeImageRetrievalMethod)
            {
                _currentCamera.SimulateTrigger();
            }
            else
            {
                if (_currentCamera != null)
                {
                    System.Drawing.Image img;

                    // The lock stays held across TakeSnapshot so _current cannot be disposed while
                    // it is encoded. Before the first frame it is null, which TakeSnapshot
                    // reports.
                    lock (_threadSyncObject)
                    {
                        img = this._current;
                        this.TakeSnapshot(img, false);
                    }
                }
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            closing = true;
            Window.GetWindow(this).Close();
        }

        //Real time video -NOT THE SNAPSHOT- display
        private void videoSource_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            if (closing)
            {
                return;
            }
            
            // While the previous frame is still being converted on the dispatcher, the new one is
            // dropped and disposed unless it is the same object as _current.
            if (!isProcessed)
            {
                Console.WriteLine("DROPPING FRAME!");
                dropped++;
                if (!object.ReferenceEquals(eventArgs.Frame, this._current))
                {
                    eventArgs.Frame.Dispose();
                }
                else
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                return;
            }

            // Reading Width only probes whether the frame is usable. A failure breaks into an
            // attached debugger and processing continues.
            try
            {
                var width = eventArgs.Frame.Width;
            }
            catch (Exception)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }

            // Marked busy before queuing work so later frames are dropped until the dispatcher
            // finishes.
            this.isProcessed = false;
            this.frameno += 1;
            Console.WriteLine("frameno=" + this.frameno + "dropped=" + dropped);
            if (_current != null)
            {
                lock (_threadSyncObject)
                {
                    _current.Dispose();
                    _current = null;
                }
            }
            Bitmap imgToDisplay = null;

            lock (_threadSyncObject)
            {
                // The clone gives the control its own bitmap, independent of the event's frame,
                // which is disposed right after.
                this._current = (System.Drawing.Bitmap)eventArgs.Frame.Clone();
                eventArgs.Frame.Dispose();
                imgToDisplay = this._current;
            }


            // Conversion is queued on the UI thread, and the capture thread returns immediately.
            this.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                if (closing)
                {
                    return;
                }
 
                System.Windows.Media.Imaging.BitmapSource bitmapSource= null;

                IntPtr bmpPt;

                lock (_threadSyncObject)
                {
                    if(_current != null)
                    {
                        // If _current has been replaced since queuing, this bitmap is no longer
                        // current and is disposed without display.
                        bool isStale = !object.ReferenceEquals(imgToDisplay, this._current);
                        if(isStale)
                        {
                            imgToDisplay.Dispose();
                            return;
                        }
                    }

                    if (imgToDisplay != null)
                    {
                        ///////////////////////////////////
                        //Get the data in BitmapSource format
                        bmpPt = imgToDisplay.GetHbitmap();
                        if (bmpPt.ToInt64() != 0)
                        {
                            try
                            {
                                // Freezing makes the BitmapSource read-only and usable across
                                // threads. The helper registers 1048576 bytes of memory pressure
                                // for it.
                                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bmpPt, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                                DentalGUIHelper.BitmapMemoryUtility.AddMemoryPressure(bitmapSource, 1048576);
                                bitmapSource.Freeze();
                            }
                            catch (Exception)
                            {
                                //Sometimes this bitmapsource conversion fails. We get the next frame anyway so... ingore i guess
                            }
                            DeleteObject(bmpPt);
                        }
                        //////////////////////////////////

                        if (!object.ReferenceEquals(imgToDisplay, this._current))
                        {
                            //this._current är null här men imgToDisplay lever ändå just nu varpå minne läcker...
                            imgToDisplay.Dispose();
                        }
                    }
                }

                // The preview changes only when conversion produced a source. On frames 10, 20, 30
                // and so on, a collection is forced.
                if(bitmapSource != null)
                {
                    frameholder.Source = bitmapSource;
                    if (frameno % 10 == 0)
                    {
                        GC.Collect(); //Ska finnas med för att automatiskt rensa upp av GDI objekt, som annars ligger kvar i sekunder innan de blir städade annars och det märks på varannan frame
                    }
                }

                // Reopens the handler for the next frame, including when conversion failed.
                this.isProcessed = true;
            }), new object[] { });

        }

        //Snapshot -NOT THE VIDEO FEED- taken
        private void videoSource_SnapshotFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            if (closing)
            {
                return;
            }
            this.TakeSnapshot(eventArgs.Frame.Clone() as System.Drawing.Image, true);  
        }

        /// <summary>
        /// Stops the running camera, starts the device mapped to the sender and unchecks the other
        /// buttons. Unchecking raises no Checked event, so this does not recurse.
        /// </summary>
        void webcamButton_Checked(object sender, RoutedEventArgs e)
        {
            FreeWebcam();

            foreach (ToggleButton tb in this._cameras)
            {
                if (object.ReferenceEquals(sender, tb))
                {
                    InitializeCamera(_cameraDictionary[sender as ToggleButton]);
                }
                else
                {
                    tb.IsChecked = false;
                }
            }

        }

        /// <summary>
        /// Frees the GDI bitmap handle returned by GetHbitmap in the frame handler.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

    }
}
