/*
 * Hosts a measuring-points processor: it prepares the processor, lists its points in a list view
 * and hooks scene mouse events so that left-button presses and drags over scan data set the target
 * of the selected registration point. On mouse up after such a placement, selection moves on to
 * the next point of the same type. The weak-referenced current registration point and the
 * changed-since-mouse-up flag are shared by the checkbox, mouse-move and mouse-up handlers.
 * PrepareControlAction must run first, because it subscribes the scene handlers. Accept finalizes
 * and Reject undoes; both then dispose, which unsubscribes the handlers and clears markers.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalProcessorControls
{
	public partial class MeasuringPointsProcessorControl : IProcessorControl
	{
		private MeasuringPointsProcessor m_processor;
		#region Constructor

		/// <summary>
		/// The registration point whose target mouse drags write. It is held weakly, so the getter
		/// yields null once the point has been collected.
		/// </summary>
		[NonSerialized]
		WeakReference _currentRegistrationSource;
		/// <summary>
		/// Set only when a drag actually wrote a target. Mouse up and both checkbox handlers clear
		/// it, so mouse up cycles only after a real placement.
		/// </summary>
		bool _currentRegistrationPointChangedSinceLastMouseUp;

		public MeasuringPointsProcessorControl()
		{
			InitializeComponent();

			dataListView.Tag = "VisualTreeConfigurator.Ignore";
		}

		#endregion

		#region IProcessorControl members

		public override IProcessor Processor
		{
			get { return m_processor; }
			set
			{
				// The cast throws for any other processor type; null passes through unchanged.
				m_processor = (MeasuringPointsProcessor)value;
			}
		}

		public override void ReattachExistingProcessor(IProcessor processor)
		{
			base.ReattachExistingProcessor(processor);
			// Reattaching repeats the full preparation, so the list, markers and scene hooks are
			// set up for the given processor.
			PrepareControlAction();
		}
		#endregion
		
		#region Data
		public ObservableCollection<MeasuringPoint> MeasuringPoints
		{
			// Null while no processor is attached. PrepareControlAction indexes it without a
			// check, so it needs a processor.
			get { return this.m_processor == null ? null : this.m_processor.MeasuringPoints; }
		}
		#endregion

		#region Actions PrepareControl, ReinitializeControl, Clear
		public override void PrepareControlAction()
		{
			// Outside a host dialog, the coordinate columns are collapsed to zero width. Inside
			// one, NaN widths let WPF size the control to its content.
			if (!IsInControlHostDialog)
			{
				columnX.Width = 0;
				columnY.Width = 0;
				columnZ.Width = 0;
				columnType.Width = 50;
			}
			else
			{
				this.Width = double.NaN;
				mainPanel.Width = double.NaN;
				dataListView.Width = double.NaN;
			}

			using (new HourGlassHolder())
			{
				// An undo backup is stored before preparing; Reject later calls UndoAction.
				this.m_processor.UndoActionStoreBackup(false);
				this.m_processor.PrepareAction();
			}

			// Needed for some layout problems with the data view
			dataListView.DataContext = MeasuringPoints;
			dataListView.ItemsSource = MeasuringPoints;

			m_processor.UpdateMarkers();

			//zoom to teeth
			ABox3 box = ABox3.EmptyBox;
			// The union of all input parts' bounding boxes is what the camera zooms out to show.
			foreach (ToothPart part in ((IProcessor)m_processor).GetAllPartsForInput(true))
				box.ExtendBy(part.BoundingBox);
			GetScene().ZoomOutUntilFullyVisible(new OBox3(box));
			// These subscriptions are removed again in Dispose.
			GetScene().OnMouseDownObject += MeasuringPointsProcessorControl_OnMouseDownObject;
			GetScene().OnMouseMoveOverObject += MeasuringPointsProcessorControl_OnMouseMoveOverObject;
			GetScene().MouseUp += MeasuringPointsProcessorControl_MouseUp;

			_currentRegistrationPointChangedSinceLastMouseUp = false;

			// Activate first registration, if it was not activated yet
			for (int i = 0; i < MeasuringPoints.Count; ++i)
			{
				if (MeasuringPoints[i].Type == MeasuringPointType.Registration)
				{
					MeasuringPoints[i].Selected = true;
					checkBoxMeasureItem_Checked(MeasuringPoints[i], null);

					break;
				}
			}
			// Accept stays disabled if any measuring-point-type input part reports that this
			// processor type has not been used on it. A successful registration in
			// buttonDoRegistration_Click enables it.
			AcceptEnabled = true;
			foreach (ToothPart part in ((IProcessor)m_processor).GetAllPartsForInput(true))
			{
				if (ToothPartTypeCollection.MeasuringPoints.Contains(part.PartType) && !part.GetProcessorsUsed(m_processor.GetType()))
				{
					AcceptEnabled = false;
					break;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Dispose sets Processor to null in its finally block, so a second Dispose after
			// Accept or Reject returns here.
			if (Processor == null)
				return;

			try
			{
				_currentRegistrationPointChangedSinceLastMouseUp = false;

				Scene scene = GetScene();
				if (scene != null)
				{
					scene.OnMouseDownObject -= MeasuringPointsProcessorControl_OnMouseDownObject;
					scene.OnMouseMoveOverObject -= MeasuringPointsProcessorControl_OnMouseMoveOverObject;
					// MouseEventHandler is from the WinForms namespace...
					scene.MouseUp -= MeasuringPointsProcessorControl_MouseUp;
				}

				m_processor.ClearMarkers();
			}
			finally
			{
				// The finally block runs base disposal and detaches the processor even if
				// unsubscribing or ClearMarkers throws.
				base.Dispose(disposing);
				Processor = null;
			}
		}
		#endregion

		#region Actions Accept, Reject
		public override bool Accept()
		{
			using (new HourGlassHolder())
				this.m_processor.FinalizeAction();
			// Logs a usage statistic under the processor's name once finalizing has returned.
			welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MeasuringPointsProcessor");
			Dispose();
			return true;
		}

		public override bool Reject()
		{
			this.m_processor.UndoAction();
			Dispose();
			return true;
		}
		#endregion
		#region Event handlers

		void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		#endregion
		#region Handelers
		private void buttonUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
				return;
			m_processor.UpdateMarkers();
		}

		private void buttonCenterPosition_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null)
				return;
		}

		private void buttonMoveToScanData_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			// Center relative to scan data, remove offset
			ABox3 scanDataBoundingBox = ABox3.EmptyBox;
			// Reads the scan data from the jaw of the first applicable tooth, so it needs a
			// non-empty ApplicableTeeth.
			foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanData))
				scanDataBoundingBox.ExtendBy(part.BoundingBox);

			// The scan box center is projected through the box's Z-axis plane, and the parts are
			// translated to that projected point.
			Vec3 center = scanDataBoundingBox.GetPlane(Vec3.AxisZ).projectPoint(scanDataBoundingBox.Center);

			foreach (ToothPart part in m_processor.GetAllPartsForInput(true))
			{
				// Each part's transform combines the inverse of the matrix stored under that key
				// at file load (identity if it is absent) with the translation to the scan center.
				part.MatrixToWorld = part.GetMeshData_Matrix4("MeasuringPointsMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity).Inverse() * Matrix4.Translation(center);
				// Growing the scan box with the moved parts makes the zoom, padded by 1.5, show
				// both the scan data and the parts.
				scanDataBoundingBox.ExtendBy(part.BoundingBox);
			}
			GetScene().ZoomToBox(scanDataBoundingBox.GetScaled(1.5));


			m_processor.UpdateMarkers();
			GetScene().EnforceDrawNow();
		}

		private void buttonResetPosition_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			foreach (ToothPart part in m_processor.GetAllPartsForInput(true))
			{
				// Same inverse as in buttonMoveToScanData_Click, but without the translation to
				// the scan center.
				part.MatrixToWorld = part.GetMeshData_Matrix4("MeasuringPointsMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity).Inverse();
			}
			m_processor.UpdateMarkers();

			ABox3 box = ABox3.EmptyBox;
			foreach (ToothPart part in m_processor.GetAllPartsForInput(true))
				box.ExtendBy(part.BoundingBox);
			GetScene().ZoomOutUntilFullyVisible(new OBox3(box));

			GetScene().EnforceDrawNow();
		}



		private void buttonDoRegistration_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor == null || GetScene() == null)
				return;
			try
			{
				using (new HourGlassHolder())
				{
					// If UpdateAction throws, the error is reported without rethrowing and
					// AcceptEnabled keeps its old value. The scene is redrawn in both cases.
					m_processor.UpdateAction();
				}
				AcceptEnabled = true;
			}
			catch (Exception ex)
			{
				ErrorReporting.HandleException(ex, false);
			}

			GetScene().EnforceDrawNow();
		}
		#endregion


		#region MeasuringPointhelpers
		// Pull the measuring point instance out of event handler arguments passed from the attached measuring point


		public MeasuringPoint GetMeasuringPoint(RoutedEventArgs e)
		{
			// The original event source is the checkbox
			DependencyObject source = e.OriginalSource as DependencyObject;
			// Walk up the visual tree until we reach the list box item template contents (our attached element)
			while (source != null && !(source is ListViewItem))
				source = VisualTreeHelper.GetParent(source);

			// Return the templated item that triggered the event
			return source == null ? null : dataListView.ItemContainerGenerator.ItemFromContainer(source) as MeasuringPoint;
		}
		#endregion
		#region MeasuringPointhandlers

		/// <summary>
		/// Also called from PrepareControlAction with the point as sender and null args. Checking a
		/// registration point sets every other point whose Selected is true or null to false,
		/// across all types. For example, with R1 and M1 selected, checking R2 leaves only R2
		/// selected. Checking a non-registration point deselects nothing.
		/// </summary>
		void checkBoxMeasureItem_Checked(object sender, RoutedEventArgs e)
		{
			_currentRegistrationPointChangedSinceLastMouseUp = false;

			if (m_processor == null || MeasuringPoints == null)
				return;

			// Calls from the UI pass the checkbox, so the point is found by walking the visual
			// tree from the event args.
			MeasuringPoint mp = sender is MeasuringPoint
									? sender as MeasuringPoint
									: GetMeasuringPoint(e);

			if (mp == null)
				return;

			foreach (MeasuringPoint otherMp in MeasuringPoints)
			{
				if (otherMp != mp)
				{
					if (mp.Type == MeasuringPointType.Registration)
					{
						if (otherMp.Selected.GetValueOrDefault(true))
							otherMp.Selected = false;
					}
				}
			}

			if (mp.Type == MeasuringPointType.Registration)
				CurrentRegistrationSource = mp;

			m_processor.UpdateMarkers();
		}

		MeasuringPoint CurrentRegistrationSource
		{
			// Null if nothing has been set yet or if the weakly held point has been collected.
			get { return _currentRegistrationSource == null ? null : _currentRegistrationSource.Target as MeasuringPoint; }
			set
			{
				if (value == null)
					_currentRegistrationSource = null;
				else
					_currentRegistrationSource = new WeakReference(value);
			}
		}

		/// <summary>
		/// Example of the cycling below: with Count 4 and the current point at index 2, deltas 1 to
		/// 3 give indices 3, 0 and 1. The first of those with the same type is selected. A Selected
		/// value of null counts as set, so cycling still happens.
		/// </summary>
		void MeasuringPointsProcessorControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (m_processor == null)
			{
				_currentRegistrationPointChangedSinceLastMouseUp = false;
				return;
			}

			// If in registration mode and we changed the registration point,
			// cycle through next registration points
			if (_currentRegistrationPointChangedSinceLastMouseUp &&
				e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if (GetScene() != null)
				{
					MeasuringPoint currentRegistration = CurrentRegistrationSource;
					if (currentRegistration != null)
					{
						int currentRegistrationIndex = MeasuringPoints.IndexOf(currentRegistration);
						if (currentRegistrationIndex >= 0)
						{
							// Do not cycle, if the previous point was not set
							if (currentRegistration.Selected.GetValueOrDefault(true))
							{
								for (int nextIndexDelta = 1; nextIndexDelta < MeasuringPoints.Count; ++nextIndexDelta)
								{
									int nextIndex = (nextIndexDelta + currentRegistrationIndex) % MeasuringPoints.Count;
									if (MeasuringPoints[nextIndex].Type == currentRegistration.Type)
									{
										MeasuringPoints[nextIndex].Selected = true;
										break;
									}
								}
							}
						}
					}
				}
			}

			// Cleared on every mouse up, so each drag must place a target again before it can
			// cycle.
			_currentRegistrationPointChangedSinceLastMouseUp = false;
		}

		void MeasuringPointsProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
		{
			// Treating a press like a move lets a single click place the target.
			MeasuringPointsProcessorControl_OnMouseMoveOverObject(argsMayBeNull);
		}

		void MeasuringPointsProcessorControl_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
		{
			if (m_processor == null)
				return;

			if (argsMayBeNull == null ||
				argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
				return;

			MeasuringPoint currentRegistration = CurrentRegistrationSource;
			// A null Selected counts as not selected here, unlike in the mouse-up check.
			if (currentRegistration == null ||
				!currentRegistration.Selected.GetValueOrDefault(false) ||
				currentRegistration.Type != MeasuringPointType.Registration)
				return;

			if (argsMayBeNull.ObjectPartInfo == null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity)
				return;

			ToothPart toothPart = argsMayBeNull.ViewerObject as ToothPart;
			if (toothPart == null)
				return;
			// Only hits on scan-data parts move the point.
			if (!ToothPartTypeCollection.ScanData.Contains(toothPart.PartType))
				return;

			// Move point above normal of scan data.
			double zOffset = currentRegistration.Value0 * 0.5;
			Vec3 hitPoint = argsMayBeNull.ObjectPartInfo.LocationGlobal;
			if (zOffset > 0 && zOffset < 1000)
			{
				int vertexID = argsMayBeNull.ObjectPartInfo.VertexID;
				if (vertexID >= 0)
				{
					Vec3 vertexNormal = toothPart.CalculateSmoothedNormal(toothPart.GetVertexAt(vertexID), 50, 1);
					if (!vertexNormal.isZeroVector && !vertexNormal.isNaN_Or_Infinity)
						hitPoint = hitPoint - vertexNormal.GetNormalized() * zOffset;
				}
			}

			// Setting the flag here lets the next left mouse up advance to the next registration
			// point.
			currentRegistration.RegistrationTarget = hitPoint;
			_currentRegistrationPointChangedSinceLastMouseUp = true;

			// Ensure that registration markers are updated without re-calculating anything
			m_processor.UpdateRegistrationMarkers();
		}

		/// <summary>
		/// Markers are refreshed only when the unchecked point was the current registration source;
		/// unchecking any other point changes nothing.
		/// </summary>
		void checkBoxMeasureItem_Unchecked(object sender, RoutedEventArgs e)
		{
			_currentRegistrationPointChangedSinceLastMouseUp = false;

			if (m_processor == null || MeasuringPoints == null)
				return;

			MeasuringPoint mp = GetMeasuringPoint(e);

			if (mp == null)
				return;

			if (mp == CurrentRegistrationSource)
			{
				CurrentRegistrationSource = null;
				m_processor.UpdateMarkers();
			}
		}
		#endregion

	}
}
