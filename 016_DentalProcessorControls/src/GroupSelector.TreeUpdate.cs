/*
 * Keeps the group and tooth visibility trees and the hidden-parts list in step with viewer objects
 * whose visibility, group name or load state changes. Event handlers such as
 * p_OnVisibilityChanged, _scene_OnVisibilityGroupNameChanged, _jaw_OnToothPartChangedInAnyThread
 * and AddOrRemoveViewerObject only record a weak reference and a merged ToothChangedReason per
 * ViewerObjectID in m_PendingViewerObjectIDUpdateList, under a lock on that dictionary, and start
 * m_UpdateTimer. OnUpdateTimer later drains that dictionary in one batch, prunes nodes of disposed
 * objects, keeps _hiddenList current and then either rebuilds the whole tree or only refreshes
 * checked states. UpdateTree merges a freshly built tree into an existing one, and the AddGroup
 * overloads create the group nodes that a build adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using DentalData;
using DentalBaseDotNet;
using DentalProcessors;
using DentalHelperLib;
using System.Windows.Threading;
using System.Windows.Input;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using DentalConfig;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for GroupSelector.xaml
    /// </summary>
    public partial class GroupSelector : UserControl, IDisposable,IHotkeyHandler
    {
        /// <summary>
        /// Walks the whole subtree depth-first and refreshes every node bound to p, not only the
        /// first one, because one object can appear under several groups. ToothPartVisibilityView
        /// is enumerated as a collection of its own child views.
        /// </summary>
        private void UpdateCheckedStateInTree(ViewerObject p, ToothPartVisibilityView m)
        {
            if (m.ViewerObject == p)
            {
                m.OnPropertiesChanged(true);
            }

            foreach (ToothPartVisibilityView a in (ICollection<ToothPartVisibilityView>)m)
            {
                UpdateCheckedStateInTree(p, a);
            }
        }

        /// <summary>
        /// Timer tick that consumes the pending updates as one batch. Structural reasons (group
        /// name change, copy, comparison change, unload, load) lead to a full BuildTree. Other
        /// changes only refresh check states and the hidden list. The timer is stopped only on a
        /// tick that finds no live pending entries, so each burst of events costs one extra, empty
        /// tick.
        /// </summary>
        public void OnUpdateTimer(object sender, EventArgs args)
        {
            if (m_PendingViewerObjectIDUpdateList == null)
            {
                return;
            }

            // Live objects are copied out so that the tree work below runs after the dictionary
            // lock is released.
            List<KeyValuePair<ViewerObject, ToothChangedReason>> m_List = new List<KeyValuePair<ViewerObject, ToothChangedReason>>();
            bool hasDisposedObjects = false;
            lock (m_PendingViewerObjectIDUpdateList)
            {
                foreach (KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason> pending in m_PendingViewerObjectIDUpdateList.Values)
                {
                    ViewerObject vo = pending.Key.Target;
                    // A collected weak reference and a disposed object are handled alike. Neither
                    // is processed, and both trigger the pruning pass below.
                    if (vo == null || vo.IsDisposedViewerObject)
                    {
                        hasDisposedObjects = true;
                    }
                    else
                    {
                        m_List.Add(new KeyValuePair<ViewerObject, ToothChangedReason>(vo, pending.Value));
                    }
                }

                // Clearing under the same lock means events that arrive during the tree work below
                // are queued for the next tick and are not lost.
                m_PendingViewerObjectIDUpdateList.Clear();
                if (m_List.Count == 0)
                {
                    if (m_UpdateTimer != null)
                    {
                        m_UpdateTimer.Stop();
                    }

                    // Disposed entries still need the pruning pass even when no live object is
                    // pending, so the method returns early only when both are absent.
                    if (!hasDisposedObjects)
                    {
                        return;
                    }
                }
            }

            if (hasDisposedObjects)
            {
                if (_hiddenList != null)
                {
                    RemoveDisposedObjects(_hiddenList);
                }
                if (_treeGroupRoot != null)
                {
                    RemoveDisposedObjects(_treeGroupRoot);
                }
                if (_treeTeethRoot != null)
                {
                    RemoveDisposedObjects(_treeTeethRoot);
                }
            }

            bool rebuildTree = false;
            // Mask of reasons that change the tree's structure. A match against any of these bits
            // forces a rebuild instead of an in-place refresh.
            ToothChangedReason toothChangedReason = ToothChangedReason.VisibilityGroupNameChanged | ToothChangedReason.WasCopied | ToothChangedReason.IsComparisonValueChangedComparing | ToothChangedReason.DataUnloadedReason | ToothChangedReason.MissingConnectionDataLoadedReason;
            List<ViewerObject> m_ListRefreshCheckTreeStateOnly = new List<ViewerObject>();
            foreach (KeyValuePair<ViewerObject, ToothChangedReason> entry in m_List)
            {
                ViewerObject viewerObject = entry.Key;
                ToothChangedReason reason = entry.Value;
                bool wasUnloaded = (reason & ToothChangedReason.DataUnloadedReason) != 0;
                bool wasAdded = (reason & ToothChangedReason.MissingConnectionDataLoadedReason) != 0;
                if (wasAdded)
                {
                    // Removing before adding keeps exactly one subscription even if this object
                    // was already subscribed.
                    viewerObject.OnVisibilityChanged -= p_OnVisibilityChanged;
                    viewerObject.OnVisibilityChanged += p_OnVisibilityChanged;
                }
                else if (wasUnloaded)
                {
                    viewerObject.OnVisibilityChanged -= p_OnVisibilityChanged;
                }

                // Objects with a visibility group name live in the group tree. Example: a pending
                // reason of None, as queued by p_OnVisibilityChanged, lands in the refresh-only
                // list, whereas WasCopied sets rebuildTree.
                if (viewerObject.VisibilityGroupName != null)
                {
                    if ((reason & toothChangedReason) != 0)
                    {
                        rebuildTree = true;
                    }
                    else
                    {
                        m_ListRefreshCheckTreeStateOnly.Add(viewerObject);
                    }
                }
                else if ((reason & toothChangedReason) == 0)
                {
                    m_ListRefreshCheckTreeStateOnly.Add(viewerObject);
                    if (_hiddenList != null)
                    {
                        lock (_hiddenList)
                        {
                            ToothPartVisibilityView hiddenView = FindPartInTree(_hiddenList, viewerObject);
                            if (hiddenView != null && viewerObject.Visible)
                            {
                                _hiddenList.Remove(hiddenView);
                            }

                            if (hiddenView == null && !viewerObject.Visible)
                            {
                                // Tooth parts use the ToothPart constructor overload, and every
                                // other viewer object uses the plain one, in both hidden-list
                                // branches.
                                if (viewerObject is ToothPart)
                                {
                                    hiddenView = new ToothPartVisibilityView(viewerObject as ToothPart, true);
                                }
                                else
                                {
                                    hiddenView = new ToothPartVisibilityView(viewerObject);
                                }

                                _hiddenList.Add(hiddenView);
                            }
                        }
                    }
                }
                else
                {
                    lock (_hiddenList)
                    {
                        ToothPartVisibilityView toothPartVisibilityView = null;
                        if (!viewerObject.Visible && !wasUnloaded)
                        {
                            toothPartVisibilityView = FindPartInTree(_hiddenList, viewerObject);
                            if (toothPartVisibilityView == null)
                            {
                                ToothPartVisibilityView newHiddenView = null;
                                if (viewerObject is ToothPart)
                                {
                                    newHiddenView = new ToothPartVisibilityView(viewerObject as ToothPart, true);
                                }
                                else
                                {
                                    newHiddenView = new ToothPartVisibilityView(viewerObject);
                                }

                                _hiddenList.Add(newHiddenView);
                            }
                        }

                        // Looked up again because the branch above may just have added the node.
                        toothPartVisibilityView = FindPartInTree(_hiddenList, viewerObject);
                        if (wasUnloaded && toothPartVisibilityView != null)
                        {
                            _hiddenList.Remove(toothPartVisibilityView);
                        }
                    }

                    rebuildTree = true;
                }
            }

            // A rebuild already reflects every object's current state, so the refresh-only list is
            // skipped in that case.
            if (rebuildTree)
            {
                BuildTree();
                return;
            }

            // Each tree is locked separately while its nodes are refreshed.
            foreach (ViewerObject p in m_ListRefreshCheckTreeStateOnly)
            {
                if (_treeGroupRoot != null)
                {
                    lock (_treeGroupRoot)
                    {
                        UpdateCheckedStateInTree(p, _treeGroupRoot);
                    }
                }

                if (_treeTeethRoot != null)
                {
                    lock (_treeTeethRoot)
                    {
                        UpdateCheckedStateInTree(p, _treeTeethRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Post-order pruning pass that returns how many nodes were removed in the whole subtree. A
        /// child is removed if its part has been disposed, or if this pass emptied it and it has no
        /// ToothRestriction. Example: a group whose two children are both disposed reports 2 from
        /// its recursion, is left empty and is removed itself, so the parent returns 3.
        /// </summary>
        private int RemoveDisposedObjects(ToothPartVisibilityView m)
        {
            if (m == null)
            {
                return 0;
            }

            int removedCount = 0;
            List<ToothPartVisibilityView> toRemove = null;
            // Removals are collected and applied after the loop, because changing Children while
            // enumerating it would throw.
            foreach (ToothPartVisibilityView child in m.Children)
            {
                // Read before recursing, so the child's own state is judged separately from its
                // descendants.
                bool? partWasDefinedButIsNowDisposed = child.PartWasDefinedButIsNowDisposed;
                int childRemovedCount = RemoveDisposedObjects(child);
                removedCount += childRemovedCount;
                if (partWasDefinedButIsNowDisposed == true || (childRemovedCount > 0 && child.Children.Count == 0 && child.ToothRestriction == null))
                {
                    if (toRemove == null)
                    {
                        toRemove = new List<ToothPartVisibilityView>();
                    }

                    toRemove.Add(child);
                }
            }

            if (toRemove != null)
            {
                foreach (ToothPartVisibilityView item in toRemove)
                {
                    m.Children.Remove(item);
                }

                // The parent is notified once, after all its direct removals, and not once per
                // removed child.
                m.OnPropertiesChanged(false);
                return removedCount + toRemove.Count;
            }

            // No direct child was removed, but a deeper one was, so this node's aggregated
            // properties may still have changed.
            if (removedCount > 0)
            {
                m.OnPropertiesChanged(false);
            }

            return removedCount;
        }

        /// <summary>
        /// Forwards only plain changes, where WasAddedToViewer is null. Add and remove
        /// notifications are left to the add and remove handlers.
        /// </summary>
        private void catch_OnViewerObjectChangedEvent(ToothPartVisibilityView m, ViewerObject p, bool? WasAddedToViewer)
        {
            if (!WasAddedToViewer.HasValue)
            {
                p_OnVisibilityChanged(p);
            }
        }

        /// <summary>
        /// Queues a refresh for an object that belongs to a viewer, using reason None. An existing
        /// entry is left alone so that its reason bits, for example a pending unload, are not
        /// overwritten. Nothing is queued unless both the dictionary and the timer exist.
        /// </summary>
        private void p_OnVisibilityChanged(ViewerObject p)
        {
            if (p == null || p.Viewer == null)
            {
                return;
            }

            if (m_PendingViewerObjectIDUpdateList != null)
            {
                if (m_UpdateTimer != null)
                {
                    lock (m_PendingViewerObjectIDUpdateList)
                    {
                        if (!m_PendingViewerObjectIDUpdateList.ContainsKey(p.ViewerObjectID))
                        {
                            m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>(new WeakReferenceT<ViewerObject>(p), ToothChangedReason.None);
                        }
                    }

                    m_UpdateTimer.Start();
                }
            }
        }

        /// <summary>
        /// Handles a group name change either for a single ViewerObject sender or, when the sender
        /// is the Scene itself, for every object in the scene. The VisibilityGroupNameChanged bit
        /// is OR-ed into any reason already pending, so earlier bits survive.
        /// </summary>
        private void _scene_OnVisibilityGroupNameChanged(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (m_PendingViewerObjectIDUpdateList != null && m_UpdateTimer != null)
            {
                ToothChangedReason toothChangedReason = ToothChangedReason.None;
                if (sender is ViewerObject)
                {
                    ViewerObject viewerObject = sender as ViewerObject;
                    lock (m_PendingViewerObjectIDUpdateList)
                    {
                        bool alreadyPending = false;
                        // If the bit is already pending the entry stays as it is, but the timer is
                        // still started.
                        if (m_PendingViewerObjectIDUpdateList.ContainsKey(viewerObject.ViewerObjectID))
                        {
                            KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason> keyValuePair = m_PendingViewerObjectIDUpdateList[viewerObject.ViewerObjectID];
                            toothChangedReason = keyValuePair.Value;
                            alreadyPending = (toothChangedReason & ToothChangedReason.VisibilityGroupNameChanged) != 0;
                        }

                        if (!alreadyPending)
                        {
                            m_PendingViewerObjectIDUpdateList[viewerObject.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>(new WeakReferenceT<ViewerObject>(viewerObject), toothChangedReason | ToothChangedReason.VisibilityGroupNameChanged);
                        }

                        m_UpdateTimer.Start();
                    }
                }
                else if (Scene != null && object.ReferenceEquals(sender, Scene))
                {
                    lock (m_PendingViewerObjectIDUpdateList)
                    {
                        foreach (ViewerObject sceneObject in Scene.ViewerObjects)
                        {
                            toothChangedReason = ToothChangedReason.None;
                            // Short-circuit: when the ID is not pending, toothChangedReason stays
                            // None. Otherwise the pending reason is read into it and rewritten
                            // only if it lacks the group-name bit.
                            if (!m_PendingViewerObjectIDUpdateList.ContainsKey(sceneObject.ViewerObjectID) || ((toothChangedReason = m_PendingViewerObjectIDUpdateList[sceneObject.ViewerObjectID].Value) & ToothChangedReason.VisibilityGroupNameChanged) == 0)
                            {
                                m_PendingViewerObjectIDUpdateList[sceneObject.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>(new WeakReferenceT<ViewerObject>(sceneObject), toothChangedReason | ToothChangedReason.VisibilityGroupNameChanged);
                            }

                            m_UpdateTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Jaw part change handler; the queue is guarded by its lock. e.WasAdded selects the case:
        /// null means a plain change, which is queued only for comparison changes. False means
        /// unloaded: the reason is set to DataUnloadedReason and the handler unsubscribes. True
        /// means loaded: the reason is set to MissingConnectionDataLoadedReason.
        /// </summary>
        private void _jaw_OnToothPartChangedInAnyThread(object sender, ChangedEventArgs e)
        {
            if (e.Part == null)
            {
                return;
            }

            if (Jaw == null)
            {
                return;
            }

            ViewerObject viewerObject = e.Part;
            if (viewerObject == null)
            {
                return;
            }

            ToothChangedReason toothChangedReason = e.Reasons;
            if (!e.WasAdded.HasValue)
            {
                if ((toothChangedReason & ToothChangedReason.IsComparisonValueChangedComparing) == 0)
                {
                    return;
                }
            }
            else if (!e.WasAdded.Value)
            {
                // The load and unload bits are made mutually exclusive, so OnUpdateTimer
                // subscribes or unsubscribes in line with the latest event.
                toothChangedReason &= ~ToothChangedReason.MissingConnectionDataLoadedReason;
                toothChangedReason |= ToothChangedReason.DataUnloadedReason;
                try
                {
                    viewerObject.OnVisibilityChanged -= p_OnVisibilityChanged;
                }
                catch (Exception)
                {
                    // A failed unsubscribe is rethrown only while Viewer.CustomerID is 0.
                    // Otherwise it is swallowed and queuing continues.
                    if (DentalBaseDotNet.Viewer.CustomerID == 0)
                    {
                        throw new Exception("p.OnVisibilityChanged-=event");
                    }
                }
            }
            else
            {
                toothChangedReason &= ~ToothChangedReason.DataUnloadedReason;
                toothChangedReason |= ToothChangedReason.MissingConnectionDataLoadedReason;
            }

            if (m_PendingViewerObjectIDUpdateList != null && m_UpdateTimer != null)
            {
                lock (m_PendingViewerObjectIDUpdateList)
                {
                    if (m_PendingViewerObjectIDUpdateList.TryGetValue(viewerObject.ViewerObjectID, out var value))
                    {
                        ToothChangedReason pendingReason = value.Value;
                        // For add and remove events, pending load or unload bits are dropped so
                        // that the newest state wins. Example: pending DataUnloadedReason followed
                        // by WasAdded true leaves only MissingConnectionDataLoadedReason plus any
                        // other pending bits. For plain changes all pending bits are kept.
                        if (e.WasAdded.HasValue)
                        {
                            pendingReason &= ~(ToothChangedReason.MissingConnectionDataLoadedReason | ToothChangedReason.DataUnloadedReason);
                        }

                        toothChangedReason |= pendingReason;
                    }

                    m_PendingViewerObjectIDUpdateList[viewerObject.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>(new WeakReferenceT<ViewerObject>(viewerObject), toothChangedReason);
                    if (m_UpdateTimer != null)
                    {
                        m_UpdateTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Same queuing as the jaw handler for an explicit add or removal. Pending load and unload
        /// bits are always replaced by the new one, and other pending bits are kept.
        /// </summary>
        private void AddOrRemoveViewerObject(ViewerObject p, bool wasAdded)
        {
            if (p == null)
            {
                return;
            }

            // The unsubscribe happens right away for removals, while subscribing on add is left to
            // OnUpdateTimer.
            ToothChangedReason toothChangedReason = ((!wasAdded) ? ToothChangedReason.DataUnloadedReason : ToothChangedReason.MissingConnectionDataLoadedReason);
            if (!wasAdded)
            {
                try
                {
                    p.OnVisibilityChanged -= p_OnVisibilityChanged;
                }
                catch (Exception)
                {
                    if (DentalBaseDotNet.Viewer.CustomerID == 0)
                    {
                        throw new Exception("p.OnVisibilityChanged-=event");
                    }
                }
            }

            if (m_PendingViewerObjectIDUpdateList != null)
            {
                if (m_UpdateTimer != null)
                {
                    lock (m_PendingViewerObjectIDUpdateList)
                    {
                        if (m_PendingViewerObjectIDUpdateList.TryGetValue(p.ViewerObjectID, out var value))
                        {
                            ToothChangedReason pendingReason = value.Value;
                            pendingReason &= ~(ToothChangedReason.MissingConnectionDataLoadedReason | ToothChangedReason.DataUnloadedReason);
                            toothChangedReason |= pendingReason;
                        }

                        m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, ToothChangedReason>(new WeakReferenceT<ViewerObject>(p), toothChangedReason);
                        if (m_UpdateTimer != null)
                        {
                            m_UpdateTimer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches only the direct children of list and matches by reference, not by equality.
        /// Returns null when no child is bound to p.
        /// </summary>
        private ToothPartVisibilityView FindPartInTree(ToothPartVisibilityView list, ViewerObject p)
        {
            foreach (ToothPartVisibilityView item in (ICollection<ToothPartVisibilityView>)list)
            {
                if (object.ReferenceEquals(item.ViewerObject, p))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the show-all button label and the hidden expander in step with the hidden list.
        /// The expander is disabled and collapsed while the list is empty.
        /// </summary>
        private void _hiddenList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            showAll.Content = ((_hiddenList.Count > 0) ? "ShowAll" : "HideAll");
            hiddenExpander.IsEnabled = _hiddenList.Count > 0;
            if (_hiddenList.Count <= 0)
            {
                hiddenExpander.IsExpanded = false;
            }
        }

        /// <summary>
        /// Merges newTree into oldTree in place, so existing node instances are kept wherever
        /// possible. At each level, children are paired by the same ViewerObject reference and
        /// equal Name. Unpaired old children are removed, paired ones are merged recursively, and
        /// unpaired new children are moved into oldTree.
        /// </summary>
        public void UpdateTree(ToothPartVisibilityView oldTree, ToothPartVisibilityView newTree)
        {
            bool dataChangedEvent = false;
            List<ToothPartVisibilityView> removedViews = new List<ToothPartVisibilityView>();
            List<ToothPartVisibilityView> addedViews = new List<ToothPartVisibilityView>();
            Dictionary<ToothPartVisibilityView, ToothPartVisibilityView> matches = new Dictionary<ToothPartVisibilityView, ToothPartVisibilityView>();
            foreach (ToothPartVisibilityView oldView in (ICollection<ToothPartVisibilityView>)oldTree)
            {
                bool found = false;
                foreach (ToothPartVisibilityView newView in (ICollection<ToothPartVisibilityView>)newTree)
                {
                    // The first matching new view is taken. Matches are keyed by the new view so
                    // the second pass can spot the additions.
                    if (object.ReferenceEquals(newView.ViewerObject, oldView.ViewerObject) && newView.Name == oldView.Name)
                    {
                        matches[newView] = oldView;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    removedViews.Add(oldView);
                }
                else if (oldView.ViewerObject != null)
                {
                    // Matched nodes bound to an object are refreshed, because their checked or
                    // visible state may differ from when they were built.
                    oldView.OnPropertiesChanged(false);
                }
            }

            foreach (ToothPartVisibilityView newView in (ICollection<ToothPartVisibilityView>)newTree)
            {
                if (!matches.ContainsKey(newView))
                {
                    addedViews.Add(newView);
                }
            }

            // Removals come before recursion and additions, so the later steps work on the trimmed
            // child list.
            foreach (ToothPartVisibilityView removedView in removedViews)
            {
                dataChangedEvent = true;
                oldTree.Remove(removedView);
            }

            foreach (ToothPartVisibilityView key in matches.Keys)
            {
                UpdateTree(matches[key], key);
            }

            foreach (ToothPartVisibilityView addedView in addedViews)
            {
                dataChangedEvent = true;
                oldTree.Add(addedView);
                // Parent is reassigned because the node now belongs to oldTree rather than the
                // tree it was built in.
                addedView.Parent = oldTree;
                addedView.OnPropertiesChanged(true);
            }

            // Only the newly added top-level nodes are subscribed here. Matched nodes keep the
            // subscriptions they already had. Part is preferred, and ViewerObject is used as the
            // fallback.
            if (dataChangedEvent)
            {
                foreach (ToothPartVisibilityView addedView in addedViews)
                {
                    if (addedView.Part != null)
                    {
                        ((ViewerObject)addedView.Part).OnVisibilityChanged += p_OnVisibilityChanged;
                    }
                    else if (addedView.ViewerObject != null)
                    {
                        addedView.ViewerObject.OnVisibilityChanged += p_OnVisibilityChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload for a group without a hotkey.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc, ReconstructionTypeCollection rtc, string grpname, ToothPartVisibilityView addTo)
        {
            return AddGroup(jaw, tptc, rtc, grpname, addTo, Key.None);
        }

        /// <summary>
        /// Builds the group as usual, then gives each direct child whose part is added to the
        /// viewer the upper-only or lower-only hotkey. A part with IsUpper true gets
        /// hotkeyUpperOnly, else one with IsLower true gets hotkeyLowerOnly, and any other child
        /// keeps its hotkey unchanged. Returns null when no group was created.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc, ReconstructionTypeCollection rtc, string grpname, ToothPartVisibilityView addTo, Key hotkey, Key hotkeyUpperOnly, Key hotkeyLowerOnly)
        {
            ToothPartVisibilityView toothPartVisibilityView = AddGroup(jaw, tptc, rtc, grpname, addTo, hotkey);
            if (toothPartVisibilityView != null)
            {
                foreach (ToothPartVisibilityView item in (ICollection<ToothPartVisibilityView>)toothPartVisibilityView)
                {
                    if (item.Part != null)
                    {
                        if (((ViewerObject)item.Part).IsAddedToViewer && item.Part.IsUpper == true)
                        {
                            item.Hotkey = hotkeyUpperOnly;
                            continue;
                        }

                        if (((ViewerObject)item.Part).IsAddedToViewer)
                        {
                            if (item.Part.IsLower == true)
                            {
                                item.Hotkey = hotkeyLowerOnly;
                            }
                        }
                    }
                }
            }

            return toothPartVisibilityView;
        }

        /// <summary>
        /// Creates a group node under addTo and returns it, or null when it would be empty or a
        /// duplicate. tptc is recorded in _groups before those checks, so it is recorded even when
        /// null is returned. Throws if _groups has not been set up.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc, ReconstructionTypeCollection rtc, string grpname, ToothPartVisibilityView addTo, Key hotkey)
        {
            if (_groups == null)
            {
                throw new Exception("_groups not initialized in GroupSelector");
            }

            _groups.Add(tptc);
            int matchingPartCount = 0;
            // A part counts if it has no tooth, or if its tooth's reconstruction type is in rtc.
            // Example: with three parts of the given types, two of them on teeth whose type is
            // absent from rtc, the count is 1 and the group is created.
            foreach (ToothPart item in jaw.AllPartsOfTypes(tptc))
            {
                Tooth tooth = item.Tooth;
                if (tooth == null || (tooth != null && rtc.Contains(tooth.ReconstructionType)))
                {
                    matchingPartCount++;
                }
            }

            if (matchingPartCount == 0)
            {
                return null;
            }

            ToothPartVisibilityView toothPartVisibilityView = new ToothPartVisibilityView(jaw, tptc, rtc, grpname, hotkey, true, null);
            // With this setting on, a group of exactly one part type uses its first element's
            // background colour when none is set.
            if (tptc.Count == 1 && DentalData.Config.ApplicationSettings.GroupSelectorBackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroupForAllSingleToothPartGroupsByDefault)
            {
                toothPartVisibilityView.BackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroup = true;
            }

            if (toothPartVisibilityView.IsGroupSelectorShowPartNameOfSingleElementGroupAllowed(grpname, tptc, rtc, toothPartVisibilityView.Part))
            {
                // A single-element group with no child views takes its part type name as its
                // display name.
                if (toothPartVisibilityView.Count == 0 && toothPartVisibilityView.Part != null)
                {
                    toothPartVisibilityView.NameBeforeTranslation = toothPartVisibilityView.Part.PartType.ToString();
                }

                // A node with the same object and name already under addTo makes this one a
                // duplicate, so it is dropped before it is added or initialized.
                if (!string.IsNullOrEmpty(toothPartVisibilityView.Name) && toothPartVisibilityView.ViewerObject != null && addTo.Children.Any((ToothPartVisibilityView c) => object.ReferenceEquals(c.ViewerObject, toothPartVisibilityView.ViewerObject) && c.Name == toothPartVisibilityView.Name))
                {
                    return null;
                }
            }

            // The node is added to its parent first and initialized afterwards through
            // OnInitialize.
            addTo.Add(toothPartVisibilityView);
            toothPartVisibilityView.Initialize(OnInitialize);
            return toothPartVisibilityView;
        }
    }
}
