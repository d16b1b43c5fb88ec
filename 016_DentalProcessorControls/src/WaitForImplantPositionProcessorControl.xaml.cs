/*
 * Waits until every applicable tooth of the processor has an implant axis, then lets the user
 * continue. PrepareControlAction opens a connection manager tool window for the jaw unless the
 * main window already owns one. It then runs a first status update and subscribes to the jaw's
 * part-change event. Each implant axis change re-runs UpdateStatus, which refreshes the count
 * label, acceptance and prompt labels. Dispose closes any window this control opened and
 * unsubscribes.
 */
using System;
using System.Linq;
using DentalConfig;
using DentalProcessors;
using DentalScanControls;
using DentalData;
using DentalDetailsControl;
using System.Windows;
using DentalHelperLib;
using DentalGUIHelper;
using System.Windows.Controls;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for WaitForImplantPositionProcessorControl.xaml
	/// </summary>
	public partial class WaitForImplantPositionProcessorControl :  IProcessorControl
	{
		private WaitForImplantPositionProcessor m_processor;
		private DentalToolWindow  listenerWindow = null;
		/// <summary>
		/// True while the labels show the completion text; the two saved fields hold the text to
		/// restore when the count drops again.
		/// </summary>
		private bool m_showingAllReceived = false;
		private object m_savedTopHeader = null;
		private object m_savedBottomContent = null;
		public WaitForImplantPositionProcessorControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Counts applicable teeth whose ImplantAxis part is non-null; for example, 2 of 3 teeth
		/// with an axis shows the translated "Got 2 Of 3" and keeps acceptance off.
		/// </summary>
		private void UpdateStatus()
		{
			int count = 0;
			foreach (Tooth t in Processor.ApplicableTeeth){
				if (t[ToothPartType.ImplantAxis] != null)
					count++;
			}
			countLabel.Content = ConfigBase.Translation["Got"] + " " + count.ToString() + " " + ConfigBase.Translation["Of"] + " " + Processor.ApplicableTeeth.Count.ToString();
			// AcceptEnabled follows the count here, and the labels return to their earlier text
			// when an axis is removed. With zero applicable teeth, 0 == 0 enables continuing at once.
			if (count == Processor.ApplicableTeeth.Count){
				this.AcceptEnabled = true;
				// Saves the labels only on the first change to complete, so repeated updates do
				// not overwrite the saved text with the completion text.
				if (!m_showingAllReceived){
					m_savedTopHeader = topLabel.Header;
					m_savedBottomContent = bottomLabel.Content;
					m_showingAllReceived = true;
				}
				topLabel.Header = ConfigBase.Translation["GotAllImplantPositions"];
				bottomLabel.Content = ConfigBase.Translation["ClickNextToContinue"];
			} else {
				this.AcceptEnabled = false;
				if (m_showingAllReceived){
					topLabel.Header = m_savedTopHeader;
					bottomLabel.Content = m_savedBottomContent;
					m_showingAllReceived = false;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// With no processor there is nothing to release; clearing Processor in the finally
			// also makes a second Dispose return here.
			if (this.Processor == null)
				return;
			try{
				if (this.listenerWindow != null)
					listenerWindow.Close();
				// Unsubscribes from the same jaw, taken from the first applicable tooth, that
				// PrepareControlAction subscribed to.
				this.Processor.ApplicableTeeth[0].Jaw.OnToothPartChanged-=new ToothPartChangedEventHandler(Jaw_OnToothPartChanged);
			}finally{
				this.Processor = null;
			}
		}

		public override string Title
		{
			get
			{
				return ConfigBase.Translation["DentalProcessors.WaitForImplantPositionProcessor.Title"];
			}
		}

		#region IProcessorControl Members

		public override IProcessor Processor
		{
			get
			{
				return this.m_processor;
			}
			set
			{
				this.m_processor = (WaitForImplantPositionProcessor)value;
			}
		}

		public override void ReattachExistingProcessor(IProcessor processor)
		{
			base.ReattachExistingProcessor(processor);
			this.Processor = (WaitForImplantPositionProcessor)processor;
			this.PrepareControlAction();
		}

		public override void PrepareControlAction()
		{
			VisualTreeConfigurator.Walk(this);
			// When a matching window is found, listenerWindow stays null, so Dispose does not
			// close a window this control did not open.
			bool allreadyOpen = false;
			foreach (Window w in Application.Current.MainWindow.OwnedWindows){
				if (w is DentalToolWindow)
					if (((DentalToolWindow)w).Content is ConnectionManagerControl){
						allreadyOpen = true;
						break;
					}
			}
			if (!allreadyOpen){
				ConnectionManagerControl connectionManagerControl = new ConnectionManagerControl();
				connectionManagerControl.SetJaw(this.Processor.ApplicableTeeth[0].Jaw);
				this.listenerWindow = new DentalToolWindow(Application.Current.MainWindow, this.Processor.ApplicableTeeth[0].Jaw.AllParts[0].Scene, connectionManagerControl, ConfigBase.Translation[connectionManagerControl.GetType().ToString() + ".Title"], connectionManagerControl.GetType().ToString(), true);
				this.listenerWindow.Show();
			}
			this.AcceptEnabled = false;
			UpdateStatus();
			this.Processor.ApplicableTeeth[0].Jaw.OnToothPartChanged+=new ToothPartChangedEventHandler(Jaw_OnToothPartChanged);
		}

		void Jaw_OnToothPartChanged(object sender, ChangedEventArgs e)
		{
			// Only implant axis changes affect the count, so other part changes are ignored.
			if (e.Part.PartType == ToothPartType.ImplantAxis)
				UpdateStatus();
		}

		/// <summary>
		/// Returns true without checks; continuing is gated through AcceptEnabled instead.
		/// </summary>
		public override bool Accept()
		{
			return true;
		}

		public override bool Reject()
		{
			return true;
		}

		#endregion
	}

}
