// Stand-in for the CAD host's DentalHelperLib.PrinterPresetLibrary: the printer presets kept as XML files in a manufacturer and a user folder.
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using DentalData.PrinterPresetXML;

namespace DentalHelperLib
{
    public class PrinterPresetLibrary : INotifyPropertyChanged
    {
        public static PrinterPresetLibrary SingleInstance { get; } = new PrinterPresetLibrary();

        public static string LibraryFullDirectoryName { get; set; } = Path.Combine(AppContext.BaseDirectory, "PrinterPresets") + Path.DirectorySeparatorChar;

        public static string UserLibraryFullDirectoryName { get; set; } = Path.Combine(AppContext.BaseDirectory, "PrinterPresets", "User") + Path.DirectorySeparatorChar;

        // The construction parameters a preset has just set.
        public class ConstructionParamSettingChangedArguments
        {
            public List<DentalData.ConstructionParam> constructionParams { get; set; } = new List<DentalData.ConstructionParam>();
        }

        public event Action<ConstructionParamSettingChangedArguments> ConstructionParamSettingChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<PrinterPreset> PrinterPresets { get; } = new List<PrinterPreset>();

        public PrinterPreset SelectedPrinterPreset { get; set; }

        public MaterialPreset ActiveMaterialPreset { get; set; }

        public bool IsActive { get; set; }

        public bool IsSelectedPresetModified { get; set; }

        // The processor whose teeth hold the construction parameters.
        public IProcessor Processor { get; set; }

        public void InitializePrinterPresetControl(IProcessor processor, bool isActive)
        {
            Processor = processor;
            IsActive = isActive;
        }

        public void ReleaseProcessor()
        {
            Processor = null;
        }

        // Manufacturer presets first; a user preset of the same name replaces it.
        public void FindPresets()
        {
            PrinterPresets.Clear();
            foreach (string dir in new[] { LibraryFullDirectoryName, UserLibraryFullDirectoryName }.Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(dir, "*.xml"))
                {
                    PrinterPreset preset = Load(file);
                    PrinterPresets.RemoveAll(p => p.Name == preset.Name);
                    PrinterPresets.Add(preset);
                }
        }

        public void UpdateActivePrinterPresetsList()
        {
            SelectedPrinterPreset = PrinterPresets.FirstOrDefault(p => p.Name == SelectedPrinterPreset?.Name);
            UpdateProperties();
        }

        public void UpdateProperties()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public void SaveAsNewPreset(string name)
        {
            Save(new PrinterPreset(SelectedPrinterPreset?.MaterialPresets ?? new List<MaterialPreset>()), name);
        }

        public void SaveAsNewPresetFromScratch(string name)
        {
            Save(new PrinterPreset(ActiveMaterialPreset == null ? new List<MaterialPreset>() : new List<MaterialPreset> { ActiveMaterialPreset }), name);
        }

        public void UpdateMaterialPresetFromConstructionParams(MaterialPreset materialPreset, bool notify)
        {
            if (Processor == null)
                return;
            foreach (ConstructionParamSetting setting in materialPreset.ConstructionParams)
                setting.Value = Processor.GetCommonParameterForApplicableTeeth(setting.Param) ?? setting.Value;
            if (notify)
                UpdateProperties();
        }

        // The selected preset counts as modified when a parameter of the teeth differs from the active material preset's value.
        public void ReevaluateIsSelectedPresetModified()
        {
            IsSelectedPresetModified = Processor != null && ActiveMaterialPreset != null
                && ActiveMaterialPreset.ConstructionParams.Any(setting => Processor.GetCommonParameterForApplicableTeeth(setting.Param) is { } value && !value.Equals(setting.Value));
        }

        // Reads the selected preset back from its file, dropping unsaved changes.
        public void resetPresetButton()
        {
            FindPresets();
            UpdateActivePrinterPresetsList();
            IsSelectedPresetModified = false;
        }

        // Removes the user's copy of the selected preset, so the manufacturer's one is found again.
        public void resetToManufacturerPreset()
        {
            if (SelectedPrinterPreset != null)
                File.Delete(Path.Combine(UserLibraryFullDirectoryName, SelectedPrinterPreset.Name + ".xml"));
            resetPresetButton();
        }

        public void openPresetFolderButton()
        {
            Directory.CreateDirectory(UserLibraryFullDirectoryName);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(UserLibraryFullDirectoryName) { UseShellExecute = true });
        }

        private static PrinterPreset Load(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var preset = (PrinterPreset)new XmlSerializer(typeof(PrinterPreset)).Deserialize(stream);
                preset.Name = Path.GetFileNameWithoutExtension(file);
                return preset;
            }
        }

        // The name may be a full path without extension (as a save dialog gives it).
        private void Save(PrinterPreset preset, string name)
        {
            preset.Name = Path.GetFileName(name);
            Directory.CreateDirectory(UserLibraryFullDirectoryName);
            using (var stream = File.Create(Path.Combine(UserLibraryFullDirectoryName, name + ".xml")))
                new XmlSerializer(typeof(PrinterPreset)).Serialize(stream, preset);
            FindPresets();
            SelectedPrinterPreset = PrinterPresets.FirstOrDefault(p => p.Name == preset.Name);
            IsSelectedPresetModified = false;
            UpdateProperties();
        }
    }
}
