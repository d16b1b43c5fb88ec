/*
 * Handles the direction sliders, the 3D helper shapes and the density readout of the space ruler.
 * A new direction is written into the three surface-angle sliders with their change events held
 * back, and then the visualization is refreshed once. Two helper meshes, a translucent plane patch
 * and a translucent disk, are built on demand, placed with translation and rotation matrices, and
 * disposed by their Remove methods. The apply and view-direction buttons take a direction from the
 * smoothed surface normal or the camera, and reset the occlusal combobox when it differs from the
 * placement sliders. Density is averaged from a DICOM scan around Start into _averageDensity,
 * which UpdateDensityValue then shows as text.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{

public partial class SpaceRuler : SpaceRulerBase
{
    /// <summary>
    /// Initialize the surface angle sliders with the vector components of dir without firing their ValueChanged events,
    /// then update the slider visualization once.
    /// </summary>
    /// <param name="dir"></param>
    private void InitSlidersWithVector(Vec3 dir)
    {
        // Each lock lasts only to the end of its using block, so setting x, y and z does not fire
        // three separate updates from a half-written vector.
        using (vsPlacementXSurfaceAngle.ValueChangedEventTemporaryLock())
        using (vsPlacementYSurfaceAngle.ValueChangedEventTemporaryLock())
        using (vsPlacementZSurfaceAngle.ValueChangedEventTemporaryLock())
        {
            vsPlacementXSurfaceAngle.Value = dir.x;
            vsPlacementYSurfaceAngle.Value = dir.y;
            vsPlacementZSurfaceAngle.Value = dir.z;
        }

        // update the slider visualization to the newly generated (single) vectors:
        vsPlacementXYZ_ValueChanged(this, new System.Windows.RoutedPropertyChangedEventArgs<double?>(vsPlacementZSurfaceAngle.Value, vsPlacementZSurfaceAngle.Value));
    }

    private void cbNormalRadius_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        // The create method disposes any existing disk first, so checking the box again replaces
        // the disk instead of adding a second one.
        CreateSurfaceAngleNormalRadiusVizualizer();
    }

    private void chbOcclusalParts_UnOrChecked(object sender, System.Windows.RoutedEventArgs e)
    {
        // With a ToothPartAxesHolder selected, the selection handler runs again with null sender
        // and args, so that handler must accept nulls.
        if (cbOcclusalParts.SelectedItem is ToothPartAxesHolder)
        {
            this.cbOcclusalParts_SelectionChanged(null, null); // to reset to currently selected ToothPartAxesHolder-object
            return;
        }
        // Otherwise the current direction is reversed. Null slider values fall back to (0,0,1)
        // before negation, so three unset sliders give (0,0,-1).
        this.InitSlidersWithVector(new Vec3(-(vsPlacementXSurfaceAngle.Value ?? 0d), -(vsPlacementYSurfaceAngle.Value ?? 0d), -(vsPlacementZSurfaceAngle.Value ?? 1d)));
    }

    private void UpdatePlaneDistanceVizualizer()
    {
        // Needs the toggle on and finite Start, End and AngleCenter. In any other case an existing
        // plane is only hidden, not disposed.
        if (DistanceToCustomPlaneIconToggleButton.IsChecked == true && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity && !AngleCenter.isNaN_Or_Infinity)
        {
            CreatePlaneDistanceVizualizer();

            // The largest of the three bounding-box extents is the reference for scaling.
            double biggestPlaneAxisLength = _PlaneDistanceVizualizer.BoundingBoxO.AxisLengths.x;
            if (_PlaneDistanceVizualizer.BoundingBoxO.AxisLengths.y > biggestPlaneAxisLength) { biggestPlaneAxisLength = _PlaneDistanceVizualizer.BoundingBoxO.AxisLengths.y; }
            if (_PlaneDistanceVizualizer.BoundingBoxO.AxisLengths.z > biggestPlaneAxisLength) { biggestPlaneAxisLength = _PlaneDistanceVizualizer.BoundingBoxO.AxisLengths.z; }

            double newLength;
            // Moves the plane's centre onto the midpoint between End and AngleCenter.
            Matrix4 translation = Matrix4.Translation((End + AngleCenter) * 0.5 - _PlaneDistanceVizualizer.GetCenter());
            // Scale factor example: End 9 units from AngleCenter and a largest extent of 1 gives
            // (9 + 1) / (1 * 2) = 5.
            newLength = ((AngleCenter - End).GetLength() + 1d) / (biggestPlaneAxisLength * 2d);
            // Turns the plane's current world-space Z axis onto the Start-to-AngleCenter
            // direction, pivoting about the plane centre.
            Matrix4 rotation = Matrix4.Rotation((_PlaneDistanceVizualizer.MatrixToWorld.GetRotationMatrix3() * Vec3.AxisZ).GetNormalized(), (AngleCenter - Start).GetNormalized(), _PlaneDistanceVizualizer.GetCenter());
            Matrix4 scaling = Matrix4.Scaling(newLength, _PlaneDistanceVizualizer.Location);
            // The new transforms are multiplied onto the existing MatrixToWorld rather than
            // replacing it, so each call starts from the transform left by the previous one.
            _PlaneDistanceVizualizer.MatrixToWorld = _PlaneDistanceVizualizer.MatrixToWorld * rotation * scaling * translation;
            _PlaneDistanceVizualizer.Visible = true;
        }
        else
        {
            if (_PlaneDistanceVizualizer != null) { _PlaneDistanceVizualizer.Visible = false; }
        }
    }

    private void CreatePlaneDistanceVizualizer()
    {
        // The patch is built only once and reused until RemovePlaneDistanceVizualizer disposes it.
        // It starts hidden, and UpdatePlaneDistanceVizualizer makes it visible.
        if (_PlaneDistanceVizualizer == null)
        {
            _PlaneDistanceVizualizer = MeshFactoryDotNet.CreatePlanePatch(Viewer, 1, 1 /*w, h */, true);

            _PlaneDistanceVizualizer.IsAddedToViewer = true;
            _PlaneDistanceVizualizer.SerializationDisabled = true;

            _PlaneDistanceVizualizer.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
            _PlaneDistanceVizualizer.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
            // With no mouse collider the plane cannot be picked by clicks in the viewer.
            _PlaneDistanceVizualizer.IsMouseCollider = MouseColliderState.None;
            _PlaneDistanceVizualizer.Opacity = 0.5;
            _PlaneDistanceVizualizer.Visible = false;
        }
    }

    private void CreateSurfaceAngleNormalRadiusVizualizer()
    {
        // Builds a disk only when the box is checked and an angle centre exists. Any previous disk
        // is disposed first.
        if (cbNormalRadius.IsChecked == true && AngleCenterInfo != null)
        {
            RemoveSurfaceAngleNormalRadiusVizualizer();
            
            // The radius comes from the slider. The configured default is used when the slider is
            // missing or its value is null.
            double normalRadius = vsNormalRadius != null? vsNormalRadius.Value ?? Config.ApplicationSettings.SpaceRulerSurfaceAngleNormalRadius
                                               : Config.ApplicationSettings.SpaceRulerSurfaceAngleNormalRadius;
            // Sector count is twice the radius with a floor of 2. A radius of 3 gives 6 sectors,
            // and a radius of 0.5 gives 2.
            float normalRadiusSectors = (float)(normalRadius * 2.0 > 2.0 ? normalRadius * 2.0 : 2);
            _SurfaceAngleNormalRadiusVizualizer = MeshFactoryDotNet.CreateDisk(Viewer, (float)normalRadius, 50, (int)normalRadiusSectors);
            _SurfaceAngleNormalRadiusVizualizer.SerializationDisabled = true;
            _SurfaceAngleNormalRadiusVizualizer.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
            _SurfaceAngleNormalRadiusVizualizer.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
            _SurfaceAngleNormalRadiusVizualizer.IsMouseCollider = MouseColliderState.None;
            _SurfaceAngleNormalRadiusVizualizer.Opacity = 0.5;

            Matrix4 translation = Matrix4.Translation(AngleCenterInfo.LocationGlobal - _SurfaceAngleNormalRadiusVizualizer.GetCenter());
            // Turns the disk's Z axis onto the direction from the angle centre to the smoothed
            // surface-normal end point, so the disk lies across that normal.
            Matrix4 rotation = Matrix4.Rotation(Vec3.AxisZ, (_SmoothedSurfaceNormalAsEndPoint - AngleCenterInfo.LocationGlobal).GetNormalized(), _SurfaceAngleNormalRadiusVizualizer.GetCenter());
            // Unlike the plane, this matrix is replaced outright, which suits a disk that is newly
            // created on each call.
            _SurfaceAngleNormalRadiusVizualizer.MatrixToWorld = rotation * translation;
        }
    }

    private void InitTextBoxXYZ(Vec3 dir)
    {
        tbX.Text = UserInputFloat.ToString(dir.x, 5, false);
        tbY.Text = UserInputFloat.ToString(dir.y, 5, false);
        tbZ.Text = UserInputFloat.ToString(dir.z, 5, false);
    }


    private void RemovePlaneDistanceVizualizer()
    {
        // Nulling the field after Dispose lets the create method build a fresh mesh next time.
        if (_PlaneDistanceVizualizer != null)
        {
            _PlaneDistanceVizualizer.Dispose();
            _PlaneDistanceVizualizer = null;
        }
    }

    private void RemoveSurfaceAngleNormalRadiusVizualizer()
    {
        if (_SurfaceAngleNormalRadiusVizualizer != null)
        {
            _SurfaceAngleNormalRadiusVizualizer.Dispose();
            _SurfaceAngleNormalRadiusVizualizer = null;
        }
    }

    private void cbNormalRadius_Unchecked(object sender, System.Windows.RoutedEventArgs e)
    {
        RemoveSurfaceAngleNormalRadiusVizualizer();
    }

    private void btnApplyAngleDirection_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Does nothing unless surface-angle mode is on and an angle centre is known.
        if (SurfaceAngleIconToggleButton.IsChecked != true || AngleCenterInfo == null) { return; }
        Vec3 surfaceNormalDir = (_SmoothedSurfaceNormalAsEndPoint - AngleCenterInfo.LocationGlobal).GetNormalized();

        // The check reads the placement sliders, with null read as 0, but the new direction goes
        // into the surface-angle sliders. The combobox is reset only when the two differ.
        if (new Vec3(vsPlacementX.Value ?? 0d, vsPlacementY.Value ?? 0d, vsPlacementZ.Value ?? 0d).isEqual(surfaceNormalDir) == false) { ResetOcclusalCombobox(); }

        InitSlidersWithVector(surfaceNormalDir);
    }

    private void btnSurfaceAngleUseViewDirectionAsNewAxis_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (SurfaceAngleIconToggleButton.IsChecked != true || AngleCenterInfo == null) { return; }
        // The negated view direction points from the scene back toward the camera.
        Vec3 viewerDirInv = -Viewer.ViewDirection.GetNormalized();

        if (new Vec3(vsPlacementX.Value ?? 0d, vsPlacementY.Value ?? 0d, vsPlacementZ.Value ?? 0d).isEqual(viewerDirInv) == false) { ResetOcclusalCombobox(); }
        InitSlidersWithVector(viewerDirInv);
    }

    private void buttonDebugMinThicknessMarkerMeasurement_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        Jaw jaw;
        if ((jaw = CurrentJaw) == null) { return; }

        // Any result other than Cancel carries on with the changes.
        if (System.Windows.MessageBoxResult.Cancel == SolverenMessageBox.Show("Makes all MinThicknessMarkers clickable and sets RenderDepthOffset of them and of the CrownBottoms to zero.\n\n This is NOT reversable in the scene until you delete all crown bottoms and minimum thickness markers \n\n, are you sure that you want to continue?",
                                                                                                   "Debug option SpaceRulerShowButtonToActivateMeasurementOnMinimumThicknessMarkers ", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Error))
        { return; }

        Scene scene = null;
        ErrorReporting.AddSessionEvent("ButtonDebugMinThicknessMarkerMeasurement");

        // Minimum-thickness markers become clickable through BVH geometry collision.
        foreach (ToothPart opMinThic in jaw.AllPartsOfTypes(ToothPartTypeCollection.MinThicknessMarkers))
        {
            opMinThic.IsMouseCollider = MouseColliderState.GeometryBVH;
        }
        // The scene is taken from the last part visited. A redraw is forced only if at least one
        // part was found.
        foreach (ToothPart op in jaw.AllPartsOfTypes(ToothPartTypeCollection.SegmentationPreferenceRelevant.Join(ToothPartTypeCollection.MinThicknessMarkers)))
        {
            op.RenderDepthOffset = 0;
            scene = op.Scene;
        }
        if (scene != null) { scene.EnforceDrawNow(); }
    }

    private void CalculateDensityAroundMeasurePoint()
    {
        // Setting NaN first means every early return leaves the label showing "NA".
        _averageDensity = float.NaN;
        if (DensityMeasurementIconToggleButton.IsChecked != true || Start.isNaN_Or_Infinity) { return; }

        DicomScan dicomScan = null;
        // The scan is either the object hit directly or, when the hit is a density-measurement
        // part, the first DicomScan found in the viewer.
        if (StartInfo.ViewerObject is DicomScan) { dicomScan = StartInfo.ViewerObject as DicomScan; }
        if (StartInfo.ViewerObject is DentalData.ToothPart && (StartInfo.ViewerObject as DentalData.ToothPart).PartType == ToothPartType.SpaceRulerDensityMeasurement)
        {
            foreach (ViewerObject viewerObject in Viewer.ViewerObjects)
            {
                if (viewerObject is DicomScan) { dicomScan = viewerObject as DicomScan; break; }
            }
        }
        if (dicomScan != null)
        {
            // Start is moved into scan-local coordinates. The radius is half the diameter, so a
            // diameter of 4 averages within a radius of 2.
            Vec3 point = dicomScan.MatrixFromWorld * Start;
            _averageDensity = dicomScan.GetAverageDensityGreyValue(point, (float)DensityMeasurementDiameter.Value.Value * 0.5f);
        }
    }

    private void UpdateDensityValue()
    {
        // The label is updated only in density mode. The value is truncated, so 123.7 shows as
        // "123".
        if (SelectedSpaceRulerOption == SpaceRulerOption.DensityMeasurement) { DensityLabel.Text = float.IsNaN(_averageDensity) ? "NA" : ((int)_averageDensity).ToString(); }
    }

    /// <summary>
    /// Stores intialvsPlacementSlider SmallStepValues
    /// </summary>
    private void StoreInitialvsPlacementSliderSmallStepValues()
    {
        // Slots 0, 1 and 2 hold X, Y and Z, so the array needs at least three entries.
        _initialvsPlacementSliderSmallStepVals[0] = vsPlacementX.SmallChange;
        _initialvsPlacementSliderSmallStepVals[1] = vsPlacementY.SmallChange;
        _initialvsPlacementSliderSmallStepVals[2] = vsPlacementZ.SmallChange;
    }

    private void cbOcclusalParts_DropDownOpened(object sender, System.EventArgs e)
    {
        // Fixes the width at its current rendered size when the list opens, replacing any
        // automatic sizing.
        cbOcclusalParts.Width = cbOcclusalParts.ActualWidth;
    }

    /// <summary>
    /// Sets vsPlacementSlider SmallStepValues
    /// </summary>
    private void SetvsPlacementSliderSmallStepValues(Vec3 smallStepVals_)
    {
        // Vector components 0, 1 and 2 map to the X, Y and Z sliders.
        vsPlacementX.SmallChange = smallStepVals_[0];
        vsPlacementY.SmallChange = smallStepVals_[1];
        vsPlacementZ.SmallChange = smallStepVals_[2];
    }

    /// <summary>
    /// Sets vsPlacementSlider RangeValues
    /// </summary>
    private void SetvsPlacementSliderRangeValues(Vec3 min_, Vec3 max_)
    {
        // Each axis gets its own absolute minimum and maximum from the matching components of min_
        // and max_.
        vsPlacementX.SetAbsoluteMinAndAbsoluteMax(min_[0], max_[0]);
        vsPlacementY.SetAbsoluteMinAndAbsoluteMax(min_[1], max_[1]);
        vsPlacementZ.SetAbsoluteMinAndAbsoluteMax(min_[2], max_[2]);
    }
}

}
