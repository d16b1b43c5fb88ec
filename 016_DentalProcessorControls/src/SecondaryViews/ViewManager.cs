/*
 * Splits the main window's scene area into two grid columns, with the existing scene container on
 * the left behind a border and a new secondary scene viewer on the right, and later restores the
 * original layout. EnterSideBySideView returns the secondary control, and LeaveSideBySideView must
 * be given that control back. While the split is open, AddSecondaryViewerSharedObject mirrors mesh
 * tooth parts into the secondary scene as child objects that share the primary part's mesh.
 * Leaving unlinks those objects from their primaries before disposing the viewer.
 */
namespace DentalProcessorControls.SecondaryViews
{
    using DentalData;
    using DentalHelperLib;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;

    public class ViewManager
    {
        /// <summary>
        /// The ratios are star weights, so primaryScreenRatio 2 with secondaryScreenRatio 1 gives
        /// the left column two thirds of the width. A null window returns null and leaves the
        /// layout untouched.
        /// </summary>
        public static SecondarySceneViewControl EnterSideBySideView(DentalCADWindow mainwindow, Scene scene, Jaw jaw, string title, string borderColor = null, int borderThickness = 1, double primaryScreenRatio = 1, double secondaryScreenRatio = 1)
        {
            if (mainwindow == null)
                return null;

            var sceneContainer = mainwindow.SceneContainer;
            var originalSceneParent = mainwindow.SceneContainerPanel;

            var secondaryView = new SecondarySceneViewControl(scene, jaw, true);
            secondaryView.SceneSecondary.Name = title;

            // The Direct3D viewer gets the main window's native handle before Initialize is
            // called.
            if (secondaryView.UseD3D == true)
            {
                // Create set handle for viewer
                var wih = new WindowInteropHelper(mainwindow);
                (secondaryView.SceneContainer as WPFViewer).SetHandle(wih.Handle);
                (secondaryView.SceneContainer as WPFViewer).Initialize();
            }
            secondaryView.SceneSecondary.Input3DMouseEnabled = 0;
            secondaryView.SceneSecondary.TouchPadEnabled = 0;
            secondaryView.SceneSecondary.ViewRotationByUserDisabled = true;

            // -- UI Magic ---
            RemoveFromParent(sceneContainer);

            // The scene container was detached just above because a WPF element can have only one
            // parent. The border thickness is set on the right edge only, so it forms the divider
            // between the two columns.
            var borderElement = new Border();
            borderElement.BorderThickness = new Thickness(0, 0, borderThickness, 0);
            // A null colour falls back to black; any other string goes through the config colour
            // lookup.
            borderElement.BorderBrush = new SolidColorBrush((borderColor == null) ? Colors.Black : Config.ColorParams.GetWindowsMediaColor(borderColor));
            borderElement.Child = sceneContainer;

            var colLeft = new ColumnDefinition();
            colLeft.Width = new GridLength(primaryScreenRatio, GridUnitType.Star);
            var colRight = new ColumnDefinition();
            colRight.Width = new GridLength(secondaryScreenRatio, GridUnitType.Star);

            var gridContainer = new Grid();
            gridContainer.ColumnDefinitions.Add(colLeft);
            gridContainer.ColumnDefinitions.Add(colRight);

            Grid.SetColumn(borderElement, 0);
            Grid.SetColumn(secondaryView.SceneContainer, 1);

            // Add UIElements
            gridContainer.Children.Add(borderElement);
            gridContainer.Children.Add(secondaryView.SceneContainer);
            // Clearing the panel drops anything else it held, so the grid becomes its only child
            // until the layout is restored.
            originalSceneParent.Children.Clear();
            originalSceneParent.Children.Add(gridContainer);

            // Apply changes to scene
            secondaryView.SceneSecondary.Refresh();
            scene.Refresh();

            return secondaryView;
        }

        /// <summary>
        /// Puts the scene container back as the panel's only child, which discards the grid and the
        /// secondary viewer's container. Shared objects are then unlinked from their primaries
        /// before disposal, and focus returns to the main window.
        /// </summary>
        public static void LeaveSideBySideView(DentalCADWindow mainwindow, SecondarySceneViewControl secondaryView)
        {
            if (mainwindow == null || secondaryView == null)
                return;
            var sceneContainer = mainwindow.SceneContainer;
            var originalSceneParent = mainwindow.SceneContainerPanel;

            if (sceneContainer != null && originalSceneParent != null)
            {
                RemoveFromParent(sceneContainer);
                originalSceneParent.Children.Clear();
                originalSceneParent.Children.Add(sceneContainer);
            }

            if (secondaryView != null)
            {
                RemoveAllSharedObjectsFromSecondaryViewer(secondaryView);
                secondaryView.Dispose();
            }

            mainwindow.Focus();
        }

        /// <summary>
        /// For a parent of any other type the element stays attached. In that case the method
        /// throws only when a debugger is attached and otherwise returns silently.
        /// </summary>
        public static void RemoveFromParent(FrameworkElement element)
        {
            if (element.Parent is ContentControl)
            {
                ((ContentControl)element.Parent).Content = null;
            }
            else if (element.Parent is Panel)
            {
                ((Panel)element.Parent).Children.Remove(element);
            }
            else if (element.Parent is Decorator)
            {
                ((Decorator)element.Parent).Child = null;
            }
            else
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    throw new Exception("Parent must either be ContentControl, Decorator or Panel.");
            }
        }

        /// <summary>
        /// Returns null for a non-mesh part, an empty part or a missing secondary scene. Any
        /// earlier mirror of tp is unlinked first, so a repeat call replaces the mirror instead of
        /// duplicating it.
        /// </summary>
        public static ToothPart AddSecondaryViewerSharedObject(SecondarySceneViewControl secondaryView, ToothPart tp)
        {
            if (tp == null || tp.IsMeshObject == false || tp.TriangleCount == 0 || secondaryView == null || secondaryView.SceneSecondary == null)
                return null;

            var existing = secondaryView.GetSecondary(tp) as ToothPart;
            if (existing != null)
            {
                RemoveSharedObjectFromSecondaryViewer(secondaryView, existing);
            }

            if (tp.PartType == ToothPartType.Image2DPart)
            {
                existing = new Image2DPart(tp.PartType, secondaryView.SceneSecondary);
            }
            else
            {
                existing = new ToothPart(tp.PartType, secondaryView.SceneSecondary);
            }

            // The mirror becomes a child of tp and shares tp's mesh. It is then registered against
            // tp so GetSecondary and GetPrimary can map between the two objects.
            tp.ChildObjectAdd(existing, true);

            DentalBaseDotNet.MeshFactoryDotNet.CreateSharedMesh(tp, existing);

            secondaryView.AddObjectManualCreatedSecondary(tp, existing);
            // Type defaults are applied first and then overwritten with tp's opacity, diffuse
            // colour and texture settings, so the mirror matches the source.
            existing.SetColorAndOpacityByType();

            existing.Opacity = tp.Opacity;
            existing.ColorDiffuse = tp.ColorDiffuse;
            existing.SetTextureConfigurationFrom(tp);
            return existing;
        }

        /// <summary>
        /// The viewer flag is cleared before the primary lookup, so an object with no registered
        /// primary is still marked as removed.
        /// </summary>
        private static void RemoveSharedObjectFromSecondaryViewer(SecondarySceneViewControl scene, DentalBaseDotNet.ViewerObject vobj)
        {
            if (scene == null || vobj == null)
                return;

            vobj.IsAddedToViewer = false;

            var primary = scene.GetPrimary(vobj);
            if (primary == null)
                return;

            primary.ChildObjectRemove(vobj);
        }

        private static void RemoveAllSharedObjectsFromSecondaryViewer(SecondarySceneViewControl scene)
        {
            if (scene == null)
                return;

            foreach (var vobj in scene.SceneSecondary.ViewerObjects)
            {
                RemoveSharedObjectFromSecondaryViewer(scene, vobj);
            }
        }
    }
}
