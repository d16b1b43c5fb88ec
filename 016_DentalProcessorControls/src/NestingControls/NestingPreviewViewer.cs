/*
 * A WPF control that shows a top-down preview of a material block with its nested reconstructions,
 * alongside lists of file names, the creation time and the block details. Each constructor reads
 * the display settings, builds the XAML tree, applies print styling and then assigns either a
 * Nesting or a single Reconstruction. That assignment replaces the DataContext and triggers a
 * rebuild. In UpdateUI a RangeImageObject maps scene coordinates to a 600×600 image. The block
 * picture goes straight into imageContainer, while the reconstruction pictures and numbered labels
 * are drawn on an off-screen grid that is rasterised by CreateBitmap and stacked on top. With a
 * presaved image, only the lists are rebuilt and the stored picture is shown. The print button
 * builds a fresh print-mode copy of the same content and sends it to the printer.
 */
using DentalConfig;
using DentalData.Config;
using DentalNesting;
using DentalBaseDotNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingPreviewViewer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Mirrors the file-name setting; changes raise PropertyChanged.
        /// </summary>
        private bool _ShowFileNames;
        /// <summary>
        /// Number of folder levels kept when showing paths; int.MaxValue means all of them.
        /// </summary>
        private int _KeepFolderLevels;
        /// <summary>
        /// Picture supplied by the caller. When set, the nesting is shown with this image instead
        /// of a newly rendered one.
        /// </summary>
        private BitmapSource _presavedImage;

        //Cache
        private Dictionary<Reconstruction, BitmapSource> recoImageMap = new Dictionary<Reconstruction, BitmapSource>();

        /// <summary>
        /// Backing fields for the bindable layout properties below; the image area defaults to
        /// 600×600 with no margin.
        /// </summary>
        private bool _ShowNestedReconstructionsInfo = true;
        private double _ImageContainerWidth = 600;
        private double _ImageContainerHeight = 600;
        private Thickness _ImageContainerMargin = new Thickness(0);

        /// <summary>
        /// Derived from DataContext, so it is non-null only while a Reconstruction is the
        /// DataContext. It and NestingItem are never both non-null.
        /// </summary>
        public Reconstruction ReconstructionItem
        {
            get
            {
                return DataContext as Reconstruction;
            }

            private set
            {
                // Replacing DataContext with the item drops the control itself as the DataContext
                // set in the constructor. UpdateUI then sees this reconstruction through
                // ReconstructionItem.
                var toSet = value;
                DataContext = toSet;
                // These panels are shown only for a single reconstruction.
                GroupBoxReconstructionSaveFileNames.Visibility = Visibility.Visible;
                NestingNamePanel.Visibility = Visibility.Visible;
                UpdateUI();
            }
        }

        /// <summary>
        /// Non-null only while the DataContext is a Nesting.
        /// </summary>
        public Nesting NestingItem
        {
            get
            {
                return DataContext as Nesting;
            }

            private set
            {
                // If a presaved image was stored by the constructor, it is reused; otherwise the
                // preview is rendered from the scene.
                Nesting toSet = value;
                DataContext = toSet;
                if (PresavedImage != null)
                    UpdateUI_WithImagePresaved(toSet);
                else
                    UpdateUI();
            }
        }

        /// <summary>
        /// For a presaved image this is the caller's date. It is shown in place of DateTime.Now,
        /// which the live render uses.
        /// </summary>
        public DateTime CreationDate
        {
            get;
            private set;
        }

        private bool _UIValid = true;
        /// <summary>
        /// Set to false when UpdateUI or UpdateUI_WithImagePresaved finds no usable material block;
        /// nothing resets it to true.
        /// </summary>
        public bool UIValid
        {
            get { return _UIValid; }
            private set
            {
                _UIValid = value;
            }
        }

        /// <summary>
        /// Runs before InitializeComponent in every constructor, so the values exist before
        /// bindings are created.
        /// </summary>
        private void InitSettings()
        {
            ShowFileNames = ApplicationSettings.NestingContentDocumentationShowFileNames;

            var IncludePathLevelCount = ApplicationSettings.NestingContentDocumentationShowFileNamesKeepFolderLevels;
            // Setting values of 100 or more mean "keep every folder". For example 150 becomes
            // int.MaxValue, while 3 stays 3.
            if (IncludePathLevelCount >= 100)
                IncludePathLevelCount = int.MaxValue;
            KeepFolderLevels = IncludePathLevelCount;
        }

        /// <summary>
        /// The named elements exist only after InitializeComponent, so SetPrintMode and the grid
        /// moves come after it. The item is assigned last so the first UpdateUI sees the final
        /// layout and colours.
        /// </summary>
        public NestingPreviewViewer(Nesting nesting, bool IsPrintMode = false, bool IsVerticallyStacked = false)
        {
            InitSettings();
            this.DataContext = this;
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            SetPrintMode(IsPrintMode);

            if (IsVerticallyStacked)
            {
                // Stacked layout moves the information panel from beside the image to the third
                // row of column 0.
                Grid.SetColumn(InformationStackPanel, 0);
                Grid.SetRow(InformationStackPanel, 2);
            }

            NestingItem = nesting;
        }

        /// <summary>
        /// Same setup as the Nesting constructor, but ends by assigning a single reconstruction,
        /// which renders that part's image on the block.
        /// </summary>
        public NestingPreviewViewer(Reconstruction singleReconstruction, bool IsPrintMode = false, bool IsVerticallyStacked = false)
        {
            InitSettings();
            this.DataContext = this;
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);
            SetPrintMode(IsPrintMode);

            if (IsVerticallyStacked)
            {
                Grid.SetColumn(InformationStackPanel, 0);
                Grid.SetRow(InformationStackPanel, 2);
            }

            this.ReconstructionItem = singleReconstruction;
        }

        /// <summary>
        /// The image and date are stored only when imageToUse is non-null. With a null image
        /// CreationDate stays at its default and the NestingItem setter falls back to a live
        /// render.
        /// </summary>
        public NestingPreviewViewer(Nesting nesting, BitmapSource imageToUse, DateTime creationDate, bool IsPrintMode = false, bool IsVerticallyStacked = false)
        {
            InitSettings();
            this.DataContext = this;
            InitializeComponent();
            VisualTreeConfigurator.Walk(this);

            if (imageToUse != null)
            {
                _presavedImage = imageToUse;
                CreationDate = creationDate;
            }

            SetPrintMode(IsPrintMode);

            if (IsVerticallyStacked)
            {
                Grid.SetColumn(InformationStackPanel, 0);
                Grid.SetRow(InformationStackPanel, 2);
            }

            NestingItem = nesting;

        }

        /// <summary>
        /// Does nothing when IsPrintMode is false. Otherwise it sets colours for paper output and
        /// hides the print button, so the printed copy shows no button.
        /// </summary>
        private void SetPrintMode(bool IsPrintMode)
        {
            if (IsPrintMode)
            {
                // The default is transparent or white depending on a setting, and a configured
                // colour, if present, overrides either choice.
                Color printColor = ApplicationSettings.UseTransparentAsBGColorForNestingPreview ? Colors.Transparent : Colors.White;
                if (ConfigBase.ColorParams.ColorAvailable("NestingPreviewNestingViewerBackground"))
                { 
                    printColor = ConfigBase.ColorParams.GetColorWPF("NestingPreviewNestingViewerBackground");
                }
                
                Background = new SolidColorBrush(printColor);
                // Takes the foreground from the "TextBrushForPrinting" resource, with black as the
                // fallback when Foreground reads null.
                SetResourceReference(Control.ForegroundProperty, "TextBrushForPrinting");
                if (Foreground == null)
                    Foreground = new SolidColorBrush(Colors.Black);

                // The group boxes and item lists get the same brushes explicitly rather than
                // relying on inheritance.
                this.groupBoxNestingOverview.Background = Background;
                this.groupBoxNestingOverview.Foreground = Foreground;

                this.groupBoxNestedReconstructions.Background = Background;
                this.groupBoxNestedReconstructions.Foreground = Foreground;

                this.singleConstructionInfoContainer.Foreground = Foreground;
                this.nestingFilesContainer.Foreground = Foreground;

                this.buttonPrint.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the view rotation in degrees from the machine descriptor of the shown nesting, or
        /// of the reconstruction's nesting. It returns 0 when there is no item or no descriptor.
        /// </summary>
        public double CurrentViewRotationAngle
        {
            get
            {
                if (DataContext is Nesting)
                {
                    if (NestingItem != null && NestingItem.CurrentMachineDescriptor != null)
                        return NestingItem.CurrentMachineDescriptor.ViewRotationAngle;
                    else
                        return 0;
                }
                else if (DataContext is Reconstruction)
                {
                    if (ReconstructionItem != null && ReconstructionItem.Nesting.CurrentMachineDescriptor != null)
                        return ReconstructionItem.Nesting.CurrentMachineDescriptor.ViewRotationAngle;
                    else
                        return 0;
                }
                else
                    return 0;
            }
        }

        public bool ShowNestedReconstructionsInfo 
        { 
            get { return _ShowNestedReconstructionsInfo; }
            set
            {
                if (_ShowNestedReconstructionsInfo != value)
                { 
                    _ShowNestedReconstructionsInfo = value;
                    RaisePropertyChanged("ShowNestedReconstructionsInfo");
                }
            }
        }

        public bool ShowFileNames
        {
            get { return _ShowFileNames; }
            private set
            {
                if (_ShowFileNames != value)
                {
                    _ShowFileNames = value;
                    RaisePropertyChanged("ShowFileNames");
                }
            }
        }

        /// <summary>
        /// True when at least one folder level is kept. It is recomputed on each read, so the
        /// KeepFolderLevels setter also raises its change.
        /// </summary>
        public bool IncludePath
        {
            get
            {
                return this._KeepFolderLevels > 0 ? true : false;
            }
        }

        public int KeepFolderLevels
        {
            get { return _KeepFolderLevels; }
            private set
            {
                if (_KeepFolderLevels != value)
                {
                    _KeepFolderLevels = value;
                    RaisePropertyChanged("KeepFolderLevels");
                    RaisePropertyChanged("IncludePath");
                }
            }
        }

        /// <summary>
        /// Changing the width also sets the image row height to Auto before notifying bindings.
        /// </summary>
        public double ImageContainerWidth
        {
            get { return _ImageContainerWidth; }
            set
            { 
                if (_ImageContainerWidth != value)
                { 
                    imageRow.Height = GridLength.Auto;
                    _ImageContainerWidth = value;
                    RaisePropertyChanged("ImageContainerWidth");
                }
            }
        }

        /// <summary>
        /// Changing the height also sets the image column width to Auto before notifying bindings.
        /// </summary>
        public double ImageContainerHeight 
        { 
            get { return _ImageContainerHeight; }
            set 
            {
                if (_ImageContainerHeight != value)
                { 
                    imageColumn.Width = GridLength.Auto;
                    _ImageContainerHeight = value;
                    RaisePropertyChanged("ImageContainerHeight");
                }
            }
        }

        public Thickness ImageContainerMargin 
        { 
            get { return _ImageContainerMargin; }
            set
            { 
                if (_ImageContainerMargin != value)
                { 
                    _ImageContainerMargin = value;
                    RaisePropertyChanged("ImageContainerMargin");
                }
            } 
        }

        /// <summary>
        /// Read-only view of the image passed to the presaved-image constructor; null otherwise.
        /// </summary>
        public BitmapSource PresavedImage
        {
            get
            {
                return _presavedImage;
            }
        }

        /// <summary>
        /// Renders any element into a 96-dpi bitmap. UpdateUI calls it with the off-screen overlay
        /// grid, which has no layout pass of its own.
        /// </summary>
        public BitmapSource CreateBitmap(FrameworkElement element, bool isInUiTree)
        {
            // isInUiTree indicates whether this element is already part of in a visual UI tree.
            if (!isInUiTree)
            {
                // Set the element's geometrical size explicitly.
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Measuring with unlimited space and arranging at DesiredSize gives a detached
                // element real ActualWidth/ActualHeight values. Without this, both would be 0.
                element.Arrange(new Rect(new Point(0, 0), element.DesiredSize));
            }

            // RenderTargetBitmap requires integer pixel sizes.
            int actualWidth = (int)Math.Ceiling(element.ActualWidth);
            // Fractions round up, e.g. 599.2 becomes 600, so no partial pixel column is cut off.
            int actualHeight = (int)Math.Ceiling(element.ActualHeight);

            // zero-sized bitmaps aren't allowed:
            actualWidth = actualWidth == 0 ? 1 : actualWidth;
            actualHeight = actualHeight == 0 ? 1 : actualHeight;

            // Must be 96dpi, because the PixelFormat is given as default
            RenderTargetBitmap bitmap = new RenderTargetBitmap(actualWidth, actualHeight, 96, 96, PixelFormats.Default);
            bitmap.Render(element);

            return bitmap;
        }

        /// <summary>
        /// Rebuilds the panel for a nesting whose picture was saved earlier. The RangeImageObject
        /// is still needed to place file names in image coordinates, but nothing is rendered from
        /// the scene.
        /// </summary>
        private void UpdateUI_WithImagePresaved(Nesting nesting)
        {
            ClearUI();

            //abort with invalid nesting
            if (nesting == null || nesting.MaterialBlock == null)
            {
                // A nesting without a material block leaves the cleared UI and marks it invalid.
                UIValid = false;
                return;
            }
            var MB = nesting.MaterialBlock;
            matBlockCtrl.MaterialBlock = MB;
            // Rotates the block's bounding box by the view angle, converted to radians: 90° gives
            // π/2. The rotated extents plus 5 units set the visible area of the range image.
            ABox3 bb = MB.BoundingBox.GetTransformed(Matrix4.Rotation(Vec3.AxisZ, (CurrentViewRotationAngle / 180.0) * Math.PI));
            RangeImageObject RI = null;
            int w = 600, h = 600;
            double vsxi = bb.Extends.x + 5.0;
            double vsyi = bb.Extends.y + 5.0;
            try
            {
                var creationDate = CreationDate;
                lCreationDate.Content = creationDate.ToString();
                lBlockFileName.Content = new TextBlock() { Text = Path.GetFileName(MB.FileName), TextWrapping = TextWrapping.Wrap };
                lBlockFileName.ToolTip = MB.FileName;
                {
                    // The scene is mapped into a 600×600 image. The mapping is mirrored by the −1
                    // scaling, rotated like the bounding box and positioned at the block location.
                    RI = new RangeImageObject(nesting.Scene, vsxi, vsyi, w, h);
                    RI.MatrixToWorld *= Matrix4.Scaling(new Vec3(-1, -1, -1)) * Matrix4.Rotation(Vec3.AxisZ, (CurrentViewRotationAngle / 180.0) * Math.PI);
                    RI.Location = MB.Location;
                    RI.Clear();
                    // The sorted result is used only for the info list here. No numbered labels
                    // are added, because the presaved image is shown unchanged.
                    var sortedRecoFileNames = GetSortedRecoFileNames(nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile, RI);

                    nestingFilesContainer.ItemsSource = nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile;
                    singleConstructionInfoContainer.ItemsSource = sortedRecoFileNames.Select(pair => pair.Value.Value).ToList();
                    AddImageToImageContainer(PresavedImage);
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and leaves the partly filled UI. The finally block still
                // disposes the range image.
                ErrorReporting.HandleException(new Exception("NestingPreviewViewer error", ex));
            }
            finally
            {
                RI?.Dispose();
            }
        }

        /// <summary>
        /// Renders the preview from the scene. The block image goes directly into imageContainer;
        /// reconstruction images and labels go onto a 600×600 off-screen grid that is rasterised
        /// and added on top. Works for both a Nesting and a single Reconstruction.
        /// </summary>
        private void UpdateUI()
        {
            ClearUI();

            //abort with invalid nesting
            if ((NestingItem == null || NestingItem.MaterialBlock == null) && (ReconstructionItem == null || ReconstructionItem.Nesting.MaterialBlock == null))
            {
                // Invalid only when neither a nesting nor a reconstruction's nesting has a
                // material block.
                UIValid = false;
                return;
            }

            //Create block previews
            var nesting = NestingItem ?? ReconstructionItem.Nesting;
            var MB = nesting.MaterialBlock;
            matBlockCtrl.MaterialBlock = MB;
            ABox3 bb = MB.BoundingBox.GetTransformed(Matrix4.Rotation(Vec3.AxisZ, (CurrentViewRotationAngle / 180.0) * Math.PI));
            RangeImageObject RI = null;
            int w = 600, h = 600;
            double vsxi = bb.Extends.x + 5.0;
            double vsyi = bb.Extends.y + 5.0;
            try
            {
                // Off-screen overlay grid; its fixed 600×600 size matches the range image so pixel
                // positions line up.
                Grid Imagegrid = new Grid();
                Imagegrid.Width = w;
                Imagegrid.Height = h;
                {
                    RI = new RangeImageObject(nesting.Scene, vsxi, vsyi, w, h);
                    RI.MatrixToWorld *= Matrix4.Scaling(new Vec3(-1, -1, -1)) * Matrix4.Rotation(Vec3.AxisZ, (CurrentViewRotationAngle / 180.0) * Math.PI);
                    RI.Location = MB.Location;
                    // A live render always stamps the current time, unlike the presaved path.
                    var creationDate = DateTime.Now;
                    lCreationDate.Content = creationDate.ToString();
                    System.Drawing.Color mbColor = NestingHelper.GetMaterialBlockColor(MB, System.Drawing.Color.Yellow);
                    int MaxInsensitivity = 200;
                    // Colours with every channel above 200 are capped to 200 per channel, keeping
                    // alpha. For example white (255,255,255) becomes (200,200,200), while
                    // (255,200,0) is left unchanged.
                    if (mbColor.R > MaxInsensitivity && mbColor.B > MaxInsensitivity && mbColor.G > MaxInsensitivity)
                    {
                        mbColor = System.Drawing.Color.FromArgb(mbColor.A, MaxInsensitivity, MaxInsensitivity, MaxInsensitivity);
                    }
                    BitmapSource bs = NestingHelper.CreateMaterialBlockImage(nesting, RI, System.Drawing.Color.Transparent, mbColor);
                    lBlockFileName.Content = new TextBlock() { Text = Path.GetFileName(MB.FileName), TextWrapping = TextWrapping.Wrap };
                    lBlockFileName.ToolTip = MB.FileName;
                    lBlockFileName.IsHitTestVisible = true;
                    lBlockFileName.Focusable = true;
                    {
                        // The block image is added to the visible container and also measured
                        // against 600×600. The unused width is split in half to shift label
                        // positions horizontally. For example, a measured width of 400 leaves 200,
                        // so labels move right by 100.
                        Image im = AddImageToImageContainer(bs);
                        im.Measure(new Size(Imagegrid.Width, Imagegrid.Height));
                        double remainingSpace = w - im.DesiredSize.Width;
                        double leftSpaceFor3DView = remainingSpace / 2.0;

                        // Clears the range image before its projection is reused to place file
                        // names and reconstruction images.
                        RI.Clear();
                        
                        var sortedRecoFileNames = GetSortedRecoFileNames(nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile, RI);

                        nestingFilesContainer.ItemsSource = nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile;

                        // Labels are numbered from 1 in the sorted order of the file-name
                        // dictionary. One reconstruction can get several numbers if several of its
                        // parts had distinct save file names.
                        int id = 1;
                        List<Reconstruction> rRecos = new List<Reconstruction>();

                        // Images are rendered for every reconstruction even in reconstruction
                        // mode, though only the nesting branch draws them.
                        var reco2ImageCache = GetReconstructionsPreviews(nesting, RI);
                        if (ReconstructionItem == null)
                        {
                            foreach (BitmapSource rbs in reco2ImageCache.Values)
                            {
                                // Reconstructions whose image failed to render have null entries
                                // and are skipped.
                                if (rbs != null)
                                {
                                    AddImageToImageContainer(rbs, Imagegrid);
                                }
                            }

                            foreach (var pair in sortedRecoFileNames)
                            {
                                rRecos.Add(pair.Value.Value);
                                Point p = pair.Key;
                                Point newPoint = new Point(p.X + leftSpaceFor3DView, p.Y);
                                // Label positions are range-image coordinates; the 600 passed as
                                // width and height keeps the scale factor in AddLabelForRecoPart
                                // at 1.
                                AddLabelForRecoPart(newPoint, id, h, w, Imagegrid);
                                id++;
                            }
                        }
                        else
                        {
                            string fileName = System.IO.Path.GetFileName(ReconstructionItem.FileName);
                            // A non-blank merged-attachment text is appended in brackets, giving
                            // "name (text)"; otherwise the bare file name is shown.
                            var subFix = string.IsNullOrWhiteSpace(ReconstructionItem.MergedAttachmentsGlobalAdditionalText) ? string.Empty : " (" + ReconstructionItem.MergedAttachmentsGlobalAdditionalText + ")";
                            lNestingFileName.Content = new TextBlock() { Text = fileName + subFix, TextWrapping = TextWrapping.Wrap };
                            lNestingFileName.ToolTip = ReconstructionItem.FileName;
                            {
                                AddImageToImageContainer(NestingHelper.CreateReconstructionImage(ReconstructionItem, RI, System.Drawing.Color.Transparent, System.Drawing.Color.Transparent), Imagegrid);
                            }

                            List<string> saveFileNames = new List<string>();
                            foreach (string f in ReconstructionItem.SaveFileNamesInProjectDir)
                            {
                                saveFileNames.Add(System.IO.Path.GetFileName(f));
                            }
                            this.saveFileNamesInProjectContainer.ItemsSource = saveFileNames;
                            rRecos.Add(ReconstructionItem);

                        }
                        // The info list is filled in the same order as the numbered labels, so
                        // entry n matches label n.
                        singleConstructionInfoContainer.ItemsSource = rRecos;
                        // The overlay is rasterised last, after every image and label has been
                        // added, and goes above the block image in the container.
                        var image = CreateBitmap(Imagegrid, false);
                        AddImageToImageContainer(image);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("NestingPreviewViewer error", ex));
            }
            finally
            {
                // The range image is disposed even when rendering threw.
                RI?.Dispose();
            }
        }

        /// <summary>
        /// Called first by both update paths so no images, labels or list entries from a previous
        /// item remain.
        /// </summary>
        private void ClearUI()
        {
            // ItemsSource is reset before Items.Clear, because WPF throws when Items is changed
            // while ItemsSource is set.
            singleConstructionInfoContainer.ItemsSource = null;
            singleConstructionInfoContainer.Items.Clear();
            recoImageMap.Clear();
            lCreationDate.Content = null;
            lBlockFileName.Content = null;
            lBlockFileName.ToolTip = null;
            imageContainer.Children.Clear();

            // The queue-file list is shown only when the documentation setting includes queue
            // files.
            nestingFilesContainer.Visibility = ApplicationSettings.NestingContentDocumentationIncludeQueueFiles ? Visibility.Visible : Visibility.Collapsed;
            nestingFilesContainer.ItemsSource = null;
            nestingFilesContainer.Items.Clear();

            matBlockCtrl.MaterialBlock = null;
        }

        private Image AddImageToImageContainer(BitmapSource bs)
        { 
            return AddImageToImageContainer(bs, imageContainer);
        }

        /// <summary>
        /// Wraps the bitmap in a new Image and appends it, so images added later are drawn above
        /// earlier ones in the same grid.
        /// </summary>
        private Image AddImageToImageContainer(BitmapSource bs, Grid ImageContainer)
        {
            // creates the image control
            Image im = new Image();

            im.Source = bs;
            ImageContainer.Children.Add(im);
            return im;
        }

        /// <summary>
        /// Unlike the private overloads, this replaces everything in the visible container with the
        /// given Image.
        /// </summary>
        public void AddImageToImageContainer(Image im)
        {

            imageContainer.Children.Clear();
            // adds the image to images visual tree
            imageContainer.Children.Add(im);
        }

        /// <summary>
        /// Places a blue numbered label centred on p.
        /// </summary>
        private void AddLabelForRecoPart(Point p, int id, double height, double width, Grid ImageContainer)
        {

            OuterGlowBitmapEffect outerGlow = new OuterGlowBitmapEffect();

            outerGlow.GlowColor = Colors.White;
            outerGlow.GlowSize = 25;
            outerGlow.Opacity = 1;
            outerGlow.Noise = 0;
            BitmapEffectGroup group = new BitmapEffectGroup();
            group.Children.Add(outerGlow);

            // Measured before adding so DesiredSize is known when computing the centring margin.
            BorderedText bt = new BorderedText() { Text = id.ToString() ?? "", FontSize = 24, Foreground = new SolidColorBrush(Colors.Blue), StrokeThickness = 4 };

            bt.Measure(new Size(500, 500));
            bt.UpdateLayout();



            ImageContainer.Children.Add(bt);


            // Half the label size is subtracted to centre it on p, then the result is scaled from
            // the 600-pixel reference to the given size. For example, p.X=300 with a label 20 wide
            // and width 600 gives a left margin of 290.
            bt.Margin = new Thickness((p.X - bt.DesiredSize.Width / 2.0) / 600.0 * width, (p.Y - bt.DesiredSize.Height / 2.0) / 600.0 * height, 0, 0);
        }


        /// <summary>
        /// Returns one entry per reconstruction in the nesting's last written file. A
        /// reconstruction whose image throws gets a null value instead of stopping the loop.
        /// </summary>
        private Dictionary<Reconstruction, BitmapSource> GetReconstructionsPreviews(Nesting nesting, RangeImageObject ri)
        {
            var reco2ImageCache = new Dictionary<Reconstruction, BitmapSource>();
            foreach (var reco in nesting.ReconstructionsWhichArePartOfLastWrittenNestingFile)
            {
                BitmapSource rbs = null;
                try
                {
                    rbs = NestingHelper.CreateReconstructionImage(reco, ri, System.Drawing.Color.Transparent, System.Drawing.Color.Transparent);
                }
                catch { }
                reco2ImageCache.Add(reco, rbs);
            }
            return reco2ImageCache;
        }

        /// <summary>
        /// Maps each reconstruction to image-space points labelled with file names, ordered by the
        /// key comparer. Each save file name is used once across the whole list. Dictionary.Add
        /// throws if the comparer finds an equal point already present, and that exception reaches
        /// the caller's catch.
        /// </summary>
        private SortedDictionary<Point, KeyValuePair<string, Reconstruction>> GetSortedRecoFileNames(List<Reconstruction> recoList, RangeImageObject ri)
        {
            var columnXCenterToRecoDict = new SortedDictionary<Point, KeyValuePair<string, Reconstruction>>(new PointComparer());
            HashSet<string> processedFileNames = new HashSet<string>();
            foreach (var reco in recoList)
            {
                bool added = false;
                //get AttachmentPosition (inside Nesting)
                for (int iteration = 0; iteration < 2; iteration++) //increases the chance to get proper values
                {
                    foreach (var part in reco.PartsInGlobalCS)
                    {

                        // The centre of gravity is preferred; the bottom centre is used when it is
                        // NaN or infinite. A part with both invalid is skipped.
                        DentalBaseDotNet.Vec3 n = part.centerOfGravity;
                        if (n.isNaN_Or_Infinity)
                            n = part.centerOfBottom;
                        if (!n.isNaN_Or_Infinity)
                        {
                            //first iteration should only consider fdi numbered teeth
                            if (iteration == 0 && (part.ToothNumber < 10 || part.ToothNumber > 50))
                                continue;
                            // HashSet.Add returns false for a name already seen, so parts sharing
                            // a save file, even across reconstructions, produce only the first
                            // entry.
                            if (!string.IsNullOrEmpty(part.saveFileName) && processedFileNames.Add(part.saveFileName))
                            {
                                DentalBaseDotNet.Vec3 p = ri.ToIC(n);
                                // The point is the part's projection into image coordinates,
                                // shifted 10 pixels right.
                                columnXCenterToRecoDict.Add(new Point(p.x + 10, p.y), new KeyValuePair<string, Reconstruction>(part.saveFileName, reco));
                                added = true;
                            }
                        }
                    }
                    if (added) // next iteration not needed
                        break;
                }

                // Fallback when no part gave a name. It tries the reconstruction's FileName, then
                // two mesh-data keys in order, and uses its Location without the 10-pixel shift.
                // If all are empty, the reconstruction gets no entry.
                if (!added) //no file name found from reading the occlusal surface location
                {
                    string fileName = reco.FileName;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = reco.GetMeshData_String("SubObject_NestingQueueFileName");
                        if (string.IsNullOrEmpty(fileName))
                            fileName = reco.GetMeshData_String("SubObject_NestingQueueFileName_0");
                        if (string.IsNullOrEmpty(fileName))
                            fileName = reco.GetMeshData_String("SubObject_NestingQueueFileName_1");
                    }

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        DentalBaseDotNet.Vec3 p = ri.ToIC(reco.Location);
                        columnXCenterToRecoDict.Add(new Point(p.x, p.y), new KeyValuePair<string, Reconstruction>(fileName, reco));

                    }
                }
            }

            return columnXCenterToRecoDict;
        }

        /// <summary>
        /// Opens the display file names of a double-clicked Reconstruction row; other senders or
        /// selections are ignored.
        /// </summary>
        private void LV_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is ListView) || (sender as ListView).SelectedItem==null || !((sender as ListView).SelectedItem is Reconstruction))
                return;
            NestingHelper.OpenFileInExplorer(((sender as ListView).SelectedItem as Reconstruction).FileNamesForDisplayInReports);
        }

        /// <summary>
        /// Uses the label's tooltip as the path. lBlockFileName's tooltip holds the full block file
        /// name set by the update methods.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Label))
                return;
            NestingHelper.OpenFileInExplorer((sender as Label).ToolTip as string);
        }

        /// <summary>
        /// Builds a print-mode copy that matches the current state: presaved image first, then
        /// single reconstruction, then live nesting. The copy is never stacked vertically.
        /// </summary>
        private void buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            NestingPreviewViewer npw;
            if (PresavedImage != null)
                npw = new NestingPreviewViewer(this.NestingItem, this.PresavedImage, this.CreationDate, true, false);
            else if (this.ReconstructionItem != null)
                npw = new NestingPreviewViewer(this.ReconstructionItem, true, false);
            else
                npw = new NestingPreviewViewer(this.NestingItem, true, false);
            try
            {
                DentalHelperLib.Printer.Print(npw);
            }
            catch
            {
                // Any printing failure is turned into a user notification instead of propagating.
                DentalGUIHelper.SolverenNotification.Show("Nesting.DoubleClickToLoadBlank", "Nesting.PrintOverview", true);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers are invoked only when at least one is attached and a name is known;
        /// CallerMemberName fills the name when it is omitted.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null && propertyName != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
