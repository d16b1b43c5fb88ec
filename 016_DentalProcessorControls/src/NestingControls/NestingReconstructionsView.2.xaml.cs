/*
 * Shows a strip of thumbnail controls for reconstructions and keeps one Entry per viewer object ID
 * that links each control to its reconstruction. AddReconstruction skips pieces that should not be
 * listed, builds an image thumbnail or a plain placeholder, stores the Entry in the dictionary and
 * the control's Tag, then appends the control to panelRecos. ChangeReconstructionInstance moves an
 * existing thumbnail over to a replacement instance, and RemoveReconstruction drops both the entry
 * and its control. The mouse handlers read the Tag back to reach the reconstruction for zooming or
 * showing a context menu.
 */
using DentalBaseDotNet;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interaction logic for NestingReconstructionsView.xaml
    /// </summary>
    public partial class NestingReconstructionsView : UserControl
    {
        /// <summary>
        /// Keyed by ViewerObjectID, so a given ID has at most one entry; IsEmpty and
        /// Reconstructions are computed only from this dictionary.
        /// </summary>
        Dictionary<int, Entry> _ReconstructionsByViewerObjectID = new Dictionary<int, Entry>();
        List<Reconstruction> _Reconstructions = new List<Reconstruction>();
        /// <summary>
        /// Side length of a thumbnail image; the wrapping control allows 4 more for its 2-unit
        /// padding on each side.
        /// </summary>
        public const double ThumbNailSize = 75;

        public NestingReconstructionsView()
        {
            InitializeComponent();
        }

        public void ClearReconstructions()
        {
            _ReconstructionsByViewerObjectID.Clear();
            if (panelRecos != null)
            {
                panelRecos.Children.Clear();
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Counts entries whether or not their reconstruction is still reachable, so this
                // can be false while Reconstructions yields nothing.
                return _ReconstructionsByViewerObjectID.Count == 0;
            }
        }

        public IEnumerable<Reconstruction> Reconstructions
        {
            get
            {
                // Builds a fresh list on each call, leaving out entries whose reconstruction is
                // null or already disposed.
                List<Reconstruction> list = new List<Reconstruction>();
                Reconstruction rec;
                foreach (Entry item in _ReconstructionsByViewerObjectID.Values)
                {
                    rec = item.Reconstruction;
                    if (rec != null && !rec.IsDisposedViewerObject)
                    {
                        list.Add(rec);
                    }
                }

                return list;
            }
        }

        public void ForceRefreshForSingleReconstruction(Reconstruction rec)
        {
            if (rec == null) return;
            // Only a reconstruction that is already listed is refreshed; if it now fails
            // AddReconstruction's checks, such as having zero triangles, it stays removed.
            if (_ReconstructionsByViewerObjectID.ContainsKey(rec.ViewerObjectID))
            {
                RemoveReconstruction(rec);
                AddReconstruction(rec);
            }
        }

        public void AddReconstruction(Reconstruction rec)
        {
            // Material blocks, stabilizers, collider reconstructions, empty meshes and disposed
            // objects never get a thumbnail.
            if (rec == null || 
                rec.IsDisposedViewerObject || 
                rec.TriangleCount == 0 || 
                rec is MaterialBlock || 
                rec is Stabilizer || 
                rec is ColliderReconstruction)
            {
                return;
            }
            System.Diagnostics.Debug.WriteLine("NestingView: AddReconstruction {0} {1}", rec.ViewerObjectID, rec.Name);

            Entry entry = new Entry(rec);
            // The entry is registered before the thumbnail is built, so the piece counts as listed
            // even when no image can be made.
            _ReconstructionsByViewerObjectID[rec.ViewerObjectID] = entry;
            entry.control = CreateImageForReconstruction(rec);
            // Placeholder of thumbnail size with a yellow foreground; it gets no mouse handlers
            // and no tooltip.
            if (entry.control == null)
            {
                entry.control = new ContentControl();
                entry.control.Width = ThumbNailSize;
                entry.control.Height = ThumbNailSize;
                entry.control.Foreground = new SolidColorBrush(Colors.Yellow);
            }
            // The handlers find the reconstruction through this Tag, not through the dictionary.
            entry.control.Tag = entry;
            panelRecos.Children.Add(entry.control);
        }

        /// <summary>
        /// Returns false only when recOld is null or has no entry; every other path returns true.
        /// </summary>
        public bool ChangeReconstructionInstance(Reconstruction recOld, Reconstruction recNew)
        {
            if (recOld == null) return false;
            if (object.ReferenceEquals(recOld, recNew)) return true;

            if (recNew == null || recNew.IsDisposedViewerObject || recNew.TriangleCount == 0)
            {
                RemoveReconstruction(recOld);
                return true;
            }
            // When the ID changes, any thumbnail already listed under the new ID is dropped first
            // so the transferred control does not sit beside it.
            if (recNew.ViewerObjectID != recOld.ViewerObjectID)
                RemoveReconstruction(recNew);

            Entry entry = null;
            if (_ReconstructionsByViewerObjectID.TryGetValue(recOld.ViewerObjectID, out entry) && entry != null)
            {
                _ReconstructionsByViewerObjectID.Remove(recOld.ViewerObjectID);
                // The thumbnail is rebuilt when there is no control to reuse, or when the entry's
                // reconstruction is no longer the same instance as recOld.
                if (entry.control == null || !object.ReferenceEquals(entry.Reconstruction, recOld))
                {
                    // last time this happend was bRetrimToRemoveExtraMesh, which re-used the same reco instance in CT recon, so we need to re-create the thumbnail
                    RemoveReconstruction(recOld);
                    AddReconstruction(recNew);
                    return true;
                }
                // The existing control is kept and only its Tag moves to the new Entry, so the
                // image itself is not regenerated; removing and re-adding it puts it at the end of
                // the panel.
                Entry newEntry = new Entry(recNew);
                panelRecos.Children.Remove(entry.control);
                newEntry.control = entry.control;
                newEntry.control.Tag = newEntry;
                panelRecos.Children.Add(newEntry.control);
                _ReconstructionsByViewerObjectID[recNew.ViewerObjectID] = newEntry;
                System.Diagnostics.Debug.WriteLine("NestingView: Changed Reconstruction {0} -> {1} {2}", recOld.ViewerObjectID, recNew.ViewerObjectID, recNew.Name);
                return true;
            }
            return false;
        }

        public void RemoveReconstruction(Reconstruction rec)
        {
            if (rec == null) return;

            Entry entry = null;
            // Entries without a control are left in the dictionary.
            if (_ReconstructionsByViewerObjectID.TryGetValue(rec.ViewerObjectID, out entry) && entry != null && entry.control != null)
            {
                System.Diagnostics.Debug.WriteLine("NestingView: Remove Reconstruction {0} {1}", rec.ViewerObjectID, rec.Name);
                // Both the control and the dictionary entry are removed, so IsEmpty and
                // Reconstructions no longer count this piece.
                _ReconstructionsByViewerObjectID.Remove(rec.ViewerObjectID);
                panelRecos.Children.Remove(entry.control);
            }
        }

        public class Entry
        {
            /// <summary>
            /// Through this reference the entry reads its reconstruction via Target.
            /// </summary>
            WeakReferenceT<Reconstruction> _RecoRef;
            public ContentControl control;
            public Reconstruction Reconstruction
            {
                get
                {
                    if (_RecoRef == null)
                        return null;
                    return _RecoRef.Target;
                }
            }
            public Entry(Reconstruction rec)
            {
                _RecoRef = new WeakReferenceT<Reconstruction>(rec);
            }
        }

        /// <summary>
        /// Returns null when the mesh is empty, when NestingQueue yields no image, or when building
        /// the controls throws; AddReconstruction then falls back to a placeholder.
        /// </summary>
        private ContentControl CreateImageForReconstruction(Reconstruction rec)
        {
            if (rec == null || rec.TriangleCount == 0)
                return null;
            System.Diagnostics.Debug.WriteLine("NestingView: CreateImageForReconstruction {0} {1}", rec.ViewerObjectID, rec.Name);

            ImageSource image = NestingQueue.CreateThumbnailForReconstruction(rec);
            if (image == null)
                return null;

            try
            {
                Image imageControl = new Image();
                imageControl.Source = image;
                // Only a BitmapImage gets a fixed size; any other ImageSource sizes to its
                // content, limited by the maximum size set below.
                BitmapImage bitmapImage = image as BitmapImage;
                if (bitmapImage != null)
                {
                    imageControl.Width = ThumbNailSize;
                    imageControl.Height = ThumbNailSize;
                }
                imageControl.Stretch = Stretch.Uniform;
                imageControl.Margin = new Thickness(2);
                imageControl.MaxWidth = ThumbNailSize;
                imageControl.MaxHeight = ThumbNailSize;

                ContentControl control = new ContentControl();
                control.Margin = new Thickness(2);
                control.Padding = new Thickness(2);
                control.Content = imageControl;
                // NaN leaves the wrapper auto-sized; its maximum of ThumbNailSize + 4, for example
                // 79, fits the image plus padding.
                control.Width = double.NaN;
                control.Height = double.NaN;
                control.MaxWidth = ThumbNailSize + 4;
                control.MaxHeight = ThumbNailSize + 4;
                control.MouseDoubleClick += new MouseButtonEventHandler(c_MouseDoubleClick);
                control.MouseRightButtonUp += new MouseButtonEventHandler(c_MouseRightButtonUp);
                control.ToolTip = rec.Name;
                return control;
            }
            catch (Exception)
            {
            }

            return null;
        }

        void c_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContentControl control = sender as ContentControl;
            if (control != null)
            {
                Entry entry = control.Tag as Entry;
                // The Tag is normally an Entry, but a Reconstruction stored directly in the Tag is
                // accepted as well.
                Reconstruction rec = entry == null ? control.Tag as Reconstruction : entry.Reconstruction;
                // The menu is shown only when the reconstruction has a viewer and neither the
                // viewer nor the reconstruction is disposed.
                if (rec != null && rec.Viewer != null && !rec.IsDisposedViewerObject && !rec.Viewer.IsDisposed)
                {
                    rec.Viewer.ShowContextMenu(rec);
                }
            }
        }

        void c_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ContentControl control = sender as ContentControl;
            if (control != null)
            {
                Entry entry = control.Tag as Entry;
                Reconstruction rec = entry == null ? control.Tag as Reconstruction : entry.Reconstruction;
                // Unlike the right-click handler, this one does not check for disposal before
                // zooming.
                if (rec != null)
                {
                    rec.ZoomToObject();

                }
            }
        }

    }


}
