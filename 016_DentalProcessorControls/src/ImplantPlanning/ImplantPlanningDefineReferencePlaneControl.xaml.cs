/*
 * Lets the user create, select, rescale, rotate, recolor, rename, hide and delete general
 * reference planes for the jaw being planned. It keeps PlaneObjects in step with the jaw's
 * ImplantPlanningData and the tooth parts. A plane is built either from the camera or focused
 * secondary view basis (ButtonCamera_Click) or from three points clicked on the model
 * (ScenePrimary_OnMouseDownObject). Both paths end in CreateGeneralReferencePlane followed by
 * AddReferencePlaneWidgets. The current plane carries eight rotation handles in
 * customRotationWidget plus an axial translation widget. UserControl_Loaded has to run before any
 * plane is created, since it hooks the scene events and creates OcclusalTranslationWidgetHelper;
 * Dispose unhooks them and frees handles and spheres.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.ImplantPlanning;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning.UtilityTools;
using EnumerableExtensions;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Forms.Control;
using Matrix4 = DentalBaseDotNet.Matrix4;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using OnMouseDownObjectEvent = DentalBaseDotNet.ViewerMouseEventHandler;
using Path = System.Windows.Shapes.Path;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using Vec3 = DentalBaseDotNet.Vec3;

namespace DentalProcessorControls.ImplantPlanning
{
   /// <summary>
   ///    Interaktionslogik für ImplantPlanningDefineReferencePlaneControl.xaml
   /// </summary>
   public partial class ImplantPlanningDefineReferencePlaneControl : UserControl, INotifyPropertyChanged, IDisposable
   {
      /// <summary>
      /// Planes listed by this control. UserControl_Loaded fills it from the jaw's GeneralPlane
      /// parts, each plane created here is added, and delete all empties it. Replacing the whole
      /// collection raises PropertyChanged; adds and removes rely on the collection's own change
      /// notifications.
      /// </summary>
      private ObservableCollection<ImplantPlanningGeneralReferencePlane> _planeObjects =
         new ObservableCollection<ImplantPlanningGeneralReferencePlane>();

      public ObservableCollection<ImplantPlanningGeneralReferencePlane> PlaneObjects
      {
         get => _planeObjects;
         set
         {
            _planeObjects = value;
            RaisePropertyChanged(nameof(PlaneObjects));
         }
      }

      private double scaling = 40;
      /// <summary>
      /// The plane that the handles and the translation widget are attached to. It is set to null
      /// when a new camera plane or a new point plane is started, so that the result is added
      /// rather than replacing a plane.
      /// </summary>
      private ImplantPlanningGeneralReferencePlane _currentPlaneObject;

      public ImplantPlanningGeneralReferencePlane CurrentPlaneObject
      {
         get => _currentPlaneObject;
         set
         {
            _currentPlaneObject = value;
            RaisePropertyChanged(nameof(CurrentPlaneObject));
         }
      }

      /// <summary>
      /// Either empty or holding exactly eight handles built by CreatePlaneWidget, shared by
      /// whichever plane is current. Handles 0 and 1 sit along plus and minus the in-plane
      /// perpendicular, 2 and 3 along minus and plus AxisMesial, and 4 to 7 at the four corners.
      /// Mouse down and mouse up read the centers of handles 0 and 2 to recover the plane
      /// orientation, so this order must be kept.
      /// </summary>
      public List<ViewerObject> customRotationWidget = new List<ViewerObject>();
      /// <summary>
      /// Spheres for the three-point method, or null when no point placement runs. The last sphere
      /// follows the cursor, so a list of n spheres holds n-1 fixed points.
      /// </summary>
      private List<SphereObject> planePoints;
      /// <summary>
      /// Read through the helper on each use rather than cached, so it always reflects the jaw the
      /// helper currently plans on.
      /// </summary>
      private Jaw jaw => ImplantPlanningHelper.Jaw;

      /// <summary>
      /// Writing either mode flag overwrites ManualPlacementActive with the same value, so
      /// ManualPlacementActive reflects whichever of the point or camera modes was set last.
      /// </summary>
      public bool PointPlacementActive
      {
         get => _pointPlacementActive;
         set
         {
            ManualPlacementActive = value;
            _pointPlacementActive = value;
            RaisePropertyChanged(nameof(PointPlacementActive));
            RaisePropertyChanged(nameof(ManualPlacementActive));
         }
      }

      public bool CameraPlacementActive
      {
         get => _cameraPlacementActive;
         set
         {
            ManualPlacementActive = value;
            _cameraPlacementActive = value;
            RaisePropertyChanged(nameof(CameraPlacementActive));
            RaisePropertyChanged(nameof(ManualPlacementActive));
         }
      }

      public bool ManualPlacementActive
      {
         get => _manualPlacementActive;
         set
         {
            _manualPlacementActive = value;
            RaisePropertyChanged(nameof(ManualPlacementActive));
         }
      }

      /// <summary>
      /// Read only by ScenePrimary_MouseWheel, where it gates Shift+wheel scaling.
      /// </summary>
      public bool PlaneControlActive
      {
         get => _PlaneControlActive;
         set
         {
            _PlaneControlActive = value;
            RaisePropertyChanged(nameof(PlaneControlActive));
         }
      }

      public ImplantPlanningDefineReferencePlaneControl()
      {
         InitializeComponent();
         VisualTreeConfigurator.Walk(this);

         // With the control as its own DataContext, the properties above and the PropertyChanged
         // events raised here are what bindings in its XAML resolve against.
         this.DataContext = this;
      }

      private bool _pointPlacementActive;
      private bool _cameraPlacementActive;
      private bool _manualPlacementActive;
      private bool _PlaneControlActive;
      /// <summary>
      /// Created in UserControl_Loaded. It holds the translation widget of the current plane, which
      /// is removed and added again whenever the current plane changes, is created or is rescaled.
      /// </summary>
      private AxialTranslationWidgetHelper OcclusalTranslationWidgetHelper;
      /// <summary>
      /// Mesh template read from the rotation control file on the first CreatePlaneWidget call.
      /// Every later handle copies this mesh instead of reading the file again.
      /// </summary>
      private ViewerObject _rotationControlLoadedOnce;
      /// <summary>
      /// Scene freeform settings saved when a handle or the current plane is pressed. They are
      /// restored on the next mouse up that is not a right-button release, and the flag ensures
      /// each saved state is restored only once.
      /// </summary>
      private FreeformSettings freeformBackup;
      private bool freeformSettingsBackupMade;
      /// <summary>
      /// Set on an accepted left press during point placement and cleared on every mouse up, so one
      /// press adds at most one sphere until the button is released.
      /// </summary>
      private bool planeSpherePlacementOngoing;

      private ImplantPlanningGeneralReferencePlane coloringObject; // Only used for general planes
      /// <summary>
      /// Name and color of a plane being replaced through set-by-camera or set-by-points, copied
      /// onto its successor. A null currentPlaneName means no copy is pending.
      /// </summary>
      Color currentPlaneColor;
      string currentPlaneName;
      /// <summary>
      /// These flags mark that the next camera result or point result replaces CurrentPlaneObject
      /// instead of adding a plane.
      /// </summary>
      private bool SetByCamera = false;
      private bool SetByPoints = false;

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Raises the event with the control as sender. Elsewhere PropertyChanged is raised directly
      /// with a plane as sender for "Visible", "ColorAmbient" and "ReferencePlaneName".
      /// </summary>
      protected void RaisePropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      /// <summary>
      /// Builds a plane facing the current view and selects it. It is also reached from
      /// Button_Click_SetByCamera with null arguments, after that method has removed the old plane.
      /// </summary>
      private void ButtonCamera_Click(object sender, RoutedEventArgs e)
      {
         CameraPlacementActive = false;
         // Default basis: the two basis vectors and the normal of the primary camera's principal
         // plane, with the scene rotation center as the plane center.
         Vec3 x = ImplantPlanningHelper.ScenePrimary.Camera.GetPrincipalPlane().BasisVector0;
         Vec3 y = ImplantPlanningHelper.ScenePrimary.Camera.GetPrincipalPlane().BasisVector1;
         Vec3 z = ImplantPlanningHelper.ScenePrimary.Camera.GetPrincipalPlane().Normal;
         Vec3 center = ImplantPlanningHelper.ScenePrimary.GetRotationCenter();

         // When the main viewer is closed, the basis comes from a secondary view instead: the
         // preset's focus view, or its first opened view when the focus is Undefined. If no opened
         // view matches, the camera values above stay in place.
         if (!ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset.IsMainViewerOpened)
         {
            var toCheck = ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset.ViewToSetFocusOn;
            if (toCheck == ImplantPlanningViewType.Undefined)
            {
               toCheck = ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset.OpenedViews.First();
            }

            foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
               if (view.ImplantPlanningViewType == toCheck)
               {
                  x = view.SecondaryDirectionRight;
                  y = view.SecondaryDirectionUp;
                  z = view.SecondaryNormal;
                  center = view.SecondaryCenter;
                  break;
               }
            }
         }

         // In replace mode the flag is cleared and control passes to Button_Click_SetByCamera,
         // which removes the current plane and calls back into this method. On that second entry
         // the flag is false, so a plane is created instead of looping, with the basis recomputed.
         if (SetByCamera)
         {
            SetByCamera = false;
            this.Button_Click_SetByCamera(null, null);
            return;
         }

         if (jaw != null)
         {
            // A null slider value falls back to the default scale of 40.
            CurrentPlaneObject = CreateGeneralReferencePlane(x, y, z, center, ScaleSlider.Value ?? 40);
            AddReferencePlaneWidgets(CurrentPlaneObject);
            PlaneObjectsListBox.SelectedItem = CurrentPlaneObject;
         }
      }

      /// <summary>
      /// Lists the plane, builds the handles if none exist, and places them around
      /// CurrentPlaneObject. It then moves the translation widget onto planeObject and hooks the
      /// plane's press and visibility events. Handle placement reads CurrentPlaneObject rather than
      /// planeObject, so both callers set CurrentPlaneObject to the plane before calling.
      /// </summary>
      public void AddReferencePlaneWidgets(ImplantPlanningGeneralReferencePlane planeObject)
      {
         PlaneObjects.Add(planeObject);
         CreatePlaneWidget(planeObject);
         PositionPlaneWidgetsToCurrentPlaneObject();
         OcclusalTranslationWidgetHelper.RemoveProstheticWidget();
         OcclusalTranslationWidgetHelper.AddProstheticWidget(planeObject);
         // New planes get their handlers here; planes already present in the jaw get the same
         // handlers in UserControl_Loaded.
         planeObject.OnMouseDownObject += new OnMouseDownObjectEvent(Vobj2_OnMouseDownObject);
         planeObject.OnVisibilityChanged += TP_OnVisibilityChanged;
      }

      /// <summary>
      /// Wraps a half-transparent patch mesh in a plane object and places it by multiplying
      /// scaling, then the x, y, z basis, then translation to center onto MatrixToWorld. The plane
      /// is added as a part of each tooth of the planned jaw, to each of those teeth's jaw
      /// reference-plane lists, and to every opened view.
      /// </summary>
      public static ImplantPlanningGeneralReferencePlane CreateGeneralReferencePlane(Vec3 x,
         Vec3 y, Vec3 z, Vec3 center, double scaling)
      {
         ImplantPlanningGeneralReferencePlane newPlane;

         ViewerObject vobj = MeshFactoryDotNet.CreatePlanePatch(ImplantPlanningHelper.ScenePrimary, 256,
            256, true);
         vobj.IsAddedToViewer = true;
         vobj.Visible = true;
         vobj.Opacity = 0.5;
         vobj.ColorAmbient = Color.AliceBlue;
         vobj.SetColorDiffuseAndSpecular(vobj.ColorAmbient);

         newPlane = new ImplantPlanningGeneralReferencePlane(vobj, ImplantPlanningHelper.ScenePrimary);
         // scale records the factor baked into MatrixToWorld. ScaleSlider_ValueChanged divides by
         // it to rescale relatively, so scale and the matrix must stay in step.
         newPlane.scale = scaling;
         newPlane.MatrixToWorld *= Matrix4.Scaling(scaling);

         newPlane.MatrixToWorld *= Matrix4.TransformationToCoordinateSystem(x, y, z);
         newPlane.MatrixToWorld *= Matrix4.Translation(center);

         // The normal becomes AxisOcclusal and the second basis vector AxisMesial. Handle
         // placement and the mouse-up recomputation work only from these two axes.
         newPlane.AxisOcclusal = z;
         newPlane.AxisMesial = y;
         newPlane.IsMouseCollider = MouseColliderState.Enabled;
         newPlane.ColorAmbient = Config.ColorParams.GetColor("ImplantPlanningGeneralReferencePlaneColorDefault");
         newPlane.SetColorDiffuseAndSpecular(newPlane.ColorAmbient);

         // The Contains checks keep the plane from being added twice, both per tooth and when
         // several teeth point at the same jaw list.
         foreach (Tooth tooth in ImplantPlanningHelper.TeethOfJawThatIsCurrentlyPlannedOn)
         {
            if (!tooth.Parts.Contains(newPlane))
            {
               tooth.AddPart(newPlane);
            }

            if (tooth.Jaw != null && tooth.Jaw.ImplantPlanningData != null
                                         && tooth.Jaw.ImplantPlanningData.GeneralReferencePlaneObjects != null
                                         && !tooth.Jaw.ImplantPlanningData.GeneralReferencePlaneObjects
                                            .Contains(newPlane))
            {
               tooth.Jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Add(newPlane);
            }
         }

         foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
         {
            view.AddObject(newPlane);
         }

         // The raw patch was added to the viewer only to build the plane object, and it is taken
         // out of the primary scene here.
         ImplantPlanningHelper.ScenePrimary.RemoveObject(vobj);

         // The display name is the reference plane name followed by the translated plane label;
         // SearchTextBox_TextChanged rebuilds it the same way on rename.
         newPlane.NameShort = newPlane.ReferencePlaneName + " "
                                                          + ConfigBase.Translation[
                                                             "DentalProcessorControls.DefineReferenceObjectsForImplantPlanningProcessorControl.GroupSelector.Plane"];
         newPlane.VisibilityGroupName =
            "ImplantPlanningAdditionalItemsVisibilityGroupName\\ImplantPlanning.ReferenceObjects.GroupSelectorDescription";
         return newPlane;
      }

      /// <summary>
      /// Passes a plane's visibility change on as a "Visible" notification with the plane as
      /// sender. When the changed plane is the current one, the handles take on its visibility.
      /// </summary>
      private void TP_OnVisibilityChanged(ViewerObject obj)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(obj, new PropertyChangedEventArgs("Visible"));
         }

         if (customRotationWidget != null && customRotationWidget.Count > 0 && obj == CurrentPlaneObject)
         {
            customRotationWidget.ForEach(vo => { vo.Visible = obj.Visible; });
         }
      }

      /// <summary>
      /// Removes every listed plane from the jaw's data and from the viewer and disposes the
      /// handles. The list is cleared only after the loop because removing items from the
      /// collection during foreach would throw.
      /// </summary>
      private void Delete_All_Button_Click(object sender, RoutedEventArgs e)
      {
         foreach (ImplantPlanningGeneralReferencePlane plane in PlaneObjects)
         {
            if (jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Contains(plane))
            {
               jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Remove(plane);
            }

            plane.IsAddedToViewer = false;

            plane.RemovePart();
            customRotationWidget.ForEach(crw => { crw.Dispose(); });
            customRotationWidget.Clear();
         }

         PlaneObjects.Clear();
      }

      /// <summary>
      /// Does nothing while handles exist, so there is a single shared set. Otherwise it makes
      /// eight hidden, mouse-colliding, non-serialized handles from the shared template. They use
      /// movement group 100, the same id Vobj2_OnMouseDownObject gives the current plane before
      /// turning on UseFreeformMovementGroupIds.
      /// </summary>
      private void CreatePlaneWidget(ImplantPlanningGeneralReferencePlane plane)
      {
         if (customRotationWidget.Count > 0)
         {
            return;
         }

         for (int i = 0; i < 8; i++)
         {
            if (_rotationControlLoadedOnce == null)
            {
               _rotationControlLoadedOnce = new ViewerObject(
                  plane.Viewer,
                  Config.ApplicationSettings.LibDir + @"\controls\rotationcontrol.off", false, false);
            }

            ViewerObject getTransformationMatrix = new ViewerObject(plane.Viewer);
            getTransformationMatrix.CopyMeshFrom(_rotationControlLoadedOnce);
            getTransformationMatrix.Visible = false;
            getTransformationMatrix.IsMouseCollider = MouseColliderState.Enabled;
            getTransformationMatrix.SerializationDisabled = true;
            getTransformationMatrix.SetColorDiffuseAndSpecular(
               Config.ColorParams.GetColor("DentalProcessor.RotationControlLeftRight"));
            getTransformationMatrix.ColorAmbient = Color.White;
            getTransformationMatrix.FreeformMovementGroupId = 100;
            getTransformationMatrix.FreeformingAllowed = true;
            getTransformationMatrix.IsAddedToViewer = true;
            // Both a press on a handle and hovering over it run Vobj2_OnMouseDownObject, which
            // returns at once unless the left button is held.
            getTransformationMatrix.OnMouseDownObject += Vobj2_OnMouseDownObject;
            getTransformationMatrix.OnMouseMoveOverObject += Vobj2_OnMouseDownObject;
            getTransformationMatrix.RenderDepthOffsetInWorldUnits = 1000;
            getTransformationMatrix.MouseColliderDepthOffset = 1000;
            customRotationWidget.Add(getTransformationMatrix);
         }
      }

      /// <summary>
      /// Ends a press. It always re-allows sphere placement. On releases other than the right
      /// button, it restores the saved freeform settings, and outside set-by-points it rederives
      /// the plane axes from where handles 0 and 2 ended up.
      /// </summary>
      private void ScenePrimary_MouseUp(object sender, MouseEventArgs e)
      {
         planeSpherePlacementOngoing = false;

         // A right-button release returns here, so freeform settings saved on press stay installed
         // until some other button is released.
         if (e.Button == MouseButtons.Right)
         {
            return;
         }

         //restore freeform settings
         if (freeformSettingsBackupMade)
         {
            ImplantPlanningHelper.ScenePrimary.FreeformSettings = freeformBackup;
            freeformSettingsBackupMade = false;
            // The plane leaves movement group 100 and is locked until its next press.
            CurrentPlaneObject.FreeformingAllowed = false;
            CurrentPlaneObject.FreeformMovementGroupId = -1;
         }

         // Handle 2 sits at center minus AxisMesial times (scale+2), so center minus handle 2
         // gives AxisMesial back. Example: center at the origin, scale 40, AxisMesial (0,1,0),
         // AxisOcclusal (0,0,1). Handle 0 is at (42,0,0) and handle 2 at (0,-42,0). This gives
         // AxisMesial (0,1,0), and (0,42,0) crossed with (-42,0,0) is (0,0,1764), normalized to
         // AxisOcclusal (0,0,1).
         if (CurrentPlaneObject != null && !SetByPoints && customRotationWidget.Count > 0)
         {
            CurrentPlaneObject.AxisMesial =
               (CurrentPlaneObject.GetCenter() - customRotationWidget[2].GetCenter()).GetNormalized();
            CurrentPlaneObject.AxisOcclusal = (CurrentPlaneObject.GetCenter() - customRotationWidget[2].GetCenter())
               .Cross(CurrentPlaneObject.GetCenter() - customRotationWidget[0].GetCenter()).GetNormalized();
         }

         if (OcclusalTranslationWidgetHelper != null)
         {
            // Clearing this lets ScenePrimary_OnViewerFreeformMovement move the translation
            // widgets with the plane again.
            OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing = false;
         }
      }

      /// <summary>
      /// Places the eight handles around CurrentPlaneObject from its center, AxisMesial,
      /// AxisOcclusal and scale, and makes them visible. CurrentPlaneObject must be set. Handles
      /// are only touched when more than three exist.
      /// </summary>
      private void PositionPlaneWidgetsToCurrentPlaneObject()
      {
         Vec3 axisMesial = CurrentPlaneObject.AxisMesial;
         // perpendicularToAllCardinalAxi is AxisMesial crossed with AxisOcclusal, the second
         // in-plane direction. directions holds center plus (AxisMesial minus perp), (minus perp
         // minus AxisMesial), (perp minus AxisMesial) and (perp plus AxisMesial), each times
         // scale, one per corner handle 4 to 7. With scale 40, AxisMesial (0,1,0) and perp (1,0,0)
         // these are (-40,40,0), (-40,-40,0), (40,-40,0) and (40,40,0).
         Vec3 perpendicularToAllCardinalAxi = CurrentPlaneObject.AxisMesial.Cross(CurrentPlaneObject.AxisOcclusal);
         List<Vec3> directions = new List<Vec3>();
         double scale = CurrentPlaneObject.scale;
         directions.Add(CurrentPlaneObject.GetCenter()
                           + (((axisMesial - perpendicularToAllCardinalAxi))) * scale);
         directions.Add(CurrentPlaneObject.GetCenter()
                           + (((-perpendicularToAllCardinalAxi - axisMesial))) * scale);
         directions.Add(CurrentPlaneObject.GetCenter()
                           + (((perpendicularToAllCardinalAxi - axisMesial))) * scale);
         directions.Add(CurrentPlaneObject.GetCenter()
                           + (((perpendicularToAllCardinalAxi + axisMesial))) * scale);
         if (customRotationWidget != null && customRotationWidget.Count > 3)
         {
            for (int i = 0; i < 8; i++)
            {
               // Each basis vector passed below is multiplied by d, which draws the handles at
               // half the template mesh size.
               double d = 0.5;
               var rl = customRotationWidget.ElementAt(i);
               // Handles 0 and 1 sit scale+2 from the center along plus and minus perp. For
               // example, scale 40 puts them 42 units away.
               if (i < 2)
               {
                  var rlMatrix =
                     Matrix4.TransformationToCoordinateSystem(
                        axisMesial * d * (i < 1 ? 1 : -1),
                        CurrentPlaneObject.AxisOcclusal.GetNormalized() * d,
                        (axisMesial * (i < 1 ? 1 : -1))
                        .Cross(CurrentPlaneObject.AxisOcclusal).GetNormalized() * d,
                        CurrentPlaneObject.GetCenter()
                        + (perpendicularToAllCardinalAxi * (i < 1 ? 1 : -1) * (scale + 2)));
                  rl.MatrixToWorld = rlMatrix;
               }
               else if (i < 4)
               {
                  var rlMatrixMesial =
                     Matrix4.TransformationToCoordinateSystem(
                        perpendicularToAllCardinalAxi.GetNormalized() * d * (i < 3 ? 1 : -1),
                        CurrentPlaneObject.AxisOcclusal.GetNormalized() * d,
                        (perpendicularToAllCardinalAxi * (i < 3 ? 1 : -1))
                        .Cross(CurrentPlaneObject.AxisOcclusal).GetNormalized() * d,
                        CurrentPlaneObject.GetCenter()
                        - (axisMesial * (i < 3 ? 1 : -1) * (scale + 2)));

                  rl.MatrixToWorld = rlMatrixMesial;
               }
               else
               {
                  // For handles 4 to 7, nDir equals the offset direction of the matching
                  // directions entry, so each handle is pushed 2 times nDir further out past its
                  // corner, while nDir2 sets its facing. Example: with the numbers above, handle 4
                  // sits at (-40,40,0) + 2 times (-1,1,0) = (-42,42,0).
                  Vec3 nDir = -perpendicularToAllCardinalAxi + axisMesial;
                  Vec3 nDir2 = -(axisMesial + axisMesial.Cross(CurrentPlaneObject.AxisOcclusal.GetNormalized()));
                  if (i == 5)
                  {
                     nDir2 = -(axisMesial + axisMesial.Cross(-CurrentPlaneObject.AxisOcclusal.GetNormalized()));
                     nDir = -perpendicularToAllCardinalAxi - axisMesial;
                  }

                  if (i == 6)
                  {
                     nDir2 = axisMesial + axisMesial.Cross(CurrentPlaneObject.AxisOcclusal.GetNormalized());
                     nDir = perpendicularToAllCardinalAxi - axisMesial;
                  }

                  if (i == 7)
                  {
                     nDir2 = axisMesial + axisMesial.Cross(-CurrentPlaneObject.AxisOcclusal.GetNormalized());
                     nDir = perpendicularToAllCardinalAxi + axisMesial;
                  }

                  var index = i - 4;
                  var rlMatrixVertical =
                     Matrix4.TransformationToCoordinateSystem(
                        -CurrentPlaneObject.AxisOcclusal.GetNormalized() * d,
                        nDir2.GetNormalized() * d,
                        -CurrentPlaneObject.AxisOcclusal
                           .GetNormalized()
                           .Cross(nDir2).GetNormalized() * d,
                        directions[index] + nDir * 2);
                  rl.MatrixToWorld = rlMatrixVertical;
               }

               rl.Visible = true;
            }
         }
      }

      /// <summary>
      /// Runs on press or hover of a handle and on press of a plane. It returns unless the left
      /// button is held, no freeform is running, a current plane exists, and the object is not a
      /// plane other than the current one. Otherwise it saves the scene freeform settings and
      /// installs a rotation about the plane center, with the axis chosen by the handle that was
      /// hit.
      /// </summary>
      private void Vobj2_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
      {
         if (Control.MouseButtons != System.Windows.Forms.MouseButtons.Left ||
             argsMayBeNull.ViewerObject.Viewer.IsFreeformingGoingOnRightNow(false) || CurrentPlaneObject == null ||
             (argsMayBeNull.ViewerObject is ImplantPlanningGeneralReferencePlane
              && argsMayBeNull.ViewerObject != CurrentPlaneObject))
         {
            return;
         }

         freeformBackup = ImplantPlanningHelper.ScenePrimary.FreeformSettings; //save current freeform settings
         freeformSettingsBackupMade = true;

         // The normal of cp is (handle 0 minus center) crossed with (handle 2 minus center), which
         // is perpendicular to the plane. With the numbers above that is (42,0,0) crossed with
         // (0,-42,0), giving (0,0,-1764), along AxisOcclusal up to sign.
         var cp = new CPlane((customRotationWidget[0].GetCenter() - CurrentPlaneObject.GetCenter())
            .Cross(customRotationWidget[2].GetCenter() - CurrentPlaneObject.GetCenter()),
            CurrentPlaneObject.GetCenter());

         FreeformSettings freeformSettings = new FreeformSettings
         {
            type = FreeformType.RotateAroundPoint,
         };
         ImplantPlanningHelper.ScenePrimary.FreeformButtons = ViewerMouseButtons.Right;

         // Handles 2 and 3 turn about the axis toward handle 0, and handles 0 and 1 about the axis
         // toward handle 2, so each pair tilts the plane about the in-plane axis across from it.
         // Corner handles turn it within its own plane about the normal.
         if (argsMayBeNull.ViewerObject == customRotationWidget[2] ||
             argsMayBeNull.ViewerObject == customRotationWidget[3])
         {
            freeformSettings.Direction = customRotationWidget[0].GetCenter() - CurrentPlaneObject.GetCenter();
            freeformSettings.DirectionType = FreeformDirectionType.PrincipalAxis;
         }
         else if (argsMayBeNull.ViewerObject == customRotationWidget[0] ||
                  argsMayBeNull.ViewerObject == customRotationWidget[1])
         {
            freeformSettings.Direction = customRotationWidget[2].GetCenter() - CurrentPlaneObject.GetCenter();
            freeformSettings.DirectionType = FreeformDirectionType.PrincipalAxis;
         }
         else if (argsMayBeNull.ViewerObject == customRotationWidget[4] ||
                  argsMayBeNull.ViewerObject == customRotationWidget[6] ||
                  argsMayBeNull.ViewerObject == customRotationWidget[7] ||
                  argsMayBeNull.ViewerObject == customRotationWidget[5])
         {
            freeformSettings.Direction = cp.Normal;
            freeformSettings.DirectionType = FreeformDirectionType.PrincipalAxis;
         }

         // Pressing the plane itself switches to FreeformType.Rotate; a pressed handle is allowed
         // to freeform by itself.
         if (argsMayBeNull.ViewerObject == CurrentPlaneObject)
         {
            CurrentPlaneObject.FreeformingAllowed = true;
            freeformSettings.type = FreeformType.Rotate;
            freeformSettings.DirectionType = FreeformDirectionType.None;
         }
         else if (customRotationWidget.Contains(argsMayBeNull.ViewerObject))
         {
            argsMayBeNull.ViewerObject.FreeformingAllowed = true;
         }

         // Every rotation is centered on the current plane's center, whichever object was pressed.
         freeformSettings.CenterPoint = CurrentPlaneObject.GetCenter();
         freeformSettings.CenterPointType = FreeformCenterPointType.Point;
         freeformSettings.MoveRotateScaleAll = false;
         freeformSettings.UseFreeformMovementGroupIds = true;
         freeformSettings.DisableFreeformAutoBackup = true;
         freeformSettings.MoveRotateScaleAll = false;
         freeformSettings.UseFreeformMovementGroupIds = true;
         freeformSettings.DisableFreeformAutoBackup = true;

         // The current plane joins movement group 100 with the handles, and freeforming is bound
         // to the right mouse button.
         CurrentPlaneObject.FreeformingAllowed = true;
         CurrentPlaneObject.FreeformMovementGroupId = 100;
         freeformSettings.DirectionType = FreeformDirectionType.PrincipalAxis;
         ImplantPlanningHelper.ScenePrimary.FreeformButtons = ViewerMouseButtons.Right;

         ImplantPlanningHelper.ScenePrimary.FreeformSettings = freeformSettings;
         customRotationWidget.ForEach(crw => { crw.FreeformingAllowed = true; });
      }

      /// <summary>
      /// Starts three-point placement. It disposes spheres from an earlier attempt and seeds the
      /// list with one hidden sphere, which ScenePrimary_OnMouseMoveOverObject then moves under the
      /// cursor. A null sender comes from Button_Click_InitiateSetByPoints and keeps
      /// CurrentPlaneObject, since that plane is the one to be replaced. With no jaw the list stays
      /// empty, and move and click handling ignore it.
      /// </summary>
      private void ButtonPoints_Click(object sender, RoutedEventArgs e)
      {
         PointPlacementActive = true;
         if (sender != null)
         {
            CurrentPlaneObject = null;
         }

         if (planePoints != null)
         {
            planePoints.ForEach(p => { p.Dispose(); });
            planePoints.Clear();
         }
         else
         {
            planePoints = new List<SphereObject>();
         }

         if (jaw != null)
         {
            SphereObject p = new SphereObject(ImplantPlanningHelper.ScenePrimary, Vec3.Zero, 1);
            p.ColorAmbient =
               Config.ColorParams.GetColor("ImplantPlanningReferenceDirection.Handle.ColorDefault");
            p.SetColorDiffuseAndSpecular(p.ColorAmbient);
            p.IsAddedToViewer = true;
            p.Opacity = ApplicationSettingsProviderImplantPlanning.Instance
               .DefineReferenceObjectsSphereControlPointsOpacity;
            p.Visible = false;
            planePoints.Add(p);
         }
      }

      /// <summary>
      /// Removes the plane of the row whose button was pressed from the jaw's data, the viewer and
      /// the list. The handles are disposed only when that plane is the current one.
      /// </summary>
      private void Remove_Click(object sender, RoutedEventArgs e)
      {
         ImplantPlanningGeneralReferencePlane plane =
            (sender as Button).DataContext as ImplantPlanningGeneralReferencePlane;
         if (plane != null)
         {
            {
               if (plane == CurrentPlaneObject)
               {
                  customRotationWidget.ForEach(crw => { crw.Dispose(); });
                  customRotationWidget.Clear();
               }

               if (jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Contains(plane))
               {
                  jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Remove(plane);
               }

               plane.IsAddedToViewer = false;
               plane.RemovePart();
            }
            PlaneObjects.Remove(plane);
         }
      }


      /// <summary>
      /// Each subscription is removed before it is added, so loading the control again leaves one
      /// handler per event. This works with new delegate instances because delegates compare by
      /// target and method. Loading also shows the jaw's scan-data parts and adopts existing
      /// GeneralPlane parts into PlaneObjects with their handlers. Finally it creates a fresh
      /// translation-widget helper, which AddReferencePlaneWidgets uses without a null check.
      /// </summary>
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelper_OpenImplantPlanningViewEvent;
         ImplantPlanningHelper.OpenImplantPlanningViewEvent += ImplantPlanningHelper_OpenImplantPlanningViewEvent;
         ImplantPlanningHelper.ScenePrimary.OnMouseMoveOverObject -= ScenePrimary_OnMouseMoveOverObject;
         ImplantPlanningHelper.ScenePrimary.OnMouseMoveOverObject += ScenePrimary_OnMouseMoveOverObject;
         ImplantPlanningHelper.ScenePrimary.OnMouseDownObject -= new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
         ImplantPlanningHelper.ScenePrimary.OnMouseDownObject += new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
         ImplantPlanningHelper.ScenePrimary.MouseUp -= ScenePrimary_MouseUp;
         ImplantPlanningHelper.ScenePrimary.MouseUp += ScenePrimary_MouseUp;
         ImplantPlanningHelper.ScenePrimary.OnViewerFreeformMovement -= ScenePrimary_OnViewerFreeformMovement;
         ImplantPlanningHelper.ScenePrimary.OnViewerFreeformMovement += ScenePrimary_OnViewerFreeformMovement;
         ImplantPlanningHelper.ScenePrimary.MouseWheel -= ScenePrimary_MouseWheel;
         ImplantPlanningHelper.ScenePrimary.MouseWheel += ScenePrimary_MouseWheel;
         foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
         {
            view.SceneSecondary.OnMouseDownObject -= new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
            view.SceneSecondary.OnMouseDownObject += new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
            view.SceneSecondary.OnMouseMoveOverObject -= ScenePrimary_OnMouseMoveOverObject;
            view.SceneSecondary.OnMouseMoveOverObject += ScenePrimary_OnMouseMoveOverObject;
         }

         foreach (var part in ImplantPlanningHelper.Jaw.AllParts)
         {
            if (ToothPartTypeCollection.ScanDataOfJaw.Contains(part.PartType))
            {
               part.Visible = true;
            }

            if (part.PartType == ToothPartType.GeneralPlane)
            {
               part.OnMouseDownObject -= new OnMouseDownObjectEvent(Vobj2_OnMouseDownObject);
               part.OnMouseDownObject += new OnMouseDownObjectEvent(Vobj2_OnMouseDownObject);
               part.OnVisibilityChanged -= TP_OnVisibilityChanged;
               part.OnVisibilityChanged += TP_OnVisibilityChanged;
               // Each existing plane is listed once, even across repeated loads.
               if (!PlaneObjects.Contains(part as ImplantPlanningGeneralReferencePlane))
               {
                  PlaneObjects.Add(part as ImplantPlanningGeneralReferencePlane);
               }
            }
         }

         OcclusalTranslationWidgetHelper = new AxialTranslationWidgetHelper();
      }

      /// <summary>
      /// With PlaneControlActive and exactly Shift held, so not Ctrl+Shift, each wheel event steps
      /// the slider one SmallChange in the wheel's direction, clamped to its range. A zero delta
      /// counts as a downward step. For example, value 40 with SmallChange 1 and a downward wheel
      /// step gives 39.
      /// </summary>
      private void ScenePrimary_MouseWheel(object sender, MouseEventArgs e)
      {
         if (!PlaneControlActive)
         {
            return;
         }

         var sign = e.Delta > 0 ? 1 : -1;
         if (Control.ModifierKeys == Keys.Shift)
         {
            ScaleSlider.Value = Math.Clamp((ScaleSlider.Value ?? 0) + sign * ScaleSlider.SmallChange,
               ScaleSlider.MinSlider, ScaleSlider.MaxSlider);
         }
      }

      /// <summary>
      /// When freeform moves the current plane in the primary scene, the same relative matrix is
      /// applied to its copy in every opened view. It is also applied to the translation widgets,
      /// except while the helper reports its own widget movement, a flag that ScenePrimary_MouseUp
      /// clears.
      /// </summary>
      private void ScenePrimary_OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix,
         ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
      {
         if (vobj == CurrentPlaneObject)
         {
            foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
               view.GetSecondary(vobj).MatrixToWorld *= relativeMatrix;
            }

            if (OcclusalTranslationWidgetHelper.m_prostheticTranslationWidgets != null &&
                !OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing)
            {
               OcclusalTranslationWidgetHelper.m_prostheticTranslationWidgets.ForEach(pair =>
               {
                  pair.Value.MatrixToWorld *= relativeMatrix;
               });
            }
         }
      }

      /// <summary>
      /// Hooks click and move handling on the secondary scenes whenever a view opens. The
      /// remove-then-add pattern leaves views that were already hooked with a single handler.
      /// </summary>
      private void ImplantPlanningHelper_OpenImplantPlanningViewEvent(object sender,
         ImplantPlanningEventArgs e)
      {
         foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
         {
            view.SceneSecondary.OnMouseDownObject -= new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
            view.SceneSecondary.OnMouseDownObject += new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
            view.SceneSecondary.OnMouseMoveOverObject -= ScenePrimary_OnMouseMoveOverObject;
            view.SceneSecondary.OnMouseMoveOverObject += ScenePrimary_OnMouseMoveOverObject;
         }
      }

      /// <summary>
      /// Frees the point spheres, the handles and the translation widget. It unhooks the scene,
      /// view and view-open handlers added in UserControl_Loaded, plus the handlers on the jaw's
      /// GeneralPlane parts, and locks those planes against freeforming. The planes themselves stay
      /// in the jaw.
      /// </summary>
      public void Dispose()
      {
         if (planePoints != null && planePoints.Count > 0)
         {
            planePoints.ForEach(pP => { pP.Dispose(); });
            planePoints.Clear();
            planePoints = null;
         }

         if (customRotationWidget != null && customRotationWidget.Count > 0)
         {
            customRotationWidget.ForEach(crw => { crw.Dispose(); });
            customRotationWidget.Clear();
         }

         if (OcclusalTranslationWidgetHelper != null)
         {
            OcclusalTranslationWidgetHelper.RemoveProstheticWidget();
         }

         ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelper_OpenImplantPlanningViewEvent;
         ImplantPlanningHelper.ScenePrimary.OnMouseMoveOverObject -= ScenePrimary_OnMouseMoveOverObject;
         ImplantPlanningHelper.ScenePrimary.OnMouseDownObject -= ScenePrimary_OnMouseDownObject;
         ImplantPlanningHelper.ScenePrimary.MouseUp -= ScenePrimary_MouseUp;
         ImplantPlanningHelper.ScenePrimary.OnViewerFreeformMovement -= ScenePrimary_OnViewerFreeformMovement;
         ImplantPlanningHelper.ScenePrimary.MouseWheel -= ScenePrimary_MouseWheel;
         foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
         {
            view.SceneSecondary.OnMouseDownObject -= new OnMouseDownObjectEvent(ScenePrimary_OnMouseDownObject);
            view.SceneSecondary.OnMouseMoveOverObject -= ScenePrimary_OnMouseMoveOverObject;
         }

         foreach (var part in ImplantPlanningHelper.Jaw.AllParts)
         {
            if (part.PartType == ToothPartType.GeneralPlane)
            {
               part.OnVisibilityChanged -= TP_OnVisibilityChanged;
               part.OnMouseDownObject -= Vobj2_OnMouseDownObject;
               part.FreeformingAllowed = false;
            }
         }
      }

      /// <summary>
      /// Places reference points from clicks in the primary and secondary scenes. It returns when
      /// no point placement runs, for buttons other than left, or while a press is already being
      /// handled; planeSpherePlacementOngoing stays set even when a click is rejected below, until
      /// mouse up.
      /// </summary>
      private void ScenePrimary_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
      {
         if (planePoints == null || argsMayBeNull.Button != MouseButtons.Left || planeSpherePlacementOngoing)
         {
            return;
         }

         planeSpherePlacementOngoing = true;
         if (planePoints.Count > 1)
         {
            // planePoints[Count-2] is the last fixed point, because the last sphere is the one
            // following the cursor. For example, after one accepted click Count is 2, and a click
            // within 2 units of sphere 0 is dropped.
            if (argsMayBeNull.ObjectPartInfo.LocationGlobal
                   .distanceTo(planePoints[planePoints.Count - 2].Location)
                < 2)
            {
               return;
            }
         }

         // Counts run 1 to 2 on the first accepted click and 2 to 3 on the second. The third
         // click, with Count 3, builds the plane from spheres 0 and 1 and the following sphere 2
         // at its last cursor position.
         if (planePoints.Count < 3)
         {
            if (jaw != null)
            {
               SphereObject p = new SphereObject(ImplantPlanningHelper.ScenePrimary,
                  argsMayBeNull.ObjectPartInfo.LocationGlobal,
                  1);
               p.ColorAmbient = Config.ColorParams.GetColor(
                  "ImplantPlanningReferenceDirection.Handle.ColorDefault");
               p.SetColorDiffuseAndSpecular(p.ColorAmbient);
               p.IsAddedToViewer = true;
               p.Opacity = ApplicationSettingsProviderImplantPlanning.Instance
                  .DefineReferenceObjectsSphereControlPointsOpacity;
               p.Visible = false;
               planePoints.Add(p);
            }
         }
         else
         {
            PointPlacementActive = false;

            // In set-by-points mode, the old current plane is removed from the jaw data, the
            // viewer and the list, and its name and color are kept for the new plane.
            if (SetByPoints)
            {
               if (CurrentPlaneObject != null)
               {
                  currentPlaneColor = CurrentPlaneObject.ColorAmbient;
                  currentPlaneName = CurrentPlaneObject.ReferencePlaneName;

                  if (jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Contains(CurrentPlaneObject))
                  {
                     jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Remove(CurrentPlaneObject);
                  }

                  CurrentPlaneObject.IsAddedToViewer = false;

                  CurrentPlaneObject.RemovePart();
                  PlaneObjects.Remove(CurrentPlaneObject);
               }

               SetByPoints = false;
            }

            var cp = new CPlane(
               planePoints[0].Location,
               planePoints[1].Location,
               planePoints[2].Location);

            // position is the centroid of the three points. For example, (0,0,0), (30,0,0) and
            // (0,30,0) give (10,10,0).
            var position = (planePoints[0].Location + planePoints[1].Location + planePoints[2].Location) / 3;

            var newPlane = CreateGeneralReferencePlane(cp.BasisVector0, cp.BasisVector1, cp.Normal,
               cp.projectPoint(position), ScaleSlider.Value ?? 40);
            CurrentPlaneObject = newPlane;
            AddReferencePlaneWidgets(newPlane);
            PlaneObjectsListBox.SelectedItem = newPlane;
            // Setting planePoints to null ends point placement, so later clicks and mouse moves
            // return at their first check.
            planePoints.ForEach(pp => { pp.Dispose(); });
            planePoints.Clear();
            planePoints = null;

            // Carries the replaced plane's name and color over, in both the plane and its diffuse
            // and specular color, then marks the copy as done.
            if (currentPlaneName != null)
            { 
               CurrentPlaneObject.ReferencePlaneName = currentPlaneName;
               CurrentPlaneObject.ColorAmbient = currentPlaneColor;
               CurrentPlaneObject.SetColorDiffuseAndSpecular(currentPlaneColor);
               currentPlaneName = null;
            }

            if (PropertyChanged != null)
            {
               PropertyChanged(CurrentPlaneObject, new PropertyChangedEventArgs("ReferencePlaneName"));
            }
         }
      }

      /// <summary>
      /// While point placement runs, it moves the last sphere to the location under the cursor and
      /// shows it. Locations reported from a secondary view are first converted to primary-scene
      /// coordinates. NaN or infinite locations are ignored.
      /// </summary>
      private void ScenePrimary_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
      {
         if (planePoints != null && planePoints.Any())
         {
            Vec3 reportedCoord = argsMayBeNull.ObjectPartInfo.LocationGlobal;

            var view = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
            if (reportedCoord.isNaN_Or_Infinity)
            {
               return;
            }

            var planeControlPoint = planePoints.Last();

            var coordToSet =
               view == null ? reportedCoord : view.GetPrimaryCoordinate(reportedCoord);

            planeControlPoint.Location = coordToSet;
            planeControlPoint.Visible = true;
         }
      }

      /// <summary>
      /// Hides the plane of the row whose button was pressed.
      /// </summary>
      private void Button_Click_1(object sender, RoutedEventArgs e)
      {
         ImplantPlanningGeneralReferencePlane plane =
            (sender as Button).DataContext as ImplantPlanningGeneralReferencePlane;
         if (plane != null)
         {
            plane.Visible = false;
         }
      }

      /// <summary>
      /// Shows the plane of the row whose button was pressed.
      /// </summary>
      private void Button_Click_2(object sender, RoutedEventArgs e)
      {
         ImplantPlanningGeneralReferencePlane plane =
            (sender as Button).DataContext as ImplantPlanningGeneralReferencePlane;
         if (plane != null)
         {
            plane.Visible = true;
         }
      }

      /// <summary>
      /// Works from CurrentPlaneObject rather than from e or SelectedItem. For a current plane, it
      /// locks the other planes against freeforming, rebuilds or repositions the handles and the
      /// translation widget, and scrolls the list to it. It also makes the current plane opaque,
      /// half-fades the other visible planes, and puts its scale on the slider. With no current
      /// plane it removes the handles and the translation widget.
      /// </summary>
      private void PlaneObjectsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (CurrentPlaneObject != null)
         {
            foreach (var planeObject in PlaneObjects)
            {
               if (planeObject != CurrentPlaneObject)
               {
                  planeObject.FreeformingAllowed = false;
               }
            }

            CurrentPlaneObject.Visible = true;
            if (customRotationWidget == null || customRotationWidget.Count == 0)
            {
               CreatePlaneWidget(CurrentPlaneObject);
            }

            PositionPlaneWidgetsToCurrentPlaneObject();
            if (OcclusalTranslationWidgetHelper != null)
            {
               OcclusalTranslationWidgetHelper.RemoveProstheticWidget();
               OcclusalTranslationWidgetHelper.AddProstheticWidget(CurrentPlaneObject);
            }

            ListBoxHelper.OnAutoScrollToCurrentItem(PlaneObjectsListBox, PlaneObjects.IndexOf(CurrentPlaneObject));

            CurrentPlaneObject.Opacity = 1;
            foreach (var plane in this.PlaneObjects)
            {
               if (plane.Visible && plane != CurrentPlaneObject)
               {
                  plane.Opacity = 0.5;
               }
            }

            if (ScaleSlider != null)
            {
               // Keeps the slider's range and sets its value to the current plane's own scale.
               ScaleSlider.ConfigureSlider(ScaleSlider.MinSlider, ScaleSlider.MaxSlider,
                  CurrentPlaneObject.scale);
            }
         }
         else if (CurrentPlaneObject == null)
         {
            if (customRotationWidget != null && customRotationWidget.Count > 0)
            {
               customRotationWidget.ForEach(crw => { crw.Dispose(); });
               customRotationWidget.Clear();
            }

            OcclusalTranslationWidgetHelper?.RemoveProstheticWidget();
         }
      }

      /// <summary>
      /// Renames the plane bound to the text box on every keystroke. It rebuilds the display name
      /// as the text plus the translated plane label and sets the visibility group again. Listeners
      /// are told through a "ReferencePlaneName" notification with the plane as sender.
      /// </summary>
      private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         var textbox = sender as TextBox;

         ImplantPlanningGeneralReferencePlane plane =
            textbox.DataContext as ImplantPlanningGeneralReferencePlane;
         plane.ReferencePlaneName = textbox.Text;
         plane.NameShort = textbox.Text + " " + ConfigBase.Translation[
            "DentalProcessorControls.DefineReferenceObjectsForImplantPlanningProcessorControl.GroupSelector.Plane"];
         plane.VisibilityGroupName = "";
         plane.VisibilityGroupName =
            "ImplantPlanningAdditionalItemsVisibilityGroupName\\ImplantPlanning.ReferenceObjects.GroupSelectorDescription";

         if (PropertyChanged != null)
         {
            PropertyChanged(plane, new PropertyChangedEventArgs("ReferencePlaneName"));
         }
      }

      /// <summary>
      /// Remembers the row's plane in coloringObject and opens a modal color picker that starts
      /// from the plane's ambient color. Color changes reach ColorPicker_OnColorChanged.
      /// </summary>
      private void btnChangeColor_Click(object sender, RoutedEventArgs e)
      {
         ImplantPlanningGeneralReferencePlane plane =
            (sender as Button).DataContext as ImplantPlanningGeneralReferencePlane;
         coloringObject = plane;

         var colorPicker = new ColorPickerWindow()
         {
            Color = plane.ColorAmbient.ToWPFColor()
         };
         colorPicker.OnColorChanged += new Action<System.Windows.Media.Color>(ColorPicker_OnColorChanged);
         colorPicker.ShowDialog();
      }

      /// <summary>
      /// Applies the picked color to the remembered plane and to its copy in every opened view,
      /// then raises "ColorAmbient" with the plane as sender. This runs only when PropertyChanged
      /// has a subscriber and a plane is remembered.
      /// </summary>
      private void ColorPicker_OnColorChanged(System.Windows.Media.Color obj)
      {
         var newColor = ColorUtil.ToWinformsColor(obj);

         if (PropertyChanged != null && coloringObject != null)
         {
            coloringObject.SetColorDiffuseAndSpecular(newColor);
            coloringObject.ColorAmbient = newColor;
            foreach (var view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
               view.GetSecondary(coloringObject).SetColorDiffuseAndSpecular(newColor);
               view.GetSecondary(coloringObject).ColorAmbient = newColor;
            }

            PropertyChanged(coloringObject, new PropertyChangedEventArgs("ColorAmbient"));
         }
      }

      /// <summary>
      /// Replaces the current plane with one built from the view while keeping its name and color.
      /// It saves those values, removes the old plane from the jaw data, the viewer and the list,
      /// and builds the new plane through ButtonCamera_Click. When reached from there, SetByCamera
      /// is already cleared. It then copies the saved name and color onto the new current plane.
      /// </summary>
      private void Button_Click_SetByCamera(object sender, RoutedEventArgs e)
      {
         if (CurrentPlaneObject != null)
         {
            currentPlaneColor = CurrentPlaneObject.ColorAmbient;
            currentPlaneName = CurrentPlaneObject.ReferencePlaneName;
            if (jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Contains(CurrentPlaneObject))
            {
               jaw.ImplantPlanningData.GeneralReferencePlaneObjects.Remove(CurrentPlaneObject);
            }

            CurrentPlaneObject.IsAddedToViewer = false;

            CurrentPlaneObject.RemovePart();
            PlaneObjects.Remove(CurrentPlaneObject);
         }

         ButtonCamera_Click(null, null);

         if (currentPlaneName != null)
         {
            CurrentPlaneObject.ReferencePlaneName = currentPlaneName;
            CurrentPlaneObject.ColorAmbient = currentPlaneColor;
            CurrentPlaneObject.SetColorDiffuseAndSpecular(currentPlaneColor);
            currentPlaneName = null;
         }

         if (PropertyChanged != null)
         {
            PropertyChanged(CurrentPlaneObject, new PropertyChangedEventArgs("ReferencePlaneName"));
         }
      }

      /// <summary>
      /// Disposes the placed spheres and leaves point placement without creating a plane.
      /// </summary>
      public void Button_Click_Cancel_Points(object sender, RoutedEventArgs e)
      {
         if (planePoints != null)
         {
            planePoints.ForEach(pp => { pp.Dispose(); });
            planePoints.Clear();
            planePoints = null;
         }

         PointPlacementActive = false;
      }

      private void ButtonCamera_Click_Cancel(object sender, RoutedEventArgs e)
      {
         CameraPlacementActive = false;
      }

      /// <summary>
      /// Clearing the current plane makes the next camera result a new plane rather than a
      /// replacement.
      /// </summary>
      private void Button_Click_InitiateCamera(object sender, RoutedEventArgs e)
      {
         CameraPlacementActive = true;
         CurrentPlaneObject = null;
      }

      /// <summary>
      /// Keeps CurrentPlaneObject, so the camera result that follows replaces it.
      /// </summary>
      private void Button_Click_InitiateSetByCamera(object sender, RoutedEventArgs e)
      {
         SetByCamera = true;
         CameraPlacementActive = true;
      }

      /// <summary>
      /// Passing a null sender keeps CurrentPlaneObject, so the point result that follows replaces
      /// it.
      /// </summary>
      private void Button_Click_InitiateSetByPoints(object sender, RoutedEventArgs e)
      {
         SetByPoints = true;
         ButtonPoints_Click(null, null);
      }

      /// <summary>
      /// Rescales about the plane center by the ratio of the new value to the old scale, then
      /// stores the new value, so scale keeps matching the matrix. For example, going from 40 to 50
      /// multiplies by 1.25. A null slider value means 40. The handles and the translation widget
      /// are then repositioned for the new size.
      /// </summary>
      private void ScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
      {
         if (CurrentPlaneObject != null)
         {
            CurrentPlaneObject.MatrixToWorld *=
               Matrix4.Scaling((ScaleSlider.Value ?? 40) / CurrentPlaneObject.scale,
                  CurrentPlaneObject.GetCenter());
            CurrentPlaneObject.scale = ScaleSlider.Value ?? 40;

            PositionPlaneWidgetsToCurrentPlaneObject();
            if (OcclusalTranslationWidgetHelper != null)
            {
               OcclusalTranslationWidgetHelper.RemoveProstheticWidget();
               OcclusalTranslationWidgetHelper.AddProstheticWidget(CurrentPlaneObject);
            }
         }
      }
   }
}
