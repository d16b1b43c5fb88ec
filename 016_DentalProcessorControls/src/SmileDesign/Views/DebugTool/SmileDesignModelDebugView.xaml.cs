/*
 * A WPF debug panel that drives a SmileDesignModel through commands: camera view mode, mouth part
 * visibility and wireframe, smile-line JSON export, applying automatic photo integration, batch
 * realistic preview generation and freeform movement of the smile image. The constructor binds
 * each command to a private method, then makes the model the DataContext before
 * InitializeComponent. Most handlers read the model's smile image (some fall back to the retracted
 * image), its scene camera and its jaw, and take paths from Windows Forms dialogs. Batch preview
 * generation shares one cancellation token source and a progress string with the bound properties,
 * and runs images two at a time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using EnumerableExtensions;

namespace DentalProcessorControls.SmileDesign.Views.DebugTool
{
    public partial class SmileDesignModelDebugView : UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set once by the constructor; the properties and command handlers reach the scene,
        /// camera, images, jaw and FovSyncTool through it.
        /// </summary>
        private SmileDesignModel _model;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name) { PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name)); }

        /// <summary>
        /// Stores the value and raises PropertyChanged with the caller's name; it never compares
        /// old and new values, so every assignment notifies, even an unchanged one.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            storage = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Built once from the ViewMode enum names, so each entry is a string that the
        /// SelectedCameraMode setter can parse back.
        /// </summary>
        public ObservableCollection<string> CameraModes { get; } = new ObservableCollection<string>(Enum.GetNames(typeof(ViewerCamera.ViewMode)).ToList());

        private string _selectedCameraMode;

        /// <summary>
        /// The getter reads the camera's live view mode rather than the backing field, so the shown
        /// value follows mode changes made elsewhere, such as by the perspective image viewer
        /// commands.
        /// </summary>
        public string SelectedCameraMode
        {
            get => _model.Scene.Camera.GetViewMode().ToString();
            set
            {
                SetProperty(ref _selectedCameraMode, value);
                // A string that is not a ViewMode name is still stored and notified, but it leaves
                // the camera unchanged.
                if (Enum.TryParse<ViewerCamera.ViewMode>(value, out var result)) {
                    _model.Scene.Camera.SetViewMode(result);
                }
            }
        }

		public System.Windows.Input.ICommand EnablePerspectiveImageViewerMode { get; }

		public System.Windows.Input.ICommand DisablePerspectiveImageViewerMode { get; }

        public System.Windows.Input.ICommand ToggleMouthPartVisibilityCommand { get; }

        public System.Windows.Input.ICommand ToggleMouthPartWireframeCommand { get; }

        public System.Windows.Input.ICommand GenerateMultipleRealisticPreviewImagesCommand { get; }

        public System.Windows.Input.ICommand GenerateMultipleRealisticPreviewImagesCancelCommand { get; }

        private bool isGenerateMultipleRealisticPreviewImagesRunning;

        public bool IsGenerateMultipleRealisticPreviewImagesRunning
        {
            get => isGenerateMultipleRealisticPreviewImagesRunning;
            set => SetProperty(ref isGenerateMultipleRealisticPreviewImagesRunning, value);
        }

        /// <summary>
        /// Replaced at the start of each batch run; cancelling it stops the run that received its
        /// token.
        /// </summary>
        System.Threading.CancellationTokenSource GenerateMultipleRealisticPreviewImagesCts = new System.Threading.CancellationTokenSource();

        public System.Windows.Input.ICommand GenerateAndExportSmileLinesCommand { get; }

        public System.Windows.Input.ICommand GenerateAndExportSmileLinesTreatCommand { get; }

        public System.Windows.Input.ICommand ExportIFVSmileLinesCommand { get; }

        public System.Windows.Input.ICommand ApplyPhotoIntegrationDataCommand { get; }

        public System.Windows.Input.ICommand ImportPhotoIntegrationDataCommand { get; }

        public System.Windows.Input.ICommand ExportPhotoIntegrationDataCommand { get; }

        private bool isSmileImageFreeformingMovementEnabled;

        /// <summary>
        /// Each assignment reapplies the freeform configuration at once, so toggling the flag takes
        /// effect without any further call.
        /// </summary>
        public bool IsSmileImageFreeformingMovementEnabled
        {
            get => isSmileImageFreeformingMovementEnabled;
            set
            {
                SetProperty(ref isSmileImageFreeformingMovementEnabled, value);
                RevalidateSmileImageFreeformingMovement();
            }
        }

        /// <summary>
        /// Falls back to Vec3.Zero when there is no smile image.
        /// </summary>
        public Vec3 FovFocalPointMeshDataPoint => _model.SmileImage?.GetMeshData_Point("SmileDesign.FovFocalPoint", true) ?? Vec3.Zero;

        private string generateMultipleRealisticPreviewImagesProgress;

        public string GenerateMultipleRealisticPreviewImagesProgress {
            get => generateMultipleRealisticPreviewImagesProgress;
            set => SetProperty(ref generateMultipleRealisticPreviewImagesProgress, value);
        }

        /// <summary>
        /// The model, not this control, is the DataContext, so XAML bindings resolve against the
        /// model unless they name this control as their source.
        /// </summary>
        public SmileDesignModelDebugView(SmileDesignModel model)
        {
            _model = model;
            IsGenerateMultipleRealisticPreviewImagesRunning = false;
            EnablePerspectiveImageViewerMode = new RelayCommand(o => _model.FovSyncTool.SetPerspectiveImageViewerMode(true, triggeredByUI: true));
            DisablePerspectiveImageViewerMode = new RelayCommand(o => _model.FovSyncTool.SetPerspectiveImageViewerMode(false, triggeredByUI: true));
            // Each mouth part is flipped on its own: CastShadow takes the inverse of the current
            // visibility first, so after the flip shadows are on exactly when the part is visible.
            ToggleMouthPartVisibilityCommand = new RelayCommand(o => _model.Scene.ViewerObjects.Where(vobj => vobj is ToothPart toothPart && toothPart.PartType == ToothPartType.MouthPart).ForEach(mp => { ((MouthPart)mp).CastShadow = !mp.Visible; mp.Visible = !mp.Visible; }));
            // Each part's wireframe flag is inverted on its own, so parts that start in different
            // states stay different.
            ToggleMouthPartWireframeCommand = new RelayCommand(o => _model.Scene.ViewerObjects.Where(vobj => vobj is ToothPart toothPart && toothPart.PartType == ToothPartType.MouthPart).ForEach(mp => { mp.Wireframe = !mp.Wireframe; }));
            GenerateMultipleRealisticPreviewImagesCommand = new RelayCommandAsync(async o => await GenerateMultipleRealisticPreviewImages());
            GenerateAndExportSmileLinesCommand = new RelayCommand(o => GenerateAndExportSmileLines(true));
            GenerateAndExportSmileLinesTreatCommand = new RelayCommand(o => GenerateAndExportSmileLines(false));
            ExportIFVSmileLinesCommand = new RelayCommand(o => ExportIFVSmileLines());
            ApplyPhotoIntegrationDataCommand = new RelayCommand(o => ApplyPhotoIntegrationData());
            ImportPhotoIntegrationDataCommand = new RelayCommand(o => ImportPhotoIntegrationData());
            ExportPhotoIntegrationDataCommand = new RelayCommand(o => ExportPhotoIntegrationData());
            this.DataContext = model;
            InitializeComponent();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes the model's current smile lines as indented JSON wrapped in a SmileLinesRoot,
        /// with angles in radians; it does nothing when there is no model, and logs and returns
        /// when the smile image or smile lines are null.
        /// </summary>
        private void ExportIFVSmileLines()
        {
            if (_model == null)
            {
                return;
            }
            var smileImage = _model.SmileImage;
            if (smileImage == null)
            {
                Console.WriteLine("Can not export smile image as JSON because smile image is null");
                return;
            }
            var smileLines = _model.GetSmileLines();
            if (smileLines == null)
            {
                Console.WriteLine("Can not export smile image as JSON because smile lines is null");
                return;
            }
            // The deep copy lets the conversion from degrees to radians run without altering the
            // smile lines held by the model.
            smileLines = smileLines.CloneDeep();
            smileLines.ConvertAnglesFromDegToRad();
            var json = JsonConvert.SerializeObject(new SmileLinesRoot() { SmileLines = smileLines }, Formatting.Indented);
            ExportJSON(json, smileImage.FileName, smileImage.DisplayName, "-smile-lines");
        }

        /// <summary>
        /// The flag is passed straight to the conversion utility; the plain command passes true and
        /// the Treat command passes false. A null JSON result is logged and nothing is written.
        /// </summary>
        private void GenerateAndExportSmileLines(bool smileLinesRoot)
        {
            if (_model == null || _model.SmileImage == null)
            {
                return;
            }
            var smileImage = _model.SmileImage;
            if (smileImage == null)
            {
                Console.WriteLine("Can not export smile image as JSON because smile image is null");
                return;
            }
            var json = SmileDesignPhotoIntegrationUtils.ConvertSmileLinesToJson(_model, smileImage, smileLinesRoot);
            if (json == null)
            {
                Console.WriteLine("Unable to convert smile lines to json");
                return;
            }
            ExportJSON(json, smileImage.FileName, smileImage.DisplayName, "-smile-lines");
        }

        /// <summary>
        /// The default name joins the project name, the display name without extension and the
        /// suffix, e.g. project "Case1", display "smile.jpg", suffix "-smile-lines" gives
        /// "Case1-smile-smile-lines.json".
        /// </summary>
        private void ExportJSON(string json, string fileName, string displayName, string displayNameExtension = "")
        {
            var defaultFilename = $"{_model.Jaw.ProjectName}-{Path.GetFileNameWithoutExtension(displayName)}{displayNameExtension}.json";
            var path = GetSaveFileWithDialog("Select save location", "*.json", defaultFilename);
            var folderName = Path.GetDirectoryName(path);
            // The fileName argument is reduced to its name part and only takes part in the
            // emptiness check below; it never names the output file.
            fileName = Path.GetFileName(fileName);
            // When the chosen path has no folder, or the image has no file name, the JSON goes to
            // the project directory under the default name instead.
            if (folderName.IsNullOrEmpty() || fileName.IsNullOrEmpty())
            {
                path = $"{_model.Jaw.ProjectDir}\\{defaultFilename}";
            }
            File.WriteAllText(path, json);
        }

        private void ExportPhotoIntegrationData()
        {
        }

        private void ImportPhotoIntegrationData()
        {
        }

        /// <summary>
        /// Needs both automatic photo integration data and an image, preferring the smile image
        /// over the retracted image; otherwise it returns without changes.
        /// </summary>
        private void ApplyPhotoIntegrationData()
        {
            var pid = _model.GetAutomaticPhotoIntegrationData();
            var image = _model.SmileImage ?? _model.RetractedImage;
            if (pid == null || image == null)
            {
                return;
            }
            // The two modes are read before any change so the same mode can be restored after the
            // integration has been applied.
            var perspectiveMode = _model.Scene.Camera.GetViewMode() == ViewerCamera.ViewMode.Perspective;
            var imageViewerMode = _model.Scene.Camera.GetViewMode() == ViewerCamera.ViewMode.PerspectiveImageViewer;
            // Image viewer mode is tested first, so only one of the two modes is switched off here
            // and only that one is switched back on below.
            if (imageViewerMode)
            {
                _model.FovSyncTool.SetPerspectiveImageViewerMode(false, triggeredByUI: true);
            }
            else if (perspectiveMode)
            {
                _model.FovSyncTool.SetPerspectiveMode(false);
            }
            SmileDesignPhotoIntegrationUtils.ApplyPhotoIntegration(pid, _model, _model.Scene, _model.Jaw, image, true, true);
            if (imageViewerMode)
            {
                _model.FovSyncTool.SetPerspectiveImageViewerMode(true, triggeredByUI: true);
            }
            else if (perspectiveMode)
            {
                _model.FovSyncTool.SetPerspectiveMode(true);
            }
        }

        /// <summary>
        /// Cancels only the current token source; because each batch run creates a new one,
        /// cancelling between runs has no effect on the next run.
        /// </summary>
        private void CancelGenerateMultipleRealisticPreviewImages()
        {
            GenerateMultipleRealisticPreviewImagesCts.Cancel();
        }

        /// <summary>
        /// Groups items by index divided by chunkSize, keeping order, e.g. five items with size 2
        /// give [[a,b],[c,d],[e]]. An empty list gives no chunks, and a chunkSize of zero throws
        /// DivideByZeroException.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }


        /// <summary>
        /// Loads the chosen images, generates previews two images at a time, renames new results
        /// after their source, lets the user pick a folder to save them, then disposes both source
        /// and generated images. Any exception escaping the chunk loop is logged and ends the run
        /// without saving.
        /// </summary>
        private async Task GenerateMultipleRealisticPreviewImages()
        {
            var images = GetSmileImagesWithDialog();
            // Any earlier token source is disposed and replaced, so Cancel always reaches the
            // token handed to this run.
            GenerateMultipleRealisticPreviewImagesCts?.Dispose();
            GenerateMultipleRealisticPreviewImagesCts = new System.Threading.CancellationTokenSource();
            // Progress<T> posts reports to the context it was created on, here the UI thread, so
            // the bound progress property is updated there.
            var progress = new Progress<string>();
            progress.ProgressChanged += (sender, e) => {
                GenerateMultipleRealisticPreviewImagesProgress = e;
            };
            try
            {
                IsGenerateMultipleRealisticPreviewImagesRunning = true;
                var results = new List<Task<List<(Image2DPart image, bool priorImage)>>>();
                // Chunks of two bound how many images are generated at the same time.
                var imageChunks = ChunkBy(images, 2);
                var realisticPreviewImages = new List<Image2DPart>();
                foreach (var chunk in imageChunks)
                {
                    var imageChunkResults = chunk.Select(async image =>
                    {
                        var visibilityKeysToSave = _model.GetAllRealisticPreviewKeys();
                        // With save set to false the generator writes nothing itself; saving
                        // happens later through the folder dialog.
                        var imageResults = await _model.GenerateRealisticPreviewImages(image, image.DisplayName, new List<string> { ImageDerivativeExtensions.TSIExt }, visibilityKeysToSave, MessageType.Notification, save: false, ignoreVisibility: false, smileLines: false, perspectiveMode: false, imageViewerMode: false, freeMovingModes: null, GenerateMultipleRealisticPreviewImagesCts, progress);
                        if (imageResults != null)
                        {
                            foreach (var result in imageResults)
                            {
                                var visualResult = result.image;
                                if (!result.priorImage && visualResult != null)
                                {
                                    // For example, source "photo.jpg" and result "front.png"
                                    // become "photo_front_SollaDor.jpg". The extension always
                                    // comes from the source image.
                                    visualResult.FileName = $"{Path.GetFileNameWithoutExtension(image.FileName)}_{Path.GetFileNameWithoutExtension(visualResult.FileName)}_SollaDor{Path.GetExtension(image.FileName)}";
                                }
                            }
                        }
                        return imageResults;
                    }).ToList();
                    // If any image in the chunk fails, this await throws into the outer catch and
                    // the remaining chunks are skipped.
                    await Task.WhenAll(imageChunkResults);
                    // Wrapping the already completed tasks keeps their results for the collection
                    // loop below.
                    results.AddRange(imageChunkResults.Select(async result => await result).ToList());
                    // Forces a full garbage collection after each chunk, before the next two
                    // images start.
                    GC.Collect();
                }
                foreach (var resultTask in results)
                {
                    try
                    {
                        // Every task here has already completed, so this await returns at once and
                        // the loop stays on the calling thread; a failure is logged and the other
                        // results are kept.
                        var resultList = await resultTask.ConfigureAwait(false);
                        // Only newly generated images are kept; prior images and null results are
                        // dropped.
                        realisticPreviewImages?.AddRange(resultList.Where(result => result.image != null && !result.priorImage).Select(result => result.image));
                    } catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
                SaveImagesWithDialog(realisticPreviewImages);
                foreach (var image in images)
                {
                    image.Dispose();
                }
                foreach (var image in realisticPreviewImages)
                {
                    image.Dispose();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Cleared on success, failure and cancellation alike, so the running flag never
                // stays set after the method ends.
                IsGenerateMultipleRealisticPreviewImagesRunning = false;
            }
        }

        /// <summary>
        /// Loads every selected file as a smile image that is not added to the viewer; a cancelled
        /// dialog returns an empty list, which makes the batch run save nothing.
        /// </summary>
        private List<Image2DPart> GetSmileImagesWithDialog()
        {
            var images = new List<Image2DPart>();
            var supportedExtensions = "All Supported|*.jpg;*.png;*.jpeg;*.bmp";
            using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog() { Multiselect = true})
            {
                dialog.Filter = supportedExtensions;
                dialog.Title = "Load smile images";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (var result in dialog.FileNames)
                    {
                        var image = _model.Scene.LoadImage2DByFilename(result, ToothPartType.SmileImage);
                        image.IsAddedToViewer = false;
                        images.Add(image);
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// Each image is encoded as JPEG whatever its file name extension says; a cancelled dialog
        /// or blank folder saves nothing.
        /// </summary>
        private void SaveImagesWithDialog(List<Image2DPart> images)
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    foreach (var image in images)
                    {
                        // The target is the selected folder plus the image's FileName, which for
                        // new previews was rewritten during generation.
                        ImageHelper.BitmapWPFToBitmap(image.BitmapImage).Save($"{folderBrowserDialog.SelectedPath}/{image.FileName}", System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog is cancelled; the filter
        /// shows the given pattern under "All Supported".
        /// </summary>
        private string GetSaveFileWithDialog(string title, string @extension, string filepath = "")
        {
            var supportedExtensions = "All Supported|" + @extension;
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog() { Filter = supportedExtensions, Title = title, FileName = filepath})
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return saveFileDialog.FileName;
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the selected folder with "/" appended, or an empty string when the dialog is
        /// cancelled or the path is blank.
        /// </summary>
        private string GetFolderWithDialog()
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                var result = folderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    return folderBrowserDialog.SelectedPath + "/";
                }
            }
            return "";
        }

        /// <summary>
        /// Applies or removes freeform dragging of the smile image (falling back to the retracted
        /// image) and every Helper in the scene; with no image it does nothing.
        /// </summary>
        private void RevalidateSmileImageFreeformingMovement()
        {
            var smileImage = _model.SmileImage ?? _model.RetractedImage;
            if (smileImage == null)
            {
                return;
            }
            if (IsSmileImageFreeformingMovementEnabled)
            {
                // Object-local freeform with FixedToFirstObject and group ids lets the image and
                // the helpers sharing its group move together by left-button drag.
                var freeformSettings = FreeformSettings.GetDefaultSettings();
                freeformSettings.type = FreeformType.ObjectLocal;
                freeformSettings.MoveRotateScaleAll = false;
                freeformSettings.FixedToFirstObject = true;
                freeformSettings.UseFreeformMovementGroupIds = true;
                smileImage.Viewer.FreeformSettings = freeformSettings;
                smileImage.Viewer.FreeformButtons = ViewerMouseButtons.LeftButton;
                smileImage.IsMouseCollider = MouseColliderState.Enabled;
                smileImage.FreeformingAllowed = true;
                smileImage.FreeformMovementGroupId = 1234;
                foreach (var helper in _model.Scene.ViewerObjects.OfType<Helper>())
                {
                    helper.FreeformingAllowed = true;
                    // Each helper copies the image's group id so all of them sit in one movement
                    // group.
                    helper.FreeformMovementGroupId = smileImage.FreeformMovementGroupId;
                }
            }
            else
            {
                // Disabling restores default freeform settings on the viewer and blocks
                // freeforming, but leaves the group ids as they were.
                smileImage.IsMouseCollider = MouseColliderState.Disabled;
                smileImage.FreeformingAllowed = false;
                smileImage.Viewer.FreeformSettings = FreeformSettings.GetDefaultSettings();
                foreach (var helper in _model.Scene.ViewerObjects.OfType<Helper>())
                {
                    helper.FreeformingAllowed = false;
                }
            }
        }    
    }
}
