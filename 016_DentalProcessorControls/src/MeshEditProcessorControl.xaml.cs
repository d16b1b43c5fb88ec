/*
 * Prepares the mesh edit control when its view loads, and fills a lip-curve spline from automatic
 * mouth detection. ProcessorViewBase_Loaded sets sliders and panels from application settings,
 * resets deformation weights and stores an undo backup through AsyncAwaitHelper.callFuncAsync, and
 * decides which jaw parts stay visible. It then wires the scene and undo/redo event handlers,
 * records a geometry hash per affected part and sets m_Prepared. DetectLipCurve passes the
 * registration image to DetectionContext, waits for the detected mouth, adds two interpolated
 * points and appends every point as a control point of the lip spline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessors;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
	public partial class MeshEditProcessorControl : IProcessorControl, IMouseOverHandler, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		/// <summary>
		/// Returns false at once when the lip curve, its spline or the registration image is
		/// missing. Otherwise it returns true only if the spline ends with more than three control
		/// points; any exception also ends in false unless a debugger is attached.
		/// </summary>
		private async Task<bool> DetectLipCurve()
		{
			if (_lipCurve == null || _lipCurve.GetSpline() == null || _registrationImage == null)
			{
				return false;
			}
			try
			{
				// One token source is shared by SetSmile, GetMouth and the helper's wait, so all
				// three calls are tied to the same cancellation.
				CancellationTokenSource cs = new CancellationTokenSource();
				await DetectionContext.SetSmile(_registrationImage, cs.Token, "MeshEditProcessorControl.DetectLipCurve");
				Task<DetectionContext.Mouth> task = DetectionContext.GetMouth(cs.Token, "MeshEditProcessorControl.DetectLipCurve");
				DetectionContext.Mouth mouth = await AsyncAwaitHelper.AddExternalTaskAndAwait(task, endIndicator: true, tokenSource: cs);
				List<Vec3> points = new List<Vec3>(mouth.Vertices);
				// Inserts at index 1 a point interpolated at 0.25 between the left mouth corner
				// and the second vertex, which moves every original vertex up one slot. For
				// vertices [v0,v1,v2,v3,v4] the list becomes [v0,p,v1,v2,v3,v4].
				points.Insert(1, mouth.LeftMouthCorner.Lerp(points[1], 0.25));
				// After the first insert, points[5] is the original v4 and points[4] is v3, so the
				// new point lies between them at 0.25. The mouth therefore needs at least five
				// vertices; with fewer, the indexer throws and the catch below handles it.
				points.Insert(5, points[5].Lerp(points[4], 0.25));
				SplineCurveDrawingInterface spline = _lipCurve.GetSpline();
				foreach (Vec3 p in points)
				{
					// Each point is added using the spline viewer's Z view axis, in list order, so
					// the spline follows the mouth outline in sequence.
					spline.AddControlPoint(p, spline.Viewer.ViewAxisZ);
				}
				spline.RecomputeRenderPoints();
				// The spline is marked closed only after its render points are recomputed.
				spline.ClosedSpline = true;
				return spline.ControlPointCount > 3;
			}
			catch (Exception ex)
			{
				// With a debugger attached the exception is rethrown unchanged; otherwise it goes
				// to ErrorReporting and the method falls through to return false.
				if (System.Diagnostics.Debugger.IsAttached)
				{
					throw;
				}
				ErrorReporting.HandleException(ex);
			}
			return false;
		}

		/// <summary>
		/// Runs the whole setup once per Loaded event. The scene-dependent part runs only when
		/// GetScene returns a scene, and m_Prepared is set only on that path.
		/// </summary>
		private async Task ProcessorViewBase_Loaded()
		{
			// When any editable part has a two-dimensional texture in slot 0, texture coordinate
			// index 2 is used and a distance-to-antagonist visualization lock is created.
			if (m_processor.GetAllPartsToModify(false).Exists((ToothPart tp) => tp.GetTexture(0) != null && tp.GetTexture(0).Dimension == 2))
			{
				m_processor.TextureCoordIndex = 2;
				_distanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
			}
			SolverenAppInfo.StatisticsLogUsage("MeshEditor.Start");
			if (IsInsideWizard)
			{
				SolverenAppInfo.StatisticsLogUsage("MeshEditor.StartInWizard");
			}
			SolverenAppInfo.StatisticsLogUsage("MeshEditor." + m_processor.ProcessorTypeStatisticsString);
			if (ApplicationSettings.ScanDataEditorShowCutDivideCropButtons)
			{
				SolverenAppInfo.StatisticsLogUsage("MeshEditor.ScanDataEditorShowCutDivideCropButtons");
			}
			else
			{
				SolverenAppInfo.StatisticsLogUsage("MeshEditor.ScanDataEditorHideCutDivideCropButtons");
			}
			vsHoleDiameter.Description = ConfigBase.Translation[vsHoleDiameter.Description];
			vsHoleDiameter.MaxSlider = ApplicationSettings.MeshEditorCloseHoleMaxDiameter;
			buttonSelectOverlapping.Visibility = Visibility.Collapsed;
			vsSelectOverlappingDistance.MinSlider = 0.0;
			vsSelectOverlappingDistance.MaxSlider = 1.0;
			// The overlap distance is clamped to the slider maximum of 1.0. For example, a setting
			// of 1.5 shows 1.0, while 0.3 stays 0.3.
			vsSelectOverlappingDistance.Value = Math.Min(vsSelectOverlappingDistance.MaxSlider, ApplicationSettings.PerformWaxupScanRegistrationCutDistance);
			// When cutting along a polygon is not allowed, outside face scans, the editor is
			// locked to mark-and-edit mode and the mode selector is hidden.
			if (!ApplicationSettings.MeshEditorAllowCutAlongPolygon && !IsFaceScanEditProcessor)
			{
				markAndEditListBoxItem.IsSelected = true;
				editingModeSelectionListBox.Visibility = Visibility.Collapsed;
			}
			UpdateHelpTexts();
			// The weights are reset to zero in parallel before PrepareAction, and the undo backup
			// is stored last, so it captures the prepared state.
			await AsyncAwaitHelper.callFuncAsync(() =>
			{
				m_processor.GetAllPartsToModify(false).AsParallel().ForAll((ToothPart part) => part.ResetMeshDeformationWeights(0.0));
				m_processor.PrepareAction();
				m_processor.UndoActionStoreBackup(false);
			});
			// An existing undo/redo history on the processor is reused; a new one is created only
			// when none exists.
			if (m_processor.m_UndoRedoControlInformation == null)
			{
				m_processor.m_UndoRedoControlInformation = new UndoRedoControlInformation();
			}
			undoRedoControl.UndoRedoControlInformation = m_processor.m_UndoRedoControlInformation;
			SaveTransparencyAndMouseColliderFlag();
			SaveVisibilityFlags();
			// For processor types other than the three listed, unless visibility is kept, only
			// parts whose PartType appears in GetModifiedParts stay visible. This compares parts
			// by type, not by instance.
			if (m_processor.GetType() != typeof(DentalProcessors.MeshEditProcessor) && m_processor.GetType() != typeof(DicomSurfaceMeshEditProcessor) && m_processor.GetType() != typeof(DuplicateDentureMeshEditProcessor) && !ApplicationSettings.MeshEditKeepPartsVisibilityPreserved)
			{
				foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllParts)
				{
					if (!m_processor.GetModifiedParts().Contains(part.PartType))
					{
						part.Visible = false;
					}
					else
					{
						part.Visible = true;
					}
				}
			}
			else if (m_processor.GetType() != typeof(DicomSurfaceMeshEditProcessor) && m_processor.GetType() != typeof(DuplicateDentureMeshEditProcessor) && !ApplicationSettings.MeshEditKeepPartsVisibilityPreserved)
			{
				// For the base mesh edit processor, parts are compared by instance. Editable parts
				// are made fully opaque, except type 41, which is skipped when the setting cancels
				// auto display of generic meshes.
				List<ToothPart> partsToModify = m_processor.GetAllPartsToModify(false);
				if (partsToModify != null && partsToModify.Count > 0)
				{
					foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllParts)
					{
						if (!partsToModify.Contains(part))
						{
							part.Visible = false;
						}
						else if (part.PartType == (ToothPartType)41)
						{
							if (!ApplicationSettings.CancelAutoDisplayOfGenericMeshesInItGeneratingProcessors)
							{
								part.OpacitySignedWithVisibility = 1.0;
							}
						}
						else
						{
							part.OpacitySignedWithVisibility = 1.0;
						}
					}
				}
			}
			// Smile design helper parts and type 122 are always hidden, whichever branch ran
			// above.
			GetJaw().AllPartsOfTypes(ToothPartTypeCollection.SmileDesignHelperRelatedParts.Join((ToothPartType)122)).ForEach((ToothPart part) => part.Visible = false);
			DentalData.Scene viewer = GetScene();
			if (viewer != null)
			{
				// Each handler is removed before it is added, so repeated Loaded events never
				// attach it twice.
				viewer.GetContextMenuStripContent -= new GetContextMenuStripContentEvent(scene_GetContextMenuStripContent);
				viewer.GetContextMenuStripContent += new GetContextMenuStripContentEvent(scene_GetContextMenuStripContent);
				viewer.MouseClick -= scene_Click;
				viewer.MouseClick += scene_Click;
				viewer.OnPolygonSelectionModeDone -= new PolygonSelectionModeDoneEventHandler(scene_OnPolygonSelectionModeDone);
				viewer.OnPolygonSelectionPolygonDrawingChanged -= new PolygonSelectionModeDoneEventHandler(scene_OnPolygonSelectionPolygonDrawingChanged);
				viewer.OnPolygonSelectionModeDone += new PolygonSelectionModeDoneEventHandler(scene_OnPolygonSelectionModeDone);
				viewer.OnPolygonSelectionPolygonDrawingChanged += new PolygonSelectionModeDoneEventHandler(scene_OnPolygonSelectionPolygonDrawingChanged);
				viewer.OnVisibilityOfObjectChanged -= scene_OnVisibilityOfObjectChanged;
				viewer.OnVisibilityOfObjectChanged += scene_OnVisibilityOfObjectChanged;
				viewer.MouseUp -= reset_PolygonSelectionModeHasFinishedFlag;
				viewer.MouseUp += reset_PolygonSelectionModeHasFinishedFlag;
				m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= new UndoRedoActionEventHandler(UndoRedoControlInformation_OnUndoRedoActionSuccessEvent);
				m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += new UndoRedoActionEventHandler(UndoRedoControlInformation_OnUndoRedoActionSuccessEvent);
				// Drawing is suppressed while selection visualization is enabled and the selection
				// is cleared, so both happen before the next redraw.
				using (viewer.GetSuppressDrawLock())
				{
					EnableSelectionVisualizationForAllParts();
					buttonSelectNone_Click(null, null);
				}
				viewer.PolygonSelectonPrepareAcceleration();
				viewer.SetTouchScreenButtonDescriptionFromFreeformSettingsAutomatically = false;
				radioSelectionModePolygon.IsChecked = true;
				List<ViewerObject> objectsOfTab = CurrentlyAffectedPartsIncludingInvisible;
				// Select-through is forced by the setting, or when any affected object has
				// vertices but no triangles.
				if (ApplicationSettings.MeshEditAlwaysSelectThrough || objectsOfTab.Exists((ViewerObject v) => v.TriangleCount == 0 && v.VertexCount > 0))
				{
					selectThrough.IsChecked = true;
				}
				// These lists tell the async helper which controls to hide or disable while its
				// tasks run, so the user cannot start a second edit in the meantime.
				AsyncAwaitHelper.HideTheseControlsWhileRunning = new List<FrameworkElement> { btn_anatomicDistanceCut };
				AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<FrameworkElement>
				{
					pnlSelectionMode,
					pnlSelectionMode2,
					pnlDirectEditingMode,
					pnlSelectAll,
					buttonSelectOverlapping,
					pnlAction,
					cb_anatomicDistanceFalseColorBar,
					undoRedoControl,
					editingModeSelectionListBox,
					buttonActionMore,
					buttonActionCloseHoles,
					pnlActionContent
				};
				AsyncAwaitHelper.HelperControl = asyncHelperControl;
				AsyncAwaitHelper.OnIsRunningChanged -= AsyncIsRunningChangedHandler;
				AsyncAwaitHelper.OnIsRunningChanged += AsyncIsRunningChangedHandler;
				ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
				if (UpdatedJawIntersectionsPossible)
				{
					await UpdatedJawIntersections();
				}
				if (CurrentlyAffectedWaxupScansIncludingInvisible.Count > 0)
				{
					if (IsWaxupSituScanEditProcessor)
					{
						foreach (ViewerObject waxupScan in CurrentlyAffectedWaxupScansIncludingInvisible)
						{
							SaveTransparencyAndMouseColliderFlag(waxupScan as ToothPart);
							waxupScan.OpacitySignedWithVisibility = 1.0;
						}
						foreach (ViewerObject wsData in CurrentlyAffectedScanDataOfJawIncludingInvisible)
						{
							SaveTransparencyAndMouseColliderFlag(wsData as ToothPart);
							wsData.Visible = true;
							// Scan data stays visible but at most 0.8 opaque. For example, 1.0
							// becomes 0.8, while 0.5 is kept.
							wsData.Opacity = Math.Min(wsData.Opacity, 0.8);
						}
					}
					buttonSelectOverlapping.Visibility = Visibility.Visible;
					if (DentalData.Config.ApplicationSettings.WaxupEditorAutoSelectOverlapping && buttonSelectOverlapping.Visibility == Visibility.Visible && IsWaxupSituScanEditProcessor && !DentalData.Config.ApplicationSettings.MeshEditorPreselectCleanEdgeMode)
					{
						buttonSelectOverlapping_Click(null, null);
						if (DentalData.Config.ApplicationSettings.WaxupEditorAutoSelectSurfaceClickMode)
						{
							selectSurface.IsChecked = true;
						}
					}
				}
				// The jaw's temporary remove-intersections result is taken over only if none is
				// held yet. The jaw's copy is then cleared, so it is used only once.
				if (GetJaw() != null && m_RemoveIntersectionsBetweenJawScanData_Result == null && GetJaw().TmpRemoveIntersectionsResults != null)
				{
					m_RemoveIntersectionsBetweenJawScanData_Result = GetJaw().TmpRemoveIntersectionsResults as RemoveIntersectionsBetweenJawScanData_Result;
					m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated = false;
					GetJaw().TmpRemoveIntersectionsResults = null;
				}
				// Restoring cut-out scan markers is offered only for the scan data and base mesh
				// edit processors, when the setting allows it and there are extractions to undo.
				if (DentalData.Config.ApplicationSettings.AbutmentMatchingCutoutScandataCanBeRestoredInEditMeshs && (m_processor.GetType() == typeof(ScanDataEditProcessor) || m_processor.GetType() == typeof(DentalProcessors.MeshEditProcessor)) && UndoScanMarkerExtraction.CanUndoMarkerExtractions(m_processor.ApplicableTeeth))
				{
					this.UndoMarker = new UndoScanMarkerExtraction
					{
						Teeth = m_processor.ApplicableTeeth,
						UndoRedoInformation = m_processor.m_UndoRedoControlInformation,
						AwaitHelper = AsyncAwaitHelper
					};
					this.UndoMarker.UndoRedoInformation = this.m_processor.m_UndoRedoControlInformation;
					this.UndoMarker.OnUndoMarkerExtraction += new EventHandler<UndoScanMarkerExtraction.UndoMarkerExtractionEventArgs>(undoMarker_OnUndoMarkerExtraction);
					this.UndoMarker.OnRedoMarkerExtraction += undoMarker_OnRedoMarkerExtraction;
				}
				// A hash with matrix is recorded for every affected ToothPart as a baseline
				// geometry state; objects that are not ToothPart get no entry.
				m_MeshGeometryChangeHashes = new Dictionary<ViewerObject, MeshGeometryHashWithMatrix>();
				foreach (ViewerObject affectedObject in CurrentlyAffectedPartsIncludingInvisible)
				{
					if (affectedObject is ToothPart toothPart)
					{
						m_MeshGeometryChangeHashes[toothPart] = toothPart.GetMeshGeometryHashWithMatrix(false);
					}
				}
				InitializeClippedParts();
				m_Prepared = true;
				UpdateTransparencyAndVisibilityFlag();
				// The existing content is detached before it goes inside the prototype overlay
				// container, because a WPF element can have only one logical parent.
				if (m_processor is DentalProcessors.StockAbutmentEditProcessor)
				{
					PrototypeOverlayContentControl container = new PrototypeOverlayContentControl(false, true);
					((FrameworkElement)container).ToolTip = ConfigBase.Translation["PrototypeWarningMessage"];
					object theContent = base.Content;
					base.Content = null;
					base.Content = container;
					((OverlayContentControl)container).Content = theContent;
				}
				if (IsFaceScanEditProcessor)
				{
					pnlSelectAll.Visibility = Visibility.Collapsed;
					floodfill.Visibility = Visibility.Collapsed;
					buttonInvertMeshOrientation.Visibility = Visibility.Visible;
					directEditingListBoxItem.IsSelected = true;
					editingModeSelectionListBox.Visibility = Visibility.Collapsed;
				}
				// The feature detector task is created only once and reused on later loads.
				if (AllowLipsAutoDetection && _featureDetectorTask == null)
				{
					_featureDetectorTask = DetectionContext.CreateDetector();
				}
				List<ToothPart> lipCurveParts;
				// Parts of type 49 fill the part combo box, and the first one is selected.
				if ((lipCurveParts = GetJaw().AllPartsOfType((ToothPartType)49)).Count > 0)
				{
					cbParts.ItemsSource = lipCurveParts;
					cbParts.DisplayMemberPath = "NameOverrideForDisplayOrName";
					cbParts.SelectedItem = lipCurveParts[0];
				}
				RaisePropertyChanged("AllowLipsAutoDetection");
				// Auto-next is enabled when the largest intersection deformation is at or below
				// the threshold; for example, 0.05 against a threshold of 0.1 enables it. A null
				// _noIntrusionCase counts as false, so it defers the removed-intersections notice
				// to wizard completion instead of showing the no-intersections message.
				if (res != null && res.IntersectionMaxDeformation.Value <= ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws)
				{
					SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveThresholdDistanceBetweenJaws.AutoNextTrue");
					base.AutoNextAfterPrepare = true;
					if (ApplicationSettings.ScanDataEditorShowNoIntersectionsRemovedNotification && _noIntrusionCase.GetValueOrDefault())
					{
						SolverenNotification.Show(ConfigBase.Translation["MeshEditProcessor.ScanDataEditorNoIntersectionsDetected"], "MeshEditProcessor.ScanDataEditorNoIntersectionsDetected.Title", MessageBoxImage.Information, true);
					}
					else
					{
						_showIntrusionsRemovedNotificationAfterWizardCompletion = !_noIntrusionCase.GetValueOrDefault();
					}
				}
				else if (res != null)
				{
					SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveThresholdDistanceBetweenJaws.AutoNextFalse");
				}
				// The mode selection handler is attached only at the end, so the mode selections
				// made earlier in this method do not raise it.
				editingModeSelectionListBox.SelectionChanged += new SelectionChangedEventHandler(OnListBoxSelectionChanged);
				UpdateHelpTexts();
			}
		}
	}
}
