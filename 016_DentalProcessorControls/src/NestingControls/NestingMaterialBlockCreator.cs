using System;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    public delegate void NestingMaterialBlockCreatorAcceptEventHandler(NestingMaterialBlockCreator sender, MaterialBlockLibraryEntry createdEntry);

    /// <summary>
    /// Makes a new blank in the material block library: the blank type is picked among the prototypes (preselected
    /// from an imported placement: material, slot, holder, colours, lot number, scale factor); accepting creates the
    /// blank and tells NestingMaterialBlockCreatorAcceptEvent.
    /// </summary>
    public class NestingMaterialBlockCreator : UserControl
    {
        private readonly MaterialBlockLibrary _library;
        private readonly TextBlock _info = new TextBlock();
        private MaterialBlockTypeDescriptor _selectedEntryDescriptor;

        public NestingMaterialBlockCreator(MaterialBlockLibrary library, MachineDescriptor machineDescriptor, bool forImportedPlacement, NestingGUIHiddenMode hiddenMode)
        {
            _library = library;
            MachineDescriptor = machineDescriptor;
            ForImportedPlacement = forImportedPlacement;
            HiddenMode = hiddenMode;
            prototypesView = new NestingMaterialBlockLibraryView(library);
            var panel = new StackPanel();
            panel.Children.Add(_info);
            panel.Children.Add(prototypesView);
            Content = panel;
        }

        public MachineDescriptor MachineDescriptor { get; }

        public bool ForImportedPlacement { get; }

        public NestingGUIHiddenMode HiddenMode { get; }

        public NestingMaterialBlockLibraryView prototypesView { get; }

        public string PreselectionForMaterialTypeDescriptor { get; set; }

        public string PreselectionForMateriaSlotId { get; set; }

        public string PreselectionForHolderName { get; set; }

        public string PreselectionForColor { get; set; }

        public string PreselectionForColor2 { get; set; }

        public string PreselectionForLotNr { get; set; }

        public double? PreselectionForScaleFactor { get; set; }

        public NestingScaleFactorDisplayType? PreselectionForScaleFactorDisplayType { get; set; }

        public bool PreselectionForScaleFactorMustBeConfirmed { get; set; }

        public bool PreselectionForScaleFactorForceReenter { get; set; }

        /// <summary>
        /// A preselection that is complete is accepted without showing the creator.
        /// </summary>
        public bool PreselectAutoAccept { get; set; }

        /// <summary>
        /// The lot number is asked for even where the blank type does not ask for one.
        /// </summary>
        public bool OverrideMaterialBlockLotNrEnabledAndRequired { get; set; }

        /// <summary>
        /// The blank type picked: the user's pick, else the one the preselection names for the machine.
        /// </summary>
        public MaterialBlockTypeDescriptor SelectedEntryDescriptor
        {
            get
            {
                if (_selectedEntryDescriptor == null && !string.IsNullOrEmpty(PreselectionForMaterialTypeDescriptor) && MachineDescriptor != null)
                    _selectedEntryDescriptor = Nesting.MaterialBlockTypeProvider?.CreateMaterialDescriptorInstance(MachineDescriptor, PreselectionForMaterialTypeDescriptor, PreselectionForMateriaSlotId);
                return _selectedEntryDescriptor;
            }
            set { _selectedEntryDescriptor = value; }
        }

        /// <summary>
        /// The user has to look at the creator: the scale factor must be confirmed or entered again, or the lot number
        /// it requires is missing.
        /// </summary>
        public bool RequireUserInteraction => RequiresUserInteraction(PreselectionForScaleFactorMustBeConfirmed, PreselectionForScaleFactorForceReenter, OverrideMaterialBlockLotNrEnabledAndRequired, PreselectionForLotNr);

        public static bool RequiresUserInteraction(bool scaleFactorMustBeConfirmed, bool scaleFactorForceReenter, bool lotNrRequired, string lotNr)
        {
            return scaleFactorMustBeConfirmed || scaleFactorForceReenter || (lotNrRequired && string.IsNullOrWhiteSpace(lotNr));
        }

        public event NestingMaterialBlockCreatorAcceptEventHandler NestingMaterialBlockCreatorAcceptEvent;

        /// <summary>
        /// Shows what the blank is made for (material, slot, holder, lot number).
        /// </summary>
        public void UpdateCurrentReconstructionInfo()
        {
            _info.Text = string.Join(" / ", new[] { PreselectionForMaterialTypeDescriptor, PreselectionForMateriaSlotId, PreselectionForHolderName, PreselectionForLotNr });
        }

        /// <summary>
        /// Takes the preselection; with acceptIfPossible and auto accept, a complete preselection that needs no user
        /// look is accepted at once.
        /// </summary>
        public void ApplyPreselection(bool acceptIfPossible)
        {
            UpdateCurrentReconstructionInfo();
            if (acceptIfPossible && PreselectAutoAccept && !RequireUserInteraction && UpdateAcceptEnabled(false, false) == true)
                Accept();
        }

        /// <summary>
        /// Whether a blank can be made: a blank type is picked, the lot number is there where required and the scale
        /// factor is positive (when given). Null when there is no library to make it in.
        /// </summary>
        public bool? UpdateAcceptEnabled(bool isPaint, bool showErrorMessage)
        {
            if (_library == null)
                return null;
            string error = null;
            if (SelectedEntryDescriptor == null)
                error = "Nesting.MaterialBlockSelector.NoBlankTypeSelected";
            else if (OverrideMaterialBlockLotNrEnabledAndRequired && string.IsNullOrWhiteSpace(PreselectionForLotNr))
                error = "Nesting.MaterialBlockSelector.LotNrRequired";
            else if (PreselectionForScaleFactor.HasValue && !(PreselectionForScaleFactor.Value > 0))
                error = "Nesting.MaterialBlockSelector.InvalidScaleFactor";
            if (error != null && showErrorMessage && !isPaint)
                SolverenMessageBox.Show(ConfigBase.Translation[error]);
            return error == null;
        }

        /// <summary>
        /// Makes the blank in the library and tells NestingMaterialBlockCreatorAcceptEvent; the window closes.
        /// </summary>
        public void Accept()
        {
            if (UpdateAcceptEnabled(false, true) != true)
                return;
            var entry = _library.CreateMaterialBlock(SelectedEntryDescriptor, PreselectionForLotNr, PreselectionForScaleFactor ?? 1d, PreselectionForColor, PreselectionForHolderName);
            NestingMaterialBlockCreatorAcceptEvent?.Invoke(this, entry);
            var window = Window.GetWindow(this);
            if (window != null && window.IsVisible)
                window.Close();
        }
    }
}
