using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The mesh editor an implant planning step embeds (the ProcessorFactory creates it for the host's
    /// EditMeshForImplantPlanningProcessor). While the step shows its mesh tab the selected tool is active: the parts the
    /// step allows (the processor's CalledFromExternalOnlyWithTheseToothPartTypes) can be freeformed with the left button.
    /// Leaving the tab finalizes the tools: the parts are locked again and the processor's changes are kept.
    /// </summary>
    public class EditMeshForImplantPlanningProcessorControl : IProcessorControl
    {
        /// <summary>
        /// The freeform tool of the editor; ParentProcessor is the processor of the step that embeds it.
        /// </summary>
        public class FreeFormControl
        {
            public IProcessor ParentProcessor { get; set; }
        }

        EditMeshForImplantPlanningProcessor _processor;

        readonly List<ToothPart> _activatedParts = new List<ToothPart>();

        public override IProcessor Processor
        {
            get { return _processor; }
            set { _processor = (EditMeshForImplantPlanningProcessor)value; }
        }

        public FreeFormControl ImplantPlanningFreeFormControl { get; } = new FreeFormControl();

        /// <summary>
        /// The editor's list of mesh editing tools; the cropping tool is one of its entries (a step may preselect it).
        /// </summary>
        public readonly ListBox EditMeshSelection = new ListBox();

        public readonly ListBoxItem buttonCropping = new ListBoxItem();

        public EditMeshForImplantPlanningProcessorControl()
        {
            EditMeshSelection.Items.Add(buttonCropping);
            Content = EditMeshSelection;
        }

        List<ToothPart> GetEditableParts()
        {
            ToothPartTypeCollection types = _processor.CalledFromExternalOnlyWithTheseToothPartTypes;
            return _processor.ApplicableTeeth.SelectMany(t => t.Parts)
                .Where(p => types == null || types.Contains(p.PartType))
                .Distinct()
                .ToList();
        }

        public void ActivateCurrentSelectedMeshEditingTool()
        {
            if (_processor == null)
                return;

            foreach (ToothPart part in GetEditableParts().Except(_activatedParts).ToList())
            {
                part.FreeformingAllowed = true;
                _activatedParts.Add(part);
            }

            Scene scene = GetScene();
            if (scene != null)
                scene.FreeformButtons = ViewerMouseButtons.Left;
        }

        public void FinalizeMeshEditingTools()
        {
            if (_processor == null)
                return;

            foreach (ToothPart part in _activatedParts)
                part.FreeformingAllowed = false;
            _activatedParts.Clear();

            Scene scene = GetScene();
            if (scene != null)
                scene.FreeformButtons = ViewerMouseButtons.None;

            _processor.FinalizeAction();
        }

        protected override void Dispose(bool disposing)
        {
            foreach (ToothPart part in _activatedParts)
                part.FreeformingAllowed = false;
            _activatedParts.Clear();
            base.Dispose(disposing);
        }
    }
}
