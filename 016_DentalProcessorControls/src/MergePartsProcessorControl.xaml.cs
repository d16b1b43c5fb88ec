/*
 * Drives the merge-parts step of the processor UI: it reacts to slider, checkbox and button
 * events, shows warnings about merged meshes meant for laser melting, and decides which wizard
 * step follows. Most handlers return early until `m_processor` is set, and the enlarged-part
 * slider handler also waits for `_prepareControlActionFinished`. The static
 * `UpdatePartialFrameworkAndDesignOverdentureButton` inspects the jaw, sets the visibility of two
 * option buttons and returns a suggested next step. The instance overloads turn that suggestion
 * into `NextStep`. `InvokeAutoAcceptOnControl` finishes the step automatically by clicking the
 * host's Next or OK button once accepting is possible.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DentalProcessors;
using DentalHelperLib;
using DentalData;
using DentalConfig;
using DentalBaseDotNet;
using DentalGUIHelper;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for MergePartsProcessorControl.xaml
	/// </summary>
	public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
	{
		/// <summary>
		/// Runs when an enlarged-part slider changes and only while the feature settings are on,
		/// preparation is finished and the panel is visible. For each tooth whose stored scale
		/// factor is a real, non-negative number, it flags the slider values for storing to the
		/// teeth. If that tooth already has merged parts, it removes the merged-only part and
		/// arranges for a resave during accept.
		/// </summary>
		private void sliderSaveAdditionalEnlargedPart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (m_processor == null) return;

			if (!DentalData.Config.ApplicationSettings.SaveAdditionalEnlargedPartShowInMergedParts || !DentalData.Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowed)
				return;

			if (!_prepareControlActionFinished) return;

			if (panelSaveAdditionalEnlargedPart.Visibility != Visibility.Visible) return;
			if (e == null) return;
			if (!e.NewValue.HasValue) return;
			if (double.IsNaN(e.NewValue.Value)) return;

			// A null upscale percentage counts as 1 here, so the boundary-length slider stays
			// enabled; only a value of 0 or below disables it.
			if (sliderSaveAdditionalEnlargedPartUpscalePrecentage.Value.GetValueOrDefault(1) <= 0) sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = false;
			else sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = true;

			foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
			{
				double currentScaleFactor = tooth.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartScaleFactor, false);
				// A negative or NaN scale factor skips the tooth entirely, so neither the store
				// flag nor the merged-part removal happens for it.
				if (currentScaleFactor < 0) continue;
				if (double.IsNaN(currentScaleFactor)) continue;

				requireStoreSaveAdditionalEnlargedPartSlidersToTeeth = true;

				if (tooth.GetAllPartsByType(ToothPartTypeCollection.MergedParts).Count > 0)
				{
					ToothPart tp = tooth[ToothPartType.ToothMergedOnly];
					if (tp != null) tp.RemovePart();

					this.buttonResaveExistingMergedPartsToFile.Visibility = Visibility.Visible;
					this.requireResaveAllExistingPartsInAcceptAsync = true;
				}
			}
		}

		/// <summary>
		/// Updates the laser-melting warning panel. Only parts with `MergedPartIsSLMOptimized ==
		/// true` are analysed. A part counts as faulty when it has holes, ill face edges or ill
		/// triangle directions, or more than one boundary loop; with the extra setting on,
		/// self-intersections also count. The panel is hidden while the processor runs or the SLM
		/// checkbox is unchecked.
		/// </summary>
		private void SLMProblemShowPanelIfRequired()
		{
			if (m_processor == null) return;
			if (checkBoxForSLM == null)
			{
				return;
			}

			if (!Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarning)
				return;

			if (m_processor.IsRunning || !checkBoxForSLM.IsChecked.GetValueOrDefault(false))
			{
				SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
				return;
			}

			_SLMProblemShowPanelIfRequiredCalledOnce = true;

			Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarning checking...");

			bool errorsFound = false;

			foreach (var tp in this.m_processor.GetAllPartsToModify(false))
			{

				if (tp.MergedPartIsSLMOptimized == true)
				{
					int numBouLoops = 0;
					int numOrientConflic = 0;
					int numIllTriDir = 0;
					int numHoles = 0;
					int numIllFaceEdges = 0;

					tp.AnalyzeMeshAndFindHoles(ref numBouLoops, ref numIllTriDir, ref numIllFaceEdges,
						ref numOrientConflic, ref numHoles);

					// One boundary loop is tolerated; for example, numBouLoops = 1 with no holes
					// is not an error, but numBouLoops = 2 is.
					if (numHoles > 0 || numIllFaceEdges > 0 || numIllTriDir > 0 || numBouLoops > 1)
					{
						Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarning found errors for tp=" + tp.Name);
						errorsFound = true;
					}

					if (Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors)
					{
						Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors checking tp=" + tp.Name);
						var r = tp.VisualizeSelfIntersectingTriangles(true);
						if (r != RetVal.Valid)
						{
							Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors found errors for tp=" + tp.Name);
							errorsFound = true;
						}
					}

				}
			}

			if (errorsFound)
			{
				Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningFoundErrors");

				SLMProblemsWarningPanel.Visibility = Visibility.Visible;

				// In auto-run mode the finding is also sent to error reporting, in addition to
				// showing the panel.
				if (Config.ApplicationSettings.AutoRun)
				{
					ErrorReporting.HandleException(new Exception("SLMMergingProblemsDected"), false);
				}
			}
			else SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Runs at most once while `MergePartsHelper12Done` is non-null: the flag is set to true
		/// before queuing the work item. The background item calls the two helpers on three
		/// assembly locations in a fixed order and stops at the first call that does not succeed.
		/// In that case the finally block stores false, which is still non-null and so still blocks
		/// later calls.
		/// </summary>
		void IMergePartsHelper12.MergePartsHelper12()
		{
			if (MergePartsHelper12Done != null) return;

			var proc = m_processor;

			if (proc == null) return;

			MergePartsHelper12Done = true;

			try
			{
				System.Threading.ThreadPool.QueueUserWorkItem((xx) =>
				{
					bool ok = false;

					try
					{
						if (MergePartsHelper1.MergeHelp1(typeof(IProcessor).Assembly.Location) != true) return;
						if (MergePartsHelper1.MergeHelp1(proc.GetType().Assembly.Location) != true) return;
						if (MergePartsHelper1.MergeHelp1(typeof(Viewer).Assembly.Location) != true) return;

						if (!MergePartsHelper2.MergeHelp2(typeof(IProcessor).Assembly.Location, true)) return;
						if (!MergePartsHelper2.MergeHelp2(proc.GetType().Assembly.Location, true)) return;
						if (!MergePartsHelper2.MergeHelp2(typeof(Viewer).Assembly.Location, false)) return;

						ok = true;
					}
					finally
					{
						if (!ok) MergePartsHelper12Done = false;
					}
				});

			}
			catch
			{ }

		}


		/// <summary>
		/// Colors every part to be modified so the user can see where the laser-melting problems
		/// are. Gingiva and vestibule parts are painted red as a whole. For other parts, the mesh
		/// is analysed, then violet marks a single-boundary or single-component mesh, and boundary
		/// and open-edge regions are colored when defects exist. Parts that end up with no unusual
		/// coloring get vertex coloring switched off again; the others are refreshed. The scene is
		/// redrawn once at the end.
		/// </summary>
		private void SLMProblemIndicateButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (var tp in this.m_processor.GetAllPartsToModify(false))
			{
				bool unusualColoring = false;

				// The current vertex-coloring flag is saved before this method changes
				// `UseVertexColoring`.
				this.SaveUseVertexColoringFlag(tp);

				if (tp.PartType == ToothPartType.ToothModifiedGingiva ||
					tp.PartType == ToothPartType.Gingiva ||
					tp.PartType == ToothPartType.JawVestibule)
				{
					unusualColoring = true;
					tp.UseVertexColoring = true;
					tp.SetVertexColors(System.Drawing.Color.Red, true);
				} else
				{
					try
					{
						int numBouLoops = 0;
						int numOrientConflic = 0;
						int numIllTriDir = 0;
						int numHoles = 0;
						int numIllFaceEdges = 0;

						tp.AnalyzeMeshAndFindHoles(ref numBouLoops, ref numIllTriDir, ref numIllFaceEdges, 
							ref numOrientConflic, ref numHoles);

						// coloring
						tp.UseVertexColoring = true;

						if (Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors)
						{
							var r = tp.VisualizeSelfIntersectingTriangles(false);
							if (r != RetVal.Valid) unusualColoring = true;
						}


						// Because of short-circuiting, the component count is only computed when
						// there is more than one boundary loop. A count above 1 leaves that
						// component coloring in place and marks the part as unusual.
						if (numBouLoops <= 1 || MergePartsProcessor.VertexColorsVisualizeMeshComponents(tp) <= 1)
						{
							tp.SetVertexColors(System.Drawing.Color.Violet, true);
						}
						else
						{
							unusualColoring = true;
						}

						if (numHoles > 0 || numIllFaceEdges > 0 || numIllTriDir > 0)
						{
							unusualColoring = true;
							tp.UseVertexColoring = true;
							// Boundary labels are reset, then grown in two passes (1 step with no
							// distance limit, then up to 100 steps within 4.0) so that red and
							// yellow mark the open edges and the area around them.
							tp.SetFeatureLabels(FeatureLabel.NoLabel, FeatureLabel.BoundaryPoint | FeatureLabel.RepairedBoundaryPoint);
							tp.SetFeatureLabelsOnBoundaryPoints(FeatureLabel.BoundaryPoint | FeatureLabel.RepairedBoundaryPoint, FeatureLabel.NoLabel);
							tp.SetVertexColors(System.Drawing.Color.Red, true, FeatureLabel.NoLabel, FeatureLabel.RepairedBoundaryPoint);
							tp.RegionGrowingOfFeatureLabels(FeatureLabel.BoundaryPoint, 1, FeatureLabel.NoLabel, FeatureLabel.NoLabel, double.MaxValue);
							tp.RegionGrowingOfFeatureLabels(FeatureLabel.BoundaryPoint, 100, FeatureLabel.NoLabel, FeatureLabel.NoLabel, 4.0);
							tp.SetVertexColors(System.Drawing.Color.Yellow, true, FeatureLabel.RepairedBoundaryPoint, FeatureLabel.BoundaryPoint);

							tp.ContextMenu_OnMethod(new ObjectPartInfo(tp), "IMesh.VisualizeOpenEdges");
						}
					} catch(Exception ex)
					{
						ErrorReporting.HandleException(new Exception("Error Visualizing SLM Problems",
							 ex), false);
					}
				}

				// Only parts with nothing to show drop vertex coloring; the others keep it and get
				// their colors refreshed.
				if (unusualColoring == false) 
				{
					tp.UseVertexColoring = false;
				} else tp.RefreshColors();
			}

			this.GetScene().EnforceDrawNow();
		}

		/// <summary>
		/// Checking the model-builder box makes the next processor the model alignment step;
		/// raising the tooth-changed event lets listeners pick up the override.
		/// </summary>
		private void cbModelBuilder_Checked(object sender, RoutedEventArgs e)
		{
			this.NextProcessorOverride = typeof(ModelAlignmentProcessor);
			this.GetJaw().RaiseOnToothChanged();
		}

		private void cbModelBuilder_Unchecked(object sender, RoutedEventArgs e)
		{
			this.NextProcessorOverride = null;
			this.GetJaw().RaiseOnToothChanged();
		}

		private void CloseProductionBlankProcessorControl()
		{
			ProductionBlankProcessorControl.CloseProductionBlankProcessorControl(this.GetDentalCADWindow(), ref m_ProductionBlankProcessorControl);
		}

		/// <summary>
		/// Closes any open production-blank control first, so at most one is held in
		/// `m_ProductionBlankProcessorControl`. Returns null without showing anything when there is
		/// no processor or no current results; otherwise the shared helper decides and fills the
		/// out flag.
		/// </summary>
		private bool? ShowProductionBlankProcessorControlIfRequired(bool notificationInsteadOfMessageBox, out bool showProductionBlankAsNextWizardStep)
		{
			showProductionBlankAsNextWizardStep = false;

			if (m_processor == null) return null;

			this.CloseProductionBlankProcessorControl();

			if (m_processor.currentResults == null || m_processor.currentResults.Count == 0) return null;

			return ProductionBlankProcessorControl.ShowProductionBlankProcessorControlIfRequired(
				this.GetDentalCADWindow(), ref m_ProductionBlankProcessorControl, m_processor.currentResults, false,
				notificationInsteadOfMessageBox, out showProductionBlankAsNextWizardStep);
		}

		private void chkUndercuts_Checked(object sender, RoutedEventArgs e)
		{
			if (m_processor == null) return;

			var cb = sender as CheckBox;

			if (cb == null) return;

			this.VisualizeUndercutsIfNeeded(cb.IsChecked == true);
		}

		/// <summary>
		/// Saving the scene is refused while implant planning mode is active.
		/// </summary>
		public override bool AllowSaveSceneInCurrentState
		{
			get
			{
				return !this.IsImplantPlanningMode;
			}
		}

	
		/// <summary>
		/// Walks up the visual tree from this control and clicks the first host button it meets:
		/// Next for a wizard host, OK for a dialog host. While accepting is disabled or the async
		/// helper is in its running GUI state, it re-queues itself at Background priority instead,
		/// so it repeats until both conditions clear.
		/// </summary>
		private void InvokeAutoAcceptOnControl()
		{
			if (m_processor == null) return;

			if (!AcceptEnabled || (AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState))
			{
				// retry this later when computation of info panel is done
				this.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
				{
					this.InvokeAutoAcceptOnControl();
				});

				
				Trace.WriteLine("MergePartsProcessorControl.InvokeAutoAcceptOnControl retrying until auto-accept can continue");

				return;
			}

			System.Windows.DependencyObject x = this;
			bool ok = false;

			for (; ; )
			{
				x = System.Windows.Media.VisualTreeHelper.GetParent(x);

				if (x == null) break;

				// At each ancestor the wizard type is tested before the dialog type, so the
				// nearest host of either kind wins.
				if (x is ControlHostWizard)
				{
					var x2 = (ControlHostWizard)x;

					ErrorReporting.AddSessionEvent("MergePartsProcessorControl.InvokeAutoAcceptOnControl raised the Next button");

					x2.NextButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, x2.NextButton));

					ok = true;
					break;
				} else if (x is ControlHostDialog)
				{
					var x2 = (ControlHostDialog)x;

					ErrorReporting.AddSessionEvent("MergePartsProcessorControl.InvokeAutoAcceptOnControl raised the OK button");

					x2.buttonOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, x2.buttonOK));

					ok = true;
					break;
				}
			}

			// Reaching the root without finding a host only records a session event; nothing is
			// clicked.
			if (!ok)
			{
				ErrorReporting.AddSessionEvent("MergePartsProcessorControl.InvokeAutoAcceptOnControl failed because no host button was found");
			}
		}

		/// <summary>
		/// When a partial framework file arrives and automatic import is enabled, the files are
		/// imported. An unset setting counts as enabled, and the extra flag passed is true exactly
		/// in that unset case. The buttons are refreshed in every case, including a null file list.
		/// </summary>
		public override void OnAutoImporterFilesArrived(List<DentalHelperLib.AutoImporter.FoundFileInfo> files)
		{
			if (files != null)
			{
				if (files.Any(fi => fi.PartType == ToothPartType.PartialFramework))
				{
					if (DentalData.Config.ApplicationSettings.PartialFrameworkImportAutomaticallyDuringSelectNextStep ?? true)
					{
						bool ok = false;

						AddRemoveMeshProcessorControl.AutoImportPartialFrameworkFiles(this.DentalCADWindow as DentalCADWindow, 
							this.GetJaw(), this, 
							DentalData.Config.ApplicationSettings.PartialFrameworkImportAutomaticallyDuringSelectNextStep == null,
							ref ok);
					}
				} 
			}

			this.UpdatePartialFrameworkAndDesignOverdentureButton(false);
		}

		/// <summary>
		/// Applies the suggestion from the static overload to `NextStep`. Overdenture design may
		/// replace NextProcessor or the partial-CAD step, and partial-CAD may replace only
		/// NextProcessor; when `onInit` is true either suggestion is applied directly. If
		/// `NextStep` is still the overdenture option but that button is now hidden, it falls back
		/// to partial-CAD when its button is visible, otherwise to NextProcessor.
		/// </summary>
		public void UpdatePartialFrameworkAndDesignOverdentureButton(bool onInit)
		{
			var x = UpdatePartialFrameworkAndDesignOverdentureButton(this, 
				this.btnPartialFrameworkStart, this.btnDesignOverdentureNow);

			if (x != null && x == NextStepOption.NextStepForAfterPartialFrameworkToPartialGingivaLiveself)
			{
				if (onInit || this.NextStep == NextStepOption.NextProcessor ||
					this.NextStep == NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization)
				{
					this.NextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialGingivaLiveself;
					return;
				} 
			}

			if (x != null && x == NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization)
			{
				if (onInit || this.NextStep == NextStepOption.NextProcessor)
				{
					this.NextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization;
					return;
				}
			}

			if (this.NextStep == NextStepOption.NextStepForAfterPartialFrameworkToPartialGingivaLiveself)
			{
				if (this.btnDesignOverdentureNow != null && this.btnDesignOverdentureNow.Visibility != Visibility.Visible)
				{
					if (this.btnPartialFrameworkStart.Visibility == Visibility.Visible)
					{
						this.NextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization;
						return;
					}
					this.NextStep = NextStepOption.NextProcessor;
				}
			}
		}

		/// <summary>
		/// Returns null unless some tooth has a partial framework reconstruction. The start button
		/// is shown only when the exe path exists and not every tooth is a partial framework set to
		/// DontOpen. A partial-CAD suggestion is made only when no framework is imported or about
		/// to be imported. The overdenture button is shown when one of three probe processors finds
		/// applicable teeth under the gingiva settings.
		/// </summary>
		public static NextStepOption? UpdatePartialFrameworkAndDesignOverdentureButton(IProcessorControl ctrl,
			ImageAndTextRadioButton btnPartialFrameworkStart, ImageAndTextRadioButton btnDesignOverdentureNow)
		{
			var jaw = ctrl.GetJaw();
			var hasPF = jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework);

			NextStepOption? nextStep = null;

			if (hasPF)
			{
				// `pFAlreadyImported` and `willImportPF` also drive the overdenture checks after
				// the `continuation` label.
				bool pFAlreadyImported = jaw.AllPartsOfTypes(ToothPartType.PartialFramework).Count > 0;

				bool willImportPF = false;

				if (hasPF)
				{
					// The import trigger checks run first, so the following importability query
					// can reflect files the auto importer may have found.
					if (DentalData.Config.ApplicationSettings.PartialFrameworkImportAutomatically)
					{
						ctrl.AutoImporterTriggerChecks(false);
						willImportPF = DentalHelperLib.AutoImporter.ToothPartCanBeImportedForToothAny(jaw.Teeth,
							ToothPartType.PartialFramework) == true;
					}

					if (!pFAlreadyImported)
					{
						if (willImportPF)
						{
							DentalGUIHelper.SolverenNotification.Show("PartialFrameworkImportFilePossibilityDetected.Description", 
								"PartialFrameworkImportFilePossibilityDetected.Title", MessageBoxImage.Information, true);
						}
					}
				}

				var ex = DentalData.Config.ApplicationSettings.PartialFrameworkExePathExists;
				if (ex)
				{
					if (jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
					{
						if (jaw.Teeth.All(t => t.ReconstructionType == ReconstructionType.PartialFramework &&
											   t.GetConstructionParamAsEnum(
								ConstructionParam.PartialFrameworkPartialCADStartMode, PartialFrameworkPartialCADStartMode.Manual) == PartialFrameworkPartialCADStartMode.DontOpen))
						{
							btnPartialFrameworkStart.Visibility = Visibility.Collapsed;							
						}
						else
						{
							btnPartialFrameworkStart.Visibility = Visibility.Visible;

							// The partial-CAD suggestion is skipped when a framework exists or
							// will be imported, or when the do-not-preselect-again setting is on
							// and partial-CAD was last run for this same jaw.
							if (!pFAlreadyImported && !willImportPF)
							{
								// if all partial frameworks start link with PartialCAD, then show the Button "PF, Bridge,.."

								/* this projects should not rerun partialCAD if partialCAD was already started */
								if (DentalData.Config.ApplicationSettings.PartialFrameworkAllowStartExeDoNotPreselectAgainAfterFirstExecution &&
									_RunPartialCADSoftwareLast != null && _RunPartialCADSoftwareLastJawRef != null && _RunPartialCADSoftwareLastJawRef.Target == ctrl.GetJaw())
								{
									// disable next step if PartialCAD was already triggered on die name (do not activate it again)
									nextStep = null;
								}
								else if (jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework &&
													   t.GetConstructionParamAsEnum(
														ConstructionParam.PartialFrameworkPartialCADStartMode, PartialFrameworkPartialCADStartMode.Manual) >= PartialFrameworkPartialCADStartMode.ManualPreselectedAnchor &&
														 t[ToothPartType.PartialFramework] == null)) // check t[ToothPartType.PartialFramework] == null because the case did not happen on newest workflow since the import is prehandled
								{
									// (if next processor would be done wihtout partialCAD) continue with partial cad
									nextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization;

								}
								else
								{

									// With this setting, if the user triggered the overdenture
									// workflow, models exist and every tooth with a model also has
									// a crown, no suggestion is made. This holds unless some
									// partial framework tooth is still unimported and its start
									// mode reaches the jaw-position level.
									if (DentalData.Config.ApplicationSettings.PartialFrameworkMergePartsDoNotSuggestPartialCADAfterOverdentureWorkflow)
									{
										if (jaw.OverdentureWorkflowTriggeredByUser == true && jaw.AllPartsOfTypes(ToothPartType.Model).Count > 0)
										{
											// only see if crown exists already for teeth for which overdenture designer is triggered
											// we assume that user want to skip the lab if partial cad exits already
											bool allHasCrown = jaw.Teeth.Where(t => t[ToothPartType.Model] != null).All(t => t[ToothPartType.Crown] != null);
											if (allHasCrown)
											{
												if (!jaw.Teeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework &&
																	   t.GetConstructionParamAsEnum(ConstructionParam.PartialFrameworkPartialCADStartMode,
																		   PartialFrameworkPartialCADStartMode.Manual) >= PartialFrameworkPartialCADStartMode.ManualPreselectedAnchorAndOverdentureSoftwareJawPosition &&
																		   t[ToothPartType.PartialFramework] == null))
												{
													nextStep = null;
													goto continuation;
												}
											}
										}
									}


									// The suggestion is dropped only when every tooth is a partial
									// framework whose start mode is below Manual; any other tooth
									// or mode suggests partial-CAD.
									if (jaw.Teeth.All(t => t.ReconstructionType == ReconstructionType.PartialFramework &&
														   t.GetConstructionParamAsEnum(
															ConstructionParam.PartialFrameworkPartialCADStartMode,
															PartialFrameworkPartialCADStartMode.Manual) < PartialFrameworkPartialCADStartMode.Manual))
									{
										nextStep = null;
									}
									else
									{
										nextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialCADOptimization;
									}
								}
							}
						}
					} else
					{
						btnPartialFrameworkStart.Visibility = Visibility.Collapsed;
					}
				} else
				{
					btnPartialFrameworkStart.Visibility = Visibility.Collapsed;
				}

			// All earlier branches join here, including the early exit that keeps `nextStep` null,
			// so the overdenture button is always evaluated.
			continuation:

				if (DentalData.Config.ApplicationSettings.PartialFrameworkImportedTriggersVirtualWaxupShowInNextStep ||
					DentalData.Config.ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture)
				{
					if (pFAlreadyImported || willImportPF ||
						DentalData.Config.ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture)
					{
						if (DentalData.Config.ApplicationSettings.PartialFrameworkVirtualGingivaAllowOverdentureWorkflowWithoutFullDentureModule || DentalProcessorDLL.FullDentureAllowed)
						{
							// check if overdenture works for some teeth
							bool show = false;
							bool overdentureIsDefaultNext = false;

							// Tries the bottom wax-up, base wax-up and base-adaptation processors
							// in that order. The first one that returns teeth with a positive
							// error code stops the loop. For example, if only the base processor
							// (xx = 1) reports an error code with teeth, the loop ends there with
							// the button shown and overdenture set as the default next step
							// whenever the always-allow setting is off or a framework is or will
							// be imported.
							for (int xx = 0; xx < 3; xx++)
							{
								// This static flag is overwritten for the probe and restored in
								// the finally block, so it returns to its old value even if a
								// probe throws.
								bool oldPartialCADValue = VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed;
								VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed = DentalData.Config.ApplicationSettings.PartialFrameworkImportAutomatically;

								try
								{
									IProcessor proc = null;
									if (xx == 0)
									{
										var pp = new VirtualWaxUpBottomProcessor();
										if (VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed) pp.PartialFrameworkImportAutomaticallyForce = true;

										proc = pp;
									}
									else if (xx == 1)
									{
										proc = new VirtualWaxUpBaseProcessor();
									}
									else if (xx == 2)
									{
										proc = new AdaptProstheticBaseForMergedTeethProcessor();
									}

									// Each probe processor is disposed after it has been queried.
									using (proc)
									{

										proc.Teeth = jaw.Teeth;

										int errorCode = 0;
										var availableTeeth = proc.GetApplicableTeeth(proc.Teeth, ref errorCode);
										if (availableTeeth != null && availableTeeth.Count > 0)
										{
											if (errorCode > 0)
											{
												if (!DentalData.Config.ApplicationSettings.PartialFrameworkVirtualGingivaAlwaysAllowOverdenture || pFAlreadyImported || willImportPF)
												{
													show = true;
													overdentureIsDefaultNext = true;
												}
												else
												{
													if (availableTeeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
													{
														show = true;
													}
												}
												break;
											}
											else
											{
												// A zero error code from the first processor, when a
												// framework is not yet imported but will be, also
												// makes overdenture the default and ends the
												// probing.
												if (xx == 0 && !pFAlreadyImported && willImportPF)
												{
													show = true;
													overdentureIsDefaultNext = true;
													break;
												}
												else
												{
													if (pFAlreadyImported || willImportPF)
													{
														show = true;
													}
													else
													{
														if (availableTeeth.Any(t => t.ReconstructionType == ReconstructionType.PartialFramework))
														{
															show = true;
														}
													}
												}
											}
										}
									}
								}
								catch (Exception err)
								{
									ErrorReporting.HandleException(err, true);
								}
								finally
								{
									VirtualGingivaDesignHelper.PartialFrameworkImportAutomaticallyAllowed = oldPartialCADValue;
								}
							}

							// An overdenture default from the probes replaces any partial-CAD
							// suggestion made above.
							if (show || overdentureIsDefaultNext)
							{
								btnDesignOverdentureNow.Visibility = Visibility.Visible;
								if (overdentureIsDefaultNext)
									nextStep = NextStepOption.NextStepForAfterPartialFrameworkToPartialGingivaLiveself;
							}
							else
								btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
						}
						else
						{
							btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
						}
					}
					else
					{
						btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
					}
				}
				else
				{
					btnDesignOverdentureNow.Visibility = Visibility.Collapsed;
				}
			
			}

			return nextStep;
		}

		/// <summary>
		/// `NextStep` is changed only when the split-bar update returns a value; a null result
		/// keeps the current step.
		/// </summary>
		public void UpdatePartialFrameworkForSplitBarButton(bool onInit)
		{
			var x = UpdatePartialFrameworkForSplitBarButton(this, this.btnPartialFrameworkStartForSplitBar);

			if (x != null) this.NextStep = x.Value;

		}

	}
}
