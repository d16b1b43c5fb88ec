/*
 * A user control for managing printer presets that forwards almost all work to
 * PrinterPresetLibrary.SingleInstance and acts as its own DataContext. Saving asks for a file name
 * when no preset is selected in the combo box, and otherwise saves under the selected preset's
 * name. ShutDownControl writes the active material preset's construction parameters back, then
 * either auto-saves or asks whether to save, skip or stay. CreateXMLClick writes two sample
 * manufacturer preset files into the library folder.
 */
using DentalConfig;
using DentalData;
using DentalData.PrinterPresetXML;
using System;
using System.Windows;
using System.Windows.Controls;
using DentalHelperLib;
using System.Xml.Serialization;
using System.IO;
using Alphaleonis.Win32.Filesystem;
using DentalGUIHelper;
using DentalBaseDotNet;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for PrinterPresetControl.xaml
    /// </summary>
    public partial class PrinterPresetControl : UserControl , IDisposable
    {
        /// <summary>
        /// Each access reads the library's single instance; the control keeps no preset state of
        /// its own.
        /// </summary>
        public PrinterPresetLibrary printerPresetLibrary
        {
            get
            {
                return PrinterPresetLibrary.SingleInstance;
            }
        }

        public bool ShowDebugButtons
        {
            get
            {
                return false;
            }
        }

        private IEnumerable<ValueSlider> _allNamedValueSlidersOfControl;
        /// <summary>
        /// Reflection over this control's non-public instance fields of exact type ValueSlider. The
        /// LINQ query is deferred: only the query is cached, so the field values are read again
        /// each time the result is enumerated.
        /// </summary>
        private IEnumerable<ValueSlider> GetAllNamedValueSlidersOfControl()
        {
            if (_allNamedValueSlidersOfControl == null)
            {
                _allNamedValueSlidersOfControl = this.GetType()
                    .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(fieldInfo => fieldInfo.FieldType == typeof(ValueSlider))
                    .Select(fieldInfo => fieldInfo.GetValue(this))
                    .Cast<ValueSlider>();
            }

            return _allNamedValueSlidersOfControl; 
        }

        public PrinterPresetControl()
        {
            InitializeComponent();

            // Bindings without an explicit source resolve against this control's own properties,
            // such as printerPresetLibrary.
            this.DataContext = this;

            // Called after InitializeComponent, once the XAML element tree exists.
            VisualTreeConfigurator.Walk(this);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// filename_ supplies the suggested name and, on OK, receives the chosen path without its
        /// extension; returns USER_CANCELED when the dialog returns false and an error code when
        /// the chosen name is empty.
        /// </summary>
        private RetVal GetFileNameFromSaveFileDialog(ref string filename_)
        {
            SaveFileDialogFixedFolder saveFileDialog = new SaveFileDialogFixedFolder
            {
                Title = ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SavePresetAs"],
                InitialDirectory = PrinterPresetLibrary.UserLibraryFullDirectoryName,
                Filter = "XML format|*.xml",
                AddExtension = true,
                OverwritePrompt = true,
                FileName = filename_,
            };


            Nullable<bool> result = saveFileDialog.ShowDialog();

            if (result == false)
            {
                return RetVal.USER_CANCELED;
            }
            if (string.IsNullOrEmpty(saveFileDialog.FileName))
                return RetVal.INVALID_INPUT_COULD_NOT_GET_PRESET_NAME;

            // The pattern is a regular expression, so '.' matches any character and every match in
            // the whole path is removed; for C:\Presets\Fast.xml the result is C:\Presets\Fast.
            filename_ = Regex.Replace(saveFileDialog.FileName, ".xml", "");

            return RetVal.OK;
        }

        /// <summary>
        /// Save preset with the selected file name or take whatever name is written in the preset name text box
        /// </summary>
        public void SavePreset()
        {

            // No combo-box selection means asking for a name and building a preset from scratch;
            // otherwise the selected preset's name is used without a dialog.
            if (PresetsComboBox.SelectedItem == null)
            {
                // open a dialog where you can write things in
                string filename = null;
                RetVal dialogResult = GetFileNameFromSaveFileDialog(ref filename);
                // Cancel or an empty name returns before the library is touched.
                if (dialogResult != RetVal.OK)
                    return;


                printerPresetLibrary.SaveAsNewPresetFromScratch(filename);

                return;
            }
            else
            {
                // if it wasnt empty than you selected a existing preset
                printerPresetLibrary.SaveAsNewPreset(printerPresetLibrary.SelectedPrinterPreset.Name);

                return;
            }
        }

        /// <summary>
        /// Returns whether the control may close: true when the library is inactive, after an
        /// auto-save, when nothing is modified, or when the user picks Ok or Skip.
        /// </summary>
        public bool ShutDownControl()
        {
            if (!printerPresetLibrary.IsActive)
                return true;

            if (printerPresetLibrary.ActiveMaterialPreset != null)
            {
                // Runs before any save below, so the active material preset holds the current
                // construction parameters.
                printerPresetLibrary.UpdateMaterialPresetFromConstructionParams(printerPresetLibrary.ActiveMaterialPreset, false);
            }

            if(AutoSavePreset.IsEnabled == true)
            {
                // An auto-save saves without asking, even when nothing was modified.
                if (AutoSavePreset.IsChecked.Value == true)
                    SavePreset();
                else if (printerPresetLibrary.IsSelectedPresetModified == true)
                {
                    List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();
                    items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"],
                                                          ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SaveBeforeExit.SaveAndExit"],
                                                          ConfigBase.Icon["SaveIcon"]));
                    items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Skip"],
                                                          ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SaveBeforeExit.DontSaveAndExit"],
                                                          ConfigBase.Icon["SkipIcon"]));
                    items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"],
                                                          ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SaveBeforeExit.CancelDontExit"],
                                                          ConfigBase.Icon["Cancel.Icon"]));

                    // Index 0 saves and then closes, and 1 closes without saving; any other value,
                    // such as the third Cancel item, keeps the control open.
                    int selected
                        = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SaveBeforeExit.Title"],
                                                       ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SaveBeforeExit.Description"],
                                                       items);
                    if (selected == 0)
                    {
                        SavePreset();
                    }
                    return (selected == 0 || selected == 1);
                }
            }

            return true;
        }

        public void UpdateUI()
        {
            printerPresetLibrary.UpdateProperties();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Headers are filled from translations on every Loaded event.
            SavePresetAsMenuItem.Header = ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.SavePresetAs"];
            ResetManufacturerMenuItem.Header = ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.ResetToManufacturerPreset"];
            ShowPresetFolderMenuItem.Header = ConfigBase.Translation["DentalProcessorControls.PrinterPresetControl.OpenPresetFolder"];
        }


        private void SaveUserXML_Click(object sender, RoutedEventArgs e)
        {
            SavePreset();
        }

        private void showPresetFolderButton_Click(object sender, RoutedEventArgs e)
        {
            printerPresetLibrary.openPresetFolderButton();
        }

        private void resetPresetButton_Click(object sender, RoutedEventArgs e)
        {
            printerPresetLibrary.resetPresetButton();
        }

        private void resetToManufacturerPreset_Click(object sender, RoutedEventArgs e)
        {
            printerPresetLibrary.resetToManufacturerPreset();
        }

        /// <summary>
        /// Always shows the dialog, unlike SavePreset, and chooses between SaveAsNewPreset and
        /// SaveAsNewPresetFromScratch from the library's SelectedPrinterPreset rather than from the
        /// combo box.
        /// </summary>
        private void SavePresetAs(object sender, RoutedEventArgs e)
        {
            // With no preset selected the dialog starts without a suggested name.
            PrinterPreset selectedPreset = printerPresetLibrary.SelectedPrinterPreset;
            string filename = selectedPreset != null ? selectedPreset.Name : null;
            // filename carries the selected name into the dialog and comes back as the chosen path
            // without its extension.
            RetVal dialogResult = GetFileNameFromSaveFileDialog(ref filename);
            if (dialogResult != RetVal.OK)
                return;

            if (selectedPreset == null)
                printerPresetLibrary.SaveAsNewPresetFromScratch(filename);
            else
                printerPresetLibrary.SaveAsNewPreset(filename);
        }

        public void UpdatePresetsClick(object sender, RoutedEventArgs e)
        {
            // FindPresets runs first, so UpdateActivePrinterPresetsList works from the fresh
            // search.
            printerPresetLibrary.FindPresets();

            printerPresetLibrary.UpdateActivePrinterPresetsList();
        }

        /// <summary>
        /// Gives all three construction parameters, bias at point A, seconds per layer and layer
        /// pitch, the same value, min and max; for NextDent_Model10 each gets 1.5 within 1.0 to
        /// 2.0.
        /// </summary>
        private MaterialPreset CreateMaterialPreset(string name_,
                                                    double value_,
                                                    double min_,
                                                    double max_,
                                                    double stepsize_)
        {

            HashSet<ConstructionParamSetting> constrParams = new HashSet<ConstructionParamSetting>();

            constrParams.Add(new ConstructionParamSetting(ConstructionParam.BIAS_SPECIFIC_POINT_A,
                                                value_,
                                                min_,
                                                max_));
            constrParams.Add(new ConstructionParamSetting(ConstructionParam.SECONDS_PER_LAYER,
                                                value_,
                                                min_,
                                                max_));
            constrParams.Add(new ConstructionParamSetting(ConstructionParam.LAYER_PITCH,
                                                value_,
                                                min_,
                                                max_));


            MaterialPreset newMaterialPreset = new MaterialPreset(name_, constrParams);

            return newMaterialPreset;
        }

        /// <summary>
        /// Serializes two sample presets: Manufacturer01.xml with four material presets (values
        /// 1.5, 2.5, 3.5, 4.5) and Manufacturer02.xml with two (5.5, 6.5).
        /// </summary>
        private void CreateXMLClick(object sender, RoutedEventArgs e)
        {
            // The folder is created first so that File.Create has a directory to write into.
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(PrinterPresetLibrary.LibraryFullDirectoryName))
            {
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(PrinterPresetLibrary.LibraryFullDirectoryName);
            }

            PrinterPreset printerPreset0 = new PrinterPreset(
                new List<MaterialPreset>{
                    CreateMaterialPreset(
                        "NextDent_Model10",
                        1.5,
                        1.0,
                        2.0,
                        0.1),
                    CreateMaterialPreset(
                        "NextDent_Model20",
                        2.5,
                        2.0,
                        3.0,
                        0.1),
                    CreateMaterialPreset(
                        "NextDent_Model30",
                        3.5,
                        3.0,
                        4.0,
                        0.1),
                    CreateMaterialPreset(
                        "NextDent_Model40",
                        4.5,
                        4.0,
                        5.0,
                        0.1),
                }
                );
            
            {
                XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(PrinterPreset));
                // The path is a plain string concatenation, so LibraryFullDirectoryName must end
                // with a directory separator for the file to land inside that folder.
                using (FileStream modelFile = Alphaleonis.Win32.Filesystem.File.Create(PrinterPresetLibrary.LibraryFullDirectoryName + "Manufacturer01.xml"))
                {
                    serializer.Serialize(modelFile, printerPreset0);
                }

                PrinterPreset printerPreset1 = new PrinterPreset(
                    new List<MaterialPreset>{
                    CreateMaterialPreset(
                        "NextDent_Model50",
                        5.5,
                        5.0,
                        6.0,
                        0.1),
                    CreateMaterialPreset(
                        "NextDent_Model60",
                        6.5,
                        6.0,
                        7.0,
                        0.1)
                    }
                    );
                {
                    XmlSerializer serializer1 = ConfigBase.GetXmlSerializer(typeof(PrinterPreset));
                    using (FileStream modelFile = Alphaleonis.Win32.Filesystem.File.Create(PrinterPresetLibrary.LibraryFullDirectoryName + "Manufacturer02.xml"))
                    {
                        serializer1.Serialize(modelFile, printerPreset1);
                    }    
                }
            }
        }
    }
}
