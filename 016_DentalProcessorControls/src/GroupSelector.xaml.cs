/*
 * Keeps the tooth-part visibility trees, hidden-part list and group nodes of this selector in step
 * with the scene. Change events for parts (visibility, visibility-group name, tooth-part changes,
 * add and remove) are folded into m_PendingViewerObjectIDUpdateList, keyed by viewer object ID and
 * holding a weak reference plus OR-ed change reasons, and each of these handlers starts
 * m_UpdateTimer. OnUpdateTimer drains that map under its lock, prunes disposed nodes, and either
 * rebuilds the trees or only refreshes checked states. UpdateTree merges a freshly built tree into
 * the existing one, and the AddGroup overloads create and attach group nodes. The pending map,
 * _hiddenList and both tree roots are each locked while they are touched.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler
    {
        #region PendingViewerObjectIDUpdateList
        /// <summary>
        /// Processes all changes batched since the last tick. Live entries are copied into jobs
        /// under the map's lock and the map is cleared, so handlers can keep queueing while the
        /// trees are updated. The timer is stopped only on a tick that finds no live job, so after
        /// real work it ticks once more and then stops.
        /// </summary>
        public void OnUpdateTimer(object sender, EventArgs args)
        {
            // Nothing has been queued if the map was never created.
            if (m_PendingViewerObjectIDUpdateList == null)
                return;

            var jobs = new List<KeyValuePair<ViewerObject, DentalData.ToothChangedReason>>();
            var foundDisposedObject = false;

            lock (m_PendingViewerObjectIDUpdateList)
            {
                foreach (var pair in m_PendingViewerObjectIDUpdateList.Values)
                {
                    // The target is null once the object has been collected.
                    var p = pair.Key.Target;

                    // Dead or disposed entries are not processed but trigger a pruning pass over
                    // the hidden list and both trees.
                    if (p == null || p.IsDisposedViewerObject)
                        foundDisposedObject = true;
                    else
                        jobs.Add(new KeyValuePair<ViewerObject, DentalData.ToothChangedReason>(p, pair.Value));
                }

                // Clearing inside the lock means any event arriving after this point lands in the
                // map for the next tick instead of being lost.
                m_PendingViewerObjectIDUpdateList.Clear();

                if (jobs.Count == 0)
                {
                    if (m_UpdateTimer != null)
                        m_UpdateTimer.Stop();

                    // With only disposed entries, processing still goes on so the pruning below
                    // runs.
                    if (!foundDisposedObject)
                        return;
                }
            }

            if (foundDisposedObject)
            {
                if (_hiddenList != null)
                    RemoveDisposedObjects(_hiddenList);

                if (_treeGroupRoot != null)
                    RemoveDisposedObjects(_treeGroupRoot);

                if (_treeTeethRoot != null)
                    RemoveDisposedObjects(_treeTeethRoot);
            }

            var rebuildTree = false;

            // A change in either of these modes since the last build forces a rebuild, even with
            // no jobs queued.
            var _SimultaneousUpperLowerModeling = _jaw != null ? _jaw.SimultaneousUpperLowerModelingOrOtherCasesWhereUpperAndLowerAreBothImportantForInteraction : false;
            var _IgnoreSelectedTeeth = IgnoreSelectedTeeth;
            if (_BuildTreeLast_IgnoreSelectedTeeth != _IgnoreSelectedTeeth)
                rebuildTree = true;
            if (_BuildTreeLast_Jaw_SimultaneousUpperLowerModeling != _SimultaneousUpperLowerModeling)
                rebuildTree = true;

            // Reasons that change the tree's structure or appearance. A job with none of these
            // bits, such as the reason 0 queued by p_OnVisibilityChanged, is treated as a pure
            // visibility change.
            var otherChanges = DentalData.ToothChangedReason.PartAddedToViewer |
                    DentalData.ToothChangedReason.PartRemovedFromViewer |
                    DentalData.ToothChangedReason.PartTransparencyChanged |
                    DentalData.ToothChangedReason.PartColorChanged |
                    DentalData.ToothChangedReason.VisibilityGroupNameChanged;
            // Collects objects that only need their checked state refreshed. The list is used only
            // when no full rebuild is decided.
            var jobsThatWillTriggerFullTreeRebuild = new List<ViewerObject>();
            foreach (var kvp in jobs)
            {
                var p = kvp.Key;
                var part = p as ToothPart;				

                var wasRemovedFromViewer = (kvp.Value & DentalData.ToothChangedReason.PartRemovedFromViewer) == DentalData.ToothChangedReason.PartRemovedFromViewer;
                var wasAddedToViewer = (kvp.Value & DentalData.ToothChangedReason.PartAddedToViewer) == DentalData.ToothChangedReason.PartAddedToViewer;

                if (wasAddedToViewer)
                {
                    // Removing before adding keeps exactly one subscription even if the same
                    // object is reported as added twice.
                    p.OnVisibilityChanged -= p_OnVisibilityChanged;
                    p.OnVisibilityChanged += p_OnVisibilityChanged;
                }
                else
                {
                    if (wasRemovedFromViewer)
                        p.OnVisibilityChanged -= p_OnVisibilityChanged;
                }

                #region _BuildTreeLast_TeethWhereAreNoRestorationsPlanned
                if (wasAddedToViewer || wasRemovedFromViewer)
                {
                    // Applies only when the setting has no value and the last build recorded one.
                    // Adding a segmented tooth part after a build that recorded false, or removing
                    // one after a build that recorded true, resets the value to null and forces a
                    // rebuild. The continue skips the hidden-list work for that object.
                    if (!Config.ApplicationSettings.GroupSelectorShowTeethWhereAreNoRestorationsPlanned.HasValue &&
                        _BuildTreeLast_TeethWhereAreNoRestorationsPlanned.HasValue &&
                        part != null &&
                        (ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth).Contains(part.PartType))
                    {
                        if (wasAddedToViewer && _BuildTreeLast_TeethWhereAreNoRestorationsPlanned == false)
                        {
                            _BuildTreeLast_TeethWhereAreNoRestorationsPlanned = null;
                            rebuildTree = true;
                            continue;
                        }
                        else if (wasRemovedFromViewer && _BuildTreeLast_TeethWhereAreNoRestorationsPlanned == true)
                        {
                            _BuildTreeLast_TeethWhereAreNoRestorationsPlanned = null; ;
                            rebuildTree = true;
                            continue;
                        }
                    }
                }
                #endregion
                // A standardized dimension change can alter the tree layout, so it always
                // rebuilds.
                if ((kvp.Value & DentalData.ToothChangedReason.StandardizedPartDimensionChanged) == DentalData.ToothChangedReason.StandardizedPartDimensionChanged)
                {
                    rebuildTree = true;
                    continue;
                }

                // Objects in a visibility group skip the hidden list. Any structural bit rebuilds
                // the tree; otherwise only the checked state is refreshed.
                if (p.VisibilityGroupName != null)
                {
                    if ((kvp.Value & otherChanges) != 0)
                        rebuildTree = true;
                    else
                        jobsThatWillTriggerFullTreeRebuild.Add(p);
                    continue;
                }

                // Pure visibility change: keep the hidden list in step. A visible object that is
                // listed is taken out, and a hidden object that is not listed gets a new view
                // node. ToothPart instances use the two-argument constructor.
                if ((kvp.Value & otherChanges) == 0)
                {
                    jobsThatWillTriggerFullTreeRebuild.Add(p);
                    //Hidden Objects who are Composite Parts may need to be properly included in the Tree
                    if (_hiddenList != null)
                    {
                        lock (_hiddenList)
                        {
                            var partFinden = FindPartInTree(_hiddenList, p);
                            if (partFinden != null && p.Visible)
                                _hiddenList.Remove(partFinden);
                            if (partFinden == null && !p.Visible)
                            {
                                if (p is ToothPart)
                                    partFinden = new ToothPartVisibilityView(p as ToothPart, true) { GroupSelectorSupportTreatmentOptionFocusMode = GroupSelectorSupportTreatmentOptionFocusMode };
                                else
                                    partFinden = new ToothPartVisibilityView(p) { GroupSelectorSupportTreatmentOptionFocusMode = GroupSelectorSupportTreatmentOptionFocusMode };
                                _hiddenList.Add(partFinden);
                            }
                        }
                    }
                }
                else
                {
                    // Structural change: a hidden object that is not being removed is ensured in
                    // the hidden list, and an object removed from the viewer is dropped from it.
                    // The tree is always rebuilt afterwards.
                    lock (_hiddenList)
                    {
                        ToothPartVisibilityView partInTree = null;
                        if (!p.Visible && !wasRemovedFromViewer)
                        {
                            partInTree = FindPartInTree(_hiddenList, p);
                            if (partInTree == null)
                            {
                                ToothPartVisibilityView partView = null;
                                if (p is ToothPart)
                                    partView = new ToothPartVisibilityView(p as ToothPart, true) { GroupSelectorSupportTreatmentOptionFocusMode = GroupSelectorSupportTreatmentOptionFocusMode };
                                else
                                    partView = new ToothPartVisibilityView(p) { GroupSelectorSupportTreatmentOptionFocusMode = GroupSelectorSupportTreatmentOptionFocusMode };
                                _hiddenList.Add(partView);
                            }
                        }
                        // Looked up again so that an entry added just above is also found.
                        partInTree = FindPartInTree(_hiddenList, p);
                        if ((wasRemovedFromViewer) && partInTree != null)
                            _hiddenList.Remove(partInTree);
                    }
                    rebuildTree = true;
                }
            }

            
            // One rebuild covers every job. Otherwise each collected object is only re-checked in
            // both trees, under each root's lock.
            if (rebuildTree)
                BuildTree();
            else
            {
                foreach (var item in jobsThatWillTriggerFullTreeRebuild)
                {
                    if (_treeGroupRoot != null)
                    {
                        lock (_treeGroupRoot)
                            UpdateCheckedStateInTree(item, _treeGroupRoot);
                    }
                    if (_treeTeethRoot != null)
                    {
                        lock (_treeTeethRoot)
                            UpdateCheckedStateInTree(item, _treeTeethRoot);
                    }
                }

                ShowHideAllButtonUpdateContentAndState(true);
            }
        }

        /// <summary>
        /// Recursively removes nodes whose part is now disposed, and returns how many nodes were
        /// removed at every depth. A child is also dropped when its subtree lost nodes and it is
        /// left empty with no ToothRestriction. Example: a group with two disposed children removes
        /// both (2), then the empty group itself is removed by its parent, so the root returns 3.
        /// </summary>
        int RemoveDisposedObjects(ToothPartVisibilityView m)
        {
            if (m == null)
                return 0;
            int disposedObjectsRemoved = 0;
            List<ToothPartVisibilityView> toRemove = null;

            foreach (var c in m.Children)
            {
                // Read before recursing, since the recursion changes this child's Children.
                bool? ViewerObjectWasDefinedButIsNowDisposed = c.PartWasDefinedButIsNowDisposed;
                var childDisposedObjectsRemoved = RemoveDisposedObjects(c);
                disposedObjectsRemoved += childDisposedObjectsRemoved;
                // Removals are collected first because Children cannot be changed while it is
                // being enumerated.
                if (ViewerObjectWasDefinedButIsNowDisposed == true ||
                    (childDisposedObjectsRemoved > 0 && c.Children.Count == 0 && c.ToothRestriction == null))
                {
                    if (toRemove == null)
                        toRemove = new List<ToothPartVisibilityView>(); ;
                    toRemove.Add(c);
                }
            }

            if (toRemove != null)
            {
                foreach (var c in toRemove)
                    m.Children.Remove(c);

                // The parent is notified once after all direct removals.
                m.OnPropertiesChanged(false);

                return disposedObjectsRemoved + toRemove.Count;
            }
            else
            {
                // Only deeper nodes changed here, but this node is still notified so it can
                // reflect its changed subtree.
                if (disposedObjectsRemoved > 0)
                    m.OnPropertiesChanged(false);
            }

            return disposedObjectsRemoved;
        }

        #endregion
        /// <summary>
        /// Only events that are neither an add nor a remove (WasAddedToViewer null) are forwarded,
        /// as plain visibility changes.
        /// </summary>
        void catch_OnViewerObjectChangedEvent(ToothPartVisibilityView m, ViewerObject p, bool? WasAddedToViewer)
        {
            if(WasAddedToViewer == null)
                p_OnVisibilityChanged(p);
        }

        /// <summary>
        /// Queues a pure visibility update with reason 0. An existing entry is left alone, so
        /// reasons already queued for that object are kept. Objects not attached to a viewer are
        /// ignored.
        /// </summary>
        void p_OnVisibilityChanged(ViewerObject p)
        {
            if (p == null || p.Viewer == null)
                return;

            if (m_PendingViewerObjectIDUpdateList == null || m_UpdateTimer == null)
                return;

            lock (m_PendingViewerObjectIDUpdateList)
            {
                if (!m_PendingViewerObjectIDUpdateList.ContainsKey(p.ViewerObjectID))
                    m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] =
                        new KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason>(new WeakReferenceT<ViewerObject>(p), (DentalData.ToothChangedReason)0);

                m_UpdateTimer.Start();
            }
        }

        /// <summary>
        /// The sender is either one ViewerObject or the Scene itself. In the Scene case every
        /// object in Scene.ViewerObjects is queued.
        /// </summary>
        void _scene_OnVisibilityGroupNameChanged(object sender, EventArgs e)
        {
            if (sender == null)
                return;

            if (m_PendingViewerObjectIDUpdateList == null || m_UpdateTimer == null)
                return;

            var old_DentalData_ToothChangedReason = (DentalData.ToothChangedReason)(0);
            if (sender is ViewerObject)
            {
                var p = sender as ViewerObject;
                lock (m_PendingViewerObjectIDUpdateList)
                {
                    // The assignment inside the condition runs only when the key exists, so
                    // old_DentalData_ToothChangedReason stays 0 for new entries. Example: a
                    // pending PartColorChanged becomes PartColorChanged |
                    // VisibilityGroupNameChanged, while an entry that already has the bit is left
                    // untouched.
                    if (!m_PendingViewerObjectIDUpdateList.ContainsKey(p.ViewerObjectID) ||
                                    (((old_DentalData_ToothChangedReason = m_PendingViewerObjectIDUpdateList[p.ViewerObjectID].Value)
                                             & DentalData.ToothChangedReason.VisibilityGroupNameChanged) == 0))
                        m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason>
                                                                     (new WeakReferenceT<ViewerObject>(p),
                                                                      old_DentalData_ToothChangedReason | DentalData.ToothChangedReason.VisibilityGroupNameChanged);

                    m_UpdateTimer.Start();
                }
            }
            else if (Scene != null && ReferenceEquals(sender, Scene))
            {
                lock (m_PendingViewerObjectIDUpdateList)
                {
                    foreach (var p in Scene.ViewerObjects)
                    {
                        // Reset for each object so the previous object's reasons are not merged
                        // into this one.
                        old_DentalData_ToothChangedReason = (DentalData.ToothChangedReason)(0);
                        if (!m_PendingViewerObjectIDUpdateList.ContainsKey(p.ViewerObjectID) ||
                                    (((old_DentalData_ToothChangedReason = m_PendingViewerObjectIDUpdateList[p.ViewerObjectID].Value)
                                             & DentalData.ToothChangedReason.VisibilityGroupNameChanged) == 0))
                            m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] =
                                new KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason>
                                                                     (new WeakReferenceT<ViewerObject>(p), old_DentalData_ToothChangedReason | DentalData.ToothChangedReason.VisibilityGroupNameChanged);

                        m_UpdateTimer.Start();
                    }
                    return ;
                }
            }
        }

        /// <summary>
        /// Queues tooth-part changes using the same map lock as the other producers. Events that
        /// are not adds or removes are queued only when the transparency changed. Adds and removes
        /// are normalized so exactly one of the two add/remove bits is set.
        /// </summary>
        void _jaw_OnToothPartChangedInAnyThread(object sender, DentalData.ChangedEventArgs e)
        {
            if (e.Part == null) return;
            if (Jaw == null) return;

            var p = (ViewerObject)e.Part;
            if (p == null) return;

            var reason = e.Reasons;
            if (e.WasAdded == null)
            {
                if ((reason & DentalData.ToothChangedReason.PartTransparencyChanged) == 0)
                    return;
            }
            else if (!e.WasAdded.Value)
            {
                reason &= ~DentalData.ToothChangedReason.PartAddedToViewer;
                reason |= DentalData.ToothChangedReason.PartRemovedFromViewer;
                // A failed unsubscribe is rethrown only when Viewer.CustomerID is 0; otherwise it
                // is swallowed.
                try
                {
                    p.OnVisibilityChanged -= p_OnVisibilityChanged;
                }
                catch (Exception)
                {
                    if (Viewer.CustomerID == 0)
                        throw new Exception("p.OnVisibilityChanged-=event");
                }
            }
            else
            {
                reason &= ~DentalData.ToothChangedReason.PartRemovedFromViewer;
                reason |= DentalData.ToothChangedReason.PartAddedToViewer;
            }

            if (m_PendingViewerObjectIDUpdateList == null || m_UpdateTimer == null)
                return;
            lock (m_PendingViewerObjectIDUpdateList)
            {
                KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason> oldEventInfo;
                // Reasons merge with the pending entry. For an add or remove, the earlier
                // add/remove bits are dropped so the latest one wins. Example: a pending
                // PartAddedToViewer | PartColorChanged followed by a removal becomes
                // PartRemovedFromViewer | PartColorChanged.
                if (m_PendingViewerObjectIDUpdateList.TryGetValue(p.ViewerObjectID, out oldEventInfo))
                {
                    DentalData.ToothChangedReason lastReason = oldEventInfo.Value;
                    if (e.WasAdded != null)
                        lastReason &= ~(DentalData.ToothChangedReason.PartRemovedFromViewer | DentalData.ToothChangedReason.PartAddedToViewer);
                    reason |= lastReason;
                }
                // The weak reference is refreshed on every write, so the entry always points at
                // the object from the latest event.
                m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason>(
                    new WeakReferenceT<ViewerObject>(p), reason);

                if (m_UpdateTimer != null)
                    m_UpdateTimer.Start();
            }
        }

        /// <summary>
        /// Same merge rules as _jaw_OnToothPartChangedInAnyThread, but the call is always an add or
        /// a remove, so earlier add/remove bits are always replaced.
        /// </summary>
        void AddOrRemoveViewerObject(ViewerObject p, bool wasAdded)
        {
            if (p == null)
                return;

            var reason = wasAdded ? DentalData.ToothChangedReason.PartAddedToViewer : DentalData.ToothChangedReason.PartRemovedFromViewer;
            if (!wasAdded)
            {
                try
                {
                    p.OnVisibilityChanged -= p_OnVisibilityChanged;
                }
                catch (Exception)
                {
                    if (Viewer.CustomerID == 0)
                        throw new Exception("p.OnVisibilityChanged-=event");
                }
            }
            
            if (m_PendingViewerObjectIDUpdateList == null || m_UpdateTimer == null)
                return;
            lock (m_PendingViewerObjectIDUpdateList)
            {
                KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason> oldEventInfo;
                if (m_PendingViewerObjectIDUpdateList.TryGetValue(p.ViewerObjectID, out oldEventInfo))
                {
                    DentalData.ToothChangedReason lastReason = oldEventInfo.Value;
                    lastReason &= ~(DentalData.ToothChangedReason.PartRemovedFromViewer | DentalData.ToothChangedReason.PartAddedToViewer);
                    reason |= lastReason;
                }
                m_PendingViewerObjectIDUpdateList[p.ViewerObjectID] = new KeyValuePair<WeakReferenceT<ViewerObject>, DentalData.ToothChangedReason>(
                    new WeakReferenceT<ViewerObject>(p), reason);

                if (m_UpdateTimer != null)
                    m_UpdateTimer.Start();
            }
        }

        #region handle _treeTeethRoot + _treeGroupRoot when _scene.ViewerObjects changes!

        /// <summary>
        /// Searches only the direct children of list, by reference. Nested nodes are not found.
        /// </summary>
        private ToothPartVisibilityView FindPartInTree(ToothPartVisibilityView list, ViewerObject p)
        {
            foreach (var r in list)
            {
                if (ReferenceEquals(r.ViewerObject, p))
                    return r;
            }
            return null;
        }

        /// <summary>
        /// The hidden expander can be used only while hidden items exist, and it collapses when the
        /// list becomes empty.
        /// </summary>
        void _hiddenList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            hiddenExpander.IsEnabled = _hiddenList.Count > 0;
            if (_hiddenList.Count <= 0)
                hiddenExpander.IsExpanded = false;
        }

        #endregion
        /// <summary>
        /// Merges newTree into oldTree without replacing matched nodes. Nodes match when they share
        /// the same ViewerObject reference and an equal Name. Unmatched old nodes are removed,
        /// matched pairs are merged recursively, and unmatched new nodes are moved under oldTree.
        /// The search compares every pair of old and new children.
        /// </summary>
        public void UpdateTree(ToothPartVisibilityView oldTree, ToothPartVisibilityView newTree)
        {
            bool bRootChanged = false;

            var RemovePositions = new List<ToothPartVisibilityView>();
            var AddPositions = new List<ToothPartVisibilityView>();
            var MatchingPositions = new Dictionary<ToothPartVisibilityView, ToothPartVisibilityView>();
            foreach (ToothPartVisibilityView m in oldTree)
            {
                bool bFound = false;
                foreach (ToothPartVisibilityView p in newTree)
                {
                    if (ReferenceEquals(p.ViewerObject, m.ViewerObject) && p.Name == m.Name)
                    {
                        // Keyed by the new node, so each new node maps to the old node it merges
                        // into.
                        MatchingPositions[p] = m;
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                    RemovePositions.Add(m);
                else if (m.ViewerObject != null)
                    m.OnPropertiesChanged(false);
            }

            foreach (var p in newTree)
                if (!MatchingPositions.ContainsKey(p))
                    AddPositions.Add(p);

            foreach (var p in RemovePositions)
            {
                bRootChanged = true;
                oldTree.Remove(p);
            }
            // oldTree is notified after removals and before the recursive merges and additions.
            oldTree.OnPropertiesChanged(true);

            foreach (var p in MatchingPositions.Keys)
            {
                // The old node survives and takes the children of its new counterpart.
                UpdateTree(MatchingPositions[p], p);
            }

            foreach (var p in AddPositions)
            {
                bRootChanged = true;
                oldTree.Add(p);
                // Parent must point at oldTree because the node came from a different tree.
                p.Parent = oldTree;
                p.OnPropertiesChanged(true);
            }

            // Subscribes visibility changes only for the top-level nodes added here. Part is
            // preferred over ViewerObject when a node has both.
            if (bRootChanged)
            {
                foreach (var p in AddPositions)
                {
                    if (p.Part != null)
                        ((ViewerObject)p.Part).OnVisibilityChanged += p_OnVisibilityChanged;
                    else if (p.ViewerObject != null)
                        p.ViewerObject.OnVisibilityChanged += p_OnVisibilityChanged;
                }
            }
        }

        /// <summary>
        /// Creates a group with no hotkey.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc, ReconstructionTypeCollection rtc, string grpname, ToothPartVisibilityView addTo)
        {
            return AddGroup(jaw, tptc, rtc, grpname, addTo, Key.None);
        }
        /// <summary>
        /// Builds the group, then gives each child with a part in the viewer a jaw-specific hotkey:
        /// upper parts get hotkeyUpperOnly and lower parts get hotkeyLowerOnly. The continue makes
        /// a part flagged as both upper and lower take the upper key. Other children keep their
        /// existing hotkey.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc, ReconstructionTypeCollection rtc, 
            string grpname, ToothPartVisibilityView addTo,
            Key hotkey, Key hotkeyUpperOnly, Key hotkeyLowerOnly, ModifierKeys hotkey_modifierKeys = 0)
        {
            var grp = AddGroup(jaw, tptc, rtc, grpname, addTo, hotkey, hotkey_modifierKeys);

            if (grp != null)
            {
                foreach (var p in grp)
                {
                    if (p.Part != null)
                    {
                        if (((ViewerObject)(p.Part)).IsAddedToViewer && p.Part.IsUpper==true)
                        {
                            p.Hotkey = hotkeyUpperOnly;
                            p.HotkeyModifierKeys = hotkey_modifierKeys;
                            continue;
                        }
                        if (((ViewerObject)(p.Part)).IsAddedToViewer && p.Part.IsLower == true)
                        {
                            p.Hotkey = hotkeyLowerOnly;
                            p.HotkeyModifierKeys = hotkey_modifierKeys;
                        }
                    }
                }
            }
            return grp;
        }
		
        /// <summary>
        /// Registers tptc in _groups even when no node ends up being created. It counts the parts
        /// the filter does not reject (null counts as include) whose tooth is null or has a
        /// reconstruction type in rtc, and returns null when none qualify.
        /// </summary>
        private ToothPartVisibilityView AddGroup(Jaw jaw, ToothPartTypeCollection tptc,
         ReconstructionTypeCollection rtc, string grpname, ToothPartVisibilityView addTo,
            Key hotkey, ModifierKeys hotkey_modifierKeys = 0)
        {
            if (_groups == null)
                throw new Exception("_groups not initialized in GroupSelector");

            _groups.Add(tptc);
            int count = 0;
            foreach (var p in jaw.AllPartsOfTypes(tptc))
            {
                bool? bTemp = IncludeGroupPartFilterFunction(null, p);
                if (bTemp == null || bTemp == true)
                {
                    var tooth = p.Tooth;
                    if (tooth == null || (tooth != null && rtc.Contains(tooth.ReconstructionType)))
                        count++;
                }
            }

            if (count == 0)
                return null;
            var groupRoot = new ToothPartVisibilityView(jaw, tptc, rtc, grpname, hotkey, true, null, IncludeGroupPartFilterFunction) { GroupSelectorSupportTreatmentOptionFocusMode = GroupSelectorSupportTreatmentOptionFocusMode };
            groupRoot.HotkeyModifierKeys = hotkey_modifierKeys;
            // Single-type groups may, by configuration, take their background from the first
            // element.
            if (tptc.Count == 1 && Config.ApplicationSettings.GroupSelectorBackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroupForAllSingleToothPartGroupsByDefault)
                groupRoot.BackgroundBruchColorMissingThenAlwaysUseFirstElementOfGroup = true;

            // When the single-element name is allowed, a childless group with a part is named
            // after its part type. A group that would duplicate a sibling with the same
            // ViewerObject and Name is not added, and null is returned.
            if(groupRoot.IsGroupSelectorShowPartNameOfSingleElementGroupAllowed(grpname, tptc, rtc, groupRoot.Part))
            {
                if (groupRoot.Count == 0 && groupRoot.Part != null)
                    groupRoot.NameBeforeTranslation = groupRoot.Part.PartType.ToString();
                if (!string.IsNullOrEmpty(groupRoot.Name) && groupRoot.ViewerObject != null && addTo.Children.Any(c => ReferenceEquals(c.ViewerObject, groupRoot.ViewerObject) && c.Name == groupRoot.Name))
                    return null;
            }
            addTo.Add(groupRoot);
            // Initialize runs only after the node is attached to addTo.
            groupRoot.Initialize(OnInitialize);

            return groupRoot;
        }
    }
}
