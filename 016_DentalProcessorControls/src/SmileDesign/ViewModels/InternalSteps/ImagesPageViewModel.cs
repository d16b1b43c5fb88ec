/*
 * Drives the images step of a wizard: the user loads, photographs or queues a smile image, a
 * retracted image, other images and a face scan, and each choice is written into the shared
 * SmileDesignModel singleton. Model property changes come back through Model_PropertyChanged into
 * RefreshFromGlobalModel, which rebuilds the bound list, file names and active flags. Setting a
 * smile, retracted or face-scan part ends in StartRegistration. StartRegistration picks sub-wizard
 * step types from which parts are registered and sends them in an EnterSubwizardMessage. Activate
 * must run before AfterActivated, because the draw lock taken in the first is released in the
 * second. Files queued by EnqueueFiles wait in a static queue and are taken one at a time when the
 * page activates.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.VisualSetups;
using DentalProcessorControls.SmileDesign.ViewModels.Registration;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalServices;
using EnumerableExtensions;
using welnodor.Maintenance;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;

public class ImagesPageViewModel : WizardStepBase
{
	/// <summary>
	/// List row for one imported image. The preview and name are plain properties, and only
	/// MarkIcon raises PropertyChanged, so the mark is the only thing the view refreshes after the
	/// row is built.
	/// </summary>
	public class ImageListItem : INotifyPropertyChanged
	{
		private BitmapSource markIcon;

		public ToothPart ToothPart { get; set; }

		public string Text { get; set; }

		public BitmapImage PreviewIcon { get; set; }

		public BitmapSource MarkIcon
		{
			get
			{
				return markIcon;
			}
			set
			{
				SetValue(ref markIcon, value, "MarkIcon");
			}
		}

		public ImageListItem(string text, BitmapImage previewIcon, BitmapSource markedAsIcon)
		{
			Text = text;
			PreviewIcon = previewIcon;
			MarkIcon = markedAsIcon;
		}

		/// <summary>
		/// Builds a row from a model part; PreviewIcon stays null when the part isn't an
		/// Image2DPart.
		/// </summary>
		public ImageListItem(ToothPart part, bool isRetracted, bool isSmile)
		{
			ToothPart = part;
			Text = part.NameOverrideForDisplay;
			PreviewIcon = (part as Image2DPart)?.BitmapImage;
			UpdateMark(isRetracted, isSmile);
		}

		/// <summary>
		/// Smile takes precedence, so a part flagged as both smile and retracted shows the smile
		/// icon; with neither flag the icon becomes null.
		/// </summary>
		public void UpdateMark(bool isRetracted, bool isSmile)
		{
			MarkIcon = (isSmile ? ConfigBase.Icon["SmileDesignSmileIcon"] : (isRetracted ? ConfigBase.Icon["SmileDesignRetractedIcon"] : null));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Raises PropertyChanged only when the value differs under the default equality comparer,
		/// so assigning the same icon again causes no view update.
		/// </summary>
		private void SetValue<T>(ref T field, T value, [global::System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(propertyName);
			}
		}
	}

	/// <summary>
	/// Instance members read and write this shared singleton; the static members fetch
	/// SmileDesignModel.Instance again themselves.
	/// </summary>
	private SmileDesignModel _model = SmileDesignModel.Instance;

	private string _smileFileName;

	private string _retractedFileName;

	private bool _isSmileActive;

	private bool _isRetractedActive;

	private bool _isAnyActive;

	private bool _isLipCurveEditable;

	private ObservableCollection<ImageListItem> _imageListItems;

	private ImageListItem _selectedItem;

	private string _faceScanFileName;

	private ICommand _loadFaceScanCommand;

	private ICommand _loadRetractedImageCommand;

	private ICommand _loadSmileImageCommand;

	private ICommand _takeRetractedPictureCommand;

	private ICommand _takeSmilePictureCommand;

	private ICommand _takePictureCommand;

	private ICommand _loadFileCommand;

	private RelayCommand _removeImageCommand;

	private ICommand _toggleSmileCommand;

	private ICommand _toggleRetractedCommand;

	private ICommand _registerCommand;

	private ICommand _adjustLipCurveCommand;

	private bool _isLoading;

	/// <summary>
	/// Taken in Activate and disposed in AfterActivated, so the scene doesn't redraw while the page
	/// state is rebuilt.
	/// </summary>
	private Viewer.SuppressDrawLock _drawLock;

	private bool _isImageLoaded;

	private bool isFaceScanLoaded;

	private ICommand _removeFaceScanCommand;

	private ICommand _registerFaceScanCommand;

	/// <summary>
	/// Static, so files queued by EnqueueFiles outlive any one instance of this page.
	/// DequeueFirstToothPartIfAny takes entries from it and Cleanup sets it to null. While it holds
	/// entries, StartRegistration doesn't continue to the helper page.
	/// </summary>
	private static Queue<Tuple<ToothPart, EnqueuedFile>> _enqueuedToothParts;

	/// <summary>
	/// Set only while LoadSmileImage or LoadRetractedImage shows its dialog; AnyOpenDialogs reports
	/// on it.
	/// </summary>
	private OpenFileDialog _openFileDialog;

	public override object MessageToken => MessageTokens.MainWizard;

	public string SmileFileName
	{
		get
		{
			return _smileFileName;
		}
		set
		{
			// IsImageLoaded is true when either the smile or the retracted name is non-empty. The
			// requery makes bound buttons check CanExecute again.
			this.SetValue(ref _smileFileName, value, "SmileFileName");
			IsImageLoaded = !string.IsNullOrEmpty(_smileFileName) || !string.IsNullOrEmpty(_retractedFileName);
			CommandManager.InvalidateRequerySuggested();
		}
	}

	public string RetractedFileName
	{
		get
		{
			return _retractedFileName;
		}
		set
		{
			this.SetValue(ref _retractedFileName, value, "RetractedFileName");
			IsImageLoaded = !string.IsNullOrEmpty(_smileFileName) || !string.IsNullOrEmpty(_retractedFileName);
			CommandManager.InvalidateRequerySuggested();
		}
	}

	public string FaceScanFileName
	{
		get
		{
			return _faceScanFileName;
		}
		set
		{
			// A null or empty name clears IsFaceScanLoaded, which disables RemoveFaceScanCommand
			// and RegisterFaceScanCommand.
			this.SetValue(ref _faceScanFileName, value, "FaceScanFileName");
			IsFaceScanLoaded = !string.IsNullOrEmpty(_faceScanFileName);
			CommandManager.InvalidateRequerySuggested();
		}
	}

	public bool IsLoading
	{
		get
		{
			return _isLoading;
		}
		set
		{
			Set("IsLoading", ref _isLoading, value);
		}
	}

	public bool IsSmileActive
	{
		get
		{
			return _isSmileActive;
		}
		set
		{
			this.SetValue(ref _isSmileActive, value, "IsSmileActive");
		}
	}

	public bool IsRetractedActive
	{
		get
		{
			return _isRetractedActive;
		}
		set
		{
			this.SetValue(ref _isRetractedActive, value, "IsRetractedActive");
		}
	}

	public bool IsFaceScanAvailable => _model.FaceScan != null;

	public Visibility FaceScanVisibility
	{
		get
		{
			if (!ApplicationSettings.SmileDesignEnableFaceScan)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public bool IsAnyActive
	{
		get
		{
			return _isAnyActive;
		}
		// Private setter. Each assignment requeries the commands whose CanExecute reads
		// IsAnyActive.
		private set
		{
			this.SetValue(ref _isAnyActive, value, "IsAnyActive");
			CommandManager.InvalidateRequerySuggested();
		}
	}

	public bool IsLipCurveEditable
	{
		get
		{
			return _isLipCurveEditable;
		}
		set
		{
			this.SetValue(ref _isLipCurveEditable, value, "IsLipCurveEditable");
		}
	}

	public ObservableCollection<ImageListItem> ImageListItems
	{
		get
		{
			return _imageListItems;
		}
		set
		{
			this.SetValue(ref _imageListItems, value, "ImageListItems");
		}
	}

	public ImageListItem SelectedItem
	{
		get
		{
			return _selectedItem;
		}
		set
		{
			this.SetValue(ref _selectedItem, value, "SelectedItem");
			// Only a non-null item whose part differs from the model's active part is passed to
			// the model. Selecting null leaves the model alone, and so does the selection
			// RefreshFromGlobalModel makes from the active part.
			if (value != null && _model.ActiveFacePart != value.ToothPart)
			{
				_model.MarkAsActivePart(value?.ToothPart);
				IsAnyActive = _model.ActiveFacePart != null;
				IsSmileActive = IsAnyActive && _model.ActiveFacePart == _model.SmileImage;
				IsRetractedActive = IsAnyActive && _model.ActiveFacePart == _model.RetractedImage;
			}
		}
	}

	public ICommand LoadFaceScanCommand
	{
		get
		{
			// Each command is built on first read and cached. Its delegate reads the step's
			// CancellationTokenSource or CancellationToken when it runs, not when it is built.
			if (_loadFaceScanCommand == null)
			{
				_loadFaceScanCommand = new RelayCommand(delegate
				{
					LoadFaceScan();
				}, (object param) => true);
			}
			return _loadFaceScanCommand;
		}
	}

	public ICommand LoadRetractedImageCommand
	{
		get
		{
			if (_loadRetractedImageCommand == null)
			{
				_loadRetractedImageCommand = new RelayCommand(async delegate
				{
					await LoadRetractedImage(CancellationTokenSource);
				}, (object param) => true);
			}
			return _loadRetractedImageCommand;
		}
	}

	public ICommand LoadSmileImageCommand
	{
		get
		{
			if (_loadSmileImageCommand == null)
			{
				_loadSmileImageCommand = new RelayCommand(async delegate
				{
					await LoadSmileImage(CancellationTokenSource);
				}, (object param) => true);
			}
			return _loadSmileImageCommand;
		}
	}

	public ICommand TakeRetractedPictureCommand
	{
		get
		{
			if (_takeRetractedPictureCommand == null)
			{
				_takeRetractedPictureCommand = new RelayCommand(delegate
				{
					TakeRetractedPicture(CancellationToken);
				}, (object param) => true);
			}
			return _takeRetractedPictureCommand;
		}
	}

	public ICommand TakeSmilePictureCommand
	{
		get
		{
			if (_takeSmilePictureCommand == null)
			{
				_takeSmilePictureCommand = new RelayCommand(delegate
				{
					TakeSmilePicture(CancellationToken);
				}, (object param) => true);
			}
			return _takeSmilePictureCommand;
		}
	}

	public ICommand TakePictureCommand
	{
		get
		{
			if (_takePictureCommand == null)
			{
				_takePictureCommand = new RelayCommand(delegate
				{
					TakePicture(CancellationToken);
				}, (object param) => true);
			}
			return _takePictureCommand;
		}
	}

	public ICommand LoadFileCommand
	{
		get
		{
			if (_loadFileCommand == null)
			{
				_loadFileCommand = new RelayCommand(delegate
				{
					LoadFile();
				}, (object param) => true);
			}
			return _loadFileCommand;
		}
	}

	public ICommand RemoveImageCommand
	{
		get
		{
			if (_removeImageCommand == null)
			{
				// Enabled only while some face part is active; RefreshFromGlobalModel and the
				// SelectedItem setter keep IsAnyActive current.
				_removeImageCommand = new RelayCommand(delegate
				{
					RemoveImage();
				}, (object param) => IsAnyActive);
			}
			return _removeImageCommand;
		}
	}

	public ICommand ToggleSmileCommand
	{
		get
		{
			if (_toggleSmileCommand == null)
			{
				_toggleSmileCommand = new RelayCommand(delegate
				{
					ToggleSmile();
				}, (object param) => IsAnyActive);
			}
			return _toggleSmileCommand;
		}
	}

	public ICommand ToggleRetractedCommand
	{
		get
		{
			if (_toggleRetractedCommand == null)
			{
				_toggleRetractedCommand = new RelayCommand(delegate
				{
					ToggleRetracted();
				}, (object param) => IsAnyActive);
			}
			return _toggleRetractedCommand;
		}
	}

	public ICommand RegisterCommand
	{
		get
		{
			if (_registerCommand == null)
			{
				_registerCommand = new RelayCommand(delegate
				{
					// Passes the current smile flag, so the retracted image is the one registered
					// whenever the smile image isn't the active part.
					StartRegistrationForManualImageManagement(IsSmileActive);
				}, (object param) => IsAnyActive);
			}
			return _registerCommand;
		}
	}

	public ICommand AdjustLipCurveCommand
	{
		get
		{
			if (_adjustLipCurveCommand == null)
			{
				_adjustLipCurveCommand = new RelayCommand(delegate
				{
					EditLipCurve();
				}, (object param) => IsSmileActive);
			}
			return _adjustLipCurveCommand;
		}
	}

	public ICommand RemoveFaceScanCommand
	{
		get
		{
			if (_removeFaceScanCommand == null)
			{
				_removeFaceScanCommand = new RelayCommand(delegate
				{
					RemoveFaceScan();
				}, (object param) => IsFaceScanLoaded);
			}
			return _removeFaceScanCommand;
		}
	}

	public ICommand RegisterFaceScanCommand
	{
		get
		{
			if (_registerFaceScanCommand == null)
			{
				_registerFaceScanCommand = new RelayCommand(delegate
				{
					RegisterFaceScan();
				}, (object param) => IsFaceScanLoaded);
			}
			return _registerFaceScanCommand;
		}
	}

	public bool IsImageLoaded
	{
		get
		{
			return _isImageLoaded;
		}
		set
		{
			this.SetValue(ref _isImageLoaded, value, "IsImageLoaded");
		}
	}

	public bool IsFaceScanLoaded
	{
		get
		{
			return isFaceScanLoaded;
		}
		private set
		{
			this.SetValue(ref isFaceScanLoaded, value, "IsFaceScanLoaded");
			CommandManager.InvalidateRequerySuggested();
		}
	}

	/// <summary>
	/// XOR allows Skip only with no face scan and exactly one of the two images. Smile only gives
	/// true; both or neither gives false.
	/// </summary>
	public override bool IsSkipEnabled => !_model.HasFaceScan() && ((_model.SmileImage != null) ^ (_model.RetractedImage != null));

	/// <summary>
	/// Confirm needs a face scan, or else both a smile image and a retracted image.
	/// </summary>
	public override bool IsConfirmEnabled => _model.HasFaceScan() || (_model.SmileImage != null && _model.RetractedImage != null);

	public ImagesPageViewModel()
	{
		_name = "ImagesPageModel";
	}

	public override Task Activate()
	{
		// The draw lock is taken before the list rebuild and the model subscription, so neither
		// causes a redraw.
		IsLoading = true;
		_drawLock = _model.Scene.GetSuppressDrawLock();
		RefreshFromGlobalModel(refreshImageList: true);
		_model.PropertyChanged += Model_PropertyChanged;
		return base.Activate();
	}

	public override async Task AfterActivated()
	{
		VisualSetupManager.Instance.ChangeSetup("ImagesTab.Default");
		// Orientation stays locked whenever any image exists, and perspective viewer mode is
		// switched on only in that case; Deactivate switches it off in every case.
		_model.IsOrientationLocked = _model.HasImage();
		if (_model.HasImage())
		{
			_model.FovSyncTool.SetPerspectiveImageViewerMode(enabled: true);
		}
		// Takes the next queued file, if there is one, when the page opens.
		DequeueFirstToothPartIfAny(CancellationTokenSource);
		await base.AfterActivated();
		IsLoading = false;
		// Releases the lock taken in Activate, after the base activation has finished and
		// IsLoading is cleared.
		_drawLock.Dispose();
		// With no active part, an image that is loaded but not yet registered goes into
		// registration on its own, retracted before smile.
		if (_model.ActiveFacePart == null)
		{
			await RegisterLoadedButNotRegisteredImage();
		}
	}

	public override void Deactivate()
	{
		// Unsubscribing stops a deactivated page from rebuilding its list on model changes.
		_model.PropertyChanged -= Model_PropertyChanged;
		_model.FovSyncTool.SetPerspectiveImageViewerMode(enabled: false);
		base.Deactivate();
	}

	public override async void Skip()
	{
		// Skip proceeds at once when at least one image is registered and either there is no smile
		// image or the smile image already has clipped parts. Otherwise registration is started
		// with helpers forced on.
		bool isSmileRegistered = IsImageRegistered(_model.SmileImage);
		bool isRetractedRegistered = IsImageRegistered(_model.RetractedImage);
		bool hasClippedParts = _model.SmileImage != null && _model.SmileImage.ClippedParts.Any();
		if ((isSmileRegistered || isRetractedRegistered) && (_model.SmileImage == null || hasClippedParts))
		{
			base.Skip();
			return;
		}
		ToothPart activePart = _model.ActiveFacePart;
		// Keeps the active part when it isn't an imported image, or when it is one of the two
		// marked images. An unmarked imported image falls back to the smile image, then the
		// retracted one. Example: an active unmarked photo with only a retracted image set leads
		// to registering the retracted image.
		ToothPart partToRegister = (activePart != null && (activePart.PartType != ToothPartType.ImportedImage || activePart == _model.SmileImage || activePart == _model.RetractedImage)) ? activePart : (_model.SmileImage ?? _model.RetractedImage);
		await StartRegistration(partToRegister, forceContinueWithHelpers: true, registerFaceScan: false, CancellationToken);
	}

	public override async void Confirm()
	{
		bool smileNotRegistered = _model.SmileImage != null && !IsImageRegistered(_model.SmileImage);
		bool retractedNotRegistered = _model.RetractedImage != null && !IsImageRegistered(_model.RetractedImage);
		bool lipCurveMissing = _model.SmileImage != null && !_model.SmileImage.ClippedParts.Any();
		// With the face scan active, the lip-curve check looks at whether the face scan has child
		// objects instead of at the smile image's clipped parts.
		if (_model.FaceScan != null && _model.ActiveFacePart == _model.FaceScan)
		{
			lipCurveMissing = !_model.FaceScan.ChildObjects.Any();
		}
		if (smileNotRegistered | retractedNotRegistered | lipCurveMissing)
		{
			// An unregistered retracted image comes before the smile image. If the smile image is
			// null here, StartRegistration keeps the current active part.
			await StartRegistration(retractedNotRegistered ? _model.RetractedImage : _model.SmileImage, forceContinueWithHelpers: true, registerFaceScan: false, CancellationToken);
		}
		else
		{
			base.Confirm();
		}
	}

	/// <summary>
	/// True only when a face scan exists and neither image is registered. A missing image counts as
	/// unregistered.
	/// </summary>
	private static bool IsImageJawRegistrationRequired(SmileDesignModel model)
	{
		if (model.FaceScan != null)
		{
			if (model.SmileImage == null || !IsImageRegistered(model.SmileImage))
			{
				return model.RetractedImage == null || !IsImageRegistered(model.RetractedImage);
			}
		}
		return false;
	}

	private static bool IsAutomaticImageJawRegistrationRequired(SmileDesignModel model, Image2DPart image)
	{
		if (IsImageJawRegistrationRequired(model))
		{
			return image.IsAutomaticImageJawRegistrationPossible();
		}
		return false;
	}

	/// <summary>
	/// The result is cached in AlignedToGeometry. When unset, it is derived once from the world
	/// direction of the image's local X axis, stored, and returned on later calls. An axis still
	/// along world X counts as unregistered. Example: a 0.5 degree turn gives an |x| of about
	/// 0.99996, not below 0.9999, so the image is unregistered; a 1 degree turn gives about
	/// 0.99985, so it is registered. A null image is unregistered.
	/// </summary>
	private static bool IsImageRegistered(Image2DPart image)
	{
		if (image == null)
		{
			return false;
		}
		if (image.AlignedToGeometry.HasValue)
		{
			return image.AlignedToGeometry.Value;
		}
		Vec3 vec = image.FromLocalCoordinateSystemDirectionNormalized(Vec3.AxisX);
		image.AlignedToGeometry = Math.Abs(vec.x) < 0.9999;
		return image.AlignedToGeometry.Value;
	}

	public override void Cancel()
	{
		// Asks for confirmation only when face parts exist; a result of 1 returns without
		// cancelling.
		if (_model.FaceParts.Any())
		{
			List<MultiMessageBoxItemData> customButtons = new List<MultiMessageBoxItemData>
			{
				new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.CloseSmileDesignAndBackToCad.Title"], ConfigBase.Translation["SmileDesign.CloseSmileDesignAndBackToCad"], ConfigBase.Icon["AcceptIcon"]),
				new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.StayInSmileDesign.Title"], ConfigBase.Translation["SmileDesign.StayInSmileDesign"], ConfigBase.Icon["Cancel.Icon"])
			};
			if (MultiMessageBox.Show(ConfigBase.Translation["CloseSmileDesign"], "", null, customButtons) == 1)
			{
				return;
			}
		}
		base.Cancel();
	}

	public override void Cleanup()
	{
		// Drops the static queue so queued files don't carry into a later use of this page.
		_enqueuedToothParts = null;
		base.Cleanup();
	}

	/// <summary>
	/// Picks the retracted image first, then the smile image, whichever is present and
	/// unregistered. It runs the photo tasks on that image, then starts its registration without
	/// forcing the helpers step.
	/// </summary>
	private async Task RegisterLoadedButNotRegisteredImage()
	{
		Image2DPart image2DPart = null;
		if (_model.RetractedImage != null && !IsImageRegistered(_model.RetractedImage))
		{
			image2DPart = _model.RetractedImage;
		}
		else if (_model.SmileImage != null && !IsImageRegistered(_model.SmileImage))
		{
			image2DPart = _model.SmileImage;
		}
		if (image2DPart != null)
		{
			await SpawnPhotoIntegrationAndCheckPictureTask(image2DPart);
			await StartRegistration(image2DPart, forceContinueWithHelpers: false, registerFaceScan: false, CancellationToken);
		}
	}

	private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// A FaceParts change rebuilds the whole list; an ActiveFacePart change only refreshes
		// marks, selection and flags.
		if ("FaceParts".Equals(e.PropertyName))
		{
			RefreshFromGlobalModel(refreshImageList: true);
		}
		if ("ActiveFacePart".Equals(e.PropertyName))
		{
			RefreshFromGlobalModel();
		}
	}

	public void RefreshFromGlobalModel(bool refreshImageList = false)
	{
		// Only imported-image parts become rows, so face scans and other part types never appear
		// in the list.
		if (refreshImageList)
		{
			IEnumerable<ImageListItem> enumerable = from x in _model.FaceParts.Where((ToothPart x) => x.PartType == ToothPartType.ImportedImage)
				select new ImageListItem(x, x == _model.SmileImage, x == _model.RetractedImage);
			ImageListItems = new ObservableCollection<ImageListItem>(enumerable);
		}
		else if (ImageListItems == null)
		{
			ImageListItems = new ObservableCollection<ImageListItem>();
		}
		// Sets every row's mark again from the model's current smile and retracted images, so rows
		// stay right even when the list wasn't rebuilt.
		foreach (ImageListItem imageListItem in ImageListItems)
		{
			imageListItem.UpdateMark(imageListItem.ToothPart == _model.RetractedImage, imageListItem.ToothPart == _model.SmileImage);
		}
		// Selects the row of the active part, or null when the active part has no row, such as a
		// face scan.
		SelectedItem = ImageListItems.FirstOrDefault((ImageListItem x) => x.ToothPart == _model.ActiveFacePart);
		RetractedFileName = _model.RetractedImage?.NameOverrideForDisplay;
		SmileFileName = _model.SmileImage?.NameOverrideForDisplay;
		FaceScanFileName = _model.FaceScan?.NameOverrideForDisplay;
		// Falls back to the face scan's file name when it has no display name.
		if (FaceScanFileName == null && _model.FaceScan != null)
		{
			FaceScanFileName = Path.GetFileName(_model.FaceScan.FileName);
		}
		IsAnyActive = _model.ActiveFacePart != null;
		IsSmileActive = IsAnyActive && _model.ActiveFacePart == _model.SmileImage;
		IsRetractedActive = IsAnyActive && _model.ActiveFacePart == _model.RetractedImage;
		IsLipCurveEditable = IsSmileActive && _model.Helpers.LipCurve != null;
		// The orientation lock changes here only while the page is active. It locks when the smile
		// image, or else the retracted image, is an imported image.
		if (IsActive)
		{
			Image2DPart markedImage = _model.SmileImage ?? _model.RetractedImage;
			_model.IsOrientationLocked = markedImage != null && markedImage.PartType == ToothPartType.ImportedImage;
		}
		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>
	/// Keeps the dialog in _openFileDialog while it is open. After OK, the file goes through
	/// LoadAsync under a wait cursor, and only an Image2DPart result becomes the smile image.
	/// Cancelling, or picking a file that doesn't load as an image, leaves the model unchanged.
	/// </summary>
	private async Task LoadSmileImage(CancellationTokenSource cts)
	{
		_openFileDialog = CreateOpenFileDialogForImages("SmileDesignView.LoadSmileImageDialogTitle");
		IWin32Window win32Window = System.Windows.Application.Current?.MainWindow as IWin32Window;
		if (_openFileDialog.ShowDialog(win32Window) == DialogResult.OK)
		{
			using (new HourGlassHolder())
			{
				if (await LoadAsync(_openFileDialog.FileName) is Image2DPart loaded)
				{
					// Only the smile path resets the photo service's availability state before the
					// image is set.
					SmileDesignModel.Instance?.SmilePhotoService?.DentalServiceAvailableResetDueToRestart();
					await SetSmileImage(loaded, cts);
				}
			}
		}
		_openFileDialog.Dispose();
		_openFileDialog = null;
	}

	/// <summary>
	/// Same flow as LoadSmileImage, but it sets the retracted image and leaves the photo service
	/// state as it is.
	/// </summary>
	private async Task LoadRetractedImage(CancellationTokenSource cts)
	{
		_openFileDialog = CreateOpenFileDialogForImages("SmileDesignView.LoadRetractedImageDialogTitle");
		IWin32Window win32Window = System.Windows.Application.Current?.MainWindow as IWin32Window;
		if (_openFileDialog.ShowDialog(win32Window) == DialogResult.OK)
		{
			using (new HourGlassHolder())
			{
				if (await LoadAsync(_openFileDialog.FileName) is Image2DPart loaded)
				{
					await SetRetractedImage(loaded, cts);
				}
			}
		}
		_openFileDialog.Dispose();
		_openFileDialog = null;
	}

	private async void LoadFaceScan()
	{
		// Holding Ctrl while a face scan exists runs its registration again instead of opening a
		// file dialog.
		if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && _model.FaceScan != null)
		{
			RegisterFaceScan();
			return;
		}
		OpenFileDialog loadFaceScanDialog = CreateOpenFileDialogForFaceScans("SmileDesignView.LoadFaceScanDialogTitle");
		IWin32Window win32Window = System.Windows.Application.Current?.MainWindow as IWin32Window;
		if (loadFaceScanDialog.ShowDialog(win32Window) == DialogResult.OK)
		{
			await LoadFaceScanAsync(loadFaceScanDialog.FileName, CancellationToken);
		}
	}

	private async Task LoadFaceScanAsync(string filePath, CancellationToken cancelToken)
	{
		ToothPart toothPart;
		// Loading runs under a critical-mode lock and a wait cursor, and both are released before
		// SetFaceScan starts registration. A null part from LoadAsync ends the load quietly.
		using (new CriticalModeLock(loading: true))
		{
			using (new HourGlassHolder())
			{
				toothPart = await LoadAsync(filePath);
			}
		}
		if (toothPart == null)
		{
			return;
		}
		SolverenAppInfo.StatisticsLogUsage("SmileCreator.FaceScanFromFile");
		await SetFaceScan(toothPart, cancelToken);
	}

	/// <summary>
	/// Builds the filter as wildcard patterns from ImgExtensions and opens in the jaw's project
	/// directory. Being static, it reads the singleton rather than _model.
	/// </summary>
	private static OpenFileDialog CreateOpenFileDialogForImages(string title)
	{
		SmileDesignModel instance = SmileDesignModel.Instance;
		IEnumerable<string> allowedExtensions = SmileDesignUtils.ImgExtensions.Select((string x) => "*" + x);
		string translation = ConfigBase.Translation["SmileDesign.ImagesTab.Image"];
		return SmileDesignUtils.CreateOpenFileDialog(title, allowedExtensions, translation, instance.Jaw.ProjectDir);
	}

	private OpenFileDialog CreateOpenFileDialogForFaceScans(string title)
	{
		IEnumerable<string> allowedExtensions = SmileDesignUtils.FaceExtensions.Select((string x) => "*" + x);
		string translation = ConfigBase.Translation["SmileDesign.ImagesTab.FaceScan"];
		return SmileDesignUtils.CreateOpenFileDialog(title, allowedExtensions, translation, _model.Jaw.ProjectDir);
	}

	private void TakeSmilePicture(CancellationToken cancellationToken)
	{
		// The camera result comes back through the callback. It adds the image, marks it as smile,
		// and starts registration on whatever part is then active.
		Image2DManager.Instance.LoadImageFormCamera(_model.MainWindow, _model.Scene, _model.Jaw, _model.Jaw.ProjectDir, _model.Jaw.ProjectName, async delegate(Image2DPart image)
		{
			_model.AddFacePart(image);
			_model.MarkAsSmilePart(image);
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.SmileImage");
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.SmileImageFromCamera");
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: false, cancellationToken);
		});
	}

	private void TakeRetractedPicture(CancellationToken cancellationToken)
	{
		Image2DManager.Instance.LoadImageFormCamera(_model.MainWindow, _model.Scene, _model.Jaw, _model.Jaw.ProjectDir, _model.Jaw.ProjectName, async delegate(Image2DPart image)
		{
			_model.AddFacePart(image);
			_model.MarkAsRectractedPart(image);
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.RetractedImage");
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.RetractedImageFromCamera");
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: false, cancellationToken);
		});
	}

	private void TakePicture(CancellationToken cancellationToken)
	{
		// Other pictures are only added as face parts, with no smile or retracted mark and no
		// registration. Usage is logged before capture starts.
		SolverenAppInfo.StatisticsLogUsage("SmileCreator.OtherImage");
		SolverenAppInfo.StatisticsLogUsage("SmileCreator.OtherImageFromCamera");
		Image2DManager.Instance.LoadImageFormCamera(_model.MainWindow, _model.Scene, _model.Jaw, _model.Jaw.ProjectDir, _model.Jaw.ProjectName, delegate(Image2DPart image)
		{
			_model.AddFacePart(image);
		});
	}

	private void LoadFile()
	{
		Image2DPart image2DPart = Image2DManager.LoadImage2DByDialog(ConfigBase.Translation["SmileDesignView.LoadImageDialogTitle"], _model.Scene, _model.Jaw.ProjectDir);
		// Adds the returned image only when there is one and it hasn't been disposed.
		if (image2DPart != null && !image2DPart.IsDisposedViewerObject)
		{
			_model.AddFacePart(image2DPart);
		}
	}

	private void RemoveImage()
	{
		// Removes the active part from the detection context, when one has been created, before
		// removing it from the model.
		if (_model?.ActiveFacePart != null)
		{
			DetectionContext.InstanceIfCreated?.RemoveImage(_model.ActiveFacePart);
			_model.RemovePart(_model.ActiveFacePart);
		}
	}

	private void ToggleRetracted()
	{
		// With the retracted image active, its mark is cleared; any other active image becomes the
		// retracted image. A non-image active part does nothing.
		if (!(_model.ActiveFacePart is Image2DPart image2DPart))
		{
			return;
		}
		if (image2DPart == _model.RetractedImage)
		{
			_model.MarkAsRectractedPart(null);
		}
		else
		{
			_model.MarkAsRectractedPart(image2DPart);
		}
		SolverenAppInfo.StatisticsLogUsage("SmileCreator.RetractedImage");
		RefreshFromGlobalModel();
	}

	private void ToggleSmile()
	{
		// Always marks the active part as the smile image, passing null when it isn't an
		// Image2DPart. Unlike ToggleRetracted, it never clears an existing mark.
		if (_model.ActiveFacePart != null)
		{
			_model.MarkAsSmilePart(_model.ActiveFacePart as Image2DPart);
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.SmileImage");
			RefreshFromGlobalModel();
		}
	}

	private void RemoveFaceScan()
	{
		_model.RemovePart(_model.FaceScan);
	}

	private async void RegisterFaceScan()
	{
		// Needs an existing face scan whose file name is non-empty, differs from the literal
		// compared here, and exists on disk. The scan then becomes the active part and
		// registration runs with registerFaceScan set. Otherwise an error message names the file.
		if (_model.FaceScan != null && _model.FaceScan.FileName.IsNotNullNorEmpty() && _model.FaceScan.FileName != "uninitialized_string" && File.Exists(_model.FaceScan.FileName))
		{
			_model.MarkAsActivePart(_model.FaceScan);
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: true, CancellationToken);
		}
		else
		{
			SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("SmileDesignView.FaceScanFileNotFound", _model.FaceScan.FileName), ConfigBase.Translation["SmileDesignView.FaceScanFileNotFound.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}

	/// <summary>
	/// Chooses the loader by extension, ignoring case. Image extensions give an Image2DPart.
	/// Face-scan extensions give a FaceScan part that is made visible, flagged as not unregistered
	/// and added to every tooth of the jaw. Other extensions, or a missing model, return null. A
	/// loaded part takes the file name as its display name.
	/// </summary>
	public static async Task<ToothPart> LoadAsync(string filePath)
	{
		SmileDesignModel model = SmileDesignModel.Instance;
		if (model == null)
		{
			return null;
		}
		string ext = Path.GetExtension(filePath);
		ToothPart toothPart = null;
		if (SmileDesignUtils.ImgExtensions.Any((string x) => x.Equals(ext, StringComparison.InvariantCultureIgnoreCase)))
		{
			toothPart = Image2DManager.LoadImage2DByFilename(model.Scene, filePath);
		}
		else if (SmileDesignUtils.FaceExtensions.Any((string x) => x.Equals(ext, StringComparison.InvariantCultureIgnoreCase)))
		{
			toothPart = (await model.Scene.LoadToothPartsByFileNamesAsync(filePath, ToothPartType.FaceScan, new string[1] { filePath }, true, new AsyncAwaitHelper())).FirstOrDefault();
			if (toothPart != null && !toothPart.IsDisposedViewerObject)
			{
				toothPart.SetProcessorsUsed(typeof(StartSmileDesignProcessorControl));
				toothPart.IsUnregistered = false;
				toothPart.Visible = true;
				foreach (Tooth tooth in model.Jaw.Teeth)
				{
					tooth.AddPart(toothPart);
				}
			}
		}
		if (toothPart != null && !toothPart.IsDisposedViewerObject && !string.IsNullOrEmpty(filePath))
		{
			toothPart.NameOverrideForDisplay = Path.GetFileName(filePath);
		}
		return toothPart;
	}

	/// <summary>
	/// Scales both images so the eye distance becomes 65 units; eyes 130 units apart give a factor
	/// of 0.5, and Z keeps a factor of 1. The scaling sits between each image's from-world and
	/// to-world matrices. A NaN length, from either eye being Vec3.NaN, leaves the images
	/// untouched.
	/// </summary>
	public static void ScaleImages(Vec3 eyeLeftLocation, Vec3 eyeRightLocation, Image2DPart smile, Image2DPart retracted)
	{
		double length = (eyeLeftLocation - eyeRightLocation).Length;
		if (double.IsNaN(length))
		{
			return;
		}
		double scaleFactor = 65.0 / length;
		Matrix4 matrix = Matrix4.Scaling(new Vec3(scaleFactor, scaleFactor, 1.0));
		smile?.Transform(smile.MatrixFromWorld * matrix * smile.MatrixToWorld);
		retracted?.Transform(retracted.MatrixFromWorld * matrix * retracted.MatrixToWorld);
	}

	/// <summary>
	/// Replaces any existing smile image. The new part is hidden, the old smile removed, the new
	/// one added, marked as smile and active, and the default view set from it. Then detection gets
	/// the smile, the photo tasks run and registration starts, all under the scene's draw lock. A
	/// missing detection context returns before the model changes.
	/// </summary>
	public static async Task SetSmileImage(Image2DPart loaded, CancellationTokenSource cts)
	{
		SmileDesignModel model = SmileDesignModel.Instance;
		Scene scene = model.Scene;
		using (scene.GetSuppressDrawLock())
		{
			if (model == null || loaded == null)
			{
				return;
			}
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.SmileImage");
			DetectionContext detectionContext = await DetectionContext.GetOrCreateInstance();
			if (detectionContext == null)
			{
				return;
			}
			loaded.Visible = false;
			model.RemovePart(model.SmileImage);
			model.AddFacePart(loaded);
			model.MarkAsSmilePart(loaded);
			model.MarkAsActivePart(loaded);
			model.SetDefaultViewByPart(loaded, forceChange: true);
			await detectionContext.SetSmile(loaded, cts.Token, "SmileDesign.SetSmileImage");
			// The model's smile image is now the new part, so it is passed as the part to ignore
			// in the cloud features check.
			await SpawnPhotoIntegrationAndCheckPictureTask(loaded, model.SmileImage);
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: false, cts.Token);
		}
	}

	private static async Task<bool> SpawnPhotoIntegrationAndCheckPictureTask(Image2DPart loaded, Image2DPart ignoreInCloudFeaturesCheck = null)
	{
		// Returns false without doing anything only when the image isn't a smile image and no
		// automatic image-jaw registration is needed. Otherwise it returns true, whether or not
		// cloud features are enabled. Tasks start only after the cloud features and EULA check
		// passes, and helper lines only for the image used for eye detection.
		if (!loaded.IsSmileImage() && !IsAutomaticImageJawRegistrationRequired(SmileDesignModel.Instance, loaded))
		{
			return false;
		}
		ServiceRequestReason serviceRequestReason = new ServiceRequestReason("SmileCreator.PhotoIntegrationTasks");
		if (await SmileDesignModel.Instance.SmilePhotoService.IsCloudFeaturesEnabledAndEulaAccepted(loaded, ignoreInCloudFeaturesCheck, false, MessageType.Notification, serviceRequestReason?.ToSessionEventString()))
		{
			ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.PhotoIntegrationTasks", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ImagesPageViewModel.cs", "SpawnPhotoIntegrationAndCheckPictureTask", null, serviceRequestReason?.ToSessionEventString());
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.PhotoIntegrationTasks");
			bool isTriggeredFromEyeDetection = loaded == SmileDesignModel.Instance.GetImageUsedForEyeDetection();
			await SmileDesignModel.Instance.SmilePhotoService?.SpawnPhotoIntegrationTask(loaded, persist: true, spawnCheckPictureTask: true, spawnGenerateHelperLinesTask: isTriggeredFromEyeDetection, serviceRequestReason);
		}
		return true;
	}

	private static async Task SpawnGenerateHelperLinesTask(Image2DPart loaded, string reason)
	{
		SmileDesignModel instance = SmileDesignModel.Instance;
		// A blank reason becomes Unknown in the request name. Nothing happens unless the image is
		// the one used for eye detection and the cloud check passes.
		if (string.IsNullOrWhiteSpace(reason))
		{
			reason = "Unknown";
		}
		ServiceRequestReason serviceRequestReason = new ServiceRequestReason("SmileCreator.GenerateSmileLines." + reason);
		if (loaded == instance.GetImageUsedForEyeDetection() && await instance.SmilePhotoService.IsCloudFeaturesEnabledAndEulaAccepted(loaded, null, false, MessageType.Notification, serviceRequestReason?.ToSessionEventString()))
		{
			ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.GenerateSmileLines", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ImagesPageViewModel.cs", "SpawnGenerateHelperLinesTask", null, serviceRequestReason?.ToSessionEventString());
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.GenerateSmileLines");
			await instance.SmilePhotoService.SpawnGenerateHelperSmileLinesTask(loaded, serviceRequestReason, spawnCheckPictureTask: false);
		}
	}

	public static async Task SetRetractedImage(Image2DPart loaded, CancellationTokenSource cts)
	{
		SmileDesignModel model = SmileDesignModel.Instance;
		Scene scene = model.Scene;
		using (scene.GetSuppressDrawLock())
		{
			if (model == null || loaded == null)
			{
				return;
			}
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.RetractedImage");
			DetectionContext detectionContext = await DetectionContext.GetOrCreateInstance();
			if (detectionContext == null)
			{
				return;
			}
			loaded.Visible = false;
			model.RemovePart(model.RetractedImage);
			model.AddFacePart(loaded);
			model.MarkAsRectractedPart(loaded);
			model.MarkAsActivePart(loaded);
			model.SetDefaultViewByPart(loaded, forceChange: true);
			await detectionContext.SetRetracted(loaded, cts.Token, "SmileDesign.SetRetractedImage");
			// When the photo task method returns false, helper lines are generated separately, so
			// a retracted image used for eye detection still gets them.
			if (!(await SpawnPhotoIntegrationAndCheckPictureTask(loaded, model.RetractedImage)))
			{
				await SpawnGenerateHelperLinesTask(loaded, "SmileDesign.SetRetractedImage");
			}
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: false, cts.Token);
		}
	}

	private static async Task SetFaceScan(ToothPart loaded, CancellationToken cancelToken)
	{
		SmileDesignModel instance = SmileDesignModel.Instance;
		// Replaces the face scan, makes the new one active, then starts registration with
		// registerFaceScan set. Without a model nothing happens.
		if (instance != null)
		{
			instance.RemovePart(instance.FaceScan);
			instance.AddFacePart(loaded);
			instance.MarkAsFaceScan(loaded);
			instance.MarkAsActivePart(loaded);
			SolverenAppInfo.StatisticsLogUsage("SmileCreator.FaceScan");
			await StartRegistration(null, forceContinueWithHelpers: false, registerFaceScan: true, cancelToken);
		}
	}

	public static async Task StartRegistration(ToothPart partToRegister, bool forceContinueWithHelpers, bool registerFaceScan, CancellationToken cancellationToken)
	{
		// Marks partToRegister active when one is given. The steps then depend on the active
		// part's type, whether the jaw has an upper jaw part, which images are registered and
		// whether Ctrl is held. With no model or no active part nothing is sent; a part that is
		// neither image nor face scan sends an empty list.
		SmileDesignModel model = SmileDesignModel.Instance;
		if (model == null)
		{
			return;
		}
		if (partToRegister != null)
		{
			model.MarkAsActivePart(partToRegister);
		}
		if (model.ActiveFacePart == null)
		{
			return;
		}
		bool activeIsImage = model.ActiveFacePart.PartType == ToothPartType.ImportedImage;
		bool activeIsFaceScan = model.ActiveFacePart.PartType == ToothPartType.FaceScan;
		bool hasUpperJawPart = model.Jaw.AllPartsOfType(ToothPartType.UpperJawPart).Count > 0;
		bool smileImageIsActive = model.ActiveFacePart == model.SmileImage;
		bool controlKeyPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
		// For an image, true when the other image of the smile/retracted pair exists and is
		// registered; false for every other part type.
		bool otherImageRegistered = activeIsImage && ((smileImageIsActive && model.RetractedImage != null && IsImageRegistered(model.RetractedImage)) || (!smileImageIsActive && model.SmileImage != null && IsImageRegistered(model.SmileImage)));
		// Helpers follow only when the file queue is empty, and then only if the other image is
		// registered, the part isn't an image, or the caller forces it.
		bool continueWithHelpers = !(_enqueuedToothParts?.Any() ?? false) && ((otherImageRegistered || !activeIsImage) | forceContinueWithHelpers);
		List<Type> steps = new List<Type>();
		Type afterCompletionContinueWith = null;
		Type afterCancellationContinueWith = null;
		// An image with no upper jaw data and no registered partner: eyes are detected, depths
		// calculated, images placed and scaled from the eye distance, and only the lip curve step
		// is added. A detection failure sets both eyes to NaN, so ScaleImages leaves the images
		// alone.
		if (activeIsImage && !hasUpperJawPart && !otherImageRegistered)
		{
			try
			{
				DetectionContext context = await DetectionContext.GetOrCreateInstance();
				model.EyeRightLocation = ((context != null) ? (await context.GetRightEye(cancellationToken, "SmileDesign.ImageStartRegistration")) : Vec3.NaN);
				model.EyeLeftLocation = ((context != null) ? (await context.GetLeftEye(cancellationToken, "SmileDesign.ImageStartRegistration")) : Vec3.NaN);
			}
			catch (Exception)
			{
				model.EyeRightLocation = Vec3.NaN;
				model.EyeLeftLocation = Vec3.NaN;
			}
			model.CalculateDepths();
			model.PlaceImages();
			ScaleImages(model.EyeLeftLocation, model.EyeRightLocation, model.SmileImage, model.RetractedImage);
			steps.Add(typeof(ImageDrawLipCurveViewModel));
		}
		else if (activeIsImage && otherImageRegistered && !controlKeyPressed)
		{
			// Branch for a registered partner with Ctrl not held. An unregistered active image is
			// aligned to the registered one, and the smile image also gets the lip curve. Example:
			// smile active, retracted registered, smile not gives ImageAlignWithImage then
			// ImageDrawLipCurve.
			if (smileImageIsActive)
			{
				if (model.SmileImage != null && model.RetractedImage != null && !IsImageRegistered(model.SmileImage))
				{
					steps.Add(typeof(ImageAlignWithImageViewModel));
				}
				steps.Add(typeof(ImageDrawLipCurveViewModel));
			}
			else if (model.SmileImage != null && model.RetractedImage != null && !IsImageRegistered(model.RetractedImage))
			{
				steps.Add(typeof(ImageAlignWithImageViewModel));
			}
			if (continueWithHelpers)
			{
				afterCompletionContinueWith = typeof(HelperPageViewModel);
			}
		}
		else if (activeIsImage)
		{
			// Reached when Ctrl is held, or when an upper jaw part exists and the partner isn't
			// registered. Aligns with the jaw scan when neither image is registered, otherwise
			// with the registered image, then adds the lip curve and more image alignment as the
			// pair's state requires.
			if (!IsImageRegistered(model.RetractedImage) && !IsImageRegistered(model.SmileImage))
			{
				steps.Add(typeof(ImageAlignWithJawScanViewModel));
			}
			else if ((IsImageRegistered(model.RetractedImage) && model.SmileImage != null) || (IsImageRegistered(model.SmileImage) && model.RetractedImage != null))
			{
				steps.Add(typeof(ImageAlignWithImageViewModel));
			}
			if (smileImageIsActive)
			{
				steps.Add(typeof(ImageDrawLipCurveViewModel));
				if (model.SmileImage != null && model.RetractedImage != null && !IsImageRegistered(model.RetractedImage))
				{
					steps.Add(typeof(ImageAlignWithImageViewModel));
				}
			}
			else if (model.SmileImage != null && model.RetractedImage != null && !IsImageRegistered(model.RetractedImage))
			{
				// A retracted image gets a lip curve step only while the smile image has no
				// clipped parts yet.
				if (model.SmileImage.ClippedParts.IsNullOrEmpty())
				{
					steps.Add(typeof(ImageDrawLipCurveViewModel));
				}
				steps.Add(typeof(ImageAlignWithImageViewModel));
			}
			if (continueWithHelpers)
			{
				afterCompletionContinueWith = typeof(HelperPageViewModel);
			}
		}
		else if (activeIsFaceScan)
		{
			// For a face scan with registerFaceScan set, it aligns to the jaw scan and the XY axes
			// when an upper jaw part exists, and defines the scale otherwise. A default view is
			// defined only when there is no image, and the lip curve step is added in every case.
			if (registerFaceScan)
			{
				if (hasUpperJawPart)
				{
					steps.Add(typeof(FaceScanAlignWithJawScanViewModel));
					steps.Add(typeof(FaceScanAlignXYAxisViewModel));
				}
				else
				{
					steps.Add(typeof(FaceScanDefineScaleViewModel));
				}
			}
			if (model.SmileImage == null && model.RetractedImage == null)
			{
				steps.Add(typeof(FaceScanDefineDefaultViewModel));
			}
			steps.Add(typeof(FaceScanDrawLipCurveViewModel));
			if (continueWithHelpers)
			{
				afterCompletionContinueWith = typeof(HelperPageViewModel);
			}
		}
		// afterCancellationContinueWith is never assigned, so cancelling a sub-wizard started here
		// leads to no follow-up page.
		Messenger.Default.Send(new EnterSubwizardMessage(steps, afterCompletionContinueWith, afterCancellationContinueWith));
	}

	public static void StartRegistrationForManualImageManagement(bool isSmileActive)
	{
		SmileDesignModel instance = SmileDesignModel.Instance;
		if (instance == null)
		{
			return;
		}
		// The smile image aligns to the retracted one when that is registered, else to the jaw
		// scan, and always gets a lip curve. The retracted image aligns to the smile image only
		// when the smile image is registered and the retracted one isn't, else to the jaw scan.
		Image2DPart activeFacePart = (isSmileActive ? instance.SmileImage : instance.RetractedImage);
		instance.MarkAsActivePart(activeFacePart);
		if (instance.ActiveFacePart == null)
		{
			return;
		}
		List<Type> steps = new List<Type>();
		if (isSmileActive)
		{
			if (IsImageRegistered(instance.RetractedImage))
			{
				steps.Add(typeof(ImageAlignWithImageViewModel));
			}
			else
			{
				steps.Add(typeof(ImageAlignWithJawScanViewModel));
			}
			steps.Add(typeof(ImageDrawLipCurveViewModel));
		}
		else if (!IsImageRegistered(instance.RetractedImage) && IsImageRegistered(instance.SmileImage))
		{
			steps.Add(typeof(ImageAlignWithImageViewModel));
		}
		else
		{
			steps.Add(typeof(ImageAlignWithJawScanViewModel));
		}
		Messenger.Default.Send(new EnterSubwizardMessage(steps, null, null));
	}

	public static void EditLipCurve()
	{
		SmileDesignModel instance = SmileDesignModel.Instance;
		if (instance != null && instance.SmileImage != null)
		{
			// Makes the smile image active and sends a single lip curve step. A smile part that
			// isn't an imported image sends nothing.
			instance.MarkAsActivePart(instance.SmileImage);
			List<Type> steps = new List<Type>();
			if (instance.ActiveFacePart.PartType != ToothPartType.ImportedImage)
			{
				return;
			}
			steps.Add(typeof(ImageDrawLipCurveViewModel));
			Messenger.Default.Send(new EnterSubwizardMessage(steps, null, null));
		}
	}

	public static async Task EnqueueFiles(IEnumerable<EnqueuedFile> files)
	{
		SmileDesignModel model = SmileDesignModel.Instance;
		// Loads each file now and queues the part with its file entry for
		// DequeueFirstToothPartIfAny; parts that fail to load are skipped. A null entry, or one
		// without FileInfo, ends the loop and leaves earlier parts queued. The critical-mode lock
		// is held through the whole loop.
		if (_enqueuedToothParts == null)
		{
			_enqueuedToothParts = new Queue<Tuple<ToothPart, EnqueuedFile>>();
		}
		using CriticalModeLock cml = new CriticalModeLock(loading: true);
		bool skipped = false;
		foreach (EnqueuedFile file in files)
		{
			if (file?.FileInfo == null)
			{
				return;
			}
			ToothPart toothPart = await LoadAsync(file.FileInfo.FullName);
			if (toothPart == null || toothPart.IsDisposedViewerObject)
			{
				continue;
			}
			if (toothPart is Image2DPart image2DPart)
			{
				DentalServices.ServiceRequestReason serviceRequestReason = new DentalServices.ServiceRequestReason("SmileCreator.SpawnPhotoIntegrationTaskForFiles");
				// The flag accumulates with |=, so once one image passes the cloud check, later
				// images in the same call also run the photo tasks.
				skipped |= await model.SmilePhotoService.IsCloudFeaturesEnabledAndEulaAccepted(image2DPart, null, false, MessageType.Notification, serviceRequestReason?.ToSessionEventString());
				if (model != null && skipped)
				{
					ErrorReporting.AddSessionEvent("SmileCreator.ImagesPagesViewModel.SpawnPhotoIntegrationTaskForFile");
					SolverenAppInfo.StatisticsLogUsage("SmileCreator.ImagesPagesViewModel.SpawnPhotoIntegrationTaskForFile");
					await SpawnPhotoIntegrationAndCheckPictureTask(image2DPart);
				}
			}
			_enqueuedToothParts.Enqueue(Tuple.Create(toothPart, file));
		}
	}

	public static async Task DequeueFirstToothPartIfAny(CancellationTokenSource cts)
	{
		// Takes one queued part per call. Smile- or retracted-typed images and face scans go
		// through their setters, which start registration, and dequeuing stops there. Any other
		// part is added as a plain face part and the next entry is taken at once. Example: a queue
		// of another image, a smile image, then a retracted image adds the first, sets the smile
		// and leaves the retracted one queued.
		if (_enqueuedToothParts == null || !_enqueuedToothParts.Any())
		{
			return;
		}
		SmileDesignModel model = SmileDesignModel.Instance;
		if (model == null)
		{
			return;
		}
		Tuple<ToothPart, EnqueuedFile> tuple = _enqueuedToothParts.Dequeue();
		ToothPart toothPart = tuple.Item1;
		EnqueuedFile enqueuedFile = tuple.Item2;
		bool isImportedImage = toothPart.PartType == ToothPartType.ImportedImage;
		bool isFaceScan = toothPart.PartType == ToothPartType.FaceScan;
		// An entry typed as smile or retracted that didn't load as an imported image falls through
		// to the face-scan or plain-part branch.
		if (enqueuedFile.LoadAsImageType == EnqueuedFile.ImageType.Smile && isImportedImage)
		{
			await SetSmileImage(toothPart as Image2DPart, cts);
		}
		else if (enqueuedFile.LoadAsImageType == EnqueuedFile.ImageType.Retracted && isImportedImage)
		{
			await SetRetractedImage(toothPart as Image2DPart, cts);
		}
		else if (isFaceScan)
		{
			await SetFaceScan(toothPart, cts.Token);
		}
		else
		{
			toothPart.NameOverrideForDisplay = Path.GetFileName(enqueuedFile.FileInfo.Name);
			model.AddFacePart(toothPart);
			await DequeueFirstToothPartIfAny(cts);
		}
	}

	internal bool AnyOpenDialogs()
	{
		// True only while a load dialog from LoadSmileImage or LoadRetractedImage is open; the
		// face scan dialog isn't tracked here.
		return _openFileDialog != null;
	}
}
