/*
 * Drives an editing panel for a measuring-points processor: it lists the processor's measuring
 * points, shows their markers in the 3D scene, and lets the user place registration targets by
 * clicking or dragging with the left button over scan-data parts. PrepareControlAction prepares
 * the processor, binds the list, zooms to the input parts, hooks three scene mouse events and
 * selects the first registration point; Dispose unhooks those events and clears the markers. The
 * current registration point is held weakly, and a flag records whether a drag moved its target,
 * so that releasing the left button moves the selection on to the next point of the same type.
 * Buttons move the input parts onto the scan data, reset their position, or run the registration;
 * Accept finalizes and Reject undoes the processor's action.
 */
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using DentalProcessors;
using DentalData;
using DentalConfig;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für MeasuringPointsProcessorControl.xaml
    /// </summary>
    public partial class MeasuringPointsProcessorControl : IProcessorControl
    {
        #region Construction

        public MeasuringPointsProcessorControl()
        {
            InitializeComponent();
            dataListView.Tag = "VisualTreeConfigurator.Ignore";
        }

        #endregion

        #region Processing

        private MeasuringPointsProcessor m_processor = null;
        /// <summary>
        /// The setter casts to MeasuringPointsProcessor, so assigning any other processor type
        /// throws InvalidCastException; null passes through the cast.
        /// </summary>
        public override IProcessor Processor { get => m_processor; set => m_processor = (MeasuringPointsProcessor)value; }

        /// <summary>
        /// Reattaching repeats the whole of PrepareControlAction, which includes subscribing the
        /// scene mouse handlers again.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            PrepareControlAction();
        }

        /// <summary>
        /// Null while no processor is attached, which is why the checkbox handlers test it before
        /// use.
        /// </summary>
        public ObservableCollection<MeasuringPoint> MeasuringPoints => m_processor?.MeasuringPoints;

        public override void PrepareControlAction()
        {
            // Outside a host dialog the X, Y and Z columns are collapsed to zero width and the
            // type column is fixed at 50; inside one, NaN widths let WPF size the panel and list
            // automatically.
            if (IsInControlHostDialog == false)
            {
                columnX.Width = 0;
                columnY.Width = 0;
                columnZ.Width = 0;
                columnType.Width = 50;
            }
            else
            {
                Width = double.NaN;
                mainPanel.Width = double.NaN;
                dataListView.Width = double.NaN;
            }

            using (new HourGlassHolder())
            {
                // The undo backup is stored before PrepareAction runs, both under the hourglass
                // cursor.
                m_processor.UndoActionStoreBackup(false);
                m_processor.PrepareAction();
            }

            dataListView.DataContext = MeasuringPoints;
            dataListView.ItemsSource = MeasuringPoints;

            m_processor.UpdateMarkers();

            // Unions the bounding boxes of all input parts so the camera shows every part at once.
            ABox3 box = ABox3.EmptyBox;
            foreach (ToothPart part in m_processor.GetAllPartsForInput(true))
                box.ExtendBy(part.BoundingBox);
            GetScene().ZoomOutUntilFullyVisible(new OBox3(box));

            // These three subscriptions are the ones removed in Dispose; the drag flag is reset so
            // no stale drag carries over.
            GetScene().OnMouseDownObject += MeasuringPointsProcessorControl_OnMouseDownObject;
            GetScene().OnMouseMoveOverObject += MeasuringPointsProcessorControl_OnMouseMoveOverObject;
            GetScene().MouseUp += MeasuringPointsProcessorControl_MouseUp;
            _currentRegistrationPointChangedSinceLastMouseUp = false;

            // Selects only the first registration point and calls the Checked handler directly,
            // passing the point as sender and null args; that handler takes a MeasuringPoint
            // sender as-is and only reads the args otherwise.
            for (int i = 0; i < MeasuringPoints.Count; ++i)
            {
                if (MeasuringPoints[i].Type == MeasuringPointType.Registration)
                {
                    MeasuringPoints[i].Selected = true;
                    checkBoxMeasureItem_Checked(MeasuringPoints[i], null);
                    break;
                }
            }

            //accept button should not enabled if there are some theeth items that do not have processor measuringpoints yet
            AcceptEnabled = true;

            // Accept stays disabled if any part of a measuring-point type has not yet been used by
            // this processor type; a successful registration sets it back to true.
            foreach (ToothPart part in m_processor.GetAllPartsForInput(true))
            {
                if (ToothPartTypeCollection.MeasuringPoints.Contains(part.PartType) == true
                    && part.GetProcessorsUsed(m_processor.GetType()) == false)
                {
                    AcceptEnabled = false;
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooks the scene events only while a processor is attached; clearing m_processor
            // afterwards makes the button and mouse handlers return early.
            _currentRegistrationPointChangedSinceLastMouseUp = false;

            if (m_processor != null)
            {
                if (GetScene() != null)
                {
                    GetScene().OnMouseDownObject -= MeasuringPointsProcessorControl_OnMouseDownObject;
                    GetScene().OnMouseMoveOverObject -= MeasuringPointsProcessorControl_OnMouseMoveOverObject;
                    GetScene().MouseUp -= MeasuringPointsProcessorControl_MouseUp;
                }
                m_processor.ClearMarkers();

                m_processor = null;
            }
        }

        public override bool Accept()
        {
            using (new HourGlassHolder())
                m_processor.FinalizeAction();

            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MeasuringPointsProcessor");
            base.Dispose();
            return true;
        }

        public override bool Reject()
        {
            // Rolls back through the processor's undo support before the control is disposed.
            m_processor.UndoAction();
            base.Dispose();
            return true;
        }

        #endregion

        #region Events

        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            m_processor.UpdateMarkers();
        }

        private void buttonCenterPosition_Click(object sender, RoutedEventArgs e)
        {
            MeasuringPointsProcessor proc = m_processor;
            if (proc == null)
                return;
        }

        private void buttonMoveToScanData_Click(object sender, RoutedEventArgs e)
        {
            // The processor and scene are copied to locals so a Dispose during the handler cannot
            // null them between the check and their use.
            MeasuringPointsProcessor proc = m_processor;
            Viewer3D scene = GetScene();
            if (proc == null || scene == null)
                return;

            // center
            ABox3 b = ABox3.EmptyBox;
            // Expects ApplicableTeeth to hold at least one entry; only scan-data parts of that
            // tooth's jaw define the target box.
            foreach (ToothPart part in proc.ApplicableTeeth[0].Jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanData))
                b.ExtendBy(part.BoundingBox);

            // Target point: the box center projected onto the plane the box returns for the Z
            // axis.
            Vec3 c = b.GetPlane(Vec3.AxisZ).projectPoint(b.Center);

            foreach (ToothPart part in proc.GetAllPartsForInput(true))
            {
                // Each input part's world matrix becomes the inverse of the matrix stored at file
                // load (identity when none is stored) combined with a translation to c; b then
                // grows to take in the moved parts.
                part.MatrixToWorld = part.GetMeshData_Matrix4("MeasuringPointsMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity).Inverse() * Matrix4.Translation(c);
                b.ExtendBy(part.BoundingBox);
            }

            // The box is scaled by 1.5 so the view keeps some margin around the scan data and the
            // moved parts.
            scene.ZoomToBox(b.GetScaled(1.5));
            proc.UpdateMarkers();
            scene.EnforceDrawNow();
        }

        private void buttonResetPosition_Click(object sender, RoutedEventArgs e)
        {
            MeasuringPointsProcessor proc = m_processor;
            Viewer3D scene = GetScene();
            if (proc == null || scene == null)
                return;

            foreach (ToothPart part in proc.GetAllPartsForInput(true))
                part.MatrixToWorld = part.GetMeshData_Matrix4("MeasuringPointsMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity).Inverse();
            proc.UpdateMarkers();

            ABox3 box = ABox3.EmptyBox;
            foreach (ToothPart part in proc.GetAllPartsForInput(true))
                box.ExtendBy(part.BoundingBox);
            scene.ZoomOutUntilFullyVisible(new OBox3(box));
            scene.EnforceDrawNow();
        }

        private void buttonDoRegistration_Click(object sender, RoutedEventArgs e)
        {
            MeasuringPointsProcessor proc = m_processor;
            Viewer3D scene = GetScene();
            if (proc == null || scene == null)
                return;

            try
            {
                // Any exception from UpdateAction is reported and leaves AcceptEnabled unchanged;
                // the scene is redrawn either way.
                using (new HourGlassHolder())
                    proc.UpdateAction();

                AcceptEnabled = true;
            }
            catch (System.Exception ex)
            {
                ErrorReporting.HandleException(ex, false);
            }

            scene.EnforceDrawNow();
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// Walks up the visual tree from the event's original source to the enclosing ListViewItem
        /// and maps that container back to its item; returns null when there is no such ancestor or
        /// the item is not a MeasuringPoint.
        /// </summary>
        public MeasuringPoint GetMeasuringPoint(RoutedEventArgs e)
        {
            // Find out which measurment point it was.
            DependencyObject sourceControl = e.OriginalSource as DependencyObject;
            while (sourceControl != null && !(sourceControl is ListViewItem))
                sourceControl = VisualTreeHelper.GetParent(sourceControl);
            if (sourceControl == null)
                return null;

            return dataListView.ItemContainerGenerator.ItemFromContainer(sourceControl) as MeasuringPoint;
        }
        #endregion

        #region Region registration handling

        /// <summary>
        /// Weak reference, so holding the current registration point does not keep it alive; once
        /// it is collected the property reads null.
        /// </summary>
        [System.NonSerialized]
        private System.WeakReference _currentRegistrationSource;
        /// <summary>
        /// Set by a drag that moved the target, and consumed and cleared on mouse up, on any
        /// checkbox change and on Dispose.
        /// </summary>
        private bool _currentRegistrationPointChangedSinceLastMouseUp;

        private void checkBoxMeasureItem_Checked(object sender, RoutedEventArgs e)
        {
            _currentRegistrationPointChangedSinceLastMouseUp = false;

            if (m_processor == null || MeasuringPoints == null)
                return;

            MeasuringPoint mp = (sender is MeasuringPoint) ? sender as MeasuringPoint : GetMeasuringPoint(e);
            if (mp == null)
                return;

            foreach (MeasuringPoint m in MeasuringPoints)
            {
                // Only when the checked point is a registration point are all other points
                // deselected; a null Selected counts as selected here, so it is also set to false.
                if (!object.ReferenceEquals(m, mp) && mp.Type == MeasuringPointType.Registration)
                    if (m.Selected.GetValueOrDefault(true))
                        m.Selected = false;
            }

            if (mp.Type == MeasuringPointType.Registration)
                this.CurrentRegistrationSource = mp;
            
            m_processor.UpdateMarkers();
        }

        private MeasuringPoint CurrentRegistrationSource
        {
            get
            {
                // A null value is stored as a null field rather than a weak reference to nothing.
                if (_currentRegistrationSource == null)
                    return null;
                return _currentRegistrationSource.Target as MeasuringPoint;
            }
            set
            {
                if (value == null)
                    _currentRegistrationSource = null;
                else
                    _currentRegistrationSource = new System.WeakReference(value);
            }
        }

        void MeasuringPointsProcessorControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_processor == null)
            {
                _currentRegistrationPointChangedSinceLastMouseUp = false;
                return;
            }

            if (_currentRegistrationPointChangedSinceLastMouseUp && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (GetScene() != null)
                {
                    MeasuringPoint currentRegistrationSource = this.CurrentRegistrationSource;
                    if (currentRegistrationSource != null)
                    {
                        int index = MeasuringPoints.IndexOf(currentRegistrationSource);
                        if (index >= 0)
                        {
                            // Cycles forward from the current point, wrapping around, to select
                            // the next point of the same type. Example: 5 points, current index 3:
                            // j runs 4, 0, 1, 2 and never returns to 3.
                            if (currentRegistrationSource.Selected.GetValueOrDefault(true))
                                for (int i = 1; i < MeasuringPoints.Count; i++)
                                {
                                    int j = (i + index) % MeasuringPoints.Count;
                                    if (MeasuringPoints[j].Type == currentRegistrationSource.Type)
                                    {
                                        MeasuringPoints[j].Selected = true;
                                        break;
                                    }
                                }
                        }
                    }
                }
            }
            _currentRegistrationPointChangedSinceLastMouseUp = false;
        }
        void MeasuringPointsProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // A press is handled exactly like a drag, so a single click places the target too.
            MeasuringPointsProcessorControl_OnMouseMoveOverObject(argsMayBeNull);
        }
        void MeasuringPointsProcessorControl_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            MeasuringPointsProcessor proc = m_processor;
            if (proc == null)
                return;

            if (argsMayBeNull == null || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            MeasuringPoint mp = this.CurrentRegistrationSource;
            // Here a null Selected counts as not selected, the reverse of the default used on
            // mouse up and in the Checked handler.
            if (mp == null || mp.Selected.GetValueOrDefault(false) == false || mp.Type != MeasuringPointType.Registration)
                return;

            if (argsMayBeNull.ObjectPartInfo == null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity)
                return;

            ToothPart tp = argsMayBeNull.ViewerObject as ToothPart;
            if (tp == null)
                return;

            if (ToothPartTypeCollection.ScanData.Contains(tp.PartType) == false)
                return;


            // Half of Value0 is used as an offset. Only values between 0 and 1000 and a valid
            // vertex hit shift the point inward along the smoothed normal. Example: Value0 0.8
            // gives 0.4, so a hit at (10,0,0) with normal (0,0,2) becomes (10,0,-0.4).
            double needleThickness = mp.Value0 * 0.5;
            Vec3 posGlobal = argsMayBeNull.ObjectPartInfo.LocationGlobal;
            if (needleThickness > 0 && needleThickness < 1000)
            {
                int id = argsMayBeNull.ObjectPartInfo.VertexID;
                if (id >= 0)
                {
                    Vec3 normal = tp.CalculateSmoothedNormal(tp.GetVertexAt(id), 50, 1.0d);
                    // A zero or non-finite normal cannot be normalized, so the raw hit position is
                    // kept.
                    if (normal.isZeroVector == false && normal.isNaN_Or_Infinity == false)
                        posGlobal -= normal.GetNormalized() * needleThickness;
                }
            }

            mp.RegistrationTarget = posGlobal;
            _currentRegistrationPointChangedSinceLastMouseUp = true;

            proc.UpdateRegistrationMarkers();
        }

        void checkBoxMeasureItem_Unchecked(object sender, RoutedEventArgs e)
        {
            _currentRegistrationPointChangedSinceLastMouseUp = false;

            if (m_processor == null || MeasuringPoints == null)
                return;

            // Unlike the Checked handler, this resolves the point only from the event args, never
            // from the sender.
            MeasuringPoint mp = GetMeasuringPoint(e);
            if (mp == null)
                return;

            // Only unchecking the current registration point clears it; unchecking any other point
            // changes nothing.
            if (object.ReferenceEquals(mp, CurrentRegistrationSource))
            {
                this.CurrentRegistrationSource = null;
                m_processor.UpdateMarkers();
            }
        }
        #endregion

    }
}
