/*
 * Hosts a nesting GUI as one processor step. PrepareControlActionAsync can show a splash screen
 * and checks whether the applicable teeth have anything to nest. It then initialises the nesting
 * statics and either reuses the nesting GUI already embedded in the CAD window or creates one as
 * its own content. Finally it hands that GUI to the NestingProcessor and adds the reconstructions.
 * The GUI's closing comes back through NestingGUIClosed, which routes to Reject or Accept; when
 * they succeed, these dispose the GUI and undo the RAM paging of CAD meshes. Dispose releases the
 * viewer locks and restores the CAD window's nesting or hibernation state.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessorControls.NestingControls;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for NestingProcessorControl.xaml
	/// </summary>
	public partial class NestingProcessorControl : IProcessorControl
	{
		/// <summary>
		/// Processor to use (init/accept/reject/dispose)
		/// </summary>
		private NestingProcessor m_processor = null;

		/// <summary>
		/// Released in Dispose when it has been set.
		/// </summary>
		private Viewer.SuppressDrawLock m_LockMainViewerDraw = null;
		/// <summary>
		/// Taken in PrepareControlActionAsync when GetScene returns a Scene, and released in
		/// Dispose.
		/// </summary>
		private Viewer.ContextMenusDisabledLock m_LockMainViewerContextMenu = null;

		/// <summary>
		/// Displayed, if NestingProcessorControlUseSplashScreenType > 0
		/// </summary>
		private SolverenSplashScreen _splashScreen;

		/// <summary>
		/// Either the GUI borrowed from the CAD window's NestingGUICurrentInMainWindow or one
		/// created here; disposed on a successful Accept or Reject and again in Dispose.
		/// </summary>
		private NestingGUI nestingGUI = null;

		/// <summary>
		/// Window hosting this control; left null when it is the CAD window itself.
		/// </summary>
		private DentalToolWindow hidingOwnWindow = null;
		/// <summary>
		/// see hidingOwnWindow_Loaded
		/// </summary>
		private bool hidingWindowDone = false;

		/// <summary>
		/// Set once the closing of the nesting GUI has been received, prevents handling it twice.
		/// </summary>
		private bool _NestingGUIClosedRecieved = false;

		/// <summary>
		/// Whether the received closing asked to discard the data.
		/// </summary>
		private bool _NestingGUIClosedRecievedDontSaveData = false;
		public NestingProcessorControl()
		{
			// Both stage flags are set before InitializeComponent runs.
			DentalData.Config.ApplicationSettings.NestingCAMSoftwareExecutableRunOnStartAllowedAtCurrentProcessStage = true;
			DentalData.Config.ApplicationSettings.AutoDownloadExocamAllowedAtCurrentProcessStage = true;

			InitializeComponent();
			m_HasOwnButtonGUI = true;
		}


		public override bool HideControlWindowDuringExecution
		{
			get { return true; }
		}

		/// <summary>
		/// Disposes the control
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The finally below sets Processor to null, so a second Dispose call returns here at
			// once.
			if ( Processor == null ) return; // dann wars bereits

			// Captured before Processor is cleared, because the CAD window state is restored after
			// the try block.
			DentalCADWindow cadWin = DentalCADWindow as DentalCADWindow;
			try
			{
				if ( this.m_processor != null )
				{
					// Undone before the viewer locks and the GUI are released.
					this.m_processor.UndoNestingPageCADMeshesToIncreaseRAM();
				}

				if ( m_LockMainViewerDraw != null )
				{
					m_LockMainViewerDraw.Dispose();
				}

				if ( m_LockMainViewerContextMenu != null )
				{
					m_LockMainViewerContextMenu.Dispose();
				}

				if ( nestingGUI != null )
				{
					nestingGUI.Dispose();
					nestingGUI = null;
				}

				base.Dispose( disposing );
			}
			finally
			{
				// In a finally so that a throwing cleanup still marks the control as disposed.
				Processor = null;
			}
			// If the CAD window still flags nesting as active, only that flag is cleared;
			// otherwise an initialised, hibernated scene is woken up.
			if ( disposing && cadWin != null )
			{
				if ( cadWin.NestingActiveInMainWindow )
				{
					cadWin.NestingActiveInMainWindow = false;
				}
				else
				{
					if ( cadWin.CurrentScene != null && cadWin.CurrentScene.IsInitialized && cadWin.CurrentScene.ViewerHibernation )
					{
						cadWin.CurrentScene.ViewerHibernation = false;
					}
				}
			}
		}

		#region Processor as IProcessor
		public override IProcessor Processor
		{
			get { return m_processor; }
			// Null passes the cast; any other processor that is not a NestingProcessor throws
			// InvalidCastException.
			set { m_processor = ( NestingProcessor )value; }
		}
		#endregion

		public override string Title
		{
			get { return ConfigBase.Translation[ "DentalProcessors.NestingProcessor.Title" ]; }
		}


		/// <summary>
		/// Init routine
		/// </summary> 
		public override async Task PrepareControlActionAsync()
		{
			// A StopProcessorControlWithoutErrorException ends the step without reporting an
			// error; every early exit below uses it the same way.
			if ( !DentalProcessorDLL.NestingFullUISupported )
			{
				throw new StopProcessorControlWithoutErrorException( "NestingFullUISupported check failed" );
			}

			bool nestingGUIInitSuccess = false;

			// Assigned lazily in the finally block, so the same delegate instance is used if it is
			// subscribed.
			EventHandler closeSplashOnMyWindowActivatedEventHandler = null;

			try
			{
				// Splashscreen
				if ( DentalData.Config.ApplicationSettings.NestingProcessorControlUseSplashScreenType > 0 )
				{
					// Type 2 loads barstart.png from this assembly; any other positive type tries
					// a customized splash first and falls back to splash_nesting.png.
					if ( DentalData.Config.ApplicationSettings.NestingProcessorControlUseSplashScreenType == 2 )
					{
						_splashScreen = new SolverenSplashScreen( System.Reflection.Assembly.GetExecutingAssembly(), "barstart.png", false );
						_splashScreen.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = DentalCADWindow;
					}
					else
					{
						if ( AppHelper.IsCustomizingAllowed( Viewer.CustomerID ) )
						{
							AppHelper.Init();
							_splashScreen = AppHelper.GetCustomizedSplashScreenOrNull( DentalApps.Nesting, false );
						}

						if ( _splashScreen == null )
						{
							_splashScreen = new SolverenSplashScreen( "splash_nesting.png", false );
						}
						_splashScreen.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = DentalCADWindow;
					}
				}

				// Splash failures are swallowed so nesting continues without it.
				try
				{
					if ( _splashScreen != null )
					{
						_splashScreen.Show( false );
					}
				}
				catch
				{
				}

				using ( HourGlassHolder hourGlassHolder = new HourGlassHolder() )
				{
					// Unless ForceNesting is set, both material block library background loads are
					// awaited before nesting touches the libraries.
					if ( !DentalData.Config.ApplicationSettings.ForceNesting )
					{
						ProductionBlankProcessor.WaitForMaterialBlockLibraryInBackground();
						NestingProcessor.WaitForMaterialBlockLibraryInBackground();
					}

					DentalData.Config.ApplicationSettings.NestingPreloadLibraryOnStartOfNormalCADInBackground = false;

					NestingProcessor.NestingProcessorWasReallyUsed = true;

					Scene scene = GetScene() as Scene;

					bool useNestingQueue = NestingQueueProcessor.UseNestingQueue();

					ToothPartTypeCollection retentionInnerSideParts;
					// Stays true only if no applicable tooth has any merged, construction line,
					// hole, model builder or retention part (plus imported STL parts for hybrid
					// teeth); for example, a single crown carrying a Retention part sets it to
					// false and ends the loop.
					bool retentionRebuild = true;

					foreach ( Tooth tooth in ( (IProcessor)m_processor ).ApplicableTeeth )
					{
						retentionInnerSideParts = new ToothPartTypeCollection( ToothPartType.Retention | ToothPartType.DiagnosticRetention );
						if ( tooth.ReconstructionType == ReconstructionType.Hybrid )
						{
							retentionInnerSideParts.Add( ToothPartType.StlImported );
						}
						if ( tooth.GetAllPartsByType( ToothPartTypeCollection.MergedParts.Join( new ToothPartTypeCollection( ToothPartType.ConstructionLineOriginal, ToothPartType.Holes, ToothPartType.ConstructionLine ) ).Join( ToothPartTypeCollection.ModelBuilderResults ).Join( retentionInnerSideParts ) ).Count > 0 )
						{
							retentionRebuild = false;
							break;
						}
					}

					// With a queue, an empty selection on a jaw that does have parts asks the
					// user, and Cancel closes as rejected without saving; without a queue the flag
					// is forced false so reconstructions are always added.
					if ( useNestingQueue )
					{
						if ( retentionRebuild && ( (IProcessor)m_processor ).ApplicableTeeth.Count > 0 && ( (IProcessor)m_processor ).ApplicableTeeth[ 0 ].Jaw.AllPartsOfTypes( ToothPartTypeCollection.All ).Count > 0 )
						{
							MessageBoxResult mbr = SolverenMessageBox.Show( ConfigBase.Translation[ "Nesting.NothingToNestInCurrentProject" ], ConfigBase.Translation[ this.Title ], MessageBoxButton.OKCancel );
							if ( mbr == MessageBoxResult.Cancel )
							{
								// nestingGUI is still null here, so the resulting Reject only
								// undoes the mesh paging.
								NestingGUIClosed( true, true );
								throw new StopProcessorControlWithoutErrorException();
							}
						}
					}
					else
					{
						retentionRebuild = false;
					}

					// Configuration exceptions end the step quietly; all others are wrapped with
					// the failing call's name.
					try
					{
						Nesting.InitStatic();
					}
					catch ( DentalNestingConfigurationException )
					{
						throw new StopProcessorControlWithoutErrorException();
					}
					catch ( Exception exq )
					{
						throw new Exception( "Nesting.InitStatic failed", exq );
					}

					try
					{
						if ( !NestingGUI.PrepareStartup( this.Dispatcher ) )
						{
							throw new StopProcessorControlWithoutErrorException();
						}
					}
					catch ( DentalNestingConfigurationException )
					{
						throw new StopProcessorControlWithoutErrorException();
					}
					catch ( Exception exq )
					{
						throw new Exception( "NestingGUI.PrepareStartup failed", exq );
					}

					bool wasInitNestingGUIFromCAD = false;
					if ( DentalCADWindow != null )
					{
						DentalCADWindow cadWin = DentalCADWindow as DentalCADWindow;

						// Prompts to save only if the previous step did not disable the prompt,
						// the jaw has parts and NeedSaveScene is true or unknown (null counts as
						// true); a result that does not allow continuing stops the step.
						if ( !DisableSaveScenePromptWasEnabledInPreviousWizardStep && cadWin.CurrentJaw != null && cadWin.CurrentJaw.AllParts.Count > 0 && cadWin.CurrentJaw.NeedSaveScene.GetValueOrDefault( true ) )
						{
							var saveSceneResult = await cadWin.SaveSceneToProjectDirAsync( true, true );
							SaveSceneResult resultEx = saveSceneResult.Key;

							if ( !SaveSceneResultIsOkConverter.AllowContinue( resultEx ) )
							{
								throw new StopProcessorControlWithoutErrorException();
							}
						}

						// Set even when the CAD window has no GUI yet, so the creation branch
						// below knows to hibernate the CAD scene.
						wasInitNestingGUIFromCAD = true;
						cadWin.NestingActiveInMainWindow = true;
						this.nestingGUI = cadWin.NestingGUICurrentInMainWindow;
						if ( this.nestingGUI != null )
						{
							this.nestingGUI.IgnoreInvokeDoStartup = true;

							// Stand-alone mode applies under ForceNesting or when there is no jaw
							// or the jaw has no parts.
							this.nestingGUI.IsStandAloneNestingMode = DentalData.Config.ApplicationSettings.ForceNesting || ( GetJaw() == null || GetJaw().AllParts.Count == 0 );
						}

						hidingOwnWindow = Window.GetWindow( this ) as DentalToolWindow;
						// The own window is forgotten when it is the CAD window, so the CAD window
						// itself is never hidden.
						if ( hidingOwnWindow != null && object.ReferenceEquals( cadWin, hidingOwnWindow ) )
						{
							hidingOwnWindow = null;
						}
					}

					// Without an embedded GUI, a new one is created in the host window and becomes
					// this control's content; the CAD scene is hibernated first when coming from
					// CAD.
					if ( this.nestingGUI == null )
					{
						if ( DentalCADWindow != null && wasInitNestingGUIFromCAD )
						{
							DentalCADWindow cadWin = DentalCADWindow as DentalCADWindow;
							if ( cadWin.CurrentScene != null && cadWin.CurrentScene.IsInitialized )
							{
								cadWin.CurrentScene.ViewerHibernation = true;
							}
						}

						this.nestingGUI = new NestingGUI( this.ProcessorControlHostWindow, true, null, false );
						this.nestingGUI.IgnoreInvokeDoStartup = true;

						this.nestingGUI.IsStandAloneNestingMode = DentalData.Config.ApplicationSettings.ForceNesting || ( GetJaw() == null || GetJaw().AllParts.Count == 0 );

						// On a failed Initialize the GUI is disposed, any exception from that is
						// ignored, and the step stops.
						if ( !nestingGUI.Initialize() )
						{
							try
							{
								nestingGUI.Dispose();
								nestingGUI = null;
							}
							catch ( Exception )
							{
							}

							throw new StopProcessorControlWithoutErrorException();
						}
						else
						{
							this.Content = this.nestingGUI;
						}
					}
					else
					{
						// The close button is shown only when the GUI is the one embedded in the
						// CAD window.
						closeNestingButton.Visibility = Visibility.Visible;
					}

					if ( nestingGUI.Scene == null )
					{
						throw new StopProcessorControlWithoutErrorException();
					}

					if ( scene != null )
					{
						m_LockMainViewerContextMenu = scene.GetContextMenusDisabledLock();
					}
					// Startup tasks stay suppressed until initialisation has fully succeeded; the
					// flag is cleared at the end of the method.
					if ( nestingGUI != null )
					{
						nestingGUI.IgnoreInvokeDoStartup = true;
					}

					// The processor works on the same GUI, nesting object and material library as
					// the control.
					m_processor.m_NestingGUI = nestingGUI;
					m_processor.m_NestingObject = nestingGUI.Nesting;
					m_processor.m_MaterialBlockLibrary = nestingGUI.MaterialBlockLibrary;

					#region 32 bit RAM EXTENSION
					if ( wasInitNestingGUIFromCAD )
					{
						// On 32-bit only, when mesh paging is configured, or the total prosthesis
						// variant applies and the jaw has hybrid teeth, an undo/redo record for
						// hibernation is created; otherwise the record is cleared.
						if ( !ConfigBase.Is64Bit && ( DentalData.Config.ApplicationSettings.NestingPageCADMeshesToIncreaseRAM || ( DentalData.Config.ApplicationSettings.NestingPageCADMeshesToIncreaseRAMTotalProsthesis && GetJaw() != null && GetJaw().AllTeethOfTypes( ReconstructionType.Hybrid ).Count > 0 ) ) )
						{
							m_processor.NestingPageCADMeshesToIncreaseRAM_UndoRedoControlForHibernation = new UndoRedoControlInformation();
						}
						else
						{
							m_processor.NestingPageCADMeshesToIncreaseRAM_UndoRedoControlForHibernation = null;
						}
					}
					#endregion

					Scene scen = nestingGUI.Scene;
					AcceptEnabled = false;

					nestingGUI.NestingProcessorControl = this;

					nestingGUI.Scene.ConfigureScene();
					nestingGUI.Scene.EnforceDrawNow();

					// The GUI reports closing through NestingGUIClosed, which calls Accept or
					// Reject.
					nestingGUI.NestingGUIClosed += new NestingGUIClosedEvent( NestingGUIClosed );

					List<Reconstruction> reconstructionsForEvalCalc = null;
					bool? addReconstructionsCallRequestsNestingGUIVisibility = null;
					using ( HourGlassHolder hgh = new HourGlassHolder() )
					{
						if ( !retentionRebuild )
						{
							// The queue is lent to the processor only for AddReconstructions and
							// cleared again in the finally block.
							m_processor.m_NestingQueue = nestingGUI.NestingQueue;
							List<Reconstruction> reconstructions;
							try
							{
								// The visibility request is false unless
								// NestingProcessorFromCADAlwaysEnqueues is set, in which case it
								// is null.
								if ( !DentalData.Config.ApplicationSettings.NestingProcessorFromCADAlwaysEnqueues )
								{
									addReconstructionsCallRequestsNestingGUIVisibility = false;
								}
								else
								{
									addReconstructionsCallRequestsNestingGUIVisibility = null;
								}
								reconstructions = m_processor.AddReconstructions( addReconstructionsCallRequestsNestingGUIVisibility );
							}
							finally
							{
								m_processor.m_NestingQueue = null;
							}

							reconstructionsForEvalCalc = reconstructions;
						}
					}

					if ( nestingGUI.Nesting != null )
					{
						// Runs when reconstructions exist and visibility was not requested (false
						// or null); if preform placement returns nothing, external imported
						// placement runs, and null is passed to it as true.
						if ( nestingGUI.Nesting.ReconstructionCount > 0 && !( addReconstructionsCallRequestsNestingGUIVisibility.GetValueOrDefault( false ) ) )
						{
							List<Reconstruction> more = nestingGUI.InitPreformPlacementIfPossible( true );
							if ( more == null || more.Count == 0 )
							{
								nestingGUI.InitExternalImportedPlacementIfPossible( true, addReconstructionsCallRequestsNestingGUIVisibility.GetValueOrDefault( true ) );
							}
						}


						// The default block path is first tried as given, then relative to LibDir.
						if ( nestingGUI.Nesting.MaterialBlock == null && DentalData.Config.ApplicationSettings.NestingDefaultMaterialBlock != null && DentalData.Config.ApplicationSettings.NestingDefaultMaterialBlock.Length > 0 )
						{
							if ( File.Exists( DentalData.Config.ApplicationSettings.NestingDefaultMaterialBlock ) )
							{
								nestingGUI.LoadMaterialBlock( DentalData.Config.ApplicationSettings.NestingDefaultMaterialBlock );
							}
							else
							{
								nestingGUI.LoadMaterialBlock( DentalData.Config.ApplicationSettings.LibDir + "\\" + DentalData.Config.ApplicationSettings.NestingDefaultMaterialBlock );
							}
						}

						nestingGUI.SetDefaultView();

						nestingGUI.Nesting.RefreshIsInCNCFileFlags();
					}
					nestingGUI.SetDefaultView();
					nestingGUIInitSuccess = true;

					if ( GetJaw() != null )
					{
						nestingGUI.SetProjectFilter( GetJaw().ProjectName );
					}

					// Each reconstruction that was added is placed; those still without supports
					// are collected so supports are created in a single call.
					if ( !retentionRebuild && nestingGUI.Nesting.MaterialBlock != null && reconstructionsForEvalCalc != null && reconstructionsForEvalCalc.Count > 0 )
					{
						List<Reconstruction> withoutSupports = new List<Reconstruction>();

						foreach ( Reconstruction reconstruction in reconstructionsForEvalCalc )
						{
							if ( reconstruction.IsAddedToNesting )
							{
								nestingGUI.Nesting.PlaceReconstruction( reconstruction );
								if ( reconstruction.Supports.Count == 0 )
								{
									withoutSupports.Add( reconstruction );
								}
							}
						}
						nestingGUI.Nesting.CreateSupports( withoutSupports, false, null );
					}

					nestingGUI.AutoShowBlockLibraryAndNestingQueueIfRequired();
				}
			}
			finally
			{
				// If closing the splash fails, the close is retried when the main window is next
				// activated.
				if ( _splashScreen != null )
				{
					try
					{
						_splashScreen.Close( TimeSpan.Zero );
					}
					catch ( Exception )
					{
						try
						{
							Window w = Window.GetWindow( this );
							if ( w == null )
							{
								w = System.Windows.Application.Current.MainWindow;
							}

							System.Windows.Application.Current.MainWindow.Activated += closeSplashOnMyWindowActivatedEventHandler ?? ( closeSplashOnMyWindowActivatedEventHandler = CloseSplashScreenOnWindowActivated );
						}
						catch ( Exception )
						{
						}
					}
				}
			}

			// Startup tasks run only after full success, and their exceptions are swallowed.
			if ( nestingGUI != null && nestingGUIInitSuccess )
			{
				try
				{
					nestingGUI.IgnoreInvokeDoStartup = false;
					nestingGUI.InvokeDoStartupTasks();
				}
				catch ( Exception )
				{
				}
			}
		}

		/// <summary>
		/// Hides the own control window once after it has been loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void hidingOwnWindow_Loaded( object sender, RoutedEventArgs e )
		{
			if ( this.hidingOwnWindow != null )
			{
				// Unsubscribes first, and hidingWindowDone also guards, so the window is hidden at
				// most once.
				this.hidingOwnWindow.Loaded -= this.hidingOwnWindow_Loaded;

				try
				{
					if ( !hidingWindowDone )
					{
						hidingWindowDone = true;
						this.hidingOwnWindow.Hide( true );
					}
				}
				catch ( Exception )
				{
				}
			}
		}

		/// <summary>
		/// Marks the GUI's own flag, then ignores any repeat call. Cancel routes to Reject and
		/// anything else to Accept; only when that succeeds is Accept disabled and the step
		/// terminated.
		/// </summary>
		public void NestingGUIClosed( bool cancelButton, bool dontSaveData )
		{
			if ( nestingGUI != null )
			{
				nestingGUI._NestingGUIClosedRecieved = true;
			}

			if ( _NestingGUIClosedRecieved )
			{
				return;
			}

			_NestingGUIClosedRecievedDontSaveData = dontSaveData;
			_NestingGUIClosedRecieved = true;

			if ( ( cancelButton && Reject() ) || ( !cancelButton && Accept() ) )
			{
				AcceptEnabled = false;

				this.Terminated = true;
			}
		}

		#region IPControlHost-Members
		public override bool Accept()
		{
			if ( nestingGUI != null )
			{
				// If the GUI vetoes, both closed flags are reset so that a later close is handled
				// again.
				bool accept = nestingGUI.Accept();

				if ( !accept )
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

			if ( m_processor != null )
			{
				m_processor.UndoNestingPageCADMeshesToIncreaseRAM();
			}
			return true;
		}


		public override bool Reject()
		{
			if ( nestingGUI != null )
			{
				// The dontSaveData choice from the close is passed on, and a veto resets the flags
				// just as in Accept.
				var result = nestingGUI.Reject( _NestingGUIClosedRecievedDontSaveData );

				if ( !result )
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

			if ( m_processor != null )
			{
				m_processor.UndoNestingPageCADMeshesToIncreaseRAM();
			}
			return true;
		}

		private void closeNestingButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			// An existing GUI handles the button through its own close path; without a GUI the
			// step is rejected directly.
			if ( nestingGUI != null )
			{
				nestingGUI.InvokeCloseNestingButton();
			}
			else
			{
				Reject();
			}
		}
		#endregion

		/// <summary>
		/// Deferred splash close; a failure here is ignored.
		/// </summary>
		private void CloseSplashScreenOnWindowActivated( object sender, EventArgs e )
		{
			if ( _splashScreen != null )
			{
				try
				{
					_splashScreen.Close( TimeSpan.Zero );
				}
				catch ( Exception )
				{
				}
			}
		}
	}
}
