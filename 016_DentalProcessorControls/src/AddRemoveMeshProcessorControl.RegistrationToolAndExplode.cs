/*
 * Lets the user run a 3D registration tool on the selected parts and lay out a pontic's separate
 * mesh pieces side by side. The registration button either hands the request to the host through
 * OnShowRegisrationTool or opens a DentalToolWindow of its own. While that window is open, an
 * overlay covers this control. The window's ContentRendered handler docks it to the owner window's
 * bottom-right corner. Its Closed handler removes the overlay, clears rToolWindow and refreshes
 * the correction. The explode button splits each multi-piece pontic mesh into its pieces, places
 * them in a grid, and merges them back into one mesh.
 */
using DentalData;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
    {
        protected virtual void buttonShowRegisrationTool_Click(object sender, RoutedEventArgs e)
        {
            if (GetScene() == null) return;
            // A host that shows its own registration tool (the nesting window) is asked to instead.
            if (OnShowRegisrationTool != null) { OnShowRegisrationTool(this); return; }

            //so freeforming can be done immediately
            var l_ffs = GetScene().FreeformSettings;
            // FreeformSettings is read, changed and assigned back as a whole, so the scene gets
            // the new type.
            l_ffs.type = DentalBaseDotNet.FreeformType.NORMAL;
            GetScene().FreeformSettings = l_ffs;

            var dcw = this.DentalCADWindow as DentalCADWindow;
            if (dcw != null)
            {
                // Any registration window that is already open is closed before a new one is
                // built, so only one stays active.
                dcw.CloseToolWindow(typeof(Registration3DTool), false);
            }
            closeRegistrationTool();

            if (PartsToModifyCurrentlySelectedWithFreeforming == null || PartsToModifyCurrentlySelectedWithFreeforming.Count == 0) return;

            var reg_control = new Registration3DTool(GetScene()) { Margin = new Thickness(12, 8, 12, 8) };
            // This flag is the inverse of the application setting for moving all parts together.
            reg_control.DoNotAddRestrictFromClicksToThisPartsToMovedParts = !DentalData.Config.ApplicationSettings.AddRemoveMeshRegistrationMoveAllPartsTogether;

            var partsOfInterest = new List<DentalBaseDotNet.ViewerObject>();
            foreach (var part in PartsToModifyCurrentlySelectedWithFreeforming)
            {
                if (part.FreeformingAllowed)
                {
                    // Each part's data is backed up before the tool can move it, and only parts
                    // that allow freeforming are passed on.
                    part.Backup_StoreData(false);
                    partsOfInterest.Add(part);
                    // If any marker-mesh help surface is among the parts, the tool is allowed to
                    // scale.
                    if (part.PartType == ToothPartType.HelpSurfaceCreateMarksMarkerMesh)
                        reg_control.AllowScaling = true;
                }
            }
            reg_control.RestrictFromClicksToThisParts = partsOfInterest;

            // If none of the selected parts allows freeforming, the unused tool is disposed and no
            // window opens.
            if (reg_control.RestrictFromClicksToThisParts.Count == 0)
            {
                reg_control.Dispose();
                return;
            }

            overlayRectangle.ShowingMessage = DentalConfig.ConfigBase.Translation.StringFormat("UIBlockingOverlayShowingMessageText",
                DentalConfig.ConfigBase.Translation["DentalHelperLib.Registration3DTool.Title"]);
            overlayRectangle.Visibility = Visibility.Visible;

            // The title joins the tool name, the translated type of the first selected part, and
            // this control's title.
            this.rToolWindow = new DentalHelperLib.DentalToolWindow(Window.GetWindow(this), GetScene(), reg_control, DentalConfig.ConfigBase.Translation["DentalHelperLib.Registration3DTool.Title"] + ": " + DentalConfig.ConfigBase.Translation[PartsToModifyCurrentlySelected[0].PartType.ToString()] + " ( " + this.Title + " ) ");
            rToolWindow.Closed += rToolWindow_Closed;
            rToolWindow.ContentRendered += new EventHandler(rToolWindow_ContentRendered);
            this.rToolWindow.Show();

        }

        private void rToolWindow_ContentRendered(object sender, EventArgs e)
        {
            var window = sender as DentalHelperLib.DentalToolWindow;
            if (window == null || window.IsDisposed) return;
            // The owner window's right and bottom edges minus this window's actual size put the
            // tool in the owner's bottom-right corner.
            window.Left = Window.GetWindow(this).Left + Window.GetWindow(this).Width - window.ActualWidth;
            window.Top = Window.GetWindow(this).Top + Window.GetWindow(this).Height - window.ActualHeight;
        }


        private void rToolWindow_Closed(object sender, EventArgs e)
        {
            overlayRectangle.Visibility = Visibility.Collapsed;
            //e.g. OC correction tool is open, user selects antagonist and closes reg tool -> correction tool should be reopened.
            //do not reopen when Control is being unloaded -> causes crash in this special case
            this.rToolWindow = null;
            if (!this.disposed)
            {
                UpdateCorrection(true, 0);
            }
        }



        private void buttonExplode_Click(object sender, RoutedEventArgs e)
        {
            if (GetJaw() == null) return;

            // Only pontic parts are exploded. Parts with zero or one mesh piece are left
            // unchanged.
            var movers = m_processor.GetAllPartsToModify(false).Where(tp => tp.PartType == ToothPartType.Pontic).ToList();

            foreach (DentalData.ToothPart tp in movers)
            {
                var ivs = tp.GetMeshComponents(false);
                var componentCount = ivs.Count;
                if (componentCount > 1)
                {
                    // Each grid row has ceil(sqrt(count)) pieces. For example, 5 pieces give rows
                    // of 3.
                    var edge_len = (int)Math.Ceiling(Math.Sqrt(componentCount));
                    var counter = edge_len;
                    var rowGoesForward = true;
                    DentalBaseDotNet.ViewerObject last = ivs[0];
                    double largestExtent = 0;
                    //first determine length                  
                    for (var i = 0; i < ivs.Count; i++)
                    {
                        // Only bounding-box axes 0 and 1 count toward the extent, because the
                        // layout moves pieces only along those two axes.
                        for (var j = 0; j <= 1; j++)
                        {
                            var l = ivs[i].BoundingBox.GetAxis(j).Length;
                            if (l > largestExtent)
                            {
                                largestExtent = l;
                            }
                        }
                    }

                    for (var i = 1; i < ivs.Count; i++)
                    {
                        // The pieces snake through the grid. For example, with a row length of 3,
                        // pieces 1 and 2 step along axis 0 away from piece 0. Piece 3 reaches
                        // counter 0 and steps along axis 1 into a new row. Pieces 4 and 5 then
                        // step backwards along axis 0.
                        counter--;
                        var vec_last = last.BoundingBox.GetAxis(counter == 0 ? 1 : 0);
                        var vec_last_dir = rowGoesForward ? vec_last.GetNormalized() : -vec_last.GetNormalized();

                        // Each step is three times the largest extent, so neighbouring pieces
                        // cannot overlap.
                        var new_center = last.BoundingBox.Center + ((counter == 0 ? vec_last.GetNormalized() : vec_last_dir) * largestExtent * 3);
                        var trans = DentalBaseDotNet.Matrix4.Translation(new_center - ivs[i].BoundingBox.Center);

                        // The translation is written into the piece's mesh, so the next piece is
                        // placed from this new bounding box.
                        ivs[i].MatrixToWorld = trans;
                        ivs[i].ApplyTransformationToMesh();

                        last = ivs[i];
                        if (counter == 0)
                        {
                            counter = edge_len;
                            rowGoesForward = !rowGoesForward;
                        }
                    }
                    // The part's mesh is rebuilt from the moved pieces, and each piece is disposed
                    // once it has been copied in.
                    tp.ClearMesh();
                    foreach (var elem in ivs)
                    {
                        tp.CopyIntoMesh(elem);
                        elem.Dispose();
                    }
                }

            }
        }
    }
}
