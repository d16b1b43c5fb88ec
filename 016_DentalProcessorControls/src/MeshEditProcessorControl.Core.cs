using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// The rest of the mesh editor control: its processor, the state of the jaw intersection check, the selection and
	/// editing handlers, and the lip curve detection on face scans.
	/// </summary>
	public partial class MeshEditProcessorControl
	{
		private MeshEditProcessor m_processor;

		/// <summary>
		/// The intersection result kept for reuse, and whether the meshes changed since it was computed (null: not known).
		/// </summary>
		private RemoveIntersectionsBetweenJawScanData_Result m_RemoveIntersectionsBetweenJawScanData_Result;
		private bool? m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated;

		/// <summary>
		/// The result of the current intersection check; UpdateJawIntersections leaves it set only while it is the one kept.
		/// </summary>
		private RemoveIntersectionsBetweenJawScanData_Result res;

		private bool? _noIntrusionCase;
		private bool _alreadyCheckedForIntersectionsInAccept;
		private bool _checkForIntersectionsCancelt;
		private bool _showIntrusionsRemovedNotificationAfterWizardCompletion;
		private bool _savedFreeformScanData;
		private bool _savedConstructionInfo;
		private bool _rejecting;
		private bool isUpdatedJawIntersectionsCalledFromButton;
		private bool _anatomicDistanceCutRefreshMode = true;
		private bool _polygonSelectionModeHasFinished;
		private bool m_Prepared;
		private Visibility _panelAnatomicDistanceFalseColorBarVisibility = Visibility.Collapsed;
		private DistanceToAntagonistVisualizationLock _distanceToAntagonistVisualizationLock;
		private Dictionary<ViewerObject, MeshGeometryHashWithMatrix> m_MeshGeometryChangeHashes = new Dictionary<ViewerObject, MeshGeometryHashWithMatrix>();
		private readonly List<ToothPart> _ClippedPartsRemoved = new List<ToothPart>();
		private Task<DetectionContext> _featureDetectorTask;
		private HelperLipCurve _lipCurve;
		private Image2DPart _registrationImage;

		public MeshEditProcessorControl()
		{
			InitializeComponent();
			Loaded += async (sender, e) => await ProcessorViewBase_Loaded();
			cbParts.SelectionChanged += cbParts_SelectionChanged;
		}

		public override IProcessor Processor
		{
			get { return m_processor; }
			set { m_processor = (MeshEditProcessor)value; }
		}

		public UndoScanMarkerExtraction UndoMarker { get; set; }

		/// <summary>
		/// The intersection result shown and kept; a result it replaces is disposed.
		/// </summary>
		private RemoveIntersectionsBetweenJawScanData_Result RemoveIntersectionsBetweenJawScanData_Result
		{
			get { return m_RemoveIntersectionsBetweenJawScanData_Result; }
			set
			{
				if (m_RemoveIntersectionsBetweenJawScanData_Result != null && m_RemoveIntersectionsBetweenJawScanData_Result != value)
				{
					m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
				}
				m_RemoveIntersectionsBetweenJawScanData_Result = value;
			}
		}

		public Visibility PanelAnatomicDistanceFalseColorBarVisibility
		{
			get { return _panelAnatomicDistanceFalseColorBarVisibility; }
			set
			{
				_panelAnatomicDistanceFalseColorBarVisibility = value;
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// The lips of a face scan can be found on its photo when the feature detector is on.
		/// </summary>
		public bool AllowLipsAutoDetection => IsFaceScanEditProcessor && ApplicationSettings.SmileDesignUseFeatureDetector;

		private DetectionContext DetectionContext => _featureDetectorTask?.GetAwaiter().GetResult();

		private bool IsFaceScanEditProcessor => m_processor != null && m_processor.GetAllPartsToModify(false).Exists(p => ToothPartTypeCollection.FaceScans.Contains(p.PartType));

		private bool IsWaxupSituScanEditProcessor => m_processor is WaxupSituScanEditProcessor;

		private bool AsyncAwaitHelperIsAlreadyInitializedAndRunning => AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunning;

		/// <summary>
		/// The check needs the setting and a jaw that still asks for it (it stops asking once no intrusion was found).
		/// </summary>
		private bool UpdatedJawIntersectionsPossible => ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJaws && GetJaw() != null && GetJaw().CheckScandataIntersectionsInEditMeshs;

		private List<ViewerObject> CurrentlyAffectedPartsOnlyVisible => CurrentlyAffectedPartsIncludingInvisible.Where(v => v.Visible).ToList();

		private List<ViewerObject> CurrentlyAffectedWaxupScansIncludingInvisible => CurrentlyAffectedPartsIncludingInvisible.Where(v => v is ToothPart tp && ToothPartTypeCollection.WaxupSituScans.Contains(tp.PartType)).ToList();

		private List<ViewerObject> CurrentlyAffectedScanDataOfJawIncludingInvisible => CurrentlyAffectedPartsIncludingInvisible.Where(v => v is ToothPart tp && ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType)).ToList();

		private bool SomethingMarked => CurrentlyAffectedPartsOnlyVisible.Exists(v => v.MarkedVertexCount > 0);

		/// <summary>
		/// The affected parts whose mesh or placement differs from when the editor was prepared.
		/// </summary>
		private List<ToothPart> ModifiedPartsByThisProcessorSinceStart => m_MeshGeometryChangeHashes
			.Where(entry => !Equals(((ToothPart)entry.Key).GetMeshGeometryHashWithMatrix(false), entry.Value))
			.Select(entry => (ToothPart)entry.Key)
			.ToList();

		/// <summary>
		/// The check while preparing (used_by_wizard) only measures; the check on accept removes, asking first when the
		/// removal is manual.
		/// </summary>
		private Task<bool?> UpdatedJawIntersections(bool used_by_wizard = true, bool manualIntersectionRemoval = false)
		{
			return UpdateJawIntersections(askToDoIt: manualIntersectionRemoval, simulationOnly: used_by_wizard);
		}

		/// <summary>
		/// Measures (simulationOnly) or removes the intersections of the jaw's upper and lower scan data. Without
		/// simulationOnly the removal happens when a valid result is kept, as UpdateJawIntersections asks for without it.
		/// </summary>
		private RemoveIntersectionsBetweenJawScanData_Result CreateRemoveIntersectionsBetweenJawScanData_Result(List<ToothPart> lowerParts, List<ToothPart> upperParts, bool upsideDown, bool? simulationOnly = null)
		{
			bool simulate = simulationOnly ?? m_RemoveIntersectionsBetweenJawScanData_Result == null;
			RemoveIntersectionsBetweenJawScanData_Result result = ArticulatorProcessor.RemoveIntersectionsBetweenJawScanData(GetJaw(), simulate, true, false, AsyncAwaitHelper?.WatchDog);
			if (result != null)
			{
				result.SimulationOnly = simulate;
			}
			return result;
		}

		/// <summary>
		/// Marks the current result as outdated (the meshes changed) and hides its display.
		/// </summary>
		private void InvalidateJawIntersectionVisualization(bool invalidateResult, bool hideVisualization)
		{
			if (invalidateResult)
			{
				m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated = true;
			}
			if (hideVisualization)
			{
				ShowIntersectionMarkers(false);
				anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
				cb_anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
				labelIntrusionDepth.Visibility = Visibility.Hidden;
				btn_anatomicDistanceCut_SetRefreshMode(true);
			}
		}

		private void ShowIntersectionMarkers(bool visible)
		{
			if (m_RemoveIntersectionsBetweenJawScanData_Result == null)
			{
				return;
			}
			foreach (ViewerObject marker in m_RemoveIntersectionsBetweenJawScanData_Result.IntersectionMarkersCreated)
			{
				marker.Visible = visible;
			}
		}

		/// <summary>
		/// In refresh mode the button measures again; otherwise it removes the intrusions found.
		/// </summary>
		private void btn_anatomicDistanceCut_SetRefreshMode(bool refresh)
		{
			_anatomicDistanceCutRefreshMode = refresh;
			btn_anatomicDistanceCut.Content = refresh ? ConfigBase.Translation["Articulator.CheckIntersections"] : ConfigBase.Translation["Articulator.RemoveIntersections"];
		}

		private async void btn_anatomicDistanceCut_Click(object sender, RoutedEventArgs e)
		{
			isUpdatedJawIntersectionsCalledFromButton = true;
			try
			{
				await UpdateJawIntersections(askToDoIt: false, simulationOnly: _anatomicDistanceCutRefreshMode);
			}
			catch (UserBreakException)
			{
				_checkForIntersectionsCancelt = true;
			}
			finally
			{
				isUpdatedJawIntersectionsCalledFromButton = false;
			}
		}

		private void cb_anatomicDistanceFalseColorBar_Changed(object sender, RoutedEventArgs e)
		{
			ShowIntersectionMarkers(cb_anatomicDistanceFalseColorBar.IsChecked == true);
		}

		private void EnableSelectionVisualizationForAllParts()
		{
			foreach (ViewerObject part in CurrentlyAffectedPartsIncludingInvisible)
			{
				part.SetTexture(m_processor.TextureCoordIndex, true);
			}
		}

		private void buttonSelectNone_Click(object sender, RoutedEventArgs e)
		{
			m_processor.UnmarkAllVertices(CurrentlyAffectedPartsIncludingInvisible);
			UpdateHelpTexts();
		}

		private void buttonSelectOverlapping_Click(object sender, RoutedEventArgs e)
		{
			SelectOverlappingRegions(true);
		}

		private void buttonDelete_Click(object sender, RoutedEventArgs e)
		{
			DeleteVertices(refreshIslandsAndSelectOverlappingRegions: IsWaxupSituScanEditProcessor, updateSingleVertexSelection: true);
		}

		/// <summary>
		/// Marks the parts of the wax-up scans that lie closer to the jaw's scan data than the overlap distance.
		/// </summary>
		private void SelectOverlappingRegions(bool clearSelectionFirst)
		{
			List<ViewerObject> waxupScans = CurrentlyAffectedWaxupScansIncludingInvisible;
			if (clearSelectionFirst)
			{
				m_processor.UnmarkAllVertices(waxupScans);
			}
			List<ViewerObject> jawScans = GetJaw().AllPartsOfType(ToothPartTypeCollection.ScanDataOfJaw).Cast<ViewerObject>().ToList();
			m_processor.MarkVerticesCloserThan(waxupScans, jawScans, vsSelectOverlappingDistance.Value.GetValueOrDefault());
			UpdateHelpTexts();
		}

		/// <summary>
		/// Deletes the marked vertices of the visible parts (undoable); the meshes changed, so the intersection result is
		/// outdated.
		/// </summary>
		private void DeleteVertices(bool refreshIslandsAndSelectOverlappingRegions, bool updateSingleVertexSelection)
		{
			List<ViewerObject> parts = CurrentlyAffectedPartsOnlyVisible.Where(v => v.MarkedVertexCount > 0).ToList();
			if (parts.Count == 0)
			{
				return;
			}
			foreach (ViewerObject part in parts)
			{
				m_processor.m_UndoRedoControlInformation.AddPart(part, true);
			}
			m_processor.DeleteMarkedVertices(parts);
			InvalidateJawIntersectionVisualization(true, false);
			if (refreshIslandsAndSelectOverlappingRegions)
			{
				SelectOverlappingRegions(true);
			}
			else if (updateSingleVertexSelection)
			{
				UpdateHelpTexts();
			}
		}

		/// <summary>
		/// Shows the panel of the chosen editing mode and its help text.
		/// </summary>
		private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			bool directEditing = directEditingListBoxItem.IsSelected;
			pnlDirectEditingMode.Visibility = directEditing ? Visibility.Visible : Visibility.Collapsed;
			pnlSelectionMode.Visibility = directEditing ? Visibility.Collapsed : Visibility.Visible;
			pnlSelectionMode2.Visibility = pnlSelectionMode.Visibility;
			UpdateHelpTexts();
		}

		private void UpdateHelpTexts()
		{
			string mode = directEditingListBoxItem.IsSelected ? "DirectEditing" : markAndEditListBoxItem.IsSelected ? "MarkAndEdit" : "CutAlongPolygon";
			helpText.Text = ConfigBase.Translation["MeshEditProcessor.Help." + mode + (SomethingMarked ? ".Marked" : string.Empty)];
		}

		private void scene_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
		{
			if (SomethingMarked)
			{
				items.Add(ConfigBase.Translation["Delete"], null, (s, e) => buttonDelete_Click(null, null));
				items.Add(ConfigBase.Translation["SelectNone"], null, (s, e) => buttonSelectNone_Click(null, null));
			}
		}

		private void scene_Click(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A click that only closed a selection polygon selects nothing more.
			if (_polygonSelectionModeHasFinished)
			{
				return;
			}
			UpdateHelpTexts();
		}

		private void scene_OnPolygonSelectionModeDone(object sender, EventArgs e)
		{
			_polygonSelectionModeHasFinished = true;
			UpdateHelpTexts();
		}

		private void scene_OnPolygonSelectionPolygonDrawingChanged(object sender, EventArgs e)
		{
			UpdateHelpTexts();
		}

		private void reset_PolygonSelectionModeHasFinishedFlag(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_polygonSelectionModeHasFinished = false;
		}

		/// <summary>
		/// A part the editor works on that the user hides or shows keeps its selection display in step.
		/// </summary>
		private void scene_OnVisibilityOfObjectChanged(ViewerObject obj, bool visible)
		{
			if (m_Prepared && CurrentlyAffectedPartsIncludingInvisible.Contains(obj))
			{
				UpdateHelpTexts();
			}
		}

		/// <summary>
		/// Undo and redo change the meshes, so the intersection result is outdated.
		/// </summary>
		private void UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
		{
			InvalidateJawIntersectionVisualization(true, false);
			UpdateHelpTexts();
		}

		private void undoMarker_OnUndoMarkerExtraction(object sender, UndoScanMarkerExtraction.UndoMarkerExtractionEventArgs e)
		{
			InvalidateJawIntersectionVisualization(true, false);
		}

		private void undoMarker_OnRedoMarkerExtraction(object sender, UndoScanMarkerExtraction.UndoMarkerExtractionEventArgs e)
		{
			InvalidateJawIntersectionVisualization(true, false);
		}

		/// <summary>
		/// Accept and reject wait while a computation runs.
		/// </summary>
		private void AsyncIsRunningChangedHandler(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
		{
			AcceptEnabled = !e.IsRunning;
			RejectEnabled = !e.IsRunning;
		}

		private void InitializeClippedParts()
		{
			_ClippedPartsRemoved.Clear();
		}

		/// <summary>
		/// Detaches a clipped part from the photo it was clipped from.
		/// </summary>
		private void RemoveFromParentChildDependency(ToothPart toothPart)
		{
			foreach (Image2DPart image in GetJaw().AllParts.OfType<Image2DPart>())
			{
				image.ClippedParts.Remove(toothPart);
			}
		}

		/// <summary>
		/// Ends the editing before the step is accepted or the scene saved: the marks are dropped and no longer shown.
		/// </summary>
		private void FinishActionsBeforeAcceptOrSaveScene(bool resaveSceneToProjectDir)
		{
			List<ViewerObject> parts = CurrentlyAffectedPartsIncludingInvisible;
			m_processor.UnmarkAllVertices(parts);
			foreach (ViewerObject part in parts)
			{
				part.SetTexture(m_processor.TextureCoordIndex, false);
			}
		}

		/// <summary>
		/// The question whether to save the parts again, with one line per part file.
		/// </summary>
		private static string SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(List<ToothPart> parts, string translationKey)
		{
			return ConfigBase.Translation[translationKey] + Environment.NewLine + string.Join(Environment.NewLine, parts.Select(p => p.SaveFileName ?? p.FileName));
		}

		private void cbParts_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_lipCurve = cbParts.SelectedItem as HelperLipCurve;
			_registrationImage = _lipCurve?.Image;
		}

		private void cbPartsItem_MouseEnter(object sender, MouseEventArgs e)
		{
			((IMouseOverHandler)this).ProvideHandlingCommand(sender, true)?.Execute(null);
		}

		private void cbPartsItem_MouseLeave(object sender, MouseEventArgs e)
		{
			((IMouseOverHandler)this).ProvideHandlingCommand(sender, false)?.Execute(null);
		}

		private async void buttonDetectLips_Click(object sender, RoutedEventArgs e)
		{
			await DetectLipCurve();
		}

		public override async Task<bool> AcceptAsync()
		{
			return await accept_nextStepAsync();
		}

		public override Task<bool> RejectAsync()
		{
			_rejecting = true;
			RestoreTransparencyAndMouseColliderFlag();
			RestoreVisibilityFlags();
			return base.RejectAsync();
		}

		/// <summary>
		/// Entering a part in the lip curve list shows it; leaving it restores its visibility.
		/// </summary>
		ICommand IMouseOverHandler.ProvideHandlingCommand(object sender, object parameter)
		{
			if (!(sender is FrameworkElement element) || !(element.DataContext is ToothPart part) || !cbParts.Items.Contains(part))
			{
				return null;
			}
			if (parameter is bool enter && enter)
			{
				return new RelayCommand(_ =>
				{
					SaveVisibilityFlag(part, false);
					part.Visible = true;
				});
			}
			return new RelayCommand(_ => RestoreVisibilityFlag(part));
		}
	}
}
