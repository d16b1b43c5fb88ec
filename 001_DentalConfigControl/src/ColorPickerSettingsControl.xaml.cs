/*
 * Lets the user pick a viewer background color from a combo box. Its first row is the configured
 * default background, and the remaining rows show a caller-owned list of preset color strings,
 * with preset i at combo index i+1. Selecting a row, previewing a color in a
 * ColorPickerPopupControl, or confirming a color there all report the resulting color through
 * OnColorChanged. The popup is created in UserControl_Loaded, so the add and edit paths that open
 * it rely on the control having loaded first. After adding, deleting, clearing or selecting, the
 * three Is...Possible flags are re-announced so that bound buttons can update their enabled state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;

using DentalConfig;
using static DentalConfig.ConfigBase;
using DentalConfig.Utils;
using DentalGUIHelper;

namespace DentalConfigControl
{
    /// <summary>
    /// Interaction logic for ColorPickerSettingsControl.xaml
    /// </summary>
    public partial class ColorPickerSettingsControl : UserControl, INotifyPropertyChanged
    {
        #region Event Definitions
        #region OnColorChanged
        /// <summary>
        /// Raised with the color the viewer should show, whether it comes from a combo selection, a
        /// popup preview or a confirmed popup color.
        /// </summary>
        public event ColorPickerPopupControl.ColorChangedEventHandler OnColorChanged;
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null name is passed through unchanged, which WPF bindings read as every property
        /// having changed.
        /// </summary>
        protected void OnPropertyChanged(string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        #endregion

        #region Properties
        #region PresetColors
        /// <summary>
        /// Color strings read back with ColorConverter and written with Color.ToString(). The list
        /// object is the caller's, so adds, edits and removals made here are visible to the caller.
        /// </summary>
        private List<string> presetColors;
        /// <summary>
        /// Handed unchanged to the popup when it is created, and may be null.
        /// </summary>
        private List<Color> builtinPresets;
        #endregion

        #region MaxNumberOfPresets
        private int maxNumberOfPresets = 10;
        #endregion

        #region Event Definitions
        #region OnSelectionChanges

        /// <summary>
        /// Subscribers are attached directly to the combo box, so they run alongside the internal
        /// handler that updates currentColor.
        /// </summary>
        public event SelectionChangedEventHandler OnSelectionChanged
        {
            add
            {
                presetComboBox.SelectionChanged += value;
            }
            remove
            {
                presetComboBox.SelectionChanged-=value;
            }
        }

        #endregion
        #endregion

        public bool IsAddNewPresetPossible
        {
            get
            {
                // With a maximum of 10, ten stored presets make this false. Blank strings still
                // count until the next refill removes them.
                if (presetColors.Count < maxNumberOfPresets)
                    return true;
                else
                    return false;
            }
        }

        public bool IsEditPresetPossible
        {
            get
            {
                // True only while a custom preset is selected. The default row at index 0 and no
                // selection at -1 both give false.
                if (presetComboBox.SelectedIndex > 0)
                    return true;
                else
                    return false;
            }
        }

        public bool IsClearAllPresetsPossible
        {
            get
            {
                if (presetComboBox.Items.Count > 1) // default item will not be deleted
                    return true;
                else
                    return false;
            }
        }

        #region Current
        /// <summary>
        /// The color last selected or confirmed. It restores the viewer when a preview ends with
        /// Transparent, and it seeds the popup.
        /// </summary>
        private Color currentColor;
        #endregion

        #region Popup
        private ColorPickerPopupControl popup;
        #endregion

        #region DeletePresetCommand Definition
        public ICommand DeletePresetCommand { get; private set; }
        #endregion

        #region EditPresetCommand Definition
        public ICommand EditPresetCommand { get; private set; }
        #endregion

        #region AddNewPresetOnClose
        /// <summary>
        /// When the popup confirms, true appends a new preset (set by the add button) and false
        /// overwrites the selected one (set by EditPreset).
        /// </summary>
        private bool addNewPresetOnClose = false;
        #endregion
        #endregion

        #region UserControl Events
        #region Constructor
        /// <summary>
        /// presetColors is stored by reference, not copied, so the caller sees every change made to
        /// its contents.
        /// </summary>
        public ColorPickerSettingsControl(ref List<string> presetColors, Color currentColor, int maximumNumberofPresets, List<Color> builtinPresets = null)
        {
            maxNumberOfPresets = maximumNumberofPresets;
            this.builtinPresets = builtinPresets;
            InitializeComponent();
            DataContext = this;
            // Maps the selected row back to a color: row 0 gives the configured default, row n
            // gives presetColors[n-1], and a negative index keeps currentColor.
            presetComboBox.SelectionChanged += (sender, e) =>
            {
                Color backgroundcolor = this.currentColor;

                if (presetComboBox.SelectedIndex == 0)
                    backgroundcolor = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop");

                else if (presetComboBox.SelectedIndex > 0)
                    backgroundcolor = (Color)ColorConverter.ConvertFromString(this.presetColors[presetComboBox.SelectedIndex - 1]);

                this.currentColor = backgroundcolor;

                if (OnColorChanged != null)
                    OnColorChanged(this.currentColor);

                OnPropertyChanged("IsEditPresetPossible");
                OnPropertyChanged("IsAddNewPresetPossible");
                OnPropertyChanged("IsClearAllPresetsPossible");
            };

            this.presetColors = presetColors;
            this.currentColor = currentColor;

            DeletePresetCommand = new RelayCommand(DeletePreset);
            EditPresetCommand = new RelayCommand(EditPreset);
        }

        private void DeletePreset(object item)
        {
            var cbItem = item as ComboBoxItem;
            // Subtracting one turns the combo position into the list position, because the default
            // row occupies index 0.
            var index = presetComboBox.Items.IndexOf(cbItem) - 1;
            presetColors.RemoveAt(index);

            FillBackgroundColorComboBox();
            index+=1; // offset for the default item
            // Keeps the selection on the same row, or on the last row if the deleted preset was
            // last. With presets A, B and C, deleting C makes index 3 while only rows 0 to 2
            // remain, so row 2 (B) is selected.
            if (index > (presetComboBox.Items.Count - 1))
            {
                presetComboBox.SelectedIndex = presetComboBox.Items.Count - 1;
            }
            else
                presetComboBox.SelectedIndex = index;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // EditPreset and the add button both use popup, so they assume Loaded has already run.
            popup = new ColorPickerPopupControl(currentColor, builtinPresets);
            popup.OnColorChanged += Popup_OnColorChanged;
            
            Color backgroundcolor = ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop");
            // defaultItem comes from XAML and is re-added on every refill, so its colors only need
            // to be set once here.
            defaultItem.Background = new SolidColorBrush(backgroundcolor);
            SetForegroundColorBasedOnLuminance(defaultItem, backgroundcolor);

            popup.OnPreviewColorChanged += Popup_OnPreviewColorChanged;
            FillBackgroundColorComboBox();
            SelectPreset();
            OnPropertyChanged("IsEditPresetPossible");
            OnPropertyChanged("IsAddNewPresetPossible");
            OnPropertyChanged("IsClearAllPresetsPossible");
        }

        private void Popup_OnPreviewColorChanged(Color c)
        {
            // A Transparent preview is not shown. The viewer is reset to currentColor instead.
            if (c != Colors.Transparent)
            {
                if (OnColorChanged != null)
                    OnColorChanged(c);
            }
            else
            {
                if (OnColorChanged != null)
                    OnColorChanged(currentColor);
            }
        }

        private void SetForegroundColorBasedOnLuminance(ComboBoxItem item, Color c)
        {
            Color preferredColorLight = ColorParams.GetColorWPFFromXamlOrConfig("MaterialDesignColorLightForeground", "MaterialDesignColorLightForeground");
            Color preferredColorDark = ColorParams.GetColorWPFFromXamlOrConfig("MaterialDesignColorDarkForeground", "MaterialDesignColorDarkForeground");
            // High-luminance backgrounds get the color configured under the light-foreground key,
            // and all others get the dark-foreground one.
            if (ColorUtil.IsHighLuminanceColor(c))
            {
                item.Foreground = new SolidColorBrush(preferredColorLight);
            }
            else
            {
                item.Foreground = new SolidColorBrush(preferredColorDark);

            }
        }

        private void Popup_OnColorChanged(object source, Color color)
        {
            // currentColor and the event update even when the popup does not apply the color.
            // ApplyColor only decides whether the preset list changes.
            currentColor = color;
            if (OnColorChanged != null)
                OnColorChanged(color);
            if (popup.ApplyColor)
            {
                if (addNewPresetOnClose)
                {
                    // A confirmed color that equals the default background or any stored preset is
                    // not appended a second time.
                    if (ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop").Equals(color))
                        return;
                    for (int i = 0;i < presetColors.Count;i++)
                    {
                        if (presetColors[i].Equals(string.Empty))
                            continue;
                        if (ColorConverter.ConvertFromString(presetColors[i]).Equals(color))
                            return;
                    }
                    presetColors.Add(color.ToString());
                    FillBackgroundColorComboBox();
                    // With n presets, the newly appended one is last, at combo index n.
                    presetComboBox.SelectedIndex = presetColors.Count;
                    OnPropertyChanged("IsEditPresetPossible");
                    OnPropertyChanged("IsAddNewPresetPossible");
                    OnPropertyChanged("IsClearAllPresetsPossible");
                }
                else
                {
                    // Nothing is overwritten while the default row is selected or nothing is
                    // selected.
                    if (presetComboBox.SelectedIndex < 1)
                        return;
                    presetColors[presetComboBox.SelectedIndex - 1] = color.ToString();
                    // The index is saved because the refill clears the combo box, and it is
                    // restored afterwards so the edited row is selected again.
                    var index = presetComboBox.SelectedIndex;

                    FillBackgroundColorComboBox();
                    presetComboBox.SelectedIndex = index;
                }
            }
        }

        private void SelectPreset()
        {
            // The default row wins when currentColor is the default background or there are no
            // presets. Otherwise the first preset with an equal color is selected, and with no
            // match the selection is left untouched.
            if (currentColor == ColorParams.GetColorWPFFromXamlOrConfig("ViewerBackgroundTop") || presetColors.Count == 0)
            {
                presetComboBox.SelectedIndex = 0;
                return;
            }

            for (int i = 0;i < presetColors.Count;i++)
            {
                if (presetColors[i].Equals(string.Empty))
                    continue;

                var customPresetColor = (Color)ColorConverter.ConvertFromString(presetColors[i]);
                if (customPresetColor == currentColor)
                {
                    presetComboBox.SelectedIndex = i+1;
                    return;
                }
            }
        }

        private void FillBackgroundColorComboBox()
        {
            // The rows are rebuilt from scratch, so callers that need a selection set
            // SelectedIndex afterwards.
            presetComboBox.Items.Clear();

            // Blank entries have no row, so they are dropped to keep preset i at combo index i+1.
            presetColors.RemoveAll(c => c == string.Empty);

            // Add Default Item
            presetComboBox.Items.Add(defaultItem);

            // Add PresetItems
            for (int i = 0;i < presetColors.Count;i++)
            {
                if (presetColors[i].Equals(string.Empty))
                    continue;

                ComboBoxItem customItem = new ComboBoxItem();
                customItem.DataContext = customItem;
                customItem.Template = this.Resources["cbTemplate"] as ControlTemplate;

                // Rows are numbered from 1 by list position, so the numbers shift after a
                // deletion.
                customItem.Content = Translation.StringFormat("ColorPickerSettingsControl.PresetColor", i + 1);
                var color = (Color)ColorConverter.ConvertFromString(presetColors[i]);
                customItem.Background = new SolidColorBrush(color);
                SetForegroundColorBasedOnLuminance(customItem, color);

                presetComboBox.Items.Add(customItem);
            }
        }

        /// <summary>
        /// sender is the combo row whose edit command fired.
        /// </summary>
        private void EditPreset(object sender)
        {
            addNewPresetOnClose = false;
            var index = presetComboBox.Items.IndexOf(sender);
            // Selecting the row first makes currentColor that preset's color through the selection
            // handler, so the popup opens on the preset's own color.
            presetComboBox.SelectedIndex = index;
            presetComboBox.IsDropDownOpen = false;
            popup.CurrentColor = currentColor;
            popup.IsOpen = true;
        }

        #endregion

        #endregion

        #region ClearButton Clicked
        private void clearBTN_Click(object sender, RoutedEventArgs e)
        {
            // Only the default row remains, and selecting it makes currentColor the default
            // background.
            presetColors.Clear();
            FillBackgroundColorComboBox();
            presetComboBox.SelectedIndex = 0;
            OnPropertyChanged("IsEditPresetPossible");
            OnPropertyChanged("IsAddNewPresetPossible");
            OnPropertyChanged("IsClearAllPresetsPossible");
        }
        #endregion

        #region AddButton Clicked
        private void addPresetBTN_Click(object sender, RoutedEventArgs e)
        {
            // The flag turns the popup's confirmed color into an append rather than an overwrite.
            // The popup opens seeded with currentColor.
            addNewPresetOnClose = true;
            popup.IsOpen = true;
            popup.CurrentColor = currentColor;
        }
        #endregion
    }
}
