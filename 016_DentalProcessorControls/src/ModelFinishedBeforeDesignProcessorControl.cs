/*
 * Final wizard step after model creation, where the user chooses what follows: exit, continue in
 * expert mode, or design restorations. PrepareControlAction picks a default NextStep from
 * application settings and the jaw's contents, sets up the save-scene checkbox and runs the
 * processor's prepare step. Changing NextStep refreshes the info text and the checkbox state.
 * AcceptAsync may first save the scene, stops if that save does not allow continuing, and then
 * sets base-class flags for the chosen option. DisableSaveScenePrompt reports true whenever the
 * checkbox is visible, since the scene is then saved by this step.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using JetBrains.Annotations;
using DentalGUIHelper;
using DentalHelperLib;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for ModelFinishedBeforeDesignProcessor.xaml
	/// </summary>
	[UsedImplicitly]
	public partial class ModelFinishedBeforeDesignProcessorControl : INextStepOption
	{
		#region INextStepOption implementation

		/// <summary>
		/// Backing field for <see cref="NextStep"/>
		/// </summary>
		private NextStepOption _nextStep;

		/// <summary>
		/// Backing field for <see cref="Processor"/>
		/// </summary>
		private DentalProcessors.ModelFinishedBeforeDesignProcessor m_processor;

		/// <inheritdoc />
		public NextStepOption NextStep
		{
			get { return _nextStep; }
			set
			{
				// The text refreshes only on a real change, so assigning the same value leaves
				// txtInfo untouched.
				if (_nextStep != value)
				{
					_nextStep = value;
					RaisePropertyChanged();
					UpdateInfoText();
				}
			}
		}
		#endregion

		public void UpdateInfoText()
		{
			// The checkbox is shown by default; only the Expert option collapses it.
			cbSaveScene.Visibility = Visibility.Visible;
			switch (NextStep)
			{
				case NextStepOption.DoneAbortAfterMe:
					txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.DoneNextStepInfo"];
					break;
				case NextStepOption.Expert:
					txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.ExpertNextStepInfo"];
					cbSaveScene.Visibility = Visibility.Collapsed;
					break;
				case NextStepOption.DesignRestorations:
					txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.DesignRestorationsNextStepInfo"];
					break;
				// Any other option leaves the info text empty.
				default:
					txtInfo.Text = "";
					break;
			}
			// The customer setting overrides the user: the checkbox is forced unchecked and cannot
			// be changed.
			if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
			{
				cbSaveScene.IsChecked = false;
				cbSaveScene.IsEnabled = false;
			}
			else
			{
				cbSaveScene.IsEnabled = true;
			}
		}
		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// A null Processor marks the control as already disposed, so base.Dispose runs once;
			// Processor is cleared in finally even if base.Dispose throws.
			if (Processor == null)
				return;

			try
			{
			}
			finally
			{
				base.Dispose(disposing);
				Processor = null;
			}
		}

		#region Constructors

		public ModelFinishedBeforeDesignProcessorControl()
		{
			this.InitializeComponent();
			DataContext = this;
			// Runs after InitializeComponent because the setter writes to txtInfo and cbSaveScene.
			NextStep = NextStepOption.DoneAbortAfterMe;
		}

		#endregion

	    #region Overrides
	    /// <inheritdoc />
	    public override string Title
	    {
			get { return DentalConfig.ConfigBase.Translation["DentalProcessors.ModelFinishedBeforeDesignProcessor.Title"]; }
		}

		/// <inheritdoc />
		public override IProcessor Processor
		{
			get { return m_processor; }
			set { m_processor = (DentalProcessors.ModelFinishedBeforeDesignProcessor)value; }
		}


		/// <inheritdoc />
		public override void ReattachExistingProcessor(IProcessor processor)
		{
			// The cast throws if the processor is not a ModelFinishedBeforeDesignProcessor.
			base.ReattachExistingProcessor(processor);
			Processor = (DentalProcessors.ModelFinishedBeforeDesignProcessor)processor;
			PrepareControlAction();
		}

		/// <inheritdoc />
		public override void PrepareControlAction()
		{
			DentalConfig.VisualTreeConfigurator.Walk(this);
			
			//Log wizard stats for processors
			SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard");
			SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.IsModelFinishedProcessor");

			//Settings decide what the user is asked for
			//default = do nothing
			if (DentalData.Config.ApplicationSettings.ModelCreatorModeFinishedExitByDefault
			    || DentalData.Config.ApplicationSettings.AutoRun // always exit in AutoRun over command line for remote processing because the 2nd step does not work from command line
			   )
			{
				// Exit-by-default or AutoRun wins over every other setting. Otherwise Expert is
				// chosen unless design-restorations-by-default is set, and even then Expert is
				// chosen when merged parts other than abutments exist. Afterwards the Nesting
				// button is collapsed when the choice is not DesignRestorations and any merged
				// part exists.
				this.NextStep = NextStepOption.DoneAbortAfterMe;
			}
			else if (!DentalData.Config.ApplicationSettings.ModelCreatorModeFinishedDesignRestorationsByDefault)
			{
				this.NextStep = NextStepOption.Expert;
			}
			else
			{
				//Disable 2nd step in expert mode if site model is loaded
				if(GetJaw().AllPartsOfTypes(DentalData.ToothPartTypeCollection.MergedPartsExcludingAbutments).Count > 0)
					this.NextStep = NextStepOption.Expert;
				else
					NextStep = NextStepOption.DesignRestorations;

			}

			// Hide Nesting option if site model is currently loaded
			if (NextStep != NextStepOption.DesignRestorations 
			    && m_processor.GetJaw().AllPartsOfTypes(DentalData.ToothPartTypeCollection.MergedParts).Count != 0)
				btnNesting.Visibility = Visibility.Collapsed;

			// The checkbox starts checked unless the customer setting disables scene writing.
			cbSaveScene.IsChecked = true;
			if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
				cbSaveScene.IsChecked = false;

			// Called explicitly because the NextStep setter skips the refresh when the value did
			// not change.
			UpdateInfoText();

			m_processor.PrepareAction();
		}

		/// <inheritdoc />
		public override async Task<bool> AcceptAsync()
		{
			// Only false aborts; null means no save was attempted, for example an unchecked box,
			// so accepting goes on.
			if (await AutoSaveScene() == false)
				return false;

			if (cbSaveScene.Visibility == Visibility.Visible)
			{
				DisableSaveScenePrompt = true; //We already saved the scene after picking tooth selection
			}

			SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.NextStep.Accept");
			// Logs the option under its enum name, for example
			// "SelectNextStepInWizard.NextStep.Expert".
			SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.NextStep." + NextStep);
			switch (NextStep)
			{
				case NextStepOption.DoneAbortAfterMe:
					CloseSoftwareAfterThisProcessor = true;
					break;
				case NextStepOption.Expert:
					SolverenAppInfo.StatisticsLogUsage("ModelFinishedBeforeDesignProcessorControl.ModelOnly");
					// Expert turns off the default close action, ends the wizard and shows the
					// expert help only when the main window is a DentalCADWindow.
					DefautAcceptOrRejectActionOnClose = false;
					AbortWizardAfterThisProcessor = true;
					DentalCADWindow dentalCad = Application.Current.MainWindow as DentalCADWindow;
					if (dentalCad != null)
					{
						dentalCad.ShowExpertModeHelpNotification();
					}
					break;
				case NextStepOption.DesignRestorations:
					SolverenAppInfo.StatisticsLogUsage("ModelFinishedBeforeDesignProcessorControl.All");
					// Hide intermediate results
					foreach (var part in GetJaw().AllPartsOfTypes(DentalData
						.ToothPartTypeCollection.ModelBuilderHelperParts.Join(
							DentalData.ToothPartTypeCollection.ModelBuilderResults)))
					{
						part.Visible = false;
					}

					break;
				default:
					// An unrecognized option refuses the accept.
					return false;
			}
			return true;
		}

		public override bool DisableSaveScenePrompt
		{
			get
			{
				// The null checks cover calls made before the processor or the checkbox exist.
				if (base.DisableSaveScenePrompt)
					return true;

				if (this.m_processor != null 
				  && this.cbSaveScene != null 
				  && this.cbSaveScene.Visibility == Visibility.Visible)
				{
					return true;
				}
				return false;
			}

			protected set
			{
				base.DisableSaveScenePrompt = value;
			}
		}

		private async Task<bool?> AutoSaveScene()
		{
			// Returns null without saving when the checkbox is hidden or unchecked, or when there
			// is no window or jaw.
			if (cbSaveScene.Visibility != Visibility.Visible || cbSaveScene.IsChecked != true)
				return null;
			if (!(DentalCADWindow is DentalCADWindow window))
				return null;

			if(!(GetJaw() is DentalData.Jaw jaw))
				return null;

			DentalHelperLib.SaveSceneResult result;
			// AvoidUsingAwait selects the synchronous save; both paths use the same arguments and
			// keep only the result key.
			if (AvoidUsingAwait)
				result = window.SaveSceneToProjectDir(false, true, null, SaveSceneFlags.None).Key;
			else 
				result = (await window.SaveSceneToProjectDirAsync(false, true, null, SaveSceneFlags.None, true)).Key;

			if (SaveSceneResultIsOkConverter.AllowContinue(result))
			{
				// AllowContinue can accept results other than Ok, but only Ok clears the jaw's
				// NeedSaveScene flag.
				if(result == SaveSceneResult.Ok)
					jaw.NeedSaveScene = false;

				DisableSaveScenePrompt = true;

				// Keeps the processor from setting the need-save flag again after accept, so the
				// user is not asked twice.
				if (m_processor != null)
					m_processor.SetJawNeedSaveSceneFlagAfterAccept = false; //Avoid double ask

				//no wait true is very important otherwise we will see two writing scene progress dialogs,
				// which will kill your application because it does not understand this is ment to be this way.
				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public override bool Reject()
		{
		  // Undoes the processor's action; unlike Accept, no scene is saved and no step flags are
		  // set.
		  Processor.UndoAction();

		  return true;
	    }
	    #endregion
    }
}
