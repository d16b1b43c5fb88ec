/*
 * A WPF check box that, while checked, hides jaw parts that face the camera too directly,
 * evaluated again on every rendered frame. On load it searches its logical ancestors for a
 * processor control that also supports auto-hiding, and takes the scene from it. If none is found,
 * it retries after the running async tasks finish, or throws when none are running. Unchecking
 * stops the per-frame check and makes all candidate parts visible again. A visibility change made
 * by the user through the group selector on a relevant part unchecks the box without overriding
 * that change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;
using DentalConfig;
using DentalHelperLib;
using DentalData;
using System.ComponentModel;
using System.Diagnostics;

namespace DentalProcessorControls.Utility
{
    public class AutoHideViewObstructionCheckBox : CheckBox
    {
        public AutoHideViewObstructionCheckBox()
        {
            this.Loaded += AutoHideViewObstructionCheckBox_Loaded;
            this.Unloaded += AutoHideViewObstructionCheckBox_Unloaded;
            // Uses the default CheckBox style by type key, because a subclass would otherwise look
            // for a style keyed to its own type.
            SetResourceReference(FrameworkElement.StyleProperty, typeof(CheckBox));
        }

        /// <summary>
        /// Visualization meshes whose integer metadata under this key is non-zero join the
        /// auto-hide set.
        /// </summary>
        private static readonly string AutoHideModelVisualizationMeshMetaDataKey = "AutoHideModelVisualizationMesh";

        /// <summary>
        /// Set only around the unchecking done for a group-selector change, so
        /// SetAutoHideViewObstruction skips making all parts visible and keeps the user's choice.
        /// </summary>
        private bool VisibilityChangedFromGroupSelector = false;

        private void AutoHideViewObstructionCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            GroupSelector.VibilityChangedByUser -= GroupSelector_VisibilityChangedByUser;
            if (Scene != null)
            {
                Scene.OnBeginFrame -= OnViewerBeginFrame;
            }
        }
        /// <summary>
        /// One-shot retry: it unsubscribes itself, then queues the Loaded handler on this control's
        /// dispatcher at Loaded priority.
        /// </summary>
        private void asyncFinished(object sender, EventArgs e)
        {
            AsyncAwaitHelperBase.AsyncTasksFinished -= asyncFinished;

            this.Dispatcher.BeginInvoke(new Action(() => AutoHideViewObstructionCheckBox_Loaded(this, new RoutedEventArgs())), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void AutoHideViewObstructionCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DependencyObject parent = this.Parent;
            // Stops at the first ancestor that implements both interfaces; an ancestor that
            // implements only one is passed over.
            while ((parent != null) && (!(parent is ISupportAutoHideViewObstructions) || !(parent is IProcessorControl)))
            {
                parent = LogicalTreeHelper.GetParent(parent);
            }
            if (parent == null)
            {
                if (AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0)
                {
                    AsyncAwaitHelperBase.AsyncTasksFinished += asyncFinished;
                    Trace.WriteLine( "AutoHideViewObstructionCheckBox call loaded later. control is not ready" );
                }
                else
                {
                    throw new Exception("This Control may only be used within an IProcessorControl which implements ISupportAutoHideViewObstructions!");
                }
            }
            else
            {
                ParentControl = (IProcessorControl)parent;
                // The parent must also be a ProcessorViewBase, otherwise this cast throws
                // InvalidCastException.
                Scene = ((ProcessorViewBase)ParentControl).GetScene();
                this.Checked += AutoHideViewObstructionCheckBox_Checked;
                // Both state changes share one handler, which reads IsChecked to decide whether to
                // subscribe or restore.
                this.Unchecked += AutoHideViewObstructionCheckBox_Checked;
                GroupSelector.VibilityChangedByUser += GroupSelector_VisibilityChangedByUser;
                // Closing the window detaches the frame handler and clears Scene, after which
                // SetAutoHideViewObstruction does nothing.
                Window.GetWindow(this).Closed += AutoHideViewObstructionCheckBoxOwnerWindow_Closed;
                SetAutoHideViewObstruction();
            }
        }

        private void AutoHideViewObstructionCheckBoxOwnerWindow_Closed(object sender, EventArgs e)
        {
            if (Scene != null)
            {
                Scene.OnBeginFrame -= OnViewerBeginFrame;
                Scene = null;
            }
        }


        private void AutoHideViewObstructionCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetAutoHideViewObstruction();
        }

        private void GroupSelector_VisibilityChangedByUser(object sender, ICollection<ViewerObject> e)
        {
            if ((e != null) && AutoHideControl.IsAutoHideViewObstructionsEnabled && (ParentControl != null))
            {
                Jaw Jaw;
                if ((Jaw = ParentControl.GetJaw()) != null)
                {
                    // Objects without the metadata count as 0, so only marked visualization meshes
                    // set this flag.
                    bool hideVisualizationMeshByUser = e.Select(x => x.GetMeshData_Int(AutoHideModelVisualizationMeshMetaDataKey) ?? 0)
                                                        .Any(x => x != 0);


                    bool restoreVisibility = Jaw.AllPartsOfTypes(AutoHideControl.GetVisiblePartTypes())
                                                .Intersect(e)
                                                .Any();

                    if (hideVisualizationMeshByUser || restoreVisibility)
                    {
                        VisibilityChangedFromGroupSelector = true;
                        // Raises Unchecked only if the box was checked, and
                        // SetAutoHideViewObstruction then runs while the flag is set.
                        IsChecked = false;
                        VisibilityChangedFromGroupSelector = false;
                    }
                }
            }
        }

        private IProcessorControl ParentControl { get; set; }

        private Scene Scene { get; set; }

        private ISupportAutoHideViewObstructions AutoHideControl
        {
            get
            {
                return (ISupportAutoHideViewObstructions)ParentControl;
            }
        }

        private void SetAutoHideViewObstruction()
        {
            if (ParentControl != null)
            {
                if (Scene != null)
                {
                    if (AutoHideControl.IsAutoHideViewObstructionsEnabled)
                    {
                        // An indeterminate (null) IsChecked is treated as checked.
                        if (IsChecked.GetValueOrDefault(true))
                            Scene.OnBeginFrame += OnViewerBeginFrame;
                        else
                        {
                            Scene.OnBeginFrame -= OnViewerBeginFrame;
                            //make anything visible
                            if ((ParentControl.GetJaw() != null) && !VisibilityChangedFromGroupSelector)
                            {
                                var parts = ParentControl.GetJaw()
                                                         .AllPartsOfTypes(AutoHideControl.GetVisiblePartTypes())
                                                         .Union(GetAutoHideModelVisualizationMeshs(ParentControl.GetJaw()));
                                foreach(var part in parts)
                                    part.Visible = true;   
                            }
                        }
                        // Forces a redraw so that hiding or restoring shows at once instead of on
                        // the next camera move.
                        Scene.EnforceDrawNow();
                    }
                }
            }
        }

        /// <summary>
        /// A part is hidden when the cosine between the view direction and the jaw-up direction is
        /// 0.8 or more (flipped for upper parts). For example, viewDir (0,0,1) with jawUp Z gives a
        /// dot of 1, so a lower part is hidden, while an upper part gets -1 and stays visible.
        /// </summary>
        private void OnViewerBeginFrame(Viewer sender)
        {
            if (AutoHideControl == null)
                return;
            if (Scene == null)
                return;
            if (ParentControl.GetJaw() == null)
                return;

            Vec3 viewDir = Scene.ViewDirection.GetNormalized();

            var parts = ParentControl.GetJaw()
                                     .AllPartsOfTypes(AutoHideControl.GetVisiblePartTypes())
                                     .Union(GetAutoHideModelVisualizationMeshs(ParentControl.GetJaw()));

            foreach (var part in parts)
            {
                if (AutoHideControl is ISupportAutoHideViewObstructionsJawSelection)
                {
                    // With jaw selection, a part whose IsUpper does not equal
                    // HideOnlyUpperOrOnlyLower keeps its current visibility.
                    if (part.IsUpper != ((ISupportAutoHideViewObstructionsJawSelection)AutoHideControl).HideOnlyUpperOrOnlyLower)
                        continue;
                }

                var jawUp = Vec3.AxisZ;
                ISupportAutoHideViewObstructionsCustomJawUp customJawUp = AutoHideControl as ISupportAutoHideViewObstructionsCustomJawUp;
                if (customJawUp != null)
                {
                    jawUp = customJawUp.JawUpDirection;
                }

                var dot = viewDir.Dot(jawUp);

                // A part with no upper/lower information is treated as lower.
                if (part.IsUpper.GetValueOrDefault(false))
                    dot = -dot;

                part.Visible = dot < 0.8;
            }
        }


        /// <summary>
        /// Returns an empty list for a null jaw, so callers can union the result without checking.
        /// </summary>
        public static List<ToothPart> GetAutoHideModelVisualizationMeshs(Jaw jaw)
        {
            if (jaw == null)
            {
                return new List<ToothPart>();
            }

            return jaw.AllPartsOfType(ToothPartType.ToothVisualizationMesh)
                      .Where(x => (((ViewerObject)x).GetMeshData_Int(AutoHideModelVisualizationMeshMetaDataKey) ?? 0) != 0 )
                      .ToList();
        }
    }
}
