/*
 * Handles the prosthetic model analysis control's mouse interaction in the 3D viewer: dragging the
 * papilla incisiva marker, rotating the raphe median plane with its helper sphere, and moving the
 * labial surface limit planes. It also restores default render effects on tooth parts and jaws,
 * and finds the next or previous visible tab. The mouse handlers share drag state. OnMouseDown
 * records m_MouseRayOnLastUpdate, OnMouseMove and OnMouseMoveOverObject read it together with the
 * mouse-down flags, and OnMouseUp clears all of it. A labial limit drag therefore only moves
 * anything after a left-button OnMouseDown has stored a ray.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalProcessorControls
{
  /// <summary>
  /// Interaktionslogik für ProstheticModelAnalysisProcessorControl.xaml
  /// </summary>
  public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, DentalConfig.IHotkeyHandler
  {
    /// <summary>
    /// Rebuilds m_PapillaIncisivaCenterLine (created or updated through the ref argument) as the
    /// cut of UpperJaw by a plane through the sphere tip, clipped to a box around the papilla
    /// incisiva. The plane normal is the cross product of the projection and line directions, so
    /// both directions lie inside the plane.
    /// </summary>
    private void UpdatePapillaIncisivaCenterLineIntersectionVisualization()
    {
      //prepare the plane in which the ray lies: normal is perpedicular to marker line direction, need to take vertical direction into account since rays while move backwards and forwards,
      //and need to be perpenciduar to occlusal plane. point is located on the tip of the marker sphere/cylinder
      var plane = new CPlane( PapillaIncisivaMarkerLineProjectDirection().Cross( PapillaIncisivaMarkerLineDirection() ), m_PapillaIncisivaSphere.Location );
      //prepare occlusal plane
      Vec3 axisDirection = Vec3.AxisZ;
      // Without an occlusal plane the box is oriented along the global Z axis.
      if ( m_OcclusalPlane != null )
      {
        axisDirection = ( m_OcclusalPlane as CylinderObject ).AxisDirection;
      }

      //extend the box a bit in occlusal-vertical direction, so the border lines of the upper jaw are closed, so the intersection lines are drawn completely
      OBox3 upperJaw_BoundingBoxO = m_PapillaIncisiva.GetBoundingBoxO_XY( axisDirection );
      // Without this extension the jaw's border lines can lie on the box faces and the
      // intersection lines come out cut off.
      upperJaw_BoundingBoxO.ExtendAxisLengthOffset( axisDirection );
      //draw intersection lines between view ray and THIS (1st jaw) SceneObject
      ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections( ref m_PapillaIncisivaCenterLine, plane, UpperJaw, m_SphereMarkerColorGreen, m_IntersectionLinesThickness, m_IntersectionLinesOpacity, upperJaw_BoundingBoxO );
    }

    /// <summary>
    /// Prefers RenderEffectMaterial and falls back to Material when it is null or empty. Returns
    /// null when the provider has no settings for this part, its tooth numbers, material and
    /// colour.
    /// </summary>
    private string GetDefaultRenderEffectNameForToothPart( ToothPart tp )
    {
      string mat = null;
      mat = tp.RenderEffectMaterial;
      if ( string.IsNullOrEmpty( mat ) )
      {
        mat = tp.Material;
      }

      var settings = RenderEffectProvider.GetRenderEffectSettings( tp, tp.Teeth.Select( t => t.ToothNumber ).ToList(), mat, tp.ToothColor );
      if ( settings != null )
      {
        return settings.RenderEffectName;
      }
      return null;
    }

    /// <summary>
    /// Writes every parameter of the provider's default settings onto the part, grouped by type.
    /// The part's effect name stays as it is. When the provider returns null, nothing on the part
    /// changes.
    /// </summary>
    private void CopyDefaultRenderEffectSettingsToToothPartWithoutChangingEffectName( ToothPart targetToothPart )
    {
      string mat = null;
      mat = targetToothPart.RenderEffectMaterial;
      if ( string.IsNullOrEmpty( mat ) )
      {
        mat = targetToothPart.Material;
      }

      var toothNumberList = targetToothPart.Teeth.Select( t => t.ToothNumber ).ToList();
      System.Text.StringBuilder sb = new System.Text.StringBuilder( 1000 );
      for ( int i = 0; i < toothNumberList.Count; i++ )
      {
        sb.Append( toothNumberList[ i ] );
      }
      // Tooth numbers are concatenated without a separator, so teeth 11 and 12 give the middle
      // segment "1112".
      string renderEffectExternalDescription = "SollaDor_" + targetToothPart.PartType + "_" + sb.ToString() + "_" + mat;

      var settings = RenderEffectProvider.GetRenderEffectSettings( targetToothPart, toothNumberList, mat, targetToothPart.ToothColor );
      if ( settings != null )
      {
        foreach ( var param in settings.ColorParameters )
        {
          targetToothPart.SetRenderEffectParameter( param.ShortName, param.TypedValue );
        }
        foreach ( var param in settings.DoubleParameters )
        {
          targetToothPart.SetRenderEffectParameter( param.ShortName, param.TypedValue );
        }
        foreach ( var param in settings.IntParameters )
        {
          targetToothPart.SetRenderEffectParameter( param.ShortName, param.TypedValue );
        }
        foreach ( var param in settings.TextParameters )
        {
          targetToothPart.SetRenderEffectParameter( param.ShortName, param.TypedValue );
        }
        foreach ( var param in settings.Vec3Parameters )
        {
          // Vector parameters arrive as separate components and are rebuilt into Vec3 or Vec4
          // before they are set.
          Vec3 vecValue = new Vec3( param.x, param.y, param.z );
          targetToothPart.SetRenderEffectParameter( param.ShortName, vecValue );
        }
        foreach ( var param in settings.Vec4Parameters )
        {
          Vec4 vecValue = new Vec4( param.x, param.y, param.z, param.w );
          targetToothPart.SetRenderEffectParameter( param.ShortName, vecValue );
        }
        // The description is written only together with the parameters, inside the settings check.
        targetToothPart.RenderEffect_ExternalDescription = renderEffectExternalDescription;
      }
    }

    /// <summary>
    /// Needs both jaws. If either jaw shows one of the AreaVis effects, both jaws get SollaDor
    /// applied again. Otherwise, only without shader support, the analysis texture is removed.
    /// </summary>
    private void RestoreDefaultRenderEffects()
    {
      if ( LowerJaw == null || UpperJaw == null )
      {
        return;
      }

      // Check first on the Effect Plaster or Glossy to handle the effect AreaVis on the right way
      if ( LowerJaw.RenderEffectName == "ModelAnalysis_AreaVis" ||
        LowerJaw.RenderEffectName == "ModelAnalysis_AreaVis_Plaster" ||
        UpperJaw.RenderEffectName == "ModelAnalysis_AreaVis" ||
        UpperJaw.RenderEffectName == "ModelAnalysis_AreaVis_Plaster" )
      {
        RenderEffectProvider.ApplySollaDor( LowerJaw, true, false );
        RenderEffectProvider.ApplySollaDor( UpperJaw, true, false );
      }
      // PatternA only for DX11
      else if ( !GetScene().HasShaderSupport.GetValueOrDefault( false ) )
      {
        // The texture is removed from both jaws even when only one of them has it enabled.
        if ( LowerJaw.IsTextureEnabled( ProstheticModelAnalysisProcessor.TextureID ) || UpperJaw.IsTextureEnabled( ProstheticModelAnalysisProcessor.TextureID ) )
        {
          LowerJaw.RemoveTexture( ProstheticModelAnalysisProcessor.TextureID );
          UpperJaw.RemoveTexture( ProstheticModelAnalysisProcessor.TextureID );
        }
      }
    }

    /// <summary>
    /// Scans forward from the selected tab and skips entries that are not TabItems or whose
    /// analysis step is not visible. Returns null when none remain. With SelectedIndex -1 the scan
    /// starts at item 0.
    /// </summary>
    private TabItem GetNextTabItem()
    {
      for ( int index = 1; tabControl.SelectedIndex + index < tabControl.Items.Count; index++ )
      {
        TabItem nextTabItem = tabControl.Items[ tabControl.SelectedIndex + index ] as TabItem;
        if ( nextTabItem != null && m_AnalysisStepPerTab[ nextTabItem ].ItemVisibility == Visibility.Visible )
        {
          return nextTabItem;
        }
      }
      return null;
    }

    /// <summary>
    /// Mirror of GetNextTabItem, scanning backwards. With SelectedIndex -1 or 0 the loop never runs
    /// and the result is null.
    /// </summary>
    private TabItem GetPreviousTabItem()
    {
      for ( int index = 1; tabControl.SelectedIndex - index >= 0; index++ )
      {
        TabItem previousTabItem = tabControl.Items[ tabControl.SelectedIndex - index ] as TabItem;
        if ( previousTabItem != null && m_AnalysisStepPerTab[ previousTabItem ].ItemVisibility == Visibility.Visible )
        {
          return previousTabItem;
        }
      }

      return null;
    }

    /// <summary>
    /// Walks up the visual tree until it reaches a DentalToolWindow. Returns null when the control
    /// has no such ancestor.
    /// </summary>
    private DentalHelperLib.DentalToolWindow GetParentWindow()
    {
      DependencyObject parent = VisualTreeHelper.GetParent( this );
      while ( parent != null && !( parent is DentalToolWindow ) )
      {
        parent = VisualTreeHelper.GetParent( parent );
      }

      return ( parent != null ) ? ( parent as DentalToolWindow ) : null;
    }

    /// <summary>
    /// Reacts only to left-button moves while view navigation is off. A pending mouse-down is
    /// forwarded first, then the papilla incisiva sphere is dragged if it was grabbed on its tab.
    /// </summary>
    private void OnMouseMoveOverObject( ViewerMouseEventArgs argsMayBeNull )
    {
      // Early out conditions
      if ( argsMayBeNull == null || GetScene().IsMouseViewIsActivated || argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left )
      {
        return;
      }

      if ( m_IsMouseDownOn )
      {
        OnMouseDownObjectEvent( argsMayBeNull );
      }

      if ( tabPapillaIncisiva.IsSelected && m_IsMouseDownOnPapillaIncisivaSphere )
      {
        // In jaw modes the sphere follows the ray hit on UpperJaw, and the distance arrow and text
        // move to the midpoint between the hit and the labial projection point. For example, a hit
        // at (0,0,0) with projection (10,0,0) places them at (5,0,0).
        if ( Mode == ProstheticModelAnalysisData.ModelAnalyseType.UpperJaw || Mode == ProstheticModelAnalysisData.ModelAnalyseType.LowerJaw )
        {
          //mouse gets projected onto any jaw
          if ( UpperJaw != null )
          {
            var info = UpperJaw.findRayIntersection( argsMayBeNull.ObjectPartInfo.RayGlobal );
            if ( info == null )
            {
              // A ray that misses the jaw leaves the sphere where it was.
              return;
            }
            m_PapillaIncisivaSphere.Location = info.LocationGlobal;
            if ( m_PapillaIncisivaLabialSurfaceDistanceArrow != null )
            {
              m_PapillaIncisivaLabialSurfaceDistanceArrow.Location = ( info.LocationGlobal + PapillaIncisivaLabialSurfaceProjectionPoint() ) / 2.0;
            }
            if ( m_PapillaIncisivaLabialSurfaceDistanceText != null )
            {
              m_PapillaIncisivaLabialSurfaceDistanceText.Location = ( info.LocationGlobal + PapillaIncisivaLabialSurfaceProjectionPoint() ) / 2.0;
            }
          }
        }
        else //mouse gets projected onto the papilla incisiva closed line, exit when not in closed line
        {
          // In other modes the ray is tested against the papilla incisiva click target. The
          // spheres move only when the hit lies inside the closed line, so the marker cannot be
          // dragged outside it.
          var info = m_PapillaIncisiva.CurrentClickTargetObjectSingle.findRayIntersection( argsMayBeNull.ObjectPartInfo.RayGlobal );
          if ( info != null )
          {
            if ( !m_processor.IsPointInsideOfClosedLinie( m_PapillaIncisiva, info.LocationGlobal ) )
            {
              return;
            }

            m_PapillaIncisivaSphere.Location = info.LocationGlobal;
            m_PapillaIncisivaMarkerSphere.Location = info.LocationGlobal;
            if ( m_PapillaIncisivaLabialSurfaceDistanceArrow != null )
            {
              m_PapillaIncisivaLabialSurfaceDistanceArrow.Location = ( info.LocationGlobal + PapillaIncisivaLabialSurfaceProjectionPoint() ) / 2.0;
            }
            if ( m_PapillaIncisivaLabialSurfaceDistanceText != null )
            {
              m_PapillaIncisivaLabialSurfaceDistanceText.Location = ( info.LocationGlobal + PapillaIncisivaLabialSurfaceProjectionPoint() ) / 2.0;
            }
            // Only this branch rebuilds the center line cut.
            UpdatePapillaIncisivaCenterLineIntersectionVisualization();
          }
        }
      }
    }

    /// <summary>
    /// Clears the general drag state and re-checks the left/right markings. Unlike OnMouseUp, it
    /// leaves the papilla, raphe sphere flags and the last mouse ray as they are.
    /// </summary>
    private void OnMouseLeave( object sender, EventArgs e )
    {
      m_IsMouseDownOn = false;
      m_CurrentlySelectedViewerObjectID = -1;
      CheckIfLeftRightMarkingsNeedToBeSwapped();
      IsRightMouseButtonPressed = false;
    }

    /// <summary>
    /// Ends every drag. Clearing m_MouseRayOnLastUpdate makes labial limit moves in OnMouseMove
    /// return early until the next left-button OnMouseDown.
    /// </summary>
    private void OnMouseUp( object sender, System.Windows.Forms.MouseEventArgs e )
    {
      if ( e != null && e.Button == System.Windows.Forms.MouseButtons.Right )
      {
        IsRightMouseButtonPressed = false;
      }
      m_IsMouseDownOn = false;
      m_IsMouseDownOnPapillaIncisivaSphere = false;
      m_IsMouseDownOnRapheMedianRotationSphere = false;
      m_MouseRayOnLastUpdate = null;
      if ( m_PapillaIncisivaMarkerSphere != null )
      {
        m_PapillaIncisivaMarkerSphere.Visible = false;
      }
      m_CurrentlySelectedViewerObjectID = -1;
      CheckIfLeftRightMarkingsNeedToBeSwapped();
    }

    /// <summary>
    /// The right-button flag is set before the navigation check, so it is recorded even while view
    /// navigation is active. Only a left click without navigation stores the ray.
    /// </summary>
    private void OnMouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
    {
      if ( e == null )
      {
        return;
      }

      if ( e.Button == System.Windows.Forms.MouseButtons.Right )
      {
        IsRightMouseButtonPressed = true;
      }

      Viewer viewer = GetScene();
      if ( viewer.IsMouseViewIsActivated || e.Button != System.Windows.Forms.MouseButtons.Left )
      {
        return;
      }

      // Use this ray as base for any translations in calle GUI-Methods
      m_MouseRayOnLastUpdate = viewer.MouseRay;

      // do a call to the MouseMove, in case someone does a Klick in the viewer without a move before. Ray must be defined
      if ( tabLabialSurfacesLimitUpperJaw.IsSelected || tabLabialSurfacesLimitLowerJaw.IsSelected )
      {
        // Runs the move logic at once, so a click without a following move already places the
        // labial limit.
        OnMouseMove( sender, e );
      }
    }

    /// <summary>
    /// Chooses its behaviour from the selected tab. On raphe median tabs it moves the rotation
    /// sphere. On labial limit tabs it moves the limit plane and its border together.
    /// </summary>
    private void OnMouseMove( object sender, System.Windows.Forms.MouseEventArgs e )
    {
      if ( tabRapheMedianPlaneUpperJaw.IsSelected || tabRapheMedianPlaneLowerJaw.IsSelected ) //if rapheMedian - dragging the sphere (on x rail) - rotate plane up and down
      {
        if ( m_IsMouseDownOnRapheMedianRotationSphere )
        {
          CylinderObject rapheMedialObjectJaw = tabRapheMedianPlaneUpperJaw.IsSelected ? m_RapheMedianPlaneUpperJaw as CylinderObject : m_RapheMedianPlaneLowerJaw as CylinderObject;
          CylinderObject occlusalPlane = m_OcclusalPlane as CylinderObject;
          var myJaw = tabRapheMedianPlaneUpperJaw.IsSelected ? UpperJaw : LowerJaw;
          //preven rotation around official axis, only point is used
          if ( m_RapheMedianRotationSphere != null && rapheMedialObjectJaw != null && occlusalPlane != null && myJaw != null )
          {
            // Starting value; the sphere keeps its location if neither the jaw hit nor the plane
            // fallback below succeeds.
            Vec3 p = m_RapheMedianRotationSphere.Location;
            CPlane planeMiddlePerpendicular = new CPlane( rapheMedialObjectJaw.AxisDirection, rapheMedialObjectJaw.Location );
            CPlane planeOcclusal = new CPlane( occlusalPlane.AxisDirection, m_RapheMedianRotationSphere.Location );

            // A hit on the jaw wins. Otherwise the ray meets an occlusal-parallel plane through
            // the sphere, and that point is projected onto the plane perpendicular to the raphe
            // median axis. When the plane intersection fails, the projection is skipped.
            ObjectPartInfo resultRay = myJaw.findRayIntersection( Viewer.ViewerWithInputFocus.MouseRay );
            if ( resultRay != null )
            {
              p = resultRay.LocationGlobal;
            }
            else
            {
              Ray ray = Viewer.ViewerWithInputFocus.MouseRay;
              if ( ray.Intersect( planeOcclusal, out p ) ) //step 3 - intersect mouse with plane
                p = planeMiddlePerpendicular.projectPoint( p ); //step2 - project intersection point onto circle plane
            }

            m_RapheMedianRotationSphere.Location = p;
            // The plane helpers are rebuilt from the new sphere location.
            InitRapheMedianPlaneHelpers( tabRapheMedianPlaneUpperJaw.IsSelected );
          }
        }
      }
      else if ( tabLabialSurfacesLimitUpperJaw.IsSelected || tabLabialSurfacesLimitLowerJaw.IsSelected )
      {
        if ( e == null || GetScene().IsMouseViewIsActivated || e.Button != System.Windows.Forms.MouseButtons.Left || IsRightMouseButtonPressed )
        {
          return;
        }

        // Without a ray from OnMouseDown or a previous move there is no reference to measure the
        // drag from.
        if ( !m_MouseRayOnLastUpdate.HasValue )
        {
          return;
        }

        Ray currentMouseRay = GetScene().MouseRay;
        CylinderObject labialLimit = tabLabialSurfacesLimitUpperJaw.IsSelected ? m_LabialSurfacesLimitUpperJaw as CylinderObject : m_LabialSurfacesLimitLowerJaw as CylinderObject;
        CylinderObject labialLimitBorder = tabLabialSurfacesLimitUpperJaw.IsSelected ? m_LabialSurfacesLimitUpperJaw_Border as CylinderObject : m_LabialSurfacesLimitLowerJaw_Border as CylinderObject;
        CylinderObject rapheMedianPlane = tabLabialSurfacesLimitUpperJaw.IsSelected ? m_RapheMedianPlaneUpperJaw as CylinderObject : m_RapheMedianPlaneLowerJaw as CylinderObject;
        CylinderObject occlusalPlane = m_OcclusalPlane as CylinderObject;

        CPlane planeRapheMedian = new CPlane( rapheMedianPlane.AxisDirection, rapheMedianPlane.Location );
        CPlane planeOcclusal = new CPlane( occlusalPlane.AxisDirection, occlusalPlane.Location );
        CPlane planeLabialLimit = new CPlane( labialLimit.AxisDirection, labialLimit.Location );
        // Its normal is perpendicular to both the limit normal and the occlusal normal, making a
        // third plane to drag in. It passes through the occlusal point projected onto the limit
        // plane.
        CPlane planeLabialVertical = new CPlane( planeLabialLimit.Normal.Cross( planeOcclusal.Normal ), planeLabialLimit.projectPoint( planeOcclusal.Point ) );

        if ( GetScene().ObjectsUnderCursorCount > 0 )
        {
          // the mouse is over an object: put the limit onto the hit point
          ObjectPartInfo hitInfo = GetScene().ObjectsUnderCursor.FirstOrDefault();
          if ( hitInfo != null )
          {
            // The hit is projected first onto the occlusal plane and then onto the raphe median
            // plane. This keeps the limit on the midline at occlusal height, nearest to the hit.
            Vec3 newLocation = planeRapheMedian.projectPoint( planeOcclusal.projectPoint( hitInfo.LocationGlobal ) );
            labialLimit.Location = newLocation;
            labialLimitBorder.Location = newLocation;
            // Rebuilds the stored ray so it ends at the hit point along the current view
            // direction. A following free-space drag then measures its offset from that point.
            m_MouseRayOnLastUpdate = new Ray( hitInfo.LocationGlobal - currentMouseRay.Direction * GetScene().GetDistanceToCamera( hitInfo.LocationGlobal ), currentMouseRay.Direction );
          }
        }
        else
        {
          // the mouse is in free space: move the limit along its normal, measured in the plane that faces the view direction the most
          List<CPlane> candidatePlanes = new List<CPlane> { planeOcclusal, planeLabialVertical, planeRapheMedian };
          // Picks the plane whose normal is most aligned with the view ray, so both ray
          // intersections stay well defined. Looking straight along the occlusal normal, for
          // example, the occlusal plane scores 1 and is chosen.
          CPlane dragPlane = candidatePlanes.OrderByDescending( plane => Math.Abs( currentMouseRay.Direction.Dot( plane.Normal ) ) ).First();
          Vec3 lastPoint = Vec3.Zero;
          Vec3 currentPoint = Vec3.Zero;
          if ( m_MouseRayOnLastUpdate.Value.Intersect( dragPlane, out lastPoint ) && currentMouseRay.Intersect( dragPlane, out currentPoint ) )
          {
            // Only the change in signed distance to the limit plane is used, so motion within the
            // plane is ignored. For example, points 2 and 5 units in front of the plane move the
            // limit 3 units along its normal.
            double distance = planeLabialLimit.distanceTo( currentPoint ) - planeLabialLimit.distanceTo( lastPoint );
            Vec3 offset = planeLabialLimit.Normal * distance;
            labialLimit.Location += offset;
            labialLimitBorder.Location += offset;
            // The reference ray advances only when both intersections succeed. Otherwise the next
            // move measures from the older ray again.
            m_MouseRayOnLastUpdate = currentMouseRay;
          }
        }

        // Called on every pass through the labial branch after the guards, even when neither a hit
        // nor a drag moved the limit.
        OnLabialSurfaceLimitChanged( tabLabialSurfacesLimitUpperJaw.IsSelected );
      }
    }
  }
}
