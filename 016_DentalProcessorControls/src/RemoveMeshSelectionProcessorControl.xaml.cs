/*
 * Lets the user pick which tooth-part meshes a RemoveMeshSelectionProcessor works on. It fills an
 * embedded selection window with one selectable entry per part that the processor reports.
 * Toggling an entry recolors its part: a selected part gets the freeform render material, and a
 * deselected part goes back to its type-based color while keeping its current opacity. Accept
 * forwards to the selection window. Dispose restores type colors on the parts that still exist.
 * PrepareControlAction reads the parts from Processor, so Processor must be set before it is
 * called.
 */
using DentalData;
using DentalProcessors;
using DentalHelperLib;
using DentalBaseDotNet;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for RemoveMeshSelectionProcessorControl.xaml
    /// </summary>
    public partial class RemoveMeshSelectionProcessorControl : IProcessorControl
    {
        private RemoveMeshSelectionProcessor m_processor;

        private bool disposed = false;

        public RemoveMeshSelectionProcessorControl()
        {
            InitializeComponent();

            //hide Okbutton in SelectionWindow

            this.removeMeshesSelectionWindow.HideOkCancelGrid(); 
        }

        public override void PrepareControlAction()
        {
            foreach (ToothPart tp in this.Processor.GetAllPartsToModify(false))
            {
                SelectableToothPart selectableToothPart = new SelectableToothPart(tp, false);
                selectableToothPart.ToothPartSelected -= stp_ToothPartSelected;
                selectableToothPart.ToothPartSelected += stp_ToothPartSelected;
                this.removeMeshesSelectionWindow.AddSelectableToothPart(selectableToothPart);
                // Every part starts in the selected state, so the freeform material is applied
                // here and not only when the user clicks an entry.
                stp_ToothPartSelected(tp, true); //highlight all available meshes in scene
                
            }
        }

        public override IProcessor Processor
        {
            get { return this.m_processor; }
            // The cast throws InvalidCastException if a processor of any other type is assigned.
            set { this.m_processor = (RemoveMeshSelectionProcessor)value; }
        }

        public override bool Accept()
        {
            this.removeMeshesSelectionWindow.Accept();

            return true;
        }

        private void stp_ToothPartSelected(ToothPart part, bool newState)
        {
            if (newState)
            {
                RenderMaterial mat = DentalData.Config.ColorParams.GetFreeformRenderMaterial(part.PartType);
                part.RenderMaterial = mat;
            }
            else
            {
                // SetColorAndOpacityByType resets opacity as well as color. Saving and restoring
                // the opacity keeps any transparency the user set while only the color reverts.
                double opacity = part.Opacity;
                part.SetColorAndOpacityByType();
                part.Opacity = opacity;
            }
        }

        protected override void Dispose(bool disposing)
        {
            this.disposed = true;

            foreach (ToothPart tp in this.Processor.GetAllPartsToModify(false))
            {
                // Parts already disposed as viewer objects are skipped, so only live scene objects
                // are recolored back to their type colors.
                if (tp != null && !tp.IsDisposedViewerObject)
                {
                    double opacity = tp.Opacity;
                    tp.SetColorAndOpacityByType();
                    tp.Opacity = opacity;
                }
            }

            base.Dispose(disposing);
        }
    }
}
