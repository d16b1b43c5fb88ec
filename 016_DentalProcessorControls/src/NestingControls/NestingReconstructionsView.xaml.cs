/*
 * Shows a row of thumbnails for reconstructions and keeps them in step as reconstructions are
 * added, removed, refreshed or swapped for a new instance. Each shown reconstruction has an Entry,
 * keyed by its ViewerObjectID, that holds the reconstruction weakly and owns the control placed in
 * panelRecos; the control's Tag points back to the Entry. AddReconstruction builds that control
 * through CreateImageForReconstruction. The mouse handlers read the Tag to reach the
 * reconstruction, either to zoom to it or to open its viewer's context menu.
 */
using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingReconstructionsView : UserControl
    {
        /// <summary>
        /// Edge length in device-independent units for thumbnails and placeholders.
        /// </summary>
        public const double ThumbNailSize = 75.0;

        public class Entry
        {
            /// <summary>
            /// Read through WeakReferenceT's Target; every reader in this class checks the result
            /// for null.
            /// </summary>
            private WeakReferenceT<Reconstruction> _RecoRef = null;
            public ContentControl control = null;

            public Reconstruction Reconstruction { get {
                    return _RecoRef == null ? null : _RecoRef.Target; 
                }
            }

            public Entry(Reconstruction rec) { _RecoRef = new WeakReferenceT<Reconstruction>(rec); }
        };
        /// <summary>
        /// Keyed by ViewerObjectID, so there is one entry per ID; adding again under the same ID
        /// replaces the stored entry.
        /// </summary>
        private Dictionary<int, Entry> _ReconstructionsByViewerObjectID = new Dictionary<int, Entry>();
        private List<Reconstruction> _Reconstructions = new List<Reconstruction>();

        public NestingReconstructionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears both the map and the shown controls.
        /// </summary>
        public void ClearReconstructions()
        {
            _ReconstructionsByViewerObjectID.Clear();
            if (panelRecos != null)
                panelRecos.Children.Clear();
        }


        /// <summary>
        /// Counts map entries, so an entry still counts even if its Reconstruction now reads null
        /// or is disposed.
        /// </summary>
        public bool IsEmpty { get { return _ReconstructionsByViewerObjectID.Count == 0;  } }

        /// <summary>
        /// Builds a new list on each read, skipping entries whose reconstruction reads null or is
        /// disposed.
        /// </summary>
        public IEnumerable<Reconstruction> Reconstructions { get {
                List<Reconstruction> result = new List<Reconstruction>();
                foreach (Entry entry in _ReconstructionsByViewerObjectID.Values)
                {
                    var reco = entry.Reconstruction;
                    if (reco != null && !reco.IsDisposedViewerObject)
                        result.Add(reco);
                }
                return result;
            } }


        /// <summary>
        /// Rebuilds the thumbnail by removing and re-adding it; the new control is appended, so the
        /// thumbnail moves to the end of the row.
        /// </summary>
        public void ForceRefreshForSingleReconstruction(Reconstruction rec)
        {
            if (rec == null)
                return;
            if (_ReconstructionsByViewerObjectID.ContainsKey(rec.ViewerObjectID))           // this is important, because not every reconstruction is displayed in the preview image control
            {
                RemoveReconstruction(rec);
                AddReconstruction(rec);
            }
        }

        public void AddReconstruction(Reconstruction rec)
        {
            // Empty meshes, material blocks, stabilizers and collider reconstructions get no
            // entry, which is why ForceRefreshForSingleReconstruction checks the map first.
            if (rec == null || rec.IsDisposedViewerObject || rec.TriangleCount == 0 ||
                rec is MaterialBlock ||
                rec is Stabilizer ||
                rec is ColliderReconstruction
                )
                return;

            var entry = new Entry(rec);
            _ReconstructionsByViewerObjectID[rec.ViewerObjectID] = entry;
            entry.control = CreateImageForReconstruction(rec);
            // If no thumbnail could be made, an empty 75 by 75 placeholder is used, so the entry
            // still has a control that RemoveReconstruction can take out.
            if (entry.control == null)
            {
                entry.control = new ContentControl();
                entry.control.Width = ThumbNailSize;
                entry.control.Height = ThumbNailSize;
                entry.control.Foreground = new SolidColorBrush(Colors.Yellow);
            }
            // The mouse handlers read this Tag to find the reconstruction.
            entry.control.Tag = entry;
            panelRecos.Children.Add(entry.control);
        }

        /// <summary>
        /// Moves an existing thumbnail over to a new reconstruction instance without re-rendering
        /// it. Returns false only for a null recOld or when recOld's ID has no entry; every other
        /// path returns true.
        /// </summary>
        public bool ChangeReconstructionInstance(Reconstruction recOld, Reconstruction recNew)
        {
            if (recOld == null)
                return false;
            if (recOld == recNew)
                return true;

            if (recNew == null || recNew.IsDisposedViewerObject || recNew.TriangleCount == 0)
            {
                RemoveReconstruction(recOld);            // the new version of the reconstruction has been removed in the meantime
                return true;
            }

            if (recNew.ViewerObjectID != recOld.ViewerObjectID)
                RemoveReconstruction(recNew);       // remove previous entry for the new reconstruction, if it exists

            Entry entryOfOld;
            if (_ReconstructionsByViewerObjectID.TryGetValue(recOld.ViewerObjectID, out entryOfOld) && entryOfOld != null)
            {
                _ReconstructionsByViewerObjectID.Remove(recOld.ViewerObjectID);

                // there is no image-control for this reconstruction, simply remove the old entry and add the new reconstruction
                if (entryOfOld.control == null || entryOfOld.Reconstruction != recOld)
                {
                    // Falls back to a full re-add, which renders a fresh thumbnail or placeholder
                    // for recNew.
                    RemoveReconstruction(recOld);
                    AddReconstruction(recNew);
                    return true;
                }

                // Reuses the old control by moving it to the end of the panel and retagging it, so
                // clicks now reach recNew while the image still shows the old rendering.
                var entryOfNew = new Entry(recNew);
                panelRecos.Children.Remove(entryOfOld.control);
                entryOfNew.control = entryOfOld.control;
                entryOfNew.control.Tag = entryOfNew;
                panelRecos.Children.Add(entryOfNew.control);
                _ReconstructionsByViewerObjectID[recNew.ViewerObjectID] = entryOfNew;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing for null; for an ID with no entry, only the map removal runs, and it
        /// changes nothing.
        /// </summary>
        public void RemoveReconstruction(Reconstruction rec)
        {
            if (rec == null)
                return;
            Entry entry;
            if (_ReconstructionsByViewerObjectID.TryGetValue(rec.ViewerObjectID, out entry) && entry != null && entry.control != null)
            {
                panelRecos.Children.Remove(entry.control);
            }
            _ReconstructionsByViewerObjectID.Remove(rec.ViewerObjectID);
        }

        /// <summary>
        /// Returns null for an empty mesh, when NestingQueue supplies no thumbnail, or when
        /// building the controls throws; AddReconstruction then uses a placeholder.
        /// </summary>
        private ContentControl CreateImageForReconstruction(Reconstruction rec)
        {
            if (rec == null || rec.TriangleCount == 0)
                return null;
            var source = NestingQueue.CreateThumbnailForReconstruction(rec);
            if (source == null)
                return null;
            try
            {
                var image = new Image();
                image.Source = source;
                if (source is BitmapImage)                          // only rendered reconstructions with distinct size (thumbnail images can just keep their size)
                {
                    image.Width = ThumbNailSize;
                    image.Height = ThumbNailSize;
                }
                image.Stretch = Stretch.Uniform;
                image.Margin = new Thickness(2.0, 2.0, 2.0, 2.0);
                // Either way the image is capped at 75 by 75 and scaled uniformly inside that.
                image.MaxWidth = ThumbNailSize;
                image.MaxHeight = ThumbNailSize;

                var control = new ContentControl();
                control.Margin = new Thickness(2.0, 2.0, 2.0, 2.0);
                control.Padding = new Thickness(2.0, 2.0, 2.0, 2.0);
                control.Content = image;
                control.Width = double.NaN;      // auto
                control.Height = double.NaN;    // auto
                // The outer control is capped at 79 units (75 plus 4).
                control.MaxWidth = ThumbNailSize + 4.0;
                control.MaxHeight = ThumbNailSize + 4.0;
                // Handlers are attached only to real thumbnails; placeholders from
                // AddReconstruction get none.
                control.MouseDoubleClick += c_MouseDoubleClick;
                control.MouseRightButtonUp += c_MouseRightButtonUp;
                control.ToolTip = rec.Name;

                return control;
            }
            catch (Exception )
            {
            }
            return null;
        }

        private void c_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var control = sender as ContentControl;

            if (control != null)
            {
                var entry = control.Tag as Entry;
                // Tag is usually an Entry, but a bare Reconstruction in Tag is also accepted.
                var rec = entry == null ? control.Tag as Reconstruction : entry.Reconstruction;

                // The menu is shown only while the reconstruction and its viewer are both present
                // and not disposed.
                if (rec != null && rec.Viewer != null && !rec.IsDisposedViewerObject && !rec.Viewer.IsDisposed)
                {
                    rec.Viewer.ShowContextMenu(rec);
                }
            }
        }

        private void c_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var control = sender as ContentControl;

            if (control != null)
            {
                var entry = control.Tag as Entry;
                var rec = entry == null ? control.Tag as Reconstruction : entry.Reconstruction;

                if (rec != null)
                {
                    rec.ZoomToObject();
                }
            }
        }
    }
}
