/*
 * Runs a panel where the user chooses the STL files that the upper and lower model scans are saved
 * to. PrepareControlAction records and then hides the visibility of every jaw part, prepares the
 * processor, fills the path labels from the model-scan parts and sets the UpperEnabled and
 * LowerEnabled bindings. The two save-as handlers write a newly chosen path into the processor's
 * UpperPath or LowerPath. Accept finalizes the processor's action and Reject undoes it, and both
 * then dispose the control, which restores the visibility that PrepareControlAction recorded.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using Microsoft.Win32;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace DentalProcessorControls
{
    public partial class ModelDigitalWaxupProcessorControl : IProcessorControl
    {
        private IProcessor _processor;
        /// <summary>
        /// Guards Dispose so the visibility restore and base.Dispose run only on the first call.
        /// </summary>
        private bool disposed = false;
        private bool _lowerEnabled;
        private bool _upperEnabled;
        /// <summary>
        /// Full paths start as each scan part's SaveFileName and are replaced by whatever the user
        /// picks in the save dialog; the labels show only the file name, with the full path in the
        /// tooltip.
        /// </summary>
        private string pathLower;
        private string pathUpper;
        /// <summary>
        /// DataContext is this control, so the change notification raised here is what updates the
        /// XAML bindings that enable or disable each jaw's controls.
        /// </summary>
        public bool UpperEnabled
        {
            get { return _upperEnabled; }
            set { _upperEnabled = value; RaisePropertyChanged("UpperEnabled"); }
        }
        public bool LowerEnabled
        {
            get { return _lowerEnabled;  }
            set{ _lowerEnabled = value; RaisePropertyChanged("LowerEnabled"); }
        }

        /// <summary>
        /// The setter uses an explicit cast, so assigning any processor of another type throws
        /// InvalidCastException, while null passes through.
        /// </summary>
        public override IProcessor Processor { get => _processor; set => _processor = (ModelDigitalWaxupProcessor)value; }
        private ModelDigitalWaxupProcessor ModelDigitalWaxupProcessor { get => (ModelDigitalWaxupProcessor)Processor; }

        public ModelDigitalWaxupProcessorControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            // Each part's current visibility is saved before it is hidden, so that Dispose can put
            // it back.
            foreach (ToothPart part in GetJaw().AllParts)
            {
                SaveVisibilityFlag(part, false);
                part.Visible = false;
            }

            Processor.PrepareAction();

            Jaw jaw = GetJaw();

            bool lower = false;
            bool upper = false;

            // Labels are cleared first so that a jaw without a scan part for one side shows an
            // empty path instead of a stale one.
            upperJawPathTextBlock.Text = "";
            lowerJawPathTextBlock.Text = "";
            upperJawPathTextBlock.ToolTip = "";
            lowerJawPathTextBlock.ToolTip = "";

            foreach (ToothPart part in jaw.AllPartsOfType(ToothPartType.ModelScan))
            {
                // IsLower and IsUpper are read through .Value, so every model-scan part is
                // expected to carry a value for them.
                if (part.IsLower.Value)
                {
                    // Enabled when the save-only-with-reconstructions setting is off, or when the
                    // jaw models this side. For example, setting on and LowerModeling false gives
                    // false. If several lower scans exist, the last one sets the path.
                    lower = !Config.ApplicationSettings.DigitalWaxupModelSaveOnlyModelWithReconstructions || jaw.LowerModeling;
                    pathLower = part.SaveFileName;
                    lowerJawPathTextBlock.Text = System.IO.Path.GetFileName(pathLower);
                    lowerJawPathTextBlock.ToolTip = pathLower;
                }
                else if (part.IsUpper.Value)
                {
                    upper = !Config.ApplicationSettings.DigitalWaxupModelSaveOnlyModelWithReconstructions || jaw.UpperModeling;
                    pathUpper = part.SaveFileName;
                    
                    upperJawPathTextBlock.Text = System.IO.Path.GetFileName(pathUpper);
                    upperJawPathTextBlock.ToolTip = pathUpper;
                }

            }
            // Assigned once after the loop, so each binding sees only the final result.
            LowerEnabled = lower;
            UpperEnabled = upper;
            // Collapses the last Image in the prototype warning overlay's panel, when such an
            // overlay and image exist.
            if (prototypeOverlay.Overlay is var pro1 && pro1 != null)
            {
                PrototypeWarningOverlay prObverlay = (PrototypeWarningOverlay)pro1;
                if ((prObverlay.Content as System.Windows.Controls.Panel).Children.OfType<System.Windows.Controls.Image>().LastOrDefault() is var img && img != null)
                {
                    img.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

        }
        public override bool Accept()
        {
            using (new HourGlassHolder())
            {
                Processor.FinalizeAction();
            }
            // Dispose runs after the hourglass scope has ended, and it restores part visibility
            // whether or not finalizing changed anything.
            Dispose();
            return true;
        }

        public override bool Reject()
        {
            using (new HourGlassHolder())
            {
                Processor.UndoAction();
            }
            Dispose();
            return true;
        }
        /// <summary>
        /// Swaps in the given processor and runs the full preparation again, which re-hides the
        /// parts and rereads the paths.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            Processor = processor;
            PrepareControlAction();
        }
        private async void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            // Delegates to the host dialog, which is expected to be a ControlHostDialog; the host
            // then calls Accept on this control.
            await ((ControlHostDialog)IProcessorControlHostExternal).Accept(true);
        }
        private async void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            await ((ControlHostDialog)IProcessorControlHostExternal).Reject(true);
        }

        private void OnUpperSaveButtonClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fd = new SaveFileDialog();
            fd.Filter = "STL files (*.stl)|*.stl"; 
            // The dialog opens on the current file's name and folder; the path changes only when
            // the dialog returns true, so cancelling keeps the old path.
            fd.FileName = System.IO.Path.GetFileName(pathUpper);
            fd.InitialDirectory = System.IO.Path.GetDirectoryName(pathUpper);
            bool? result = fd.ShowDialog();
            if (result == true) 
            {
                pathUpper = fd.FileName;
                upperJawPathTextBlock.Text = System.IO.Path.GetFileName(pathUpper);
                upperJawPathTextBlock.ToolTip = pathUpper;
                ModelDigitalWaxupProcessor.UpperPath = pathUpper;
            }
        }
        private void OnLowerSaveButtonClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fd = new SaveFileDialog();
            fd.Filter = "STL files (*.stl)|*.stl";
            fd.FileName = System.IO.Path.GetFileName(pathLower);
            fd.InitialDirectory = System.IO.Path.GetDirectoryName(pathLower);
            bool? result = fd.ShowDialog();
            if (result == true)
            {
                pathLower = fd.FileName;
                lowerJawPathTextBlock.Text = System.IO.Path.GetFileName(pathLower);
                lowerJawPathTextBlock.ToolTip = pathLower;
                ModelDigitalWaxupProcessor.LowerPath = pathLower;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            // Visibility is restored only on an explicit dispose (disposing true), not from a
            // finalizer path.
            if (disposing)
            {
                foreach (ToothPart part in GetJaw().AllParts)
                {
                    RestoreVisibilityFlag(part);
                }
            }
            disposed = true;

            base.Dispose(disposing);
        }
    }
}
