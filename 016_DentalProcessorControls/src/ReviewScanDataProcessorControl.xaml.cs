/*
 * Hosts a ReviewScanDataProcessor whose view is bound through DataContext and offers buttons that
 * open other processors in a separate tool window. OpenProcessorCommand asks the review processor
 * to create a processor and control, wraps them in a ControlHostDialog inside a DentalToolWindow,
 * and keeps that window in _OpenedToolWindow. Before opening a new processor, it accepts any one
 * already open. Accepting or rejecting this control first accepts or rejects the hosted dialog,
 * then finalizes or undoes the review processor. Dispose closes the tool window and clears the
 * processor. Image_Loaded frames or tints menu icons from configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalGUIHelper;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors;
using System.Threading.Tasks;
using DentalProcessors.Views;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ReviewScanDataProcessorControl.xaml
    /// </summary>
    public partial class ReviewScanDataProcessorControl : IProcessorControl
    {
        private ReviewScanDataProcessor m_processor;

        /// <summary>
        /// Becomes true after the first tool window has been placed beside the main window. Later
        /// windows keep the position reloaded from file.
        /// </summary>
        private Boolean _alreadyOpenedTool;
        private DentalToolWindow _OpenedToolWindow;
        /// <summary>
        /// True while OpenProcessorControl runs. The dialog's close callback reads it to decide
        /// whether to reset the radio selection to rbNoSelection.
        /// </summary>
        private Boolean _processing;

        private RelayCommand _OpenProcessorCommand;

        public ReviewScanDataProcessorControl()
        {
            this.InitializeComponent();
        }

        
        public override IProcessor Processor
        {
            get { return this.m_processor; }
            set 
            { 
                this.m_processor = (ReviewScanDataProcessor)value;
                // XAML bindings resolve against the processor. Assigning null in Dispose also
                // clears the DataContext.
                DataContext = Processor;
            }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            // Reattaching repeats the preparation, so the processor's PrepareAction runs again for
            // the reused instance.
            PrepareControlAction();
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            m_processor.PrepareAction();
        }

        protected override void Dispose(Boolean disposing)
        {
            // Once the finally block below has cleared Processor, any later Dispose returns here
            // without touching the window or calling base.Dispose.
            if (this.Processor == null || this.GetScene() == null)
                return;

            try
            {
                if (_OpenedToolWindow != null)
                {
                    _OpenedToolWindow.Close();
                    _OpenedToolWindow = null;
                }

                base.Dispose(disposing);
            }
            finally
            {
                // Runs even if closing the window or base.Dispose throws, so the processor
                // reference is always dropped.
                this.Processor = null;
            }
        }

        public async override Task<bool> RejectAsync()
        {
            if ((_OpenedToolWindow != null) && (_OpenedToolWindow.Control != null))
            {
                var host_dialog = _OpenedToolWindow.Control as ControlHostDialog;
                if (host_dialog != null)
                    await host_dialog.Reject(true, false);
            }

            // UndoAction runs whatever the hosted dialog's Reject returned.
            m_processor.UndoAction();

            return true;
        }

        public async override Task<bool> AcceptAsync()
        {
            if ((_OpenedToolWindow != null) && (_OpenedToolWindow.Control != null))
            {
                var host_dialog = _OpenedToolWindow.Control as ControlHostDialog;
                if (host_dialog != null)
                    await host_dialog.Accept(true, false);
            }

            // FinalizeAction runs whatever the hosted dialog's Accept returned.
            m_processor.FinalizeAction();

            return true;
        }

        /// <summary>
        /// Returns null when no tool window is open or when its Control is not a ControlHostDialog.
        /// </summary>
        private ControlHostDialog OpendedControlHostDialog
        {
            get
            {
                if (_OpenedToolWindow == null) return null;

                return _OpenedToolWindow.Control as ControlHostDialog;
            }
        }

        #region Command Handling

        public ICommand OpenProcessorCommand
        {
            get
            {
                if (_OpenProcessorCommand == null)
                    _OpenProcessorCommand = new RelayCommand(OpenProcessorControl, o => true);

                return _OpenProcessorCommand;
            }
        }

        private async void OpenProcessorControl(Object o)
        {
            try
            {
                // because of the async/await _processing would be true when clicking multiple times on the button
                var pi = o as DentalProcessorInfo;

                _processing = true;

                if (_OpenedToolWindow != null)
                {
                    bool onlyCloseProcessor = false;
                    //if ControlHost then check if it's the required processor
                    var host_dialog = _OpenedToolWindow.Control as ControlHostDialog;
                    if (host_dialog != null)
                        if (host_dialog.Control != null)
                            if (host_dialog.Control.Processor != null)
                                onlyCloseProcessor = host_dialog.Control.Processor.GetType() == pi.Type;
                    // With _processing false, a close callback that runs during the Accept below
                    // sets rbNoSelection, deselecting the button.
                    if (onlyCloseProcessor)
                        _processing = false;//the selection shall not be changed because it's the same control again

                    if (OpendedControlHostDialog != null)
                        if (!await OpendedControlHostDialog.Accept(true, false))
                            return;
                    if (onlyCloseProcessor)
                        return;
                }

                var plist = m_processor.CreateProcessorAndControl(pi);

                DentalCADWindow dentalCADWindow = Application.Current.MainWindow as DentalCADWindow;

                 // The title key is the processor type's full name plus ".Title", because
                 // concatenating a Type with a string uses Type.ToString().
                 var dparams = new DentalToolWindowParameters(new ControlHostDialog(plist, true, (s, args) =>
                 {
                     // The close callback disposes the window and clears the field. While a new
                     // processor is being opened, _processing stays true, so the radio selection
                     // is not reset to none.
                     if (_OpenedToolWindow != null)
                     {
                         _OpenedToolWindow.Dispose();

                         _OpenedToolWindow = null;
                         if (!_processing && rbNoSelection != null)
                             rbNoSelection.IsChecked = true;
                     }
                 }, this), ConfigBase.Translation[plist.Processor.GetType() + ".Title"]);
                 

                _OpenedToolWindow = dentalCADWindow.OpenToolWindow(dparams);
                // The keyword names the stored position, and the reload restores where this tool
                // window was last placed.
                _OpenedToolWindow.KeywordWindowPosition = "ReviewScanDataTool";
                _OpenedToolWindow.PositionRememberingWindow_ReloadFromFile();

                // Only the first time, the window's left edge goes at the main window's right
                // edge: Left 100 and Width 800 give 900, aligned to the main window's top.
                if (!_alreadyOpenedTool)
                {
                    Window mainWindow = Window.GetWindow(this);
                    _OpenedToolWindow.Left = mainWindow.Left + mainWindow.Width;
                    _OpenedToolWindow.Top = mainWindow.Top;
                    _alreadyOpenedTool = true;
                }
            }
            finally
            {
                // Reset in finally, so an early return or an exception never leaves the flag set
                // for the next close callback.
                _processing = false;
            }
        }

        #endregion

        
        /// <summary>
        /// The image's Tag holds a range string used as a color key. The icon is left unchanged if
        /// its source is not a BitmapSource or cannot be converted.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            var img = sender as Image;
            var range = img.Tag as string;
            var bs = img.Source as System.Windows.Media.Imaging.BitmapSource;
            if (bs == null)
                return;

            System.Drawing.Bitmap bitmap = IconProvider.BitmapWPFToBitmap(bs);
            if (bitmap == null)
                return;

            uint numberOfColors = DentalData.Config.ApplicationSettings.MenuIconFrameColorCount;

            // A nonzero frame color count selects framed icons. Zero falls through to optional
            // colorizing.
            if (numberOfColors > 0)
            {
                System.Drawing.Color color;

                if (numberOfColors == 1)
                    color = DentalData.Config.ColorParams.GetColor("IconBackgroundMultiColor.0");
                else
                {
                    // The string hash modulo the count picks a palette slot; a hash of 7 with 3
                    // colors gives "IconBackgroundMultiColor.1". A color configured under the
                    // range name itself overrides that palette color.
                    string name = "IconBackgroundMultiColor." +
                                  ((ulong) DentalData.Config.ColorParams.GetStringHashForColorIndices(range)%
                                   numberOfColors);
                    System.Drawing.Color defaultColor = DentalData.Config.ColorParams.GetColor(name);
                    color = DentalData.Config.ColorParams.GetColor(range, defaultColor);
                }

                img.Source = ImageHelper.ToBitmapSource(bitmap = ConfigBase.Icon.AddFrameToIcon(bitmap,
                                                                                                DentalData.Config.
                                                                                                    ApplicationSettings
                                                                                                    .
                                                                                                    MenuIconFrameWidth,
                                                                                                color, true)) as ImageSource;
                // Returning here means a framed icon is never also colorized.
                return;
            }

            // Colorizing applies only when no frame colors are configured and the setting is
            // enabled.
            if (DentalData.Config.ApplicationSettings.ColorizeMenuIcons)
            {
                img.Source = ImageHelper.ToBitmapSource(bitmap = ConfigBase.Icon.ColorizeIcon(bitmap,
                                                                                              DentalData.Config.ColorParams
                                                                                                               .GetColor(
                                                                                                                   "MenuIconColor")));
            }
        }
        
    }
}
