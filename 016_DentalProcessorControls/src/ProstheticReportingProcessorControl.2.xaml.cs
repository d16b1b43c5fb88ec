/*
 * Builds a PDF prosthetic report for the current jaw from the tooth sets that the attached
 * processor shows. When the report button is clicked, the control asks the processor to show each
 * posterior and anterior set. It looks up each set's identifiers and writes them into a text
 * block, and if images are requested it adds a scene screenshot beneath. Visibility flags saved in
 * PrepareControlAction are restored after each set and again on Accept or Reject. Scene size, view
 * and touch-button visibility are captured before the report is built and put back in a finally
 * block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib.PlanningReport;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticReportingProcessorControl.xaml
    /// </summary>
    public partial class ProstheticReportingProcessorControl : DentalHelperLib.IProcessorControl
    {
        /// <summary>
        /// Typed reference to the attached processor. The Processor setter fills it with a cast, so
        /// assigning any other processor type throws. Dispose clears it.
        /// </summary>
        private DentalProcessors.ProstheticReportingProcessor m_processor;

        public override DentalHelperLib.IProcessor Processor
        {
            get { return m_processor; }
            set { m_processor = (DentalProcessors.ProstheticReportingProcessor)value; }
        }

        /// <summary>
        /// True only when the SaveWithImages box is checked; an unchecked or indeterminate box
        /// counts as false. It switches on both screenshots and the split into two pages.
        /// </summary>
        private bool CreateMultiplePageReport => SaveWithImages.IsChecked.GetValueOrDefault(false);

        public ProstheticReportingProcessorControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                base.Dispose(disposing);
            }
            finally
            {
                // Cleared in finally so the reference is dropped even if base disposal throws.
                m_processor = null;
            }
        }

        public override void PrepareControlAction()
        {
            if (m_processor == null)
                return;

            // With no applicable teeth this throws only when a debugger is attached; otherwise
            // preparation goes on.
            if (m_processor.ApplicableTeeth.Count < 1 && System.Diagnostics.Debugger.IsAttached)
                throw new Exception("ImplantPlanningInfoGenerationProcessor.PrepareControlAction() called, but applicable teeth count < 1");

            m_processor.PrepareAction();
            // Saved after PrepareAction, so every later restore returns to the prepared state.
            SaveVisibilityFlags();

            base.PrepareControlAction();
        }

        public override void ReattachExistingProcessor(DentalHelperLib.IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);
            // Reattaching reruns the whole preparation, so the flags are saved again for the new
            // processor.
            PrepareControlAction();
        }

        public override bool Accept()
        {
            if (m_processor == null)
                throw new Exception("Tried to accept ImplantPlanningInfoGenerationProcessor, but processor was null.");

            // FinalizeAction and the flag restore run only when the base class accepts; a false
            // from the base leaves the processor unfinalized.
            if (base.Accept())
            {
                m_processor.FinalizeAction();

                RestoreVisibilityFlags();

                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool Reject()
        {
            // Without a processor there is nothing to undo, and rejection still succeeds.
            if (m_processor == null)
                return true;

            RestoreVisibilityFlags();

            return true;
        }

        /// <summary>
        /// Serialises the GDI+ image to a byte array with ImageConverter, then loads those bytes
        /// into a WPF BitmapImage as its stream source.
        /// </summary>
        private BitmapImage ImageToBitmapImage(System.Drawing.Image image)
        {
            System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();

            byte[] arr = (byte[])converter.ConvertTo(image,
                                                 typeof(byte[]));
            MemoryStream mem = new MemoryStream(arr);

            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = mem;
            bmp.EndInit();

            return bmp;
        }

        private void AddSeparator(StackPanel sp)
        {
            sp.Children.Add(new Separator());
        }

        /// <summary>
        /// Appends one tooth set's text, and optionally its screenshot, to the panel. The processor
        /// shows the set named by typeOfSet and fills in its identifier and view axes through the
        /// ref arguments. An identifier not found in the catalogue throws, which aborts the whole
        /// report through the caller's catch.
        /// </summary>
        private void CreateContent(StackPanel sp, string typeOfSet)
        {
            string toothSetIdentifier = "Default unique identifier";
            Vec3 viewDirection = Vec3.Zero;
            Vec3 upVector = Vec3.Zero;
            Vec3 rightVector = Vec3.Zero;

            m_processor.ShowTeethSetAndGetSetInfo(typeOfSet, CreateMultiplePageReport, ref toothSetIdentifier, ref viewDirection, ref upVector, ref rightVector);

            ProstheticToothSet set = ProstheticToothSet.GetToothSetByIdentifier(toothSetIdentifier, null);

            if (set == null)
                throw (new Exception(ConfigBase.Translation["ProstheticReportingProcessor.ProstheticToothSetNotFound"]));

            TextBlock textBlock = new TextBlock();
            textBlock.Foreground = Brushes.DarkBlue;
            textBlock.FontSize = 16;
            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlock.TextWrapping = TextWrapping.Wrap;

            // Two leading new lines space this block from the one before it; each following line
            // pairs a translated label with a value, three spaces apart.
            var text = System.Environment.NewLine + System.Environment.NewLine + string.Format("{0}   {1}",ConfigBase.Translation["ProstheticReportingProcessor.ProstheticToothSetType"], typeOfSet);
            text = text + System.Environment.NewLine + string.Format("{0}   {1}", ConfigBase.Translation["ProstheticReportingProcessor.UniqueIdentifier"], set.UniqueIdentifier);
            text = text + System.Environment.NewLine + string.Format("{0}   {1}", ConfigBase.Translation["ProstheticReportingProcessor.Supplier"], set.Supplier);
            text = text + System.Environment.NewLine + string.Format("{0}   {1}", ConfigBase.Translation["ProstheticReportingProcessor.Series"], set.Series);
            text = text + System.Environment.NewLine + string.Format("{0}   {1}", ConfigBase.Translation["ProstheticReportingProcessor.Name"], set.Name);

            textBlock.Text = text;

            sp.Children.Add(textBlock);

            if (SaveWithImages.IsChecked.GetValueOrDefault(false))
            {
                // Orients the scene and zooms it using the axes the processor returned for this
                // set, before the screenshot is taken.
                GetScene().SetViewAxes(viewDirection, upVector, rightVector);
                m_processor.ZoomToObjects(viewDirection, upVector, rightVector);

                var image = GetScene().ScreenshotHuge(1, 1, DentalData.Config.ColorParams.GetColor("PDF2DImageBackground"));
                // A null screenshot just leaves this set without an image.
                if (image != null)
                {
                    var img = new Image();
                    img.Source = ImageToBitmapImage(image);
                    sp.Children.Add(img);
                    // No stretching keeps the screenshot at its rendered pixel size on the page.
                    img.Stretch = System.Windows.Media.Stretch.None;
                }
            }

            // Restoring after every set means the next call starts from the prepared state rather
            // than from this set's view.
            RestoreVisibilityFlags();
        }

        private StackPanel CreateAndInitStackPanel()
        {
            var stackPanel = new StackPanel();
            stackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;
            return stackPanel;
        }

        private DentalHelperLib.PlanningReport.ReportContentPage CreateAndInitReportContentPage(StackPanel sp)
        {
            var page = new DentalHelperLib.PlanningReport.ReportContentPage();
            page.SetContent(sp);
            page.Title = ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReport"];
            return page;
        }

        private void createReportButton_Click(object sender, RoutedEventArgs e)
        {
            // Child windows are hidden only for the image report; when the expression is null, the
            // using statement skips disposal.
            using (CreateMultiplePageReport ? new Scene.TemporaryHideChildWindows(Application.Current.MainWindow, true) : null)
            {
                var scene = GetScene();
                var oldSceneSize = scene.Size;
                var oldViewDef = scene.ViewDefinition;

                var oldTouchSetting = scene.TouchScreenButtonVisibilityByDefault;
                // Touch-screen buttons stay off while the report is built and are put back in
                // finally.
                scene.TouchScreenButtonVisibilityByDefault = 0;

                try
                {

                    // In image mode the screenshots are taken at a fixed 640 by 320 scene size.
                    if (CreateMultiplePageReport)
                        GetScene().Size = new System.Drawing.Size(640, 320);

                    var report = new PlanningReport(GetJaw(), "");
                    // The file goes into the project directory, named after the project plus
                    // -prostheticreport.pdf; for example, project CaseA gives
                    // CaseA-prostheticreport.pdf.
                    report.FilePathCompleteUNC = Alphaleonis.Win32.Filesystem.Path.Combine(
                        new string[] {
                            GetJaw().ProjectDir,
                            GetJaw().ProjectName + "-prostheticreport.pdf"
                        });

                    var stackPanel = CreateAndInitStackPanel();

                    CreateContent(stackPanel, "PosteriorSetLeft");
                    if (CreateMultiplePageReport) { AddSeparator(stackPanel); }
                    CreateContent(stackPanel, "PosteriorSetRight");

                    // In image mode the posterior sets get their own page and the anterior sets
                    // start a fresh panel; otherwise all sets share one page.
                    if (CreateMultiplePageReport)
                    {
                        report.AddPage(CreateAndInitReportContentPage(stackPanel));
                        stackPanel = CreateAndInitStackPanel();
                    }

                    // Null includes both anterior sets, false only the upper set and true only the
                    // lower set.
                    var areLowerOrUpper = m_processor.ApplicapleTeethAreLowerOrUpper;
                    if (!areLowerOrUpper.HasValue || !areLowerOrUpper.Value)
                    {
                        CreateContent(stackPanel, "AnteriorSetUpper");
                        if (CreateMultiplePageReport) { AddSeparator(stackPanel); }
                    }
                    if (!areLowerOrUpper.HasValue || areLowerOrUpper.Value)
                    {
                        CreateContent(stackPanel, "AnteriorSetLower");
                    }

                    var reportPage = CreateAndInitReportContentPage(stackPanel);

                    report.AddPage(reportPage);
                    var writerr = new PDFReportWriter();

                    writerr.WriteReport(report);

                }
                catch (Exception ex)
                {
                    // A failure while the sets are being collected stops before WriteReport, so no
                    // file is written; the user sees the exception message.
                    SolverenMessageBox.Show(ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReportError"] + "  " + ex.Message, ConfigBase.Translation["ProstheticReportingProcessor.ProstheticReport"], MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    // The original scene state is restored whether the report succeeded or failed.
                    scene.Size = oldSceneSize;
                    scene.ViewDefinition = oldViewDef;
                    scene.TouchScreenButtonVisibilityByDefault = oldTouchSetting;
                }
            }
        }

    }
}
