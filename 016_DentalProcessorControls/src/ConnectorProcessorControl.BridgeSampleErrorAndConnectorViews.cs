/*
 * Checks bridge sample errors before processing continues, and runs the multi-view review of
 * single connectors. ShowBridgeSampleError is static and works only on its arguments: it keeps the
 * smallest-valued error per pillar pair and managed parameter, can mark the kept slices with red
 * rectangles, builds one translated message, and then either logs it in AutoRun or shows a dialog
 * whose last button cancels. The connector-view members share _connectorViews: OpenConnectorViews
 * creates it and CloseConnectorViews disposes it and sets it back to null. While it is set, the
 * selection properties and next/previous navigation narrow to its active connector, and the bottom
 * milling checkbox writes only to those connectors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for ConnectorProcessorControl.xaml
	/// </summary>
	public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
	{
		/// <summary>
		/// Shows an error message and returns false if the user cancelled or the violations block further processing.
		/// </summary>
		public static bool ShowBridgeSampleError(
			List<ConnectorProcessor.BridgeWithLength> bwl_list,
			List<ConnectorProcessor.BridgeSampleError> error_slices,
			List<ViewerObject> BridgeLenghtViewerObjects,
			List<SplineCurveDrawingInterface> BridgeLengthSplineObjects
		)
		{
			// With no errors the method falls through to return true, so processing continues
			// without a dialog.
			if (error_slices.Count > 0)
			{
				// The first error's part supplies the scene, viewer and teeth used for every error
				// in the list.
				ToothPart toothpart = error_slices.First().part;

				// A missing part returns false straight away, with no message and no drawing.
				if (toothpart == null) return false;

				if (Config.ApplicationSettings.BridgeConnectorVisualizeLengths)
				{
					if (BridgeLenghtViewerObjects == null || BridgeLengthSplineObjects == null)
					{
						BridgeLenghtViewerObjects = new List<ViewerObject>();
						BridgeLengthSplineObjects = new List<SplineCurveDrawingInterface>();
					}

					DrawBridgeLengths(toothpart.Scene, bwl_list, BridgeLenghtViewerObjects, BridgeLengthSplineObjects);
				}

				// Only these three parameters are merged per pillar pair; any other violation,
				// such as BridgeMaxExtensionLength or BridgeMaxLength, stays in error_slices
				// unchanged.
				List<ConstructionParam> managedErrorTypes = new List<ConstructionParam>
				{
					ConstructionParam.BridgeSampleMinThickness,
					ConstructionParam.BridgeSampleMaxLength,
					ConstructionParam.BridgeSampleMaxArcLength
				};

				// Keyed by the pair (first pillar, second pillar or null when there is only one
				// pillar); the inner map holds the one kept error per violated parameter.
				Dictionary<KeyValuePair<Tooth, Tooth>, Dictionary<ConstructionParam, ConnectorProcessor.BridgeSampleError>> errors = new Dictionary<KeyValuePair<Tooth, Tooth>, Dictionary<ConstructionParam, ConnectorProcessor.BridgeSampleError>>();


				bool waxupmillingmergewarning = false;

				// The waxup flag is set if any tooth of the part has a WaxupWelnodor part, or a
				// reduced-first waxup part that used MergePartsToWaxupProcessor; it switches both
				// the message intro and the cancel text.
				foreach (Tooth t in toothpart.Teeth)
				{
					foreach (ToothPart tp in t.Parts)
					{
						if (tp.PartType == ToothPartType.WaxupWelnodor || (ToothPartTypeCollection.WaxupsReducedFirst.Contains(tp.PartType) && tp.GetProcessorsUsed(typeof(MergePartsToWaxupProcessor))))
						{
							waxupmillingmergewarning = true;
						}
					}
				}


				// Loops over a copy because managed errors are removed from error_slices inside
				// the loop, which would otherwise break the enumeration.
				List<ConnectorProcessor.BridgeSampleError> newlist = new List<ConnectorProcessor.BridgeSampleError>();
				newlist.AddRange(error_slices);
				foreach (ConnectorProcessor.BridgeSampleError bse in newlist)
				{
					if (managedErrorTypes.Contains(bse.violatedParam.Key))
					{
						//process warning
						KeyValuePair<Tooth, Tooth> kvpteeth = new KeyValuePair<Tooth, Tooth>(bse.pillars[0], bse.pillars.Count > 1 ? bse.pillars[1] : null);

						// Example: two BridgeSampleMinThickness errors for the same pair with
						// Value.Key 0.8 and then 0.6 are handled in order. The first is stored,
						// and the second replaces it because 0.8 > 0.6. A later 0.7 would be
						// ignored.
						if (!errors.ContainsKey(kvpteeth))
						{
							//tooth not contained, add
							Dictionary<ConstructionParam, ConnectorProcessor.BridgeSampleError> violatedparam = new Dictionary<ConstructionParam, ConnectorProcessor.BridgeSampleError>();
							violatedparam.Add(bse.violatedParam.Key, bse);
							errors.Add(kvpteeth, violatedparam);
						}
						else if (!errors[kvpteeth].ContainsKey(bse.violatedParam.Key))
						{
							//param not contained, add
							errors[kvpteeth].Add(bse.violatedParam.Key, bse);
						}
						else if (errors[kvpteeth][bse.violatedParam.Key].violatedParam.Value.Key > bse.violatedParam.Value.Key)
						{
							//tooth and param contained, add to most severe (smaller value)
							errors[kvpteeth][bse.violatedParam.Key] = bse;
						}

						// Every managed error is removed, kept or not; the kept ones are appended
						// again below, so the list ends with unmanaged errors first, then the
						// merged ones grouped by pillar pair.
						error_slices.Remove(bse);
					}
				}

				List<ConnectorProcessor.BridgeSampleError> sortederrors = new List<ConnectorProcessor.BridgeSampleError>();

				foreach (var o in errors.Values)
				{
					sortederrors.AddRange(o.Values);
				}

				// error_slices is changed in place, so the caller sees the merged list after the
				// call.
				error_slices.AddRange(sortederrors);

				// Rectangles are drawn only for the merged managed errors, not for the other
				// violations.
				if (Config.ApplicationSettings.BridgeConnectorVisualizeLengths)
				{
					foreach (ConnectorProcessor.BridgeSampleError bse in sortederrors)
					{
						// Slices with a NaN or infinite normal, up vector or position are skipped
						// rather than drawn.
						if (!bse.normal.isNaN_Or_Infinity && !bse.up.isNaN_Or_Infinity && toothpart != null && !bse.sliceposition.isNaN_Or_Infinity)
						{
							// n lies in the slice plane, perpendicular to the up direction; both
							// spanning vectors are unit length scaled by 10.
							Vec3 n = bse.normal.Cross(bse.up).GetNormalized();
							Vec3 u = bse.up.GetNormalized();
							RectangleObject rb = new RectangleObject(toothpart.Viewer, bse.sliceposition, n * (10d), u * (10d));

							rb.ColorDiffuse = System.Drawing.Color.Red;
							rb.Opacity = 0.2;

							// Each rectangle is added to the viewer and tracked in
							// BridgeLenghtViewerObjects, so the cancel path below disposes it
							// together with the spline objects.
							rb.IsAddedToViewer = true;

							if (BridgeLenghtViewerObjects == null)
							{
								BridgeLenghtViewerObjects = new List<ViewerObject>();
							}
							BridgeLenghtViewerObjects.Add(rb);
						}
					}
				}

				List<ConnectorProcessor.BridgeSampleError> warningitems = new List<ConnectorProcessor.BridgeSampleError>();

				List<KeyValuePair<Tooth, KeyValuePair<Tooth, ConstructionParam>>> pillarsList = new List<KeyValuePair<Tooth, KeyValuePair<Tooth, ConstructionParam>>>();

				// Messages are deduplicated on (first pillar, second pillar, parameter); the first
				// error in list order for each key is the one reported.
				foreach (ConnectorProcessor.BridgeSampleError bse in error_slices)
				{
					//We only show the tooth pairs one time per violation and tooth.
					KeyValuePair<Tooth, KeyValuePair<Tooth, ConstructionParam>> currentkvp = new KeyValuePair<Tooth, KeyValuePair<Tooth, ConstructionParam>>(bse.pillars[0], new KeyValuePair<Tooth, ConstructionParam>(bse.pillars.Count > 1 ? bse.pillars[1] : null, bse.violatedParam.Key));

					if (!pillarsList.Any(x => x.Key.Equals(currentkvp.Key) && x.Value.Key == currentkvp.Value.Key && x.Value.Value == bse.violatedParam.Key))
					{
						pillarsList.Add(currentkvp);
						warningitems.Add(bse);
					}
				}


				// The intro text is followed by a newline, and each warning line below adds
				// another newline before its own text.
				string message = string.Concat(
					waxupmillingmergewarning ? ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.Waxup.Text"] : ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.Text3"],
					Environment.NewLine
				);

				// Template choice: extension length names only the first pillar; BridgeMaxLength
				// with two pillars uses the bridge text; anything else uses the plural or singular
				// size text by pillar count. Value.Key is floored to two decimals, Value.Value is
				// printed as is.
				foreach (ConnectorProcessor.BridgeSampleError w in warningitems)
				{
					if (w.violatedParam.Key == ConstructionParam.BridgeMaxExtensionLength)
					{
						message = String.Concat(message,
							Environment.NewLine,
							ConfigBase.Translation.StringFormat("ConnectorProcessorControl.SampledBridgeLengthSizeWarning.ExtensionLength.Text", w.pillars[0].ToothNumberForDisplay, w.violatedParam.Value.Key.ToStringFloorDecimals(2), w.violatedParam.Value.Value.ToString())
						);
					}
					else
					{
						if (w.pillars.Count > 1 && w.violatedParam.Key == ConstructionParam.BridgeMaxLength)
						{
							message = String.Concat(message,
								Environment.NewLine,
								ConfigBase.Translation.StringFormat("ConnectorProcessorControl.SampledBridgeLengthSizeWarning.BridgeLength.Text", w.pillars[0].ToothNumberForDisplay, w.pillars[1].ToothNumberForDisplay, w.violatedParam.Value.Key.ToStringFloorDecimals(2), w.violatedParam.Value.Value.ToString())
							);
						}
						else
						{
							if (w.pillars.Count > 1)
							{
								message = String.Concat(message,
									Environment.NewLine,
									ConfigBase.Translation.StringFormat("ConnectorProcessorControl.SampledBridgeLengthSizeWarning.Size.Text.Plural", w.pillars[0].ToothNumberForDisplay, w.pillars[1].ToothNumberForDisplay, w.violatedParam.Key.ToString(), w.violatedParam.Value.Key.ToStringFloorDecimals(2), w.violatedParam.Value.Value.ToString())
								);
							}
							else
							{
								message = String.Concat(message,
									Environment.NewLine,
									ConfigBase.Translation.StringFormat("ConnectorProcessorControl.SampledBridgeLengthSizeWarning.Size.Text", w.pillars[0].ToothNumberForDisplay, w.violatedParam.Key.ToString(), w.violatedParam.Value.Key.ToStringFloorDecimals(2), w.violatedParam.Value.Value.ToString())
								);
							}
						}
					}

					// The implant note is appended right after that error's line, with no
					// separator.
					if (w.isImplantConfigConstraint)
					{
						message += ConfigBase.Translation["ConnectorProcessorControl.SampledBridgeLengthSizeWarning.Size.Text.ImplantConfigConstraint"];
					}
				}

				// In AutoRun no dialog is shown; the message is logged, an exception is reported,
				// and the method goes on to return true.
				if (Config.ApplicationSettings.AutoRun)
				{
					//Just log the event.
					ErrorReporting.AddSessionEvent(message);
					ErrorReporting.HandleException(new Exception("DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning"), false);
				}
				else
				{
					string title = ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.Title"];

					List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>();

					// The proceed button exists only when the setting is not a hard block and no
					// remaining error comes from an implant configuration constraint.
					if (!Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock)
					{
						if (!error_slices.Any(bse => bse.isImplantConfigConstraint))
						{
							buttons.Add(new MultiMessageBoxItemData(
								ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.ProceedAnyway.Title"],
								ConfigBase.Translation["DentalProcessors.ConnectorProcessorControl.BridgeLengthConnectorSizeWarning.ProceedAnyway.Message"],
							   (ImageSource)ConfigBase.Icon["Ok.Icon"])
								);
						}
					}

					// Cancel is always added last, so its index is buttons.Count - 1; when it is
					// the only button that index is 0.
					buttons.Add(new MultiMessageBoxItemData(
						ConfigBase.Translation["DentalProcessors.SampleBridgeLengthConnectorSizeWarning.Cancel.Title"],
						waxupmillingmergewarning ? ConfigBase.Translation["DentalProcessors.SampleBridgeLengthConnectorSizeWarning.Waxup.Cancel.Message"] : ConfigBase.Translation["DentalProcessors.SampleBridgeLengthConnectorSizeWarning.Cancel.Message"],
						(ImageSource)ConfigBase.Icon["Cancel.Icon"])
					);

					// Under a hard block the method returns false whatever the dialog returns.
					// Drawn objects are disposed only on this path and only if both lists are
					// non-null; after proceed they stay in the viewer.
					if (MultiMessageBoxMoveable.Show(title, message, buttons) == buttons.Count - 1 || Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock)
					{
						//clean up irrelevant rendering objects
						if (BridgeLengthSplineObjects != null && BridgeLenghtViewerObjects != null)
						{
							foreach (SplineCurveDrawingInterface vo in BridgeLengthSplineObjects)
							{
								vo.Dispose();
							}

							foreach (ViewerObject vo in BridgeLenghtViewerObjects)
							{
								vo.Dispose();
							}
						}
						return false;
					}
				}
			}

			// Reached when there are no errors, in AutoRun, or when proceed was chosen.
			return true;
		}

		/// <summary>
		/// Toggles on whether views exist rather than on the button's checked state, so both
		/// buttons act the same way.
		/// </summary>
		private void ToggleConnectorViews_Checked(object sender, RoutedEventArgs e)
		{
			if (_connectorViews == null)
			{
				OpenConnectorViews();
			}
			else
			{
				CloseConnectorViews();
			}
		}

		private bool ConnectorViewsAllowed()
		{
			return Config.ApplicationSettings.BridgeConnectorViewsAllowed;
		}

		/// <summary>
		/// The two view buttons are kept in the same visibility state.
		/// </summary>
		private void UpdateConnectorViewButtonVisibility()
		{
			if (ConnectorViewsAllowed())
			{
				ConnectorViewButton.Visibility = Visibility.Visible;
				ConnectorViewButton2.Visibility = Visibility.Visible;
			}
			else
			{
				ConnectorViewButton.Visibility = Visibility.Collapsed;
				ConnectorViewButton2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Returns early when views are not allowed or already open, so a second call cannot create
		/// a second ConnectorViews.
		/// </summary>
		private void OpenConnectorViews()
		{
			if (!ConnectorViewsAllowed()) return;

			if (_connectorViews != null) return;

			ErrorReporting.AddSessionEvent("BridgeConnectors.OpenMultiViewMode");
			welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("BridgeConnectorMultiVieMode");

			// When views are added horizontally inside the wizard, the offset is the host window's
			// right edge, its left X in DentalCADWindow coordinates plus its width. Otherwise it
			// stays 0.
			double onewondowopeningxoffset = 0;
			if (Config.ApplicationSettings.BridgeConnectorAddViewsHorizontally && IsInsideWizard && ProcessorControlHostWindow != null)
			{
				onewondowopeningxoffset = ProcessorControlHostWindow.TranslatePoint(new System.Windows.Point(0, 0), DentalCADWindow as UIElement).X + ProcessorControlHostWindow.Width;
			}

			// On the default tab, thickness visualization is switched on when the views open.
			if (tabDefault.IsSelected)
			{
				checkBoxVisualizeThickness.IsChecked = true;
			}

			_connectorViews = new ConnectorViews(this, GetScene(), GetJaw(), onewondowopeningxoffset);
			// Subscribes before adding to the main window, so any change of active connector from
			// then on updates the button text.
			_connectorViews.ActiveConnectorChanged += _connectorViews_ActiveConnectorChanged;

			_connectorViews.AddToMainWindow((object)DentalCADWindow as DentalCADWindow);

			ConnectorViewButton.IsChecked = true;
			ConnectorViewButton2.IsChecked = true;

			ConnectorViewNextBack.Visibility = Visibility.Visible;
			ConnectorViewNextBack2.Visibility = Visibility.Visible;

			// The saved visibility is restored in CloseConnectorViews. While views are open,
			// Visible becomes Hidden and any other value becomes Collapsed.
			oldNoConnectorsVisibility = NoConnectorsPresenter.Visibility;


			DeleteConnectorsChecked = false;

			NoConnectorsPresenter.Visibility = oldNoConnectorsVisibility == Visibility.Visible ? Visibility.Hidden : Visibility.Collapsed;

			// Hotkeys stay enabled only while views are open; CloseConnectorViews clears this.
			HotKeysButtonEnabled = true;
		}

		/// <summary>
		/// Both view buttons get the same text: a generic label when there is no new connector,
		/// otherwise the tooth numbers of the current selection.
		/// </summary>
		private void _connectorViews_ActiveConnectorChanged(ConnectorViews sender, ConnectorPart oldConnector, ConnectorPart newConnector)
		{
			//Update the view button text for the new available teeth
			if (m_processor == null) return;

			string newcontent;
			if (newConnector == null || _connectorViews == null)
			{
				newcontent = ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ConnectorViews"];
			}
			else
			{
				newcontent = ConfigBase.Translation.StringFormat("DentalProcessors.ConnectorProcessor.ConnectorViews.IsEnabledFor", ToothList.ToothNumbersForDisplay(ApplicableConnectorsOrCurrentlySelectedOnly, true));
			}

			ConnectorViewButton.Content = newcontent;
			ConnectorViewButton2.Content = newcontent;

			AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
		}

		/// <summary>
		/// Undoes OpenConnectorViews; once _connectorViews is null, the selection properties fall
		/// back to all applicable connectors and teeth.
		/// </summary>
		private void CloseConnectorViews()
		{
			if (_connectorViews == null) return;

			ErrorReporting.AddSessionEvent("BridgeConnectors.CloseMultiViewMode");

			_connectorViews.Dispose();
			_connectorViews = null;

			ConnectorViewButton.IsChecked = false;
			ConnectorViewButton2.IsChecked = false;

			ConnectorViewNextBack.Visibility = Visibility.Collapsed;
			ConnectorViewNextBack2.Visibility = Visibility.Collapsed;

			NoConnectorsPresenter.Visibility = oldNoConnectorsVisibility;

			//Reset the connector thickness display when we have finished the additional review.
			if (m_processor != null)
			{
				// Every applicable connector's edit text colour is reset to its default, not just
				// the active one.
				foreach (ConnectorPart cpt in m_processor.ApplicableConnectors)
				{
					if (cpt.EditInterface != null)
					{
						cpt.EditInterface.TextColor = cpt.EditInterface.DefaultTextColor;
					}
				}
			}
			//Show the correct thinkness for the given connector
			UpdateEditInterfaces();

			UpdateShapeGui();

			HotKeysButtonEnabled = false;
		}

		/// <summary>
		/// Returns null without a processor. With views open and an active connector it returns a
		/// new single-item list; otherwise it returns the processor's own ApplicableConnectors
		/// list.
		/// </summary>
		public List<ConnectorPart> ApplicableConnectorsOrCurrentlySelectedOnly
		{
			get
			{
				if (m_processor == null)
					return null;

				List<ConnectorPart> results = m_processor.ApplicableConnectors;

				if (_connectorViews != null)
				{
					ConnectorPart c = _connectorViews.GetActiveConnector();
					if (c != null)
					{
						results = new List<ConnectorPart>() { c };
					}
				}

				return results;
			}
		}

		/// <summary>
		/// Fallback order: the active connector's teeth if it has teeth and is not disposed, then
		/// ActiveConnectorOrLastTeeth if non-empty, then the processor's applicable teeth.
		/// </summary>
		public List<Tooth> ApplicableTeethOrCurrentlySelectedOnly
		{
			get
			{
				if (m_processor == null)
					return null;

				List<Tooth> results = ((IProcessor)m_processor).ApplicableTeeth;

				if (_connectorViews != null)
				{

					ConnectorPart activeconnector = _connectorViews.GetActiveConnector();
					if (activeconnector != null && activeconnector.Teeth.Count > 0 && !activeconnector.IsDisposedViewerObject)
					{
						results = activeconnector.Teeth;
					}
					else
					{
						List<Tooth> _activeconnectororlastteeth = _connectorViews.ActiveConnectorOrLastTeeth;

						if (_activeconnectororlastteeth != null && _activeconnectororlastteeth.Count > 0)
							return _activeconnectororlastteeth;
					}
				}

				return results;
			}
		}

		private void ShowNextConnector_Click(object sender, RoutedEventArgs e)
		{
			if (_connectorViews == null) return;

			ShowNextConnector();
		}

		private void ShowPreviousConnector_Click(object sender, RoutedEventArgs e)
		{
			if (_connectorViews == null) return;

			ShowPreviousConnector();
		}

		/// <summary>
		/// Returns true if the active connector was changed by calling this method
		/// </summary>
		public bool SetActiveConnector(ConnectorPart connector)
		{
			if (_connectorViews != null)
			{
				// The comparison is made before the change, so the result reports whether a
				// different connector was requested. With views closed nothing changes and false
				// is returned.
				bool result = (_connectorViews.GetActiveConnector() != connector);

				_connectorViews.SetActiveConnector(connector, false);
				UpdateEditInterfaces(); //Updates the Thickness text.

				return result;
			}
			return false;
		}

		public void UpdateShapeGui()
		{
			UpdateIcons();
			UpdateSlidersFromConnectors();
		}

		/// <summary>
		/// Moves forward through connectors sorted along the jaw and wraps around. Example with 3
		/// connectors: index 2 goes to (2+1)%3 = 0. An active connector not in the list (IndexOf
		/// gives -1) starts at 0, and an empty list clears the active connector.
		/// </summary>
		public void ShowNextConnector()
		{
			if (_connectorViews == null) return;

			List<ConnectorPart> applicableConnectorsSorted = GetSortedApplicableConnectors();

			if (applicableConnectorsSorted.Count == 0)
			{
				SetActiveConnector(null);
				return;
			}


			int current = applicableConnectorsSorted.IndexOf(_connectorViews.GetActiveConnector());

			int newindex = 0;
			if (current >= 0 && current < applicableConnectorsSorted.Count)
			{
				newindex = (current + 1) % applicableConnectorsSorted.Count;
			}

			SetActiveConnector(applicableConnectorsSorted[newindex]);

			// The side view follows the newly chosen connector in the scene.
			ConnectorViews.SetConnectorSideView(GetScene(), applicableConnectorsSorted[newindex]);
		}

		/// <summary>
		/// Moves backward through the same order; adding Count keeps the remainder non-negative.
		/// Example with 3: index 0 gives (0-1+3)%3 = 2; a connector not in the list starts at 0.
		/// </summary>
		public void ShowPreviousConnector()
		{
			if (_connectorViews == null) return;

			List<ConnectorPart> applicableConnectorsSorted = GetSortedApplicableConnectors();

			if (applicableConnectorsSorted.Count == 0)
			{
				SetActiveConnector(null);
				return;
			}

			int current = applicableConnectorsSorted.IndexOf(_connectorViews.GetActiveConnector());

			int newindex = 0;
			if (current >= 0 && current < applicableConnectorsSorted.Count)
			{
				newindex = (current - 1 + applicableConnectorsSorted.Count) % applicableConnectorsSorted.Count;
			}

			SetActiveConnector(applicableConnectorsSorted[newindex]);

			ConnectorViews.SetConnectorSideView(GetScene(), applicableConnectorsSorted[newindex]);
		}

		/// <summary>
		/// Copies the connectors into a ToothPart list so ToothSorter can order them along the jaw,
		/// then reverses that order. Without a processor it returns an empty list, so the
		/// navigation code never gets null.
		/// </summary>
		public List<ConnectorPart> GetSortedApplicableConnectors()
		{
			if (m_processor == null)
				return new List<ConnectorPart>();

			List<ToothPart> tsort = new List<ToothPart>(m_processor.ApplicableConnectors);
			ToothSorter.SortTeethAlongJaw(tsort);
			return tsort.Cast<ConnectorPart>().Reverse().ToList();
		}

		/// <summary>
		/// Exits before preparation, when the checkbox value is null, or while
		/// _UpdateSlidersFromConnectorsIsRunning is above zero, so changes made during that update
		/// do not write parameters back.
		/// </summary>
		private void checkBoxBottomMillingCompensationMode_CheckedChanged(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || m_processor.ApplicableConnectors == null || sender == null || !(sender is CheckBox))
				return;

			if (!m_isPrepared)
				return;

			if (checkBoxBottomMillingCompensationMode == null || !(checkBoxBottomMillingCompensationMode.IsChecked.HasValue))
				return;

			if (_UpdateSlidersFromConnectorsIsRunning > 0)
				return;

			// With views open only the active connector is changed. Only connectors that allow the
			// optional bottom mode get 1 or -1 written to both of their teeth.
			foreach (ConnectorPart cpart in ApplicableConnectorsOrCurrentlySelectedOnly)
			{
				if (cpart.ConnectorShapeMillingCompensationOnBottomModeCouldBeUsedOptionally())
				{
					if ((bool)checkBoxBottomMillingCompensationMode.IsChecked)
					{
						cpart.Tooth1.SetConstructionParam(ConstructionParam.ConnectorShapeMillingCompensationOnBottomModeEnabled, 1);
						cpart.Tooth2.SetConstructionParam(ConstructionParam.ConnectorShapeMillingCompensationOnBottomModeEnabled, 1);
					}
					else
					{
						cpart.Tooth1.SetConstructionParam(ConstructionParam.ConnectorShapeMillingCompensationOnBottomModeEnabled, -1);
						cpart.Tooth2.SetConstructionParam(ConstructionParam.ConnectorShapeMillingCompensationOnBottomModeEnabled, -1);
					}
				}
			}

			// The connector shape is then applied at once through the apply-button handler, called
			// with null arguments.
			HandlebuttonApplyConnectorShape_Click(null, null);
		}
	}
}
