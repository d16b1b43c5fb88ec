using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;

namespace DentalProcessorControls {
    /// <summary>
    /// Interaction logic for GroupSelector.xaml
    /// </summary>
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler, INotifyPropertyChanged {

        private void contentContainer_PreviewKeyDown(object sender, KeyEventArgs e) {
            if(Scene==null) {
                return;
            }
            if(e==null) {
                return;
            }
            if(e.Handled) {
                return;
            }
            try {
                if(e.Key==Key.Up||e.Key==Key.Down) { // Ctrl+Pflig or Ctrl+Pfigh
                    // The modifier state is read from the live keyboard through Windows Forms, not
                    // from the key event.
                    bool IsCtrl=(System.Windows.Forms.Control.ModifierKeys&System.Windows.Forms.Keys.Control)==System.Windows.Forms.Keys.Control;
                    if(!IsCtrl) {
                        return;
                    }
                    TreeView tv=e.OriginalSource as TreeView;
                    TreeViewItem tvi=TreeViewHelper.GetTreeViewItemUnderMouse(e,true); // returns not always the correct thing...
                    if(tvi!=null) {// ... as in this case, where partially the correct thing is returned, e.g. TreeViewItem instead of the precise one; but if some childs are not expanded they are not returned... but this is not a measurment it is fine
                        tv=TreeViewHelper.GetTreeView(tvi); // done because until now there is no 100% proof solution
                    } else {
                        if(tv!=null) {
                            // Several nested rows can report the mouse as directly over them at
                            // once. The one with the greatest ParentTreeDepth is taken.
                            var root=ToothPartVisibilityView.AllChildrenRecursivelyInTreeView(tv).Where(x => (tv.ItemContainerGenerator.ContainerFromItem(x) as TreeViewItem)?.IsMouseDirectlyOver==true).OrderByDescending(x => x.ParentTreeDepth).FirstOrDefault(); // there may be more than one direct item... choose one that is the deepes one in the hiearchie
                            if(root!=null) { // then we found it but we have to search for its TreeViewItem to finally determine curretn
                                tvi=tv.ItemContainerGenerator.ContainerFromItem(root) as TreeViewItem;
                            }
                        }
                    }
                    if(tvi!=null&&tvi.Header is ToothPartVisibilityView && tv!=null) { // we only handle ToothPart
                        ToothPartVisibilityView tpvv=(ToothPartVisibilityView)tvi.Header;
                        if(tpvv!=null) {
                            List<ToothPart> otherCandidatesINSamoeGroup;
                            ToothPart tp=tpvv.Part;
                            // tpvv has no part of its own, for example a group node. In that case
                            // the deepest row directly under the mouse is tried next.
                            if(tp==null && tv.IsMouseOver) {
                                var all=ToothPartVisibilityView.AllChildrenRecursivelyInTreeView(tv);
                                if(all!=null) {
                                    var root=all.Where(x => (tv.ItemContainerGenerator.ContainerFromItem(x) as TreeViewItem)?.IsMouseDirectlyOver==true).OrderByDescending(x => x.ParentTreeDepth).FirstOrDefault();
                                    if(root!=null) {
                                        tp=root.Part;
                                    }
                                }
                            }
                            // As a last resort the first child that has a part is used.
                            if( tp==null) {
                                if(tpvv.Children.Count>0) {
                                    tp=tpvv.Children.Where(x => x.Part!=null).FirstOrDefault()?.Part;
                                }
                            }
                            if(tp!=null) {
                                ToothPartVisibilityView parent=tpvv.Parent;
                                var tooth=tp.Tooth;
                                // Parts that span several teeth never take part in exclusive
                                // cycling.
                                if (IsCtrl && tooth!=null && tp.Teeth.Count==1) { // Only allow exclusive behaviour of ctr+rumtel wheel if the part conserns only one tooth... because in this case means cutout is ambigious
                                    // A part type listed in several collections can add the same
                                    // entry twice. The Contains check when building total absorbs
                                    // such duplicates.
                                    otherCandidatesINSamoeGroup=new List<ToothPart>(); // find all teeth that conserns the same tooth as this one and those which (together) are in the same group of only-1-should-be-shown-when-using-ctrl-mousewheel
                                    foreach(ToothPartTypeCollection tpg in ToothPartTypeCollection.ToothPartCollectionsWhereOnlyOnePerToothShouldBeShownWhenUserClicksItInGroupSelectorAndHoldsCtrl) {
                                        if(tpg.Contains(tp.PartType)) {
                                            foreach(var entry in tooth.Parts) { // disable all others
                                                if(entry!=tp && tpg.Contains(entry.PartType)) {
                                                    otherCandidatesINSamoeGroup.Add(entry);
                                                }
                                            }
                                        }
                                    }
                                    if(otherCandidatesINSamoeGroup.Count>0) {
                                        // The cycle order is the order in which the parts appear
                                        // in the tree. Group members that have no node in this
                                        // tree are left out of the cycle. If a part has more than
                                        // one node, IndexOf only ever finds its first position.
                                        List<ToothPart> total=ToothPartVisibilityView.AllChildrenRecursivelyInTreeView(tv).Select(x => x.Part).Where(x => x!=null && (otherCandidatesINSamoeGroup.Contains(x)||x==tp)).ToList(); // get all relevant
                                        // The flag is true for the Down key, so Down steps forward
                                        // through the tree order and Up steps backward.
                                        bool up=e.Key==Key.Down; // up if Pflig, down if Pfigh
                                        int currIndex=total.IndexOf(tp);
                                        // When the part under the mouse is hidden, cycling starts
                                        // from the first visible member of the group instead.
                                        if(!tp.Visible) { // if this is hidden... then maybe there is some other visible somewhere in the same group...
                                            ToothPart tt=total.FirstOrDefault(x => x.Visible);
                                            if(tt!=null) {
                                                currIndex=total.IndexOf(tt);
                                            } else { // no... this is the only one in the fuckin group
                                                tp.Visible=true; // ...okay then show it...
                                                tp.Scene.EnforceDrawNow();
                                                // With -1 nothing is cycled and e.Handled stays
                                                // false, so this key press only reveals the part.
                                                currIndex=-1; // and do not deactivate other ones
                                            }
                                        }

                                        // Also skips the case where tp has no node in this tree,
                                        // because IndexOf then returns -1. A group with one entry
                                        // has nothing to switch to.
                                        if(currIndex>=0 && total.Count>1) {
                                            if(up) {
                                                // Wraps forward through the group in tree order.
                                                // With 3 entries, index 2 becomes 0.
                                                currIndex=(currIndex+1)%total.Count;
                                            } else {
                                                // Adding total.Count before the modulo keeps the
                                                // index from going negative. With 3 entries, index 0
                                                // becomes (0-1+3)%3 = 2.
                                                currIndex=(currIndex-1+total.Count)%total.Count;
                                            }
                                            ToothPart tpSel=total[currIndex];
                                            tpSel.Visible=true;
                                            foreach(ToothPart t in total) {
                                                if(t!=tpSel) {
                                                    t.Visible=false;
                                                }
                                            }
                                            tpSel.Scene.EnforceDrawNow();
                                            // Set only when a switch happened. Otherwise the
                                            // TreeView still gets the arrow key for its normal
                                            // selection movement.
                                            e.Handled=true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                // Exceptions are reported and swallowed, so a failure here never escapes the key
                // handler.
                ErrorReporting.HandleException(ex,true);
            }
        }
        private void CheckBox_Click(object sender,RoutedEventArgs e) {
            if(Scene==null) {
                return;
            }
            TreeViewItem tvi=TreeViewHelper.GetTreeViewItemUnderMouse(e);
            if(tvi!=null && tvi.Header is ToothPartVisibilityView) {
                ToothPartVisibilityView tpvv=(ToothPartVisibilityView)tvi.Header;
                // The listeners are notified before the Ctrl rule runs. The list they receive
                // therefore holds only the clicked subtree, not the parts the rule hides below.
                OnVisibilityChangedByUser(tpvv);
                if(tpvv!=null) {
                    ToothPart tp=tpvv.Part;
                    if(tp!=null) {
                        ToothPartVisibilityView parent=tpvv.Parent;
                        bool IsCtrl=(System.Windows.Forms.Control.ModifierKeys&System.Windows.Forms.Keys.Control)==System.Windows.Forms.Keys.Control;
                        var tooth=tp.Tooth;
                        if(IsCtrl && tooth!=null && tp.Teeth.Count==1) { // Only allow exclusive behaviour of ctr click if the part conserns only one tooth... because in this case means cutout is ambigious
                            foreach(ToothPartTypeCollection tpg in ToothPartTypeCollection.ToothPartCollectionsWhereOnlyOnePerToothShouldBeShownWhenUserClicksItInGroupSelectorAndHoldsCtrl) { // find all teeth that conserns the same tooth as this one and those which (together) are in the same group of only-1-should-be-shown-when-using-ctrl-mousewheel
                                // Siblings are hidden only when the click left tp visible.
                                // Ctrl-clicking to hide a part leaves the others alone.
                                if(tpg.Contains(tp.PartType) && tp.Visible) {
                                    foreach(var entry in tooth.Parts) { // disable all others
                                        if(entry!=tp && tpg.Contains(entry.PartType) && entry.Visible) {
                                            entry.Visible=false;
                                        }
                                    }
                                }
                            }
                            // Gives the tree keyboard focus so that a following Ctrl+Up/Down
                            // reaches contentContainer_PreviewKeyDown. Focus then goes back to the
                            // clicked element.
                            TreeView tv=TreeViewHelper.GetTreeView(tvi);
                            if(tv!=null && !tv.IsKeyboardFocusWithin) {
                                tv.Focus();
                                var fe=sender as FrameworkElement;
                                if(fe!=null) {
                                    fe.Focus();
                                }
                            }
                        }
                    }
                }
            }
            // Redraws after every click, even when no part was found under the mouse.
            Scene.EnforceDrawNow();
        }
        private void CheckBox_PreviewMouseDown(object sender,MouseButtonEventArgs e) {
            CheckBox cb=sender as CheckBox;
            if(cb==null) {
                return;
            }
            // Stored per checkbox and relative to this control, which is the same reference point
            // CheckBox_PreviewMouseMove uses.
            ControlService.SetLastMouseDownPosition(cb,e.GetPosition(this));
        }
        private void CheckBox_PreviewMouseMove(object sender,MouseEventArgs e) {
            CheckBox cb=sender as CheckBox;
            if(e.LeftButton!=MouseButtonState.Pressed||cb==null) {
                return;
            }
            var drag=ControlService.GetLastMouseDownPosition(cb)-e.GetPosition(this);
            // Returns when either axis has a zero offset, so a move along exactly one axis does
            // not start a slider drag.
            if(drag.X==0||drag.Y==0) {
                return;
            }
            var slider=(sender as CheckBox).Tag as Slider;
            if(slider==null) {
                return;
            }
            // Pixel position of the thumb. For example, ActualWidth 200, Minimum 0, Maximum 10 and
            // Value 5 give 100.
            var posSlider=slider.ActualWidth*((slider.Value-slider.Minimum)/(slider.Maximum-slider.Minimum));
            var mousePositionOnSlider=Mouse.GetPosition(slider);
            // The drag is taken over only when the pointer is within 20 pixels of the thumb.
            if(Math.Abs(posSlider-mousePositionOnSlider.X)>20) {
                return;
            }
            // The checked state is saved so that the press which began the drag does not toggle
            // the checkbox. Releasing the capture ends the checkbox's own mouse handling, and the
            // movement is then passed to the slider.
            var oldValue=cb.IsChecked;
            if(cb.IsMouseCaptured) {
                cb.ReleaseMouseCapture();
            }
            cb.Dispatcher.Invoke(() => { cb.IsChecked=oldValue; },DispatcherPriority.Normal);
            slider.Dispatcher.Invoke(() => { SliderService.HandleMove(slider,mousePositionOnSlider); },DispatcherPriority.Normal);
        }
        private void OnVisibilityChangedByUser(ToothPartVisibilityView changeRoot) {
            if(VibilityChangedByUser!=null && changeRoot != null) {
                List<ViewerObject> parts=new List<ViewerObject>();
                ExtractAllToothParts(changeRoot,ref parts);
                VibilityChangedByUser(this,parts);
            }
        }
        /// <summary>
        /// Collects the viewer object of every node in the subtree that has a part, including the
        /// starting node, in depth-first order.
        /// </summary>
        private void ExtractAllToothParts(ToothPartVisibilityView view, ref List<ViewerObject> parts) {
            if(view.Part!=null) {
                parts.Add(view.ViewerObject);
            }
            foreach(var child in view) {
                ExtractAllToothParts(child,ref parts);
            }
        }

        private void sliderCtrl_MouseEnter(object sender,MouseEventArgs e) {
            if(_IlluminationAcquirationTimer==null) {
                return;
            }
            if(!DentalData.Config.ApplicationSettings.GroupSelectorVisualizeMouseOverIn3D) {
                return;
            }
            TreeViewItem tvi=TreeViewHelper.GetTreeViewItemUnderMouse(e);
            if(tvi==null) {
                return;
            }
            var tpvv=(tvi.Header as ToothPartVisibilityView);
            if(tpvv==null) {
                return;
            }
            // Highlights are acquired at once. Restarting the timer then resets its countdown, so
            // the highlight is released one interval after the last enter unless a leave releases
            // it sooner.
            AcquireIllumination(tpvv);
            _IlluminationAcquirationTimer.Stop();
            _IlluminationAcquirationTimer.Start();
        }

        private void AcquireIllumination(ToothPartVisibilityView tpvv) {
            if(tpvv==null) {
                return;
            }
            // Only leaf nodes acquire anything. A leaf without a viewer object adds nothing, and
            // inner nodes only recurse.
            if(tpvv.Count==0 && tpvv.ViewerObject!=null) {
                _illumns.Add(tpvv.ViewerObject.AcquireIllumination(ViewerObject.IlluminationAcquirationType.MOUSE_MOVE));
                return;
            }
            foreach(var child in tpvv) { // pocess children
                AcquireIllumination(child);
            }
        }
        private void sliderCtrl_MouseLeave(object sender,MouseEventArgs e) {
            // A leave releases the highlights at once, in the same way the timer tick would.
            _IlluminationAcquirationTimer_Tick(sender,e);
        }

        private void _IlluminationAcquirationTimer_Tick(object sender,EventArgs e) {
            // Once the field is null, the timer that raised the tick is stopped so that it does
            // not keep firing.
            if(_IlluminationAcquirationTimer==null) {
                var dt=sender as DispatcherTimer;
                if(dt!=null) {
                    dt.Stop();
                }
                return;
            }
            DisableIlluminationAcquiration();
        }
        private void DisableIlluminationAcquiration() {
            if(_IlluminationAcquirationTimer==null) {
                return;
            }
            _IlluminationAcquirationTimer.Stop();
            List<ViewerObject.IlluminationAcquiration> illumCopyForForach=new List<ViewerObject.IlluminationAcquiration>(_illumns); // needed cause it is possibe that somewhere something is added to the list (before the are addede... schön durcheinander hier)
            foreach(var x in illumCopyForForach) {
                x.Dispose();
            }
            // Cleared only after every acquisition in the copy has been disposed, so each one is
            // disposed once per call.
            _illumns.Clear();
        }

        private void treeView_Loaded(object sender,RoutedEventArgs e) {
            var treeView=sender as TreeView; // what does this do? source.Items are the items in treeview... but i do not forced rendering, but i need the containers to iterate over the in contained items... containesrs are created somewhen, not immeditealy after treeview is loaded...so traverse tree not before...However not sure if this handles reload of items in treeview or if not if it should do so... 
            if(treeView==null || treeView.Items==null) {
                return;
            }
            // Called on Loaded because item containers do not exist before then.
            treeView.ApplyTemplate(); // apply template is needed... else the container items are created but never render...(also it seems that without the apply template it takes quite some time until stuff is set in refresh loop...)
            TreeViewHelper.TraverseTree(treeView,OnContainersGenerated); // the OnTemplateApplied routine need to get treeViewItems...so ensure this first...
        }
        public void OnInitialize(ToothPartVisibilityView tpvv) {
            if(tpvv==null || tpvv.ViewerObject==null) {
                return;
            }
            if(!DentalData.Config.ApplicationSettings.GroupSelectorVisualizeMouseOverFrom3D) {
                return;
            }
            // Removing before adding keeps a repeated OnInitialize from subscribing twice.
            // Removing a handler that was never added does nothing.
            tpvv.ViewerObject.OnMouseEnterObject-=ViewerObject_OnMouseEnterObject; // remove
            tpvv.ViewerObject.OnMouseEnterObject+=ViewerObject_OnMouseEnterObject;
            tpvv.ViewerObject.OnMouseLeaveObject-=ViewerObject_OnMouseLeaveObject;
            tpvv.ViewerObject.OnMouseLeaveObject+=ViewerObject_OnMouseLeaveObject;
            tpvv.ViewerObject.OnMouseMoveOverObject -= ViewerObject_OnMouseMoveOverObject;
            tpvv.ViewerObject.OnMouseMoveOverObject += ViewerObject_OnMouseMoveOverObject;
        }

        private void ViewerObject_OnMouseMoveOverObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull) {
            // A one-shot flag. The first move after the flag is set is treated as an enter, and
            // the flag is then cleared.
            if(!_doOnMouseEnterObject) {
                return;
            }
            if(_doOnMouseEnterObject) { // one pass -_-
                ViewerObject_OnMouseEnterObject(argsMayBeNull);
            }
            _doOnMouseEnterObject=false;
        }

        /// <summary>
        /// Unlike the enter handler, this does not check _IsMouseInTheScene, so the highlight is
        /// always reset.
        /// </summary>
        private void ViewerObject_OnMouseLeaveObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull) {
            if (argsMayBeNull==null || argsMayBeNull.ViewerObject==null) {
                return;
            }
            if(Application.Current.MainWindow!=null) {
                ChangeTextColorOnMouseEnterOrLeave(grouptree,argsMayBeNull.ViewerObject,_GroupSelectorForegroundBrush);
                ChangeTextColorOnMouseEnterOrLeave(toothtree,argsMayBeNull.ViewerObject,_GroupSelectorForegroundBrush);
            }
        }

        private void ViewerObject_OnMouseEnterObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull) {
            if(argsMayBeNull==null || argsMayBeNull.ViewerObject==null || !_IsMouseInTheScene) { // _IsMouseInTheScene because sometimes events are fired tho this event is not comming from a mouse enter
                return;
            }
            if(Application.Current.MainWindow!=null) {
                ChangeTextColorOnMouseEnterOrLeave(grouptree,argsMayBeNull.ViewerObject,_GroupSelectorHighlightedForegroundBrush);
                ChangeTextColorOnMouseEnterOrLeave(toothtree,argsMayBeNull.ViewerObject,_GroupSelectorHighlightedForegroundBrush);
            }
        }

        /// <summary>
        /// Changes the color of specified viewer object inside a tree or lsit view
        /// </summary>
        /// <param name="tv">The tv.</param>
        /// <param name="vo">The vo.</param>
        private void ChangeTextColorOnMouseEnterOrLeave(ItemsControl tv, ViewerObject vo, Brush br) {// this overload is specificall designed for the need of GroupSelector
            if(tv==null || vo==null || br==null) {
                return;
            }
            List<TreeViewItem> foundContainer=new List<TreeViewItem>();
            // The rows are collected first so that every match in the tree is recoloured, not only
            // the first.
            FindTreeItem(tv,vo,ref foundContainer);
            foreach(var x in foundContainer) { 
                ApplyForegroundBrush(x,br);
            }
            if(DentalData.Config.ApplicationSettings.GroupSelectorVisualizeMouseOverIn3DBringIntoView) {
                // Only the first match is scrolled to, and only while Alt is held.
                if(foundContainer.Count>0) {
                    if((System.Windows.Forms.Control.ModifierKeys&System.Windows.Forms.Keys.Alt)==System.Windows.Forms.Keys.Alt) {
                        foundContainer[0].BringIntoView();
                    }
                }
            }

        }
        private void ApplyForegroundBrush(ItemsControl ic,Brush br) {
            if(ic==null || br==null) {
                return;
            }
            var tb=UIHelper.FindChild<ScrollableTextBlock>(ic,"text");
            if(tb==null) {
                return;
            }
            tb.Foreground=br;
        }
        /// <summary>
        /// Every item must be a ToothPartVisibilityView, because the foreach cast throws
        /// InvalidCastException for any other item type. Only rows that already have containers are
        /// searched. A row can be added twice when both of the conditions below hold.
        /// </summary>
        public void FindTreeItem(ItemsControl ic,ViewerObject vo,ref List<TreeViewItem> erg) {
            foreach(ToothPartVisibilityView tp in ic.Items) {
                var newContainer=ic.ItemContainerGenerator.ContainerFromItem(tp) as TreeViewItem;
                if(newContainer!=null) {
                    // i do search only if it is not expanded because else if any child HasThisObjectInChildren the child gets returned
                    // therefore i ignore return the parent (as a ghost container) then, 
                    // as long as the document is not like hell, there should be no sibling with the same Object
                    // as this child contains it already
                    // but if somewhere in the document structure (like in tooth) the first ToothPart is added to the root which is the typical tooth structure
                    // it becomes destroyed
                    if(tp.HasThisContentInSubtree(vo) && !newContainer.IsExpanded) { // only raised on ghost...if anywhere no ghost... else parent that is ghost is bugged
                        erg.Add(newContainer);
                    }
                    if(tp.ViewerObject!=null && tp.ViewerObject.Equals(vo)) {
                        erg.Add(newContainer);
                    }
                    // The recursion reaches children only where containers have been generated,
                    // which usually means expanded rows.
                    FindTreeItem(newContainer,vo,ref erg);
                }
            }
        }
        public void ResetTextColor(ItemsControl ic,Brush br) {
            // The same cast rule as in FindTreeItem applies here.
            foreach(ToothPartVisibilityView tp in ic.Items) {
                var container=ic.ItemContainerGenerator.ContainerFromItem(tp) as TreeViewItem;
                if(container!=null) {
                    ApplyForegroundBrush(container,br);
                    ResetTextColor(container,br);
                }
            }
        }
        private void OnContainersGenerated(ItemsControl treeViewItem) {
            if(treeViewItem==null) {
                return;
            }
            // The Expander part of the template can only be found once the item has loaded, so the
            // hookup waits for Loaded. The handler is removed before being added so that it is
            // never attached twice.
            if(!treeViewItem.IsLoaded) {
                treeViewItem.Loaded-=treeViewItem_Loaded;
                treeViewItem.Loaded+=treeViewItem_Loaded;
                return;
            }
            InitMouseEnterAndLeaveEvents(treeViewItem);
        }

        private void InitMouseEnterAndLeaveEvents(ItemsControl treeViewItem) {
            if(treeViewItem==null) {
                return;
            }
            // FindName returns null when the template has no Expander. The cast throws if the
            // named element is not a ToggleButton.
            var toggleButton=(ToggleButton)treeViewItem.Template.FindName("Expander",treeViewItem);
            if(toggleButton==null) {
                return;
            }
            // we must ensure that the _IlluminationAcquirationTimer_Tick doesn't run parallel with the same method, so first leave then enter
            // we do usually not have to check for null at subscription of events we could guarante it... but this special case , where the method itself don't check for _IlluminationAcquirationTimer we have to, to be safe
            toggleButton.MouseEnter-=sliderCtrl_MouseEnter;
            toggleButton.MouseEnter+=sliderCtrl_MouseEnter;
            toggleButton.MouseLeave-=sliderCtrl_MouseLeave;
            toggleButton.MouseLeave+=sliderCtrl_MouseLeave;
        }

        private void treeViewItem_Loaded(object sender, RoutedEventArgs e) {
            var tvi=sender as ItemsControl;
            if(tvi==null) {
                return;
            }
            InitMouseEnterAndLeaveEvents(tvi);
        }

        private void sliderCtrl_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e) {
            // While the thumb is being dragged, value changes do not release highlights.
            // DragStarted has already released them.
            if(_SliderIsBeingDragged) {
                return;
            }
            DisableIlluminationAcquiration();
        }

        private void sliderCtrl_DragStarted(object sender,System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            // Highlights are released before the drag flag is set, so any value change that fires
            // during the release is still handled normally.
            DisableIlluminationAcquiration();
            _SliderIsBeingDragged=true;
        }

        private void sliderCtrl_DragCompleted(object sender,System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            _SliderIsBeingDragged=false;
        }

    } // end of class GroupSelector
} // end of namespace DentalProcessorControls
