/*
 * A WPF user control that shows the properties of one material block as text rows, each with a
 * header label: size, height, block or blank-holder ID, slot and holder, serial number, free text,
 * material, lot, colour, CNC file and scale factor. Assigning the block, or changing HideBlankID,
 * calls UpdateFromMaterialBlock, which fills every row and then calls UpdateSlotAndHolder for the
 * slot and holder rows. HideSlot and HideHolder refresh only those two rows. The hide flags live
 * in private fields, so a later full refresh reuses them. Global ApplicationSettings values decide
 * whether several rows appear at all.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData.Config;
using DentalNesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.NestingControls
{
    /// <summary>
    /// Interactionslogik für MaterialBlockControl.xaml
    /// </summary>
    public partial class MaterialBlockControl : UserControl
    {
        /// <summary>
        /// Holds the block only weakly, so the control does not keep a block alive; once it has
        /// been collected, the getter returns null and every update method returns early without
        /// touching the labels.
        /// </summary>
        private WeakReference _MaterialBlockRef = null;
        public MaterialBlock MaterialBlock
        {
            get
            {
                WeakReference Ref = _MaterialBlockRef;
                if (Ref == null)
                {
                    return null;
                }
                return Ref.Target as MaterialBlock;
            }
            set
            {
                if (value == null)
                {
                    _MaterialBlockRef = null;
                }
                else
                {
                    _MaterialBlockRef = new WeakReference(value);
                }
                // Each assignment, including null, triggers a full refresh with the stored hide
                // flags. With null the refresh returns at once, so the labels keep whatever they
                // last showed.
                UpdateFromMaterialBlock();
            }
        }

        public bool IsExport
        {
            get { return (bool)GetValue(IsExportProperty); }
            set { SetValue(IsExportProperty, value); }
        }
        /// <summary>
        /// No change callback is registered, so setting IsExport has no effect on the CNC file row
        /// until the next call to UpdateFromMaterialBlock.
        /// </summary>
        public static readonly DependencyProperty IsExportProperty =
            DependencyProperty.Register("IsExport", typeof(bool), typeof(MaterialBlockControl), new PropertyMetadata(false));

        public bool UseBlockLibrary { get; set; }

        public MaterialBlockControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that the elements created from the XAML already
            // exist when the tree is walked.
            VisualTreeConfigurator.Walk(this);
        }


        /// <summary>
        /// Builds the blank-holder and slot text for blocks whose descriptor lists multi-preforms.
        /// Returns null when there is no block, no descriptor, no preforms, or no sub-object with
        /// both a holder identifier and a slot ID. Otherwise the key is always an empty string and
        /// the value is the lines of text.
        /// </summary>
        public static KeyValuePair<string, string>? GenerateSpecialMaterialBlockIdDisplayString(MaterialBlock MaterialBlock)
        {
            if (MaterialBlock == null)
            {
                return null;
            }

            MaterialBlockTypeDescriptor MaterialDescriptor = MaterialBlock.MaterialDescriptorInstance;
            if (MaterialDescriptor == null)
            {
                return null;
            }

            if (MaterialDescriptor.MaterialBlockMultiPreforms == null || MaterialDescriptor.MaterialBlockMultiPreforms.Count == 0) return null;
            // The block itself is scanned first, then every reconstruction nested on it, so
            // identifiers stored on any of them are collected.
            List<ViewerObject> reconstructions_material_blockE = new List<ViewerObject>() { MaterialBlock };
            if (MaterialBlock.Nesting != null)
            {
                reconstructions_material_blockE.AddRange(MaterialBlock.Nesting.Reconstructions);
            }
            Dictionary<string, string> slots = new Dictionary<string, string>();

            string ContentMain = "";

            foreach (ViewerObject Reconstruction in reconstructions_material_blockE)
            {
                // A missing or zero SubObject_Count gives one pass with no suffix. A count of 3
                // reads keys ending "_0", "_1" and "_2". A negative count also gives one pass, but
                // with suffix "_0".
                int SubObjectCount = Reconstruction.GetMeshData_Int("SubObject_Count") ?? 0;
                for (int i = 0; i < Math.Max(SubObjectCount, 1); i++)
                {
                    string Suffix = (SubObjectCount == 0) ? "" : ("_" + i.ToString());
                    string BlankHolderIdentifier = (Reconstruction.GetMeshData_String("SubObject_ProstheticToothBlankHolderIdentifier" + Suffix));
                    if (string.IsNullOrEmpty(BlankHolderIdentifier)) continue;

                    string BlankHolderIdentifierForDisplay = null;
                    foreach (MaterialBlockMultiPreform Preform in MaterialDescriptor.MaterialBlockMultiPreforms)
                    {
                        // Uses the display name of the first preform whose identifier matches
                        // exactly; when none matches, or its display name is empty, the raw
                        // identifier is used instead.
                        if (Preform.BlankHolderIdentifier == BlankHolderIdentifier)
                        {
                            BlankHolderIdentifierForDisplay = Preform.BlankHolderIdentifierForDisplay;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(BlankHolderIdentifierForDisplay))
                    {
                        BlankHolderIdentifierForDisplay = BlankHolderIdentifier;
                    }

                    string slotId = Reconstruction.GetMeshData_String("SubObject_ProstheticToothBlankHolderSlotId" + Suffix);
                    if (string.IsNullOrEmpty(slotId)) continue;
                    // Only the first sub-object seen for each holder identifier produces a line.
                    // Later ones with the same identifier are skipped, even when their slot
                    // differs.
                    if (slots.ContainsKey(BlankHolderIdentifier)) continue;
                    // A slot listed in the descriptor is shown by its translated long display ID;
                    // an unknown slot ID is passed through the translation table as it stands.
                    MaterialBlockSlot slot = MaterialDescriptor.Slots != null ? MaterialDescriptor.Slots.Find(S => S.ID == slotId) : null;
                    if (slot != null)
                    {
                        slotId = ConfigBase.Translation[slot.DisplayIDLongTranslation];
                    }
                    else
                    {
                        slotId = ConfigBase.Translation[slotId];
                    }
                    slots[BlankHolderIdentifier] = slotId;
                    ContentMain += ConfigBase.Translation.StringFormat("Nesting.MaterialBlockMultiPreformSlotDisplay", ConfigBase.Translation[BlankHolderIdentifierForDisplay], slotId) + Environment.NewLine;
                }
            }

            if (ContentMain == "")
            {
                return null;
            }

            // The header line is put in front only when its translation is non-empty, so an empty
            // translation leaves just the per-slot lines.
            string ContentHeader = ConfigBase.Translation["Nesting.MaterialBlockMultiPreformSlotDisplayHeader"];

            if (!string.IsNullOrEmpty(ContentHeader))
            {
                ContentMain = ContentHeader + Environment.NewLine + ContentMain;
            }

            // The empty key tells UpdateFromMaterialBlock to hide the ID header label and let the
            // text span both grid columns.
            return new KeyValuePair<string, string>("", ContentMain);
        }

        public void UpdateFromMaterialBlock()
        {
            UpdateFromMaterialBlock(_HideSlot, _HideHolder);
        }
        /// <summary>
        /// Stores the flags first, so that UpdateSlotAndHolder, reached at the end through the
        /// HideSlot and HideHolder getters, reads the values passed in here.
        /// </summary>
        public void UpdateFromMaterialBlock(bool HideSlot, bool HideHolder)
        {
            _HideSlot = HideSlot;
            _HideHolder = HideHolder;

            MaterialBlock MaterialBlock = this.MaterialBlock;
            if (MaterialBlock == null) return;
            MaterialBlockTypeDescriptor MaterialDescriptor = MaterialBlock.MaterialDescriptorInstance;

            // Round blocks show the diameter rounded to two places, e.g. 98.456 gives "98.46".
            // Blocks with width and length show "width:length", e.g. 40 and 19.999 give "40:20".
            labelBlockDiameter.Text = !MaterialBlock.HasWidthAndLength ? (Math.Round(MaterialBlock.Diameter, 2).ToString() ?? "")
                : ((Math.Round(MaterialBlock.Width, 2).ToString()) + ":" + (Math.Round(MaterialBlock.Length, 2).ToString()));
            labelBlockHeight.Text = UserInputFloat.ToString(MaterialBlock.Height, 2, false, false);
            header_labelBlockDiameter.Visibility = ApplicationSettings.NestingShowBlockDiameters ? Visibility.Visible : Visibility.Collapsed;
            labelBlockDiameter.Visibility = ApplicationSettings.NestingShowBlockDiameters ? Visibility.Visible : Visibility.Collapsed;

            KeyValuePair<string, string>? SpecialMaterialBlockIdDisplay = GenerateSpecialMaterialBlockIdDisplayString(MaterialBlock);
            // The special holder and slot text takes over the ID row only when it exists and the
            // blank ID is not hidden. Otherwise the ordinary block ID path further down is used.
            if (SpecialMaterialBlockIdDisplay != null && !HideBlankID)
            {
                // Records that the ID label may have been moved to span two columns, so a later
                // ordinary refresh knows to move it back.
                _GenerateSpecialMaterialBlockIdDisplayStringDone = true;
                string CenterValue = SpecialMaterialBlockIdDisplay.Value.Value;
                if (CenterValue != null && CenterValue != "")
                {
                    labelBlockMaterialBlockID.Text = CenterValue;
                    labelBlockMaterialBlockID.ToolTip = null;
                    labelBlockMaterialBlockID.Visibility = Visibility.Visible;
                }
                else
                {
                    labelBlockMaterialBlockID.Visibility = Visibility.Collapsed;
                }
                string HeaderValue = SpecialMaterialBlockIdDisplay.Value.Key;
                Grid.SetColumn(labelBlockMaterialBlockID, 1);
                Grid.SetColumnSpan(labelBlockMaterialBlockID, 1);
                // With the generator above the key is always "" and the text is never empty, so
                // the middle branch is the one taken: the header is collapsed and the label moves
                // to column 0 and spans both columns.
                if (HeaderValue == null || string.IsNullOrEmpty(CenterValue))
                {
                    headerlabelBlockMaterialBlockID.Visibility = labelBlockMaterialBlockID.Visibility;
                    headerlabelBlockMaterialBlockID.Text = ConfigBase.Translation["Nesting.MaterialBlockID"];
                }
                else if (HeaderValue == "")
                {
                    headerlabelBlockMaterialBlockID.Visibility = Visibility.Collapsed;
                    Grid.SetColumn(labelBlockMaterialBlockID, 0);
                    Grid.SetColumnSpan(labelBlockMaterialBlockID, 2);
                }
                else
                {
                    headerlabelBlockMaterialBlockID.Text = HeaderValue;
                    headerlabelBlockMaterialBlockID.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (_GenerateSpecialMaterialBlockIdDisplayStringDone == true)
                {
                    // Puts the label back into its single value column after an earlier special
                    // display had widened it.
                    Grid.SetColumn(labelBlockMaterialBlockID, 1);
                    Grid.SetColumnSpan(labelBlockMaterialBlockID, 1);
                }
                else
                {
                    _GenerateSpecialMaterialBlockIdDisplayStringDone = false;
                }
                string Value = MaterialBlock.MaterialBlockIDForDisplay;
                string TooltipAppendixHelper = null;
                string TooltipAppendix = "";
                // Implant-library text is added only in premill abutment mode. The display
                // information is preferred, and the CAM descriptor is used when it is blank.
                if (MaterialBlock.Nesting != null && MaterialBlock.Nesting.InPremillAbutmentMode)
                {
                    try
                    {
                        string ImplantLibraryInformation = MaterialBlock.PremillAbutmentImplantLibraryDisplayInformation;
                        string ImplantLibraryInformation2 = MaterialBlock.PremillAbutmentImplantLibraryCAMDescriptor;
                        if (string.IsNullOrWhiteSpace(ImplantLibraryInformation))
                        {
                            ImplantLibraryInformation = ImplantLibraryInformation2;
                        }
                        if (!string.IsNullOrWhiteSpace(ImplantLibraryInformation))
                        {
                            TooltipAppendixHelper = ImplantLibraryInformation;
                            // Setting 0 (or below) puts the library text into the tooltip only.
                            // Setting 2 replaces the ID. Setting 1 appends it in brackets.
                            // Settings of 3 and up rebuild the ID from the library text, but only
                            // when the ID is longer than five characters.
                            if (ApplicationSettings.NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformation > 0)
                            {
                                if (ApplicationSettings.NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformation == 2)
                                {
                                    Value = ImplantLibraryInformation;
                                }
                                else
                                {
                                    // An empty ID is simply replaced. An ID that already contains
                                    // the library text is left alone so that it does not appear
                                    // twice.
                                    if (string.IsNullOrWhiteSpace(Value))
                                    {
                                        Value = ImplantLibraryInformation;
                                    }
                                    else if (!Value.Contains(ImplantLibraryInformation))
                                    {
                                        bool handled = false;
                                        if (Value.Length > 5 && ApplicationSettings.NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformation >= 3)
                                        {
                                            // Strips trailing digits, separators and brackets to
                                            // find a configuration-name prefix. For
                                            // "ZirconiaDisc-12" the prefix is "ZirconiaDisc" (12
                                            // characters, more than 5), and the remaining "-12" is
                                            // trimmed to "12". For "Disc-77" the prefix "Disc" is
                                            // only 4 characters, so it is kept as the possible
                                            // blank ID itself.
                                            string NestingConfigurationName = Value.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-', '_', ' ', '(', ')');
                                            string PossibleBlankID = NestingConfigurationName;
                                            if (NestingConfigurationName.Length > 5)
                                            {
                                                PossibleBlankID = Value.Substring(NestingConfigurationName.Length).Trim(new char[] { ' ', '_', '-' });
                                            }
                                            Value = ImplantLibraryInformation;
                                            // The blank ID is appended only at setting 3 and only
                                            // when it is non-empty and not "0". Higher settings
                                            // show the library text alone.
                                            if (PossibleBlankID.Length > 0 && ApplicationSettings.NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformation == 3 && PossibleBlankID != "0")
                                            {
                                                Value += ConfigBase.Translation.StringFormat("Nesting.NestingSupportPremillAbutmentAlwaysDisplayImplantLibraryDisplayInformationBlankID", PossibleBlankID);
                                            }

                                            handled = true;
                                        }
                                        if (!handled)
                                        {
                                            Value = Value + " (" + ConfigBase.Translation["ImplantLibrary"] + ": " + ImplantLibraryInformation + ")";
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The two leading spaces separate the appendix from the ID, which
                                // is shown on its own line in the tooltip.
                                TooltipAppendix = TooltipAppendix + "  (" + ConfigBase.Translation["ImplantLibrary"] + ": " + ImplantLibraryInformation + ")";
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                labelBlockMaterialBlockID.Text = Value;
                labelBlockMaterialBlockID.ToolTip = ConfigBase.Translation["Nesting.MaterialBlockID"] + Environment.NewLine + Value + TooltipAppendix;
                // Visibility depends on the raw MaterialBlockID, not on the displayed Value. An
                // empty ID, or one starting with "prototype", hides the row even when library text
                // was set as Value.
                labelBlockMaterialBlockID.Visibility = MaterialBlock.MaterialBlockID != null && MaterialBlock.MaterialBlockID != "" && !MaterialBlock.MaterialBlockID.StartsWith("prototype") && !HideBlankID ? Visibility.Visible : Visibility.Collapsed;
                headerlabelBlockMaterialBlockID.Visibility = labelBlockMaterialBlockID.Visibility;
            }

            // The slot and holder rows are refreshed by a separate method so that HideSlot and
            // HideHolder can redo them without a full refresh.
            UpdateSlotAndHolder();

            if (!string.IsNullOrEmpty(MaterialBlock.MaterialBlockLabelSN))
            {
                labelBlockLabelSN.Text = MaterialBlock.MaterialBlockLabelSN;
                labelBlockLabelSN.Visibility = Visibility.Visible;
                header_labelBlockLabelSN.Visibility = Visibility.Visible;
            }
            else
            {
                labelBlockLabelSN.Text = "";
                labelBlockLabelSN.Visibility = Visibility.Collapsed;
                header_labelBlockLabelSN.Visibility = Visibility.Collapsed;
            }

            // The free-text row needs non-blank text and both creator settings. Its height is
            // capped by a setting, the text wraps, and the full text is repeated in the tooltip.
            if (!string.IsNullOrWhiteSpace(MaterialBlock.MaterialBlockCustomUserInformation)
                && ApplicationSettings.NestingMaterialBlockCreatorAllowMaterialFreeTextField && ApplicationSettings.NestingMaterialBlockCreatorAllowMaterialFreeTextFieldShowInMaterialControl)
            {
                string Val = MaterialBlock.MaterialBlockCustomUserInformation;
                labelMaterialBlockCustomInformation.MaxHeight = ApplicationSettings.NestingMaterialBlockCreatorAllowMaterialFreeTextFieldMaxHeight;
                labelMaterialBlockCustomInformation.ToolTip = Val;
                labelMaterialBlockCustomInformation.TextWrapping = TextWrapping.Wrap;
                labelMaterialBlockCustomInformation.Text = Val;
                labelMaterialBlockCustomInformation.Visibility = Visibility.Visible;
                header_labelMaterialBlockCustomInformation.Visibility = Visibility.Visible;
            }
            else if (labelMaterialBlockCustomInformation.Visibility == Visibility.Visible)
            {
                labelMaterialBlockCustomInformation.Text = "";
                labelMaterialBlockCustomInformation.Visibility = Visibility.Collapsed;
                header_labelMaterialBlockCustomInformation.Visibility = Visibility.Collapsed;
            }

            labelBlockMaterialDescriptor.Text = MaterialBlock.MaterialDescriptorForDisplay;
            // A blank descriptor shows "???" unless the block has a file name. In that case the
            // file name without its extension is shown, and an exception from the path call leaves
            // "???".
            if (MaterialBlock.MaterialDescriptorForDisplay == null || MaterialBlock.MaterialDescriptorForDisplay.Trim() == "")
            {
                labelBlockMaterialDescriptor.Text = "???";
                if (MaterialBlock.FileName != null && MaterialBlock.FileName != "")
                {
                    try
                    {
                        labelBlockMaterialDescriptor.Text = Path.GetFileNameWithoutExtension(MaterialBlock.FileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            labelBlockMaterialLotNr.Text = MaterialBlock.MaterialBlockLotNr;
            labelBlockMaterialLotNr.Visibility = MaterialBlock.MaterialBlockLotNr != null && MaterialBlock.MaterialBlockLotNr != "" ? Visibility.Visible : Visibility.Collapsed;
            header_labelBlockMaterialLotNr.Visibility = labelBlockMaterialLotNr.Visibility;

            labelBlockMaterialColor.Text = MaterialBlock.MaterialColor;
            labelBlockMaterialColor.Visibility = MaterialBlock.MaterialColor != null && MaterialBlock.MaterialColor != "" ? Visibility.Visible : Visibility.Collapsed;
            header_labelBlockMaterialColor.Visibility = labelBlockMaterialColor.Visibility;

            // The CNC file row appears only in export mode, with the setting enabled and a CNC
            // file name present; otherwise its text is cleared.
            if (IsExport && ApplicationSettings.Nesting3DExportShowCNCFilePath && !string.IsNullOrEmpty(MaterialBlock.CNCFileNameIfExists))
            {
                header_labelCNCFile.Visibility = Visibility.Visible;
                labelCNCFile.Visibility = Visibility.Visible;
                labelCNCFile.Text = MaterialBlock.CNCFileNameIfExists;
            }
            else
            {
                header_labelCNCFile.Visibility = Visibility.Collapsed;
                labelCNCFile.Visibility = Visibility.Collapsed;
                labelCNCFile.Text = "";
            }

            // A missing descriptor is treated as having a scale factor, so the scale row is still
            // filled; the global HideScaleFactors flag can still collapse it.
            if (MaterialDescriptor == null || MaterialDescriptor.HasScaleFactor)
            {
                header_labelBlockScaleDisplayType.Text = Nesting.TranslateScaleFactorForDisplay(MaterialBlock.ScaleFactorDisplayType);
                labelBlockScaleDisplayType.Text = Nesting.ConvertScaleFactorForDisplayString(MaterialBlock);
                labelBlockScaleDisplayType.ToolTip = NestingHelper.GenerateScalingInfoToolTip(MaterialBlock);
                labelBlockScaleDisplayType.Visibility = Nesting.HideScaleFactors ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                labelBlockScaleDisplayType.Visibility = Visibility.Collapsed;
            }
            header_labelBlockScaleDisplayType.Visibility = labelBlockScaleDisplayType.Visibility;
        }

        /// <summary>
        /// A nullable flag: it stays null until the special ID display has been used once, and then
        /// stays true.
        /// </summary>
        private bool? _GenerateSpecialMaterialBlockIdDisplayStringDone;
        private bool _HideSlot = false;
        private bool _HideHolder = false;
        private bool _HideBlankID = false;

        /// <summary>
        /// Changing this redraws only the slot and holder rows; setting the current value again
        /// does nothing.
        /// </summary>
        public bool HideSlot
        {
            get
            {
                return _HideSlot;
            }
            set
            {
                if (_HideSlot != value)
                {
                    _HideSlot = value;
                    UpdateSlotAndHolder();
                }
            }
        }

        public bool HideHolder
        {
            get
            {
                return _HideHolder;
            }
            set
            {
                if (_HideHolder != value)
                {
                    _HideHolder = value;
                    UpdateSlotAndHolder();
                }
            }
        }
        /// <summary>
        /// Unlike the other two flags, this one triggers a full refresh, because it decides which
        /// of the two ID display paths is used.
        /// </summary>
        public bool HideBlankID
        {
            get
            {
                return _HideBlankID;
            }
            set
            {
                if (_HideBlankID != value)
                {
                    _HideBlankID = value;
                    UpdateFromMaterialBlock(HideSlot, HideHolder);
                }
            }
        }

        /// <summary>
        /// Works out the slot text and whether this is a machine-generated single-tooth block, then
        /// passes both on to the private overload, which sets the labels.
        /// </summary>
        public void UpdateSlotAndHolder()
        {
            MaterialBlock MaterialBlock = this.MaterialBlock;
            if (MaterialBlock == null) return;
            MaterialBlockTypeDescriptor MaterialDescriptor = MaterialBlock.MaterialDescriptorInstance;


            bool? IsMachineGenSingleToothBlock = false;
            // A hidden slot is passed on as null, so the slot row collapses and no slot lookup is
            // done.
            string SlotId = HideSlot ? null : MaterialBlock.MaterialBlockSlotID;
            if (MaterialDescriptor != null && !string.IsNullOrEmpty(SlotId))
            {
                bool ShowFullSlotNameInComboBoxHelper = false;
                // The long translated slot name is used when the descriptor has several slots. It
                // is also used when the descriptor rebuilt for the machine the block was written
                // for offers more than one holder configuration.
                if (MaterialDescriptor.HasMultipleSlots)
                {
                    ShowFullSlotNameInComboBoxHelper = true;
                }
                else
                {
                    if (MaterialBlock.MachineDescriptorOnWrite != null)
                    {
                        MaterialBlockTypeDescriptor TmpMaterialBlockDescriptor = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(MaterialBlock.MachineDescriptorOnWrite, MaterialDescriptor.MaterialDescriptor);
                        if (TmpMaterialBlockDescriptor != null && TmpMaterialBlockDescriptor.OtherPossibleHolderConfigurations != null && TmpMaterialBlockDescriptor.OtherPossibleHolderConfigurations.Count > 1)
                        {
                            // This flag starts as false and is set only here, so the overload
                            // below always receives true or false from this method and never null.
                            IsMachineGenSingleToothBlock = true;
                            ShowFullSlotNameInComboBoxHelper = true;
                        }
                        else
                        {
                            IsMachineGenSingleToothBlock = false;
                        }
                    }
                }
                if (ShowFullSlotNameInComboBoxHelper)
                {
                    // When no slot matches the name, the raw slot ID is shown unchanged.
                    MaterialBlockSlot Slot = MaterialDescriptor.GetSlotByName(SlotId);
                    if (Slot != null)
                    {
                        SlotId = Slot.DisplayIDLongTranslation;
                    }
                }

            }
            UpdateSlotAndHolder(MaterialDescriptor, SlotId, IsMachineGenSingleToothBlock);
        }



        /// <summary>
        /// Fills the slot row from the given text and decides the holder row. The holder name is
        /// shown only when holders are not hidden and the descriptor has a holder configuration
        /// name.
        /// </summary>
        private void UpdateSlotAndHolder(MaterialBlockTypeDescriptor MaterialDescriptor, string DisplaySlot, bool? HideHolderHelperIsMachineGenSingleToothBlock)
        {
            labelBlockMaterialBlockSlotID.Text = DisplaySlot;
            labelBlockMaterialBlockSlotID.Visibility = !string.IsNullOrEmpty(DisplaySlot) ? Visibility.Visible : Visibility.Collapsed;
            header_labelBlockMaterialBlockSlotID.Visibility = labelBlockMaterialBlockSlotID.Visibility;

            if (!HideHolder && MaterialDescriptor != null && !string.IsNullOrEmpty(MaterialDescriptor.HolderConfigurationName))
            {
                // An explicit NestingShowMachineShowHolder setting wins. Without it, a null helper
                // lets the rebuilt machine descriptor decide (more than one holder configuration
                // shows the holder); otherwise the helper's value decides, with null counting as
                // false.
                bool ShowHolder = ApplicationSettings.NestingShowMachineShowHolder ??
                    (HideHolderHelperIsMachineGenSingleToothBlock == null && MaterialBlock.MachineDescriptorOnWrite != null && Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(MaterialBlock.MachineDescriptorOnWrite, MaterialDescriptor.MaterialDescriptor) is MaterialBlockTypeDescriptor TmpMaterialBlockDescriptor2
                        ? (TmpMaterialBlockDescriptor2.OtherPossibleHolderConfigurations != null && TmpMaterialBlockDescriptor2.OtherPossibleHolderConfigurations.Count > 1)
                        : (HideHolderHelperIsMachineGenSingleToothBlock ?? false));
                if (ShowHolder)
                {
                    labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Visible;
                    labelBlockMaterialBlockSlotHolder.Text = MaterialDescriptor.HolderConfigurationNameForDisplay;
                }
                else
                {
                    labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Collapsed;
            }
            // The holder header follows the holder label in every branch, so the two are always
            // shown or hidden together.
            header_labelBlockMaterialBlockSlotHolder.Visibility = labelBlockMaterialBlockSlotHolder.Visibility;
        }
    }
}
