using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;
using GalaSoft.MvvmLight.Messaging;
using SylaNex.DentalObjects.InterOp.SolverenFormats;
using ZendeNo.InterOp._FENDELOR.Model;
using ZendeNo.InterOp._FENDELOR.UI;
using ZendeNo.InterOp._FENDELOR.ViewModel;

namespace ZendeNo.InterOp._FENDELOR
{
    /// <summary>
    /// Lists the parts of the project folder named on the command line (else the working folder),
    /// and hands the selected ones to the printer software.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly string _projectDir;
        private readonly string _projectId;
        private readonly MainViewModel _viewModel;

        public MainWindow()
        {
            InitializeComponent();
            _projectDir = Config.ApplicationSettings.ProjectDir;
            _projectId = Config.ApplicationSettings.ProjectId;
            var mappingFile = Config.ApplicationSettings.MaterialMappingFile;
            // Without a mapping file, default settings are used.
            var settings = File.Exists(mappingFile) ? ZendeNoSettings.Load(mappingFile) : new ZendeNoSettings();
            _viewModel = new MainViewModel(LoadProducts(_projectDir, settings), _projectId, settings.PrinterModels);
            DataContext = _viewModel;
            Messenger.Default.Register<PrintPartIncompleteDefinitionMessage>(this, m =>
                SolverenMessageBox.Show(SylaNex.Resources.Language.Translate("TransferTo3DPrinter.PartIncomplete", "Choose a material and shade for the part first.")));
            // Each affected part is listed as its Info1 and Info2, separated by commas.
            Messenger.Default.Register<PartsDeselectedBecauseOfPartSelectionWithDifferentMaterialMessage>(this, m =>
                SolverenMessageBox.Show(SylaNex.Resources.Language.Translate("TransferTo3DPrinter.PartsDeselected", "Parts of another material or shade were deselected:")
                                        + " " + string.Join(", ", m.PartsAffected.Select(p => p.Info1 + " " + p.Info2))));
        }

        /// <summary>
        /// One product per kind of file the name parsers recognise, each with one category.
        /// </summary>
        private static IList<ProductViewModel> LoadProducts(string projectDir, ZendeNoSettings settings)
        {
            var products = new List<ProductViewModel>();
            // Products are matched by keyword; the first part of a kind creates the product and
            // its one category, which then takes every part of that kind.
            void Add(string productId, PrintPartViewModel part)
            {
                var product = products.FirstOrDefault(p => p.Keyword == productId);
                if (product == null)
                {
                    products.Add(product = new ProductViewModel(productId));
                    product.AddCategory(new ProductCategoryViewModel(productId));
                }
                product.ProductCategories[0].AddPartForPrinting(part);
            }
            ConstructionFile Construction(string file, ConstructionParseInfo info) =>
                new ConstructionFile { Filename = file, PartName = info.Part, Teeth = info.Teeth.Select(n => new Tooth { Number = n }).ToList() };

            // Only files directly in the project folder are listed, not those in subfolders.
            foreach (var file in Directory.GetFiles(projectDir))
            {
                ConstructionParseInfo info;
                // A file goes to the first parser that accepts it: partial first, then CAD (only
                // when a Part was parsed, else it falls through), model, and surgical guide. Files
                // no parser accepts are skipped.
                if (ConstructionFileNameParser.ParsePartial(file) != null)
                    Add(ProductIds.PartialProduct, PrintPartViewModel.Create(new PartialFile { FileName = file }, settings));
                else if ((info = ConstructionFileNameParser.Parse(file))?.Part != null)
                    Add(ProductIds.CADProduct, PrintPartViewModel.Create(Construction(file, info), PartSource.CAD, settings));
                else if ((info = ConstructionFileNameParser.ParseModel(file)) != null)
                    Add(ProductIds.ModelCreatorProduct, PrintPartViewModel.Create(Construction(file, info), PartSource.ModelCreator, settings));
                else if ((info = ConstructionFileNameParser.ParseSurgicalGuide(file)) != null)
                    Add(ProductIds.SurgicalGuideProduct, PrintPartViewModel.Create(Construction(file, info), PartSource.GuideCreator, settings));
            }
            return products;
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var exporter = new PrintJobExporter(_viewModel.SelectedParts) { PrinterModel2Use = _viewModel.SelectedPrinterModel };
            var result = exporter.Generate(_projectDir, _projectId);
            if (!result.Success)
            {
                // Only the first error is shown, and nothing is started.
                SolverenMessageBox.Show(result.Errors[0].Message);
                return;
            }
            var exe = System.Environment.ExpandEnvironmentVariables(Config.ApplicationSettings.ZendeNoSoftwareExecutable);
            // The result is wrapped in quotes only when the exporter asks for it.
            var argument = exporter.IsEscapeOnCmdLineRequired ? "\"" + result.Result + "\"" : result.Result;
            // The printer software runs either in its own folder or in the project folder, as set.
            var workingDir = Config.ApplicationSettings.SetPrinterExecutableWorkingDirToExeLocation ? Path.GetDirectoryName(exe) : _projectDir;
            Process.Start(new ProcessStartInfo(exe, argument) { WorkingDirectory = workingDir });
            // Process.Start does not wait for the program, so the window closes right after
            // starting it.
            Close();
        }

        private void Settings_Click(object sender, RoutedEventArgs e) => ShowTool(new SettingsWindow(), "Settings");

        private void About_Click(object sender, RoutedEventArgs e) => ShowTool(new AboutWindow(), "About");

        private void ShowTool(UserControl content, string title)
        {
            // The content must implement IDentalToolWindowConfirmOrRequestClosing, or the cast
            // throws; its RequestClosing closes the dialog.
            var window = new DentalToolWindowBase(this, content, Config.Translation[title]);
            ((IDentalToolWindowConfirmOrRequestClosing)content).RequestClosing += s => window.Close();
            window.ShowDialog();
        }
    }
}
