/*
 * Hosts the editors for reference directions and reference planes used in implant planning, backed
 * by a processor that is set through Processor. PrepareControlAction has to run first: it prepares
 * the processor, hooks double clicks on the primary scene and on every opened implant planning
 * view, and also hooks views opened later. A double click selects the first hit reference object
 * and switches to the matching editor, and switching clears the other editor's selection. A
 * successful accept finalizes the processor; a successful accept and any reject both end in
 * ShutDownImplantProcessorControl, which undoes the event hooks, disposes both editors and
 * disposes reference objects that are not attached to any tooth.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning;
using DentalData;
using DentalData.ImplantPlanning;
using DentalBaseDotNet;
using DentalProcessors;
using System.Windows.Markup;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for DefineReferenceObjectsForImplantPlanningProcessorControl.xaml
    /// </summary>
    public partial class DefineReferenceObjectsForImplantPlanningProcessorControl : ImplantPlanningProcessorControlBase
    {
        public enum ReferenceObjectEnum
        {
            ReferenceDirection,
            ReferencePlane
        }

        /// <summary>
        /// The processor.
        /// </summary>
        private DefineReferenceObjectsForImplantPlanningProcessor m_processor = null;

        /// <summary>
        /// The currently used processor.
        /// </summary>
        public override IProcessor Processor
        {
            get { return this.m_processor; }
            // The cast throws InvalidCastException for any other processor type; null is stored as
            // is.
            set { this.m_processor = (DefineReferenceObjectsForImplantPlanningProcessor)value; }
        }

        /// <summary>
        /// The default invisible tooth parts when the control is loaded.
        /// </summary>
        public override ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                ToothPartTypeCollection ret = new ToothPartTypeCollection();
                // Every tooth part type not listed in DefaultVisibleToothParts is hidden, so the
                // two sets together cover ToothPartTypeCollection.All.
                ret.AddRange(ToothPartTypeCollection.All.Minus(this.DefaultVisibleToothParts));
                return ret;
            }
        }

        /// <summary>
        /// The default visible viewer objects when the control is loaded.
        /// </summary>
        public override List<Type> DefaultVisibleViewerObjects
        {
            get { return new List<Type>(); }
        }

        /// <summary>
        /// The default invisible viewer objects when the control is loaded.
        /// </summary>
        public override List<Type> DefaultInvisibleViewerObjects
        {
            // A new list is built on each get, so a caller that changes it does not affect later
            // calls.
            get { return new List<Type>() { typeof(DicomScan), typeof(SplineCurveDrawingInterface), typeof(TextObject) }; }
        }

        private ReferenceObjectEnum _selectedReferenceObject;

        public ReferenceObjectEnum SelectedReferenceObject
        {
            get { return _selectedReferenceObject; }
            set
            {
                _selectedReferenceObject = value;
                // Bindings see the change because the control is its own DataContext.
                RaisePropertyChanged("SelectedReferenceObject");
            }
        }

        public override bool AllowSaveSceneInCurrentState
        {
            // Saving the scene is allowed only while no processor is assigned, that is, outside an
            // active editing step.
            get { return this.Processor == null; }
        }

        public DefineReferenceObjectsForImplantPlanningProcessorControl()
        {
            this.InitializeComponent();

            this.DataContext = this;

            DentalConfig.VisualTreeConfigurator.Walk(this);
        }

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();

            // m_processor must already be assigned through Processor, or this call throws a
            // NullReferenceException.
            this.m_processor.PrepareAction();

            // Double clicks on the primary scene and on all opened implant planning views select the hit reference object
            ImplantPlanningHelper.ScenePrimary.MouseDoubleClick += ScenePrimary_MouseDoubleClick;

            foreach (ImplantPlanningView view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                view.SceneSecondary.MouseDoubleClick += ScenePrimary_MouseDoubleClick;
            }

            // Views opened after this point are subscribed through this event.
            ImplantPlanningHelper.OpenImplantPlanningViewEvent += ImplantPlanningHelper_OpenImplantPlanningViewEvent;

            // Setting IsChecked does not raise Click, so only the button state changes here.
            this.btnDirection.IsChecked = true;
        }

        private void ImplantPlanningHelper_OpenImplantPlanningViewEvent(object sender, ImplantPlanningEventArgs e)
        {
            // Make sure every opened view is subscribed exactly once
            foreach (ImplantPlanningView view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                // Removing before adding leaves exactly one subscription per view, because
                // removing a handler that was never added does nothing; views subscribed in
                // PrepareControlAction are not subscribed twice.
                view.SceneSecondary.MouseDoubleClick -= this.ScenePrimary_MouseDoubleClick;
                view.SceneSecondary.MouseDoubleClick += this.ScenePrimary_MouseDoubleClick;
            }
        }

        private void ScenePrimary_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Scene scene = sender as Scene;
            // For the primary scene this may give null, and the hit objects are then used as they
            // are.
            ImplantPlanningView view = ImplantPlanningHelper.GetImplantPlanningView(scene);

            // Hits are examined in the order castRay returns them, and the first reference object
            // found wins.
            List<ObjectPartInfo> hitObjects = scene.castRay(scene.MouseRay, false, false, true, double.MinValue, double.MaxValue);
            for (int i = 0; i < hitObjects.Count; i++)
            {
                ToothPart hitToothPart = hitObjects[i].ViewerObject as ToothPart;

                if (view != null)
                {
                    // Inside a planning view a hit object is mapped to its primary counterpart, so
                    // the PartType check runs on the object that the editors work on.
                    ViewerObject primaryObject = view.GetPrimary(hitObjects[i].ViewerObject);
                    if (primaryObject != null)
                    {
                        hitToothPart = primaryObject as ToothPart;
                    }
                }

                if (hitToothPart != null && hitToothPart.PartType == ToothPartType.REFERENCE_OBJECT_DIRECTION)
                {
                    // The click handler is called by hand because setting IsChecked does not raise
                    // Click. It cancels any point placement in the plane editor and clears its
                    // selection before the direction is assigned.
                    this.btnDirection.IsChecked = true;
                    ReferenceDirectionButton_OnClick(null, null);
                    this.defineReferenceDirection.CurrentDirectionObject = hitToothPart as ImplantPlanningReferenceDirectionObject;
                    break;
                }
                else if (hitToothPart != null && hitToothPart.PartType == ToothPartType.REFERENCE_OBJECT_PLANE)
                {
                    // Same pattern as for directions: the direction editor is cancelled and
                    // cleared first, then the plane is assigned.
                    this.btnPlane.IsChecked = true;
                    ReferencePlaneButton_OnClick(null, null);
                    this.defineReferencePlane.CurrentPlaneObject = hitToothPart as ImplantPlanningGeneralReferencePlane;
                    break;
                }
            }
        }

        public override async Task<bool> AcceptAsync()
        {
            bool ret = await base.AcceptAsync();

            // The processor is finalized and the control shut down only when the base accept
            // succeeds; on failure the control stays active.
            if (ret == true)
            {
                this.m_processor.FinalizeAction();

                // Remove transparency of all other jaws
                ShutDownImplantProcessorControl();

                return true;
            }
            else
            {
                return false;
            }
        }

        public override async Task<bool> RejectAsync()
        {
            // The base result is ignored, so rejecting always shuts the control down and reports
            // success.
            await base.RejectAsync();

            // Remove transparency of all other jaws, since we don't need it anymore
            ShutDownImplantProcessorControl();

            return true;
        }

        protected override void ShutDownImplantProcessorControl()
        {
            base.ShutDownImplantProcessorControl();

            RestoreVisibilityFlags();
            RestoreTransparencyAndMouseColliderFlag();

            defineReferenceDirection.Dispose();
            defineReferencePlane.Dispose();

            // Unhooks every handler added in PrepareControlAction and by the open-view event, so
            // later double clicks no longer reach this control.
            ImplantPlanningHelper.ScenePrimary.MouseDoubleClick -= ScenePrimary_MouseDoubleClick;

            foreach (ImplantPlanningView view in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                view.SceneSecondary.MouseDoubleClick -= ScenePrimary_MouseDoubleClick;
            }

            ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelper_OpenImplantPlanningViewEvent;

            // Remove reference objects that aren't connected to a tooth (those are not dta created for saving reference objects), so we don't have to save them
            List<ToothPart> referenceObjectInterfaces = new List<ToothPart>();

            // Candidates come both from the jaw's parts and from the implant planning data lists,
            // for directions and for planes.
            referenceObjectInterfaces.AddRange(ImplantPlanningHelper.Jaw.AllPartsOfType(ToothPartType.REFERENCE_OBJECT_DIRECTION));
            referenceObjectInterfaces.AddRange(ImplantPlanningHelper.Jaw.ImplantPlanningData.ReferenceDirectionObjects);
      
            referenceObjectInterfaces.AddRange(ImplantPlanningHelper.Jaw.AllPartsOfType(ToothPartType.REFERENCE_OBJECT_PLANE));
            referenceObjectInterfaces.AddRange(ImplantPlanningHelper.Jaw.ImplantPlanningData.GeneralReferencePlaneObjects);

            foreach (ToothPart objectToothPart in referenceObjectInterfaces)
            {
                // A part whose Teeth is null or empty is treated as unattached and is disposed, so
                // it is not saved.
                if (objectToothPart.Teeth == null || objectToothPart.Teeth.Count == 0)
                {
                    objectToothPart.Dispose();
                }
            }

            // Disposed entries are pruned from the data lists, so that afterwards these lists hold
            // only objects attached to at least one tooth.
            ImplantPlanningHelper.Jaw.ImplantPlanningData.ReferenceDirectionObjects.RemoveAll(iprdo => iprdo.IsDisposedViewerObject);
            ImplantPlanningHelper.Jaw.ImplantPlanningData.GeneralReferencePlaneObjects.RemoveAll(grpo => grpo.IsDisposedViewerObject);
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ReferencePlaneButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Leaving direction mode cancels an unfinished point placement in the direction
            // editor, then clears its selected direction and hides its handles.
            if (defineReferenceDirection.PointPlacementActive)
            {
                defineReferenceDirection.PointPlacement_Cancel(sender, e);
            }

            defineReferenceDirection.CurrentDirectionObject = null;
            defineReferenceDirection.SetHandleVisibility(false);
        }

        private void ReferenceDirectionButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Leaving plane mode cancels an unfinished point placement in the plane editor and
            // clears its selected plane.
            if (defineReferencePlane.PointPlacementActive)
            {
                defineReferencePlane.Button_Click_Cancel_Points(sender, e);
            }

            defineReferencePlane.CurrentPlaneObject = null;
        }
    }
}
