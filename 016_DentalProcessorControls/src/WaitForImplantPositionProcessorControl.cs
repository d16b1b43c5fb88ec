/*
 * Holds a processor step until every applicable tooth has an implant position part, and enables
 * Accept only then. PrepareControlAction opens a connection manager tool window when the main
 * window owns none, disables Accept, runs UpdateStatus once for positions already present, then
 * subscribes to the jaw's part-change event. Each implant-position change calls UpdateStatus
 * again, which recounts and swaps the header and bottom labels. Dispose closes only the window
 * this control opened and removes the event handler.
 */
using DentalConfig;
using DentalProcessors;
using System.Windows;
using System.Windows.Controls;
using System;
using DentalData;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    public partial class WaitForImplantPositionProcessorControl : DentalHelperLib.IProcessorControl
    {
        private WaitForImplantPositionProcessor m_processor;
        /// <summary>
        /// Set only when this control created the tool window itself, so Dispose never closes a
        /// window opened elsewhere.
        /// </summary>
        private DentalHelperLib.DentalToolWindow listenerWindow = null;
        /// <summary>
        /// True while the labels show the "all positions received" texts; m_topHeader and
        /// m_bottomContent keep the previous texts so they can be restored.
        /// </summary>
        private bool m_gotAll = false;
        private object m_topHeader;
        private object m_bottomContent;

        protected override void Dispose(bool disposing)
        {
            // The finally block sets Processor to null, so a second Dispose call returns here
            // without closing or unsubscribing again.
            if (Processor == null)
                return;
            try
            {
                if (listenerWindow != null)
                {
                    this.listenerWindow.Close();
                    listenerWindow = null;
                }
                DentalData.Jaw jaw = this.GetJaw();
                if (jaw != null)
                {
                    jaw.OnToothPartChanged -= new ToothPartChangedEventHandler(this.Jaw_OnToothPartChanged);
                }
            }
            finally
            {
                base.Dispose(disposing);
                Processor = null;
            }
        }

        public WaitForImplantPositionProcessorControl()
        {
            InitializeComponent();
        }

        public override string Title
        {
            get { return ConfigBase.Translation["DentalProcessors.WaitForImplantPositionProcessor.Title"]; }
        }

        //Get or set the processor.
        public override DentalHelperLib.IProcessor Processor
        {
            get { return m_processor; }
            // The cast throws InvalidCastException if the processor is any other type.
            set { m_processor = (DentalProcessors.WaitForImplantPositionProcessor)value; }
        }

        public override void ReattachExistingProcessor(DentalHelperLib.IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            Processor = (DentalProcessors.WaitForImplantPositionProcessor)processor;
            PrepareControlAction();
        }

        /// <summary>
        /// Prepare the control and UI
        /// All controls enabled or disabled here.
        /// </summary>
        public override void PrepareControlAction()
        {
            VisualTreeConfigurator.Walk(this);

            // first, check if the "Patient Connection" window exists yet.  If we do not
            // have the patient connection manager open our own.
            bool itemExists = false;
            // Searches the main window's owned windows for a tool window hosting a
            // ConnectionManagerControl, so a second manager window is not opened.
            foreach (Window win in Application.Current.MainWindow.OwnedWindows)
            {
                if (win is DentalHelperLib.DentalToolWindow && win.Content is ConnectionManagerControl)
                {
                    itemExists = true;
                    break;
                }
            }

            if (!itemExists)
            {
                var ctrl = new DentalProcessorControls.ConnectionManagerControl();
                // ApplicableTeeth[0] requires at least one applicable tooth; an empty list throws
                // here.
                ctrl.SetJaw(Processor.ApplicableTeeth[0].Jaw);

                listenerWindow = new DentalHelperLib.DentalToolWindow(
                                                Application.Current.MainWindow,
                                                Processor.ApplicableTeeth[0].Jaw.AllParts[0].Scene, ctrl,
                                                ConfigBase.Translation[ctrl.GetType().ToString() + ".Title"],
                                                ctrl.GetType().ToString(), true);
                listenerWindow.Show();
            }

            // disable Accept for now.
            AcceptEnabled = false;

            // initial update in case positions are already present
            UpdateStatus();

            // new events
            Processor.ApplicableTeeth[0].Jaw.OnToothPartChanged += new ToothPartChangedEventHandler(Jaw_OnToothPartChanged);
        }

        private void Jaw_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            // Only implant position changes trigger a recount; changes to other part types are
            // ignored.
            if (e.Part.PartType == ToothPartType.ImplantPosition)
                UpdateStatus();
        }

        // Counts the teeth that have an implant position and updates the labels.
        private void UpdateStatus()
        {
            var count = 0;
            foreach (Tooth t in this.Processor.ApplicableTeeth)
            {
                // A tooth counts once if its ImplantPosition indexer returns a part. With 3 teeth
                // and 2 positions, the label reads "Got 2 Of 3" and Accept stays disabled.
                if (t[ToothPartType.ImplantPosition] != null)
                    count++;
            }

            countLabel.Content = ConfigBase.Translation["Got"] + " " +
                                 count + " " +
                                 ConfigBase.Translation["Of"] + " " +
                                 Processor.ApplicableTeeth.Count;

            if (count == Processor.ApplicableTeeth.Count)
            {
                // The original labels are saved only on the transition to complete. Repeated calls
                // while complete would otherwise overwrite the saved texts with the "all" texts.
                if (!m_gotAll)
                {
                    m_topHeader = topLabel.Header;
                    m_bottomContent = bottomLabel.Content;
                    m_gotAll = true;
                }
                AcceptEnabled = true;
                topLabel.Header = ConfigBase.Translation["GotAllImplantPositions"];
                bottomLabel.Content = ConfigBase.Translation["ClickNextToContinue"];
            }
            else
            {
                AcceptEnabled = false;
                // When a position is removed after all had been received, the saved label texts
                // are put back and the flag is cleared.
                if (m_gotAll)
                {
                    topLabel.Header = m_topHeader;
                    bottomLabel.Content = m_bottomContent;
                    m_gotAll = false;
                }
            }
        }

        // User clicked Accept
        public override bool Accept()
        {
            // No check is made here; Accept can only be pressed once UpdateStatus has enabled it.
            return true;
        }

        // User clicked Reject
        public override bool Reject()
        {
            return true;
        }
    }
}
