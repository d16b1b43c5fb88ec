/*
 * Hosts the nesting step of a processing workflow as a WPF control around a NestingProcessor, an
 * optional embedded nesting GUI and locks on the main viewer. A close request from the GUI goes
 * through NestingGUIClosed, which picks Reject or Accept. Each of these asks the GUI first and
 * frees the processor's nesting meshes only if the GUI agrees. Dispose releases the meshes, viewer
 * locks and GUI, clears Processor, and then returns the main window to its normal state.
 */
#pragma warning disable 108
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using ContextMenusDisabledLock = DentalBaseDotNet.Viewer.ContextMenusDisabledLock;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalHelperLib;
    using DentalProcessorControls.NestingControls;
    using DentalProcessors;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
    using Image = System.Windows.Controls.Image;
    using TextBox = System.Windows.Controls.TextBox;

    public partial class NestingProcessorControl : IProcessorControl
    {
        private NestingProcessor m_processor;

        // GUI parameters
        protected bool m_HasOwnButtonGUI;

        /// <summary>
        /// Use this contol to lock/release the m_MainViewer. This is to suppress the Draw() function.
        /// </summary>
        private SuppressDrawLock m_LockMainViewerDraw;

        /// <summary>
        /// Use this contol to lock/release the ContextMenu of the m_MainViewer.
        /// </summary>
        private ContextMenusDisabledLock m_LockMainViewerContextMenu;

        private SolverenSplashScreen _splashScreen;

        private NestingGUI nestingGUI = null;

        private DentalToolWindow hidingOwnWindow = null;
        private bool hidingWindowDone = false;

        /// <summary>
        /// Re-entry guard for NestingGUIClosed. It is set before Accept or Reject runs and cleared
        /// again when the GUI refuses, so a later close request is processed instead of ignored.
        /// </summary>
        bool _NestingGUIClosedRecieved = false;
        /// <summary>
        /// Remembers the dontSaveData flag of the pending close so that Reject can pass it on to
        /// the nesting GUI.
        /// </summary>
        bool _NestingGUIClosedRecievedDontSaveData = false;

        public NestingProcessorControl()
        {
            // These stage flags are raised before InitializeComponent, so they are already set
            // while the control's XAML is being built.
            ApplicationSettings.NestingCAMSoftwareExecutableRunOnStartAllowedAtCurrentProcessStage = true;
            ApplicationSettings.AutoDownloadExocamAllowedAtCurrentProcessStage = true;

            this.InitializeComponent();

            this.m_HasOwnButtonGUI = true;
        }

        public bool HasOwnButtonGUI => this.m_HasOwnButtonGUI;

        /// <summary>
        /// Indicates to hide the control's window during execution.
        /// </summary>
        public override bool HideControlWindowDuringExecution => true;

        protected override void Dispose(bool disposing)
        {
            // The finally block below sets Processor to null, so a second Dispose call returns
            // here and does nothing.
            if (this.Processor == null)
                return;

            DentalCADWindow dentalWindow = DentalCADWindow as DentalCADWindow;

            try
            {
                if (this.m_processor != null)
                    this.m_processor.UndoNestingPageCADMeshesToIncreaseRAM();

                if (this.m_LockMainViewerDraw != null)
                    this.m_LockMainViewerDraw.Dispose();

                if (this.m_LockMainViewerContextMenu != null)
                    this.m_LockMainViewerContextMenu.Dispose();

                if (nestingGUI != null)
                {
                    nestingGUI.Dispose();
                    nestingGUI = null;
                }

                base.Dispose(disposing);
            }
            finally
            {
                // Runs even if a release step throws, so the early return above still guards any
                // later call.
                this.Processor = null;
            }

            // Runs only for an explicit dispose. Because of the else-if, the window either leaves
            // nesting mode or wakes a hibernating viewer, never both.
            if (disposing && (dentalWindow != null))
            {
                if (dentalWindow.NestingActiveInMainWindow)
                    dentalWindow.NestingActiveInMainWindow = false;

                else if ((dentalWindow.CurrentScene != null) && dentalWindow.CurrentScene.IsInitialized && dentalWindow.CurrentScene.ViewerHibernation)
                    dentalWindow.CurrentScene.ViewerHibernation = false;

                // restore the notification bell position
                dentalWindow.UpdateNotificationBellPosition(false);
            }
        }

        public override IProcessor Processor
        {
            get { return this.m_processor; }
            // The cast means that assigning any non-null processor other than a NestingProcessor
            // throws InvalidCastException.
            set { this.m_processor = (NestingProcessor)value; }
        }

        public override string Title => ConfigBase.Translation["DentalProcessors.NestingProcessor.Title"];

        /// <summary>
        /// One-shot handler that unsubscribes itself, and hidingWindowDone ensures Hide(true) runs
        /// at most once. Any failure while hiding is swallowed.
        /// </summary>
        private void hidingOwnWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.hidingOwnWindow == null)
                return;

            this.hidingOwnWindow.Loaded -= this.hidingOwnWindow_Loaded;

            try
            {
                if (!this.hidingWindowDone)
                {
                    this.hidingWindowDone = true;
                    ((OptionalCloseButtonWindow)this.hidingOwnWindow).Hide(true);
                }
            }
            catch
            {
            }
        }

        public void NestingGUIClosed(bool cancelButton, bool dontSaveData)
        {
            // The GUI is flagged on every call, even a repeated one that returns at the next
            // check.
            if (nestingGUI != null)
                nestingGUI._NestingGUIClosedRecieved = true;

            if (_NestingGUIClosedRecieved == true)
                return;

            _NestingGUIClosedRecievedDontSaveData = dontSaveData;
            _NestingGUIClosedRecieved = true;

            // Short-circuit evaluation means a cancel calls only Reject and anything else calls
            // only Accept. The control is terminated only when the chosen call returns true.
            if ((cancelButton && Reject()) || (!cancelButton && Accept()))
            {
                this.AcceptEnabled = false;
                this.Terminated = true;
            }
        }

        public override bool Accept()
        {
            if (nestingGUI != null)
            {
                // When the GUI refuses, both close flags are reset, so a later NestingGUIClosed
                // call is not treated as a duplicate.
                if (nestingGUI.Accept() == false)
                {
                    _NestingGUIClosedRecieved = false;
                    _NestingGUIClosedRecievedDontSaveData = false;
                    return false;
                }
                else
                {
                    nestingGUI.Dispose();
                }
            }

            // The meshes are freed whether or not a GUI exists, and only after the GUI has
            // accepted and been disposed.
            if (this.m_processor != null)
                this.m_processor.UndoNestingPageCADMeshesToIncreaseRAM();

            return true;
        }

        /// <summary>
        /// Rejects the control window.
        /// </summary>
        public override bool Reject()
        {
            if (nestingGUI != null)
            {
                // Passes on the dontSaveData choice recorded by NestingGUIClosed. It is false when
                // Reject is reached another way, for example from the close button with no GUI.
                if (nestingGUI.Reject(_NestingGUIClosedRecievedDontSaveData) == false)
                {
                    _NestingGUIClosedRecieved = false;
                    _NestingGUIClosedRecievedDontSaveData = false;
                    return false;
                }
                else
                {
                    nestingGUI.Dispose();
                }
            }

            if (this.m_processor != null)
                this.m_processor.UndoNestingPageCADMeshesToIncreaseRAM();

            return true;
        }

        private void closeNestingButton_Click(object sender, RoutedEventArgs e)
        {
            // With a GUI present, closing goes through the GUI's own close action. Otherwise
            // Reject is called directly and its result is ignored.
            if (nestingGUI != null)
            {
                nestingGUI.InvokeCloseNestingButton();
                return;
            }

            this.Reject();
        }

        /// <summary>
        /// Its signature matches EventHandler, so it can be attached to events. _splashScreen is
        /// not cleared afterwards, so every call tries Close again, and exceptions are discarded.
        /// </summary>
        void CloseSplashScreen(object sender, EventArgs e)
        {
            if (_splashScreen != null)
            {
                try
                {
                    _splashScreen.Close(TimeSpan.Zero);
                }
                catch
                {
                    // QUIETLY IGNORE
                }
            }
        }
    }
}
