/*
 * Connects a smile design step of a processor workflow to a separate tool window. Preparing or
 * reattaching starts the processor's action and zooms to the first jaw image, and Accept and
 * Reject pass the outcome on to FinalizeAction or UndoAction. The start button opens the tool
 * window, disables itself and keeps the window's view. Closing the window enables the button again
 * and marks the control terminated if the view asked for it. Dropped picture files or clipboard
 * images are filtered here and, after the window is opened, handed to that view.
 */
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Windows.Controls;
using System.IO;
using DentalProcessors;
using System;
using WPFToothSelectionControlv2;
using DentalConfig;
using System.Windows.Forms;
using WPFToothSelectionControlv2.UserControls;

namespace DentalProcessorControls
{
    public partial class StartSmileDesignProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {
        private StartSmileDesignProcessor _processor;
        private DentalToolWindow _toolWindow;
        private SmileDesignView _control;

        public override IProcessor Processor
        {
            get { return _processor; }
            // A processor of any other type makes this cast throw InvalidCastException, while null
            // is stored as is.
            set { _processor = (StartSmileDesignProcessor)value; }
        }

        public StartSmileDesignProcessorControl()
        {
            InitializeComponent();
        }

        public override void PrepareControlAction()
        {
            if (_processor == null) { return; }
            _processor.PrepareAction();

            // Zoom in Smile and Retracted Images, if they are set
            List<Image2DPart> sdImages = SmileDesignView.GetJawImagesSmileDesignFirstThenRetractedThenAllOthers(GetJaw());
            // Index 0 is a smile design image when there is one, otherwise a retracted image,
            // otherwise any other jaw image; an empty list leaves the view unchanged.
            if (sdImages.Count > 0) { sdImages[0].ZoomToImage(true); }
        }

        public override void ReattachExistingProcessor(IProcessor processor)
        {
            _processor = (StartSmileDesignProcessor)processor;
            // Reattaching runs preparation again, so the new processor's action starts and the
            // zoom is repeated.
            PrepareControlAction();
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooking the Closed handler keeps a window that closes after disposal from calling
            // back into this control.
            if (_toolWindow != null)
            {
                _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                _toolWindow = null;
            }

            base.Dispose(disposing);
        }

        public override bool Accept()
        {
            if (_processor != null)
            {
                _processor.FinalizeAction();
            }
            // Returns true whether or not a processor is set.
            return true;
        }

        public override bool Reject()
        {
            if (_processor != null)
            {
                _processor.UndoAction();
            }
            return true;
        }

        private void StartSmileDesign_Click(object sender, RoutedEventArgs e)
        {
            DentalCADWindow window = DentalCADWindow as DentalCADWindow;
            // Nothing opens unless the control is hosted in a DentalCADWindow, and the button
            // stays enabled.
            if (window == null) { return; }

            _toolWindow = window.ShowSmileDesign(false);
            if (_toolWindow == null) { return; }

            _toolWindow.Closed -= SmileDesignToolWindow_Closed; //falls wir hier zweimal landen, um mehrfaches Anhängen zu vermeiden...
            _toolWindow.Closed += SmileDesignToolWindow_Closed;
            // The button stays disabled while the window is open, until
            // SmileDesignToolWindow_Closed enables it again.
            buttonStart.IsEnabled = false;

            _control = _toolWindow.Control as SmileDesignView;
        }

        private void SmileDesignToolWindow_Closed(object sender, EventArgs e)
        {
            bool terminated = false;
            // The view's flag is read before the window reference is dropped and only counts if a
            // SmileDesignView was captured.
            if (_control != null) { terminated = _control.TerminateStartSmileDesignProcessor; }

            if (_toolWindow != null)
            {
                _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                _toolWindow = null;
            }
            buttonStart.IsEnabled = true;
            if (terminated) { base.Terminated = true; }
        }

        #region ICanDropFilesToMainWindow interface members

        public bool CanDropFiles<T>(ref IList<T> loadableFiles)
        {
            if (typeof(T) == typeof(FileInfo))
            {
                IEnumerable<string> allowedExtensions = ExtensionManager.GetExtensionsForPictures();
                var listFiles = (loadableFiles as List<FileInfo>);
                // RemoveAll changes the caller's list in place; fi.Extension keeps its dot, so
                // "Photo.JPG" is looked up as ".jpg".
                listFiles.RemoveAll(fi => !allowedExtensions.Contains(fi.Extension.ToLowerInvariant()));

                // The ref parameter is replaced with a new list that holds only the kept files.
                loadableFiles = listFiles.Cast<T>().ToList();

                return (loadableFiles.Count > 0);
            }
            if (typeof(T) == typeof(ClipboardImageInfo))
            {
                // For clipboard input the list is left untouched, and the answer depends only on
                // whether the clipboard holds an image now.
                return System.Windows.Forms.Clipboard.ContainsImage();
            }

            return false;
        }

        public void DropFiles<T>(IList<T> loadableFiles)
        {
            // The click path opens the window and sets _control before the files are passed on.
            StartSmileDesign_Click(null, null);
            _control.DropFiles(loadableFiles);
        }

        public bool CanDropFiles(ref IList<FileInfo> loadableFiles,
            out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
        {
            allowMultipleSelection = true;
            // Uses the generic overload with T as FileInfo, which reduces the list to picture
            // files.
            var res = CanDropFiles(ref loadableFiles);
            if (res)
            {
                // Each kept file becomes one entry that targets this control's type and loads only
                // as a smile design image.
                dragDropInfos = loadableFiles.Select(fi => new DragDropInfo
                {
                    FileInfo = fi,
                    DropTarget = this.GetType(),
                    PossiblePartTypes = new List<ToothPartType>() { ToothPartType.SmileDesignImage },
                    LoadAsPartType = ToothPartType.SmileDesignImage,
                }).ToList();
            }
            else { dragDropInfos = null; }

            return res;
        }

        public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
