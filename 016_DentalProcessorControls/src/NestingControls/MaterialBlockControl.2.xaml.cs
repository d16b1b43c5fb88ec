/*
 * Shows one material block's properties (size, ID or multi-preform slot list, slot and holder,
 * material, lot, color, CNC file, scale factor) in paired header and value labels, and collapses
 * the rows that have nothing to show. Assigning MaterialBlock keeps only a weak reference and
 * calls UpdateFromMaterialBlock, which fills every row and then calls UpdateSlotAndHolder for the
 * slot and holder rows. The HideSlot, HideHolder and HideBlankID flags are shared state that both
 * update methods read. HideSlot and HideHolder refresh only the slot and holder rows, while
 * HideBlankID reruns the full update.
 */
using DentalNesting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using DentalConfig;
using DentalBaseDotNet;

namespace DentalProcessorControls.NestingControls {
	/// <summary>
	/// Interaction logic for MaterialBlockControl.xaml
	/// </summary>
	public partial class MaterialBlockControl : UserControl {

		#region Members

		/// <summary>
		/// Weak, so the control does not keep the block alive. Once the target is collected the
		/// getter yields null and both update methods return without touching the labels.
		/// </summary>
		WeakReference _MaterialBlockRef = null;

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Plain metadata with no change callback, so setting IsExport does not refresh the labels
		/// by itself. It is only read by UpdateFromMaterialBlock to decide whether the CNC file row
		/// appears.
		/// </summary>
		public static readonly DependencyProperty IsExportProperty = DependencyProperty.Register("IsExport", typeof(bool), typeof(MaterialBlockControl), new PropertyMetadata(false));

		#endregion

		#region Properties

		public MaterialBlock MaterialBlock {
			get {
				// Null when the block was never assigned, was assigned null, or has been garbage
				// collected.
				return _MaterialBlockRef == null ? null : _MaterialBlockRef.Target as MaterialBlock;
			}
			set {
				if (value == null) {
					_MaterialBlockRef = null;
				} else {
					_MaterialBlockRef = new WeakReference(value);
				}
				// Runs on every assignment. On null the update returns early, so the labels keep
				// the text of the previous block.
				UpdateFromMaterialBlock();
			}
		}

		public bool IsExport {
			get { return (bool)GetValue(IsExportProperty); }
			set { SetValue(IsExportProperty, value); }
		}

		public bool UseBlockLibrary { get; set; } = false;

		#endregion

		#region ctors

		public MaterialBlockControl() {
			InitializeComponent();
			VisualTreeConfigurator.Walk(this);
		}

		#endregion

		// Methods

		#region Update

		public static KeyValuePair<string/*display*/, string/*tooltip*/>? GenerateSpecialMaterialBlockIdDisplayString(MaterialBlock MaterialBlock) {
			// Returns null when the block, its descriptor or its multi-preform list is missing, or
			// when no sub-object produced a line. Otherwise Key is "" and Value holds the listing.
			if (MaterialBlock == null) {
				return null;
			}
			MaterialBlockTypeDescriptor MaterialDescriptorInstance = MaterialBlock.MaterialDescriptorInstance;
			if (MaterialDescriptorInstance == null) {
				return null;
			}
			if (MaterialDescriptorInstance.MaterialBlockMultiPreforms == null || MaterialDescriptorInstance.MaterialBlockMultiPreforms.Count == 0) {
				return null;
			}
			// The block itself is scanned first, then every reconstruction of its nesting.
			List<ViewerObject> reconstructions = new List<ViewerObject>();
			reconstructions.Add(MaterialBlock);
			if (MaterialBlock.Nesting != null) {
				reconstructions.AddRange(MaterialBlock.Nesting.Reconstructions);
			}
			Dictionary<string, string> foundMaterialBlockMultiPreforms = new Dictionary<string, string>();
			string res = "";
			foreach (ViewerObject reconstruction in reconstructions) {
				// With no count, or a count of 0, the loop runs once and reads unsuffixed keys.
				// With a count of 3 it reads keys ending in _0, _1 and _2.
				int NumReconstructions = reconstruction.GetMeshData_Int("SubObject_Count") ?? 0;
				for (int i = 0; i < Math.Max(NumReconstructions, 1); i++) {
					string SpecialProperty = (NumReconstructions == 0 ? "" : "_" + i);
					string blankHolderIdentifier = reconstruction.GetMeshData_String("SubObject_ProstheticToothBlankHolderIdentifier" + SpecialProperty);
					if (string.IsNullOrEmpty(blankHolderIdentifier)) {
						continue;
					}
					#region find prosthetic tooth blank holder display name
					string blankHolderDisplayIdentifier = null;
					// Maps the stored holder identifier to its display name. When nothing matches,
					// or the display name is empty, the raw identifier is used.
					foreach (MaterialBlockMultiPreform multiPreform in MaterialDescriptorInstance.MaterialBlockMultiPreforms) {
						if (multiPreform.BlankHolderIdentifier == blankHolderIdentifier) {
							blankHolderDisplayIdentifier = multiPreform.BlankHolderIdentifierForDisplay;
							break;
						}
					}
					if (string.IsNullOrEmpty(blankHolderDisplayIdentifier)) {
						blankHolderDisplayIdentifier = blankHolderIdentifier;
					}
					#endregion
					#region find slot display name
					string slotId = reconstruction.GetMeshData_String("SubObject_ProstheticToothBlankHolderSlotId" + SpecialProperty);
					if (string.IsNullOrEmpty(slotId)) {
						continue;
					}
					// Only the first sub-object found for each holder adds a line, so later
					// sub-objects on the same holder are skipped even if their slot differs.
					if (foundMaterialBlockMultiPreforms.ContainsKey(blankHolderIdentifier)) {
						continue;
					}
					// A known slot shows its translated long display ID. An unknown slot id is
					// passed through the translation table directly.
					MaterialBlockSlot slot = MaterialDescriptorInstance.Slots?.Find(S => S.ID == slotId);
					if (slot != null) {
						slotId = ConfigBase.Translation[slot.DisplayIDLongTranslation];
					} else {
						slotId = ConfigBase.Translation[slotId];
					}
					#endregion
					foundMaterialBlockMultiPreforms[blankHolderIdentifier] = slotId;
					// Each line is built from a translated pattern filled with the holder's
					// translated name and the slot text, and ends with a newline.
					res += ConfigBase.Translation.StringFormat("Nesting.MaterialBlockMultiPreformSlotDisplay", ConfigBase.Translation[blankHolderDisplayIdentifier], slotId) + Environment.NewLine;
				}
			}
			if (res == "") {
				return null;
			}
			// The header line is prepended only when its translation is non-empty.
			string headerString = ConfigBase.Translation["Nesting.MaterialBlockMultiPreformSlotDisplayHeader"];
			if (!string.IsNullOrEmpty(headerString)) {
				res = headerString + Environment.NewLine + res;
			}
			// The empty Key tells UpdateFromMaterialBlock to hide the header label and let the
			// value span both columns.
			return new KeyValuePair<string, string>("", res);
		}

		/// <summary>
		/// Null until the first update with a block; true once the multi-preform listing has been
		/// shown; false when the plain ID path ran first. It lets the plain path move the ID label
		/// back to column 1 after the listing spanned two columns.
		/// </summary>
		bool? _GenerateSpecialMaterialBlockIdDisplayStringDone = null;

		/// <summary>
		/// Reuses the stored hide flags, so this overload only redraws.
		/// </summary>
		public void UpdateFromMaterialBlock() { UpdateFromMaterialBlock(_HideSlot, _HideHolder); }
		public void UpdateFromMaterialBlock(bool HideSlot, bool HideHolder) {
			// Stored first because UpdateSlotAndHolder reads the flags through the properties.
			_HideSlot = HideSlot;
			_HideHolder = HideHolder;
			MaterialBlock mb = this.MaterialBlock;
			if (mb == null) {
				return;
			}
			MaterialBlockTypeDescriptor MaterialDescriptorInstance = mb.MaterialDescriptorInstance;
			// Rounded to two decimals. For example, width 98.456 and length 40 give "98.46:40";
			// blocks without width and length show only the diameter.
			this.labelBlockDiameter.Text = mb.HasWidthAndLength ? "" + Math.Round(mb.Width, 2) + ":" + Math.Round(mb.Length, 2) : "" + Math.Round(mb.Diameter, 2);
			this.labelBlockHeight.Text = UserInputFloat.ToString(mb.Height, 2);
			this.header_labelBlockDiameter.Visibility = this.labelBlockDiameter.Visibility = DentalData.Config.ApplicationSettings.NestingShowBlockDiameters ? Visibility.Visible : Visibility.Collapsed;
			KeyValuePair<string/*display*/, string/*tooltip*/>? IdInfo = GenerateSpecialMaterialBlockIdDisplayString(mb);
			// The listing replaces the plain ID unless HideBlankID is set.
			if (IdInfo != null && !HideBlankID) {
				_GenerateSpecialMaterialBlockIdDisplayStringDone = true;
				// The shown text comes from the pair's Value and the header text from its Key.
				string display = IdInfo.Value.Value;
				if (display != null && display != "") {
					this.labelBlockMaterialBlockID.Text = display;
					this.labelBlockMaterialBlockID.ToolTip = null;
					this.labelBlockMaterialBlockID.Visibility = Visibility.Visible;
				} else {
					this.labelBlockMaterialBlockID.Visibility = Visibility.Collapsed;
				}
				string tooltip = IdInfo.Value.Key;
				// Resets the position first because the empty-Key branch below moves the label to
				// span columns 0 and 1.
				Grid.SetColumn(this.labelBlockMaterialBlockID, 1); Grid.SetColumnSpan(this.labelBlockMaterialBlockID, 1);
				// With generator output (Key "" and non-empty text), control goes to the middle
				// branch: the header is hidden and the text uses both columns.
				if (tooltip == null || string.IsNullOrEmpty(display)) {
					this.headerlabelBlockMaterialBlockID.Visibility = this.labelBlockMaterialBlockID.Visibility;
					this.headerlabelBlockMaterialBlockID.Text = ConfigBase.Translation["Nesting.MaterialBlockID"];
				} else if (tooltip == "") {
					this.headerlabelBlockMaterialBlockID.Visibility = Visibility.Collapsed;
					Grid.SetColumn(this.labelBlockMaterialBlockID, 0);
					Grid.SetColumnSpan(this.labelBlockMaterialBlockID, 2);
				} else {
					this.headerlabelBlockMaterialBlockID.Text = tooltip;
					this.headerlabelBlockMaterialBlockID.Visibility = Visibility.Visible;
				}
			} else {
				// Undoes the two-column layout left by an earlier listing for a different block.
				if (_GenerateSpecialMaterialBlockIdDisplayStringDone ?? false) {
					Grid.SetColumn(this.labelBlockMaterialBlockID, 1); Grid.SetColumnSpan(this.labelBlockMaterialBlockID, 1);
				} else {
					_GenerateSpecialMaterialBlockIdDisplayStringDone = false;
				}
				this.labelBlockMaterialBlockID.Text = mb.MaterialBlockID;
				this.labelBlockMaterialBlockID.ToolTip = ConfigBase.Translation["Nesting.MaterialBlockID"] + Environment.NewLine + mb.MaterialBlockID;
				// Hidden when the ID is empty, starts with "prototype", or HideBlankID is set. The
				// header follows the value.
				this.labelBlockMaterialBlockID.Visibility = (mb.MaterialBlockID != null && mb.MaterialBlockID != "" && !mb.MaterialBlockID.StartsWith("prototype") && !HideBlankID ? Visibility.Visible : Visibility.Collapsed);
				this.headerlabelBlockMaterialBlockID.Visibility = this.labelBlockMaterialBlockID.Visibility;
			}
			// The slot and holder rows are filled after the ID row; they use the same block and
			// the flags stored above.
			UpdateSlotAndHolder();
			this.labelBlockMaterialDescriptor.Text = mb.MaterialDescriptorForDisplay;
			// When no display descriptor exists, shows "???", or the file name without extension
			// if there is one. A path exception keeps "???".
			if (mb.MaterialDescriptorForDisplay == null || mb.MaterialDescriptorForDisplay.Trim() == "") {
				this.labelBlockMaterialDescriptor.Text = "???";
				if (mb.FileName != null && mb.FileName != "") {
					try {
						this.labelBlockMaterialDescriptor.Text = Path.GetFileNameWithoutExtension(mb.FileName);
					} catch (Exception) {
					}
				}
			}
			this.labelBlockMaterialLotNr.Text = mb.MaterialBlockLotNr;
			this.labelBlockMaterialLotNr.Visibility = (mb.MaterialBlockLotNr != null && mb.MaterialBlockLotNr != "" ? Visibility.Visible : Visibility.Collapsed);
			this.header_labelBlockMaterialLotNr.Visibility = this.labelBlockMaterialLotNr.Visibility;
			this.labelBlockMaterialColor.Text = mb.MaterialColor;
			this.labelBlockMaterialColor.Visibility = (mb.MaterialColor != null && mb.MaterialColor != "" ? Visibility.Visible : Visibility.Collapsed);
			this.header_labelBlockMaterialColor.Visibility = this.labelBlockMaterialColor.Visibility;
			// The CNC row appears only in export mode, with the setting enabled and a file name
			// present. Otherwise the row is hidden and cleared.
			if (this.IsExport && DentalData.Config.ApplicationSettings.Nesting3DExportShowCNCFilePath && !string.IsNullOrEmpty(mb.CNCFileNameIfExists)) {
				this.header_labelCNCFile.Visibility = Visibility.Visible;
				this.labelCNCFile.Visibility = Visibility.Visible;
				this.labelCNCFile.Text = mb.CNCFileNameIfExists;
			} else {
				this.header_labelCNCFile.Visibility = Visibility.Collapsed;
				this.labelCNCFile.Visibility = Visibility.Collapsed;
				this.labelCNCFile.Text = "";
			}
			// Shown when the descriptor is missing or has a scale factor, unless
			// Nesting.HideScaleFactors hides scale factors.
			if (MaterialDescriptorInstance == null || MaterialDescriptorInstance.HasScaleFactor) {
				this.header_labelBlockScaleDisplayType.Text = Nesting.TranslateScaleFactorForDisplay(mb.ScaleFactorDisplayType);
				this.labelBlockScaleDisplayType.Text = Nesting.ConvertScaleFactorForDisplayString(mb);
				this.labelBlockScaleDisplayType.ToolTip = NestingHelper.GenerateScalingInfoToolTip(mb);
				this.labelBlockScaleDisplayType.Visibility = (Nesting.HideScaleFactors ? Visibility.Collapsed : Visibility.Visible);
			} else {
				this.labelBlockScaleDisplayType.Visibility = Visibility.Collapsed;
			}
			this.header_labelBlockScaleDisplayType.Visibility = this.labelBlockScaleDisplayType.Visibility;
		}

		private bool _HideSlot = false;
		public bool HideSlot { get { return _HideSlot; }
			set {
				// Only an actual change refreshes, and only the slot and holder rows are redrawn.
				if (_HideSlot != value) {
					_HideSlot = value;
					UpdateSlotAndHolder();
				}
			}
		}
		private bool _HideHolder = false;
		public bool HideHolder { get { return _HideHolder; }
			set {
				if (_HideHolder != value) {
					_HideHolder = value;
					UpdateSlotAndHolder();
				}
			}
		}
		private bool _HideBlankID = false;
		public bool HideBlankID { get { return _HideBlankID; }
			set {
				if (_HideBlankID != value) {
					_HideBlankID = value;
					// Needs the full update because the ID row's layout depends on this flag.
					UpdateFromMaterialBlock(this.HideSlot, this.HideHolder);
				}
			}
		}
		/// <summary>
		/// Does nothing when no block is set or it was collected; the labels keep their last
		/// content.
		/// </summary>
		public void UpdateSlotAndHolder() {
			if (MaterialBlock == null) { return; }
			MaterialBlockTypeDescriptor MaterialDescriptorInstance = MaterialBlock.MaterialDescriptorInstance;
			bool? hasMultipleHoldersNow = null;
			// HideSlot clears the id, which collapses the slot row below.
			string id = (this.HideSlot ? null : MaterialBlock.MaterialBlockSlotID);
			if (MaterialDescriptorInstance != null && !string.IsNullOrEmpty(id)) {
				bool showMachineSlot = false;
				// The slot name is translated when the descriptor has several slots. Otherwise a
				// descriptor is built for the machine recorded on write, and more than one
				// alternative holder configuration also triggers translation. The result is kept
				// in hasMultipleHoldersNow for the holder decision.
				if (MaterialDescriptorInstance.HasMultipleSlots) { //show material slot
					showMachineSlot = true;
				} else if (MaterialBlock.MachineDescriptorOnWrite != null) {
					MaterialBlockTypeDescriptor TdOfSlotLocation = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(MaterialBlock.MachineDescriptorOnWrite, MaterialDescriptorInstance.MaterialDescriptor, null, false, true, true);
					if (TdOfSlotLocation != null && TdOfSlotLocation.OtherPossibleHolderConfigurations != null && TdOfSlotLocation.OtherPossibleHolderConfigurations.Count > 1) {
						hasMultipleHoldersNow = true;
						showMachineSlot = true;
					} else {
						hasMultipleHoldersNow = false;
					}
				}
				if (showMachineSlot) {
					MaterialBlockSlot slot = MaterialDescriptorInstance.GetSlotByName(id);
					if (slot != null) {
						// When no slot matches the id, the raw id stays as the label text.
						id = slot.DisplayIDLongTranslation;
					}
				}
			}
			this.labelBlockMaterialBlockSlotID.Text = id;
			this.labelBlockMaterialBlockSlotID.Visibility = (string.IsNullOrEmpty(id) ? Visibility.Collapsed : Visibility.Visible);
			this.header_labelBlockMaterialBlockSlotID.Visibility = this.labelBlockMaterialBlockSlotID.Visibility;
			if (!this.HideHolder && MaterialDescriptorInstance != null && !string.IsNullOrEmpty(MaterialDescriptorInstance.HolderConfigurationName)) {
				// True or false in the setting forces the holder row on or off. Null means
				// automatic: the row is shown only when the machine allows several holder
				// configurations.
				bool? NestingShowMachineShowHolder = DentalData.Config.ApplicationSettings.NestingShowMachineShowHolder;
				if (NestingShowMachineShowHolder == null) {
					// Computed here only when the slot step did not already decide it, for example
					// because the slot was hidden or the descriptor has several slots.
					if (hasMultipleHoldersNow == null && MaterialBlock.MachineDescriptorOnWrite != null) {
						MaterialBlockTypeDescriptor TdOfSlotLocation = Nesting.MaterialBlockTypeProvider.CreateMaterialDescriptorInstance(MaterialBlock.MachineDescriptorOnWrite, MaterialDescriptorInstance.MaterialDescriptor, null, false, true, true);
						if (TdOfSlotLocation != null && TdOfSlotLocation.OtherPossibleHolderConfigurations != null && TdOfSlotLocation.OtherPossibleHolderConfigurations.Count > 1) {
							hasMultipleHoldersNow = true;
						} else {
							hasMultipleHoldersNow = false;
						}
					}
					// With no machine descriptor recorded, the result stays null and the holder
					// row is hidden.
					NestingShowMachineShowHolder = (hasMultipleHoldersNow ?? false);
				}
				if (NestingShowMachineShowHolder == true) { //show material holder
					this.labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Visible;
					this.labelBlockMaterialBlockSlotHolder.Text = MaterialDescriptorInstance.HolderConfigurationNameForDisplay;
				} else {
					this.labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Collapsed;
				}
			} else {
				this.labelBlockMaterialBlockSlotHolder.Visibility = Visibility.Collapsed;
			}
			this.header_labelBlockMaterialBlockSlotHolder.Visibility = this.labelBlockMaterialBlockSlotHolder.Visibility;
		}

		#endregion
	}
}
