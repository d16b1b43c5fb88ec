/*
 * Keeps the main scene and a side-by-side preview scene in camera sync, and runs an adjust-image
 * mode in which two markers and left-button freeform moves reposition the registration image. It
 * also takes smile and retracted images from a file dialog or a camera and starts a registration
 * for each, and the Next button walks the registration-mode flags down to ApplyRegistration.
 * Further handlers drive the helper placement scheme, cycle through the tooth model library and
 * rebuild tooth models under a draw lock, and read a bridge's two static points from tooth mesh
 * data. _scene, _registrationImage, _imageRegistationMode and _UpdateToothModelsCallPendingFlag
 * are shared among these handlers. The rebuild clears that flag, so callers can tell whether a
 * selection change already did the work.
 */
using GalaSoft.MvvmLight.Helpers;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.FeatureDetection;
using DentalData.SmileDesign.VisualSetupLibrary;
using DentalProcessorControls.SecondaryViews;
using DentalProcessors;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Math = System.Math;
using Stackpanel = System.Windows.Controls.StackPanel;
using System.Windows.Media;
using Point = DentalBaseDotNet.Vec3;
using FrameworkElement = System.Windows.FrameworkElement;
using ApplicationSettings = DentalData.Config.ApplicationSettings;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls.SmileDesign
{
	/// <summary>
	/// Interaktionslogik für SmileDesignView.xaml
	/// </summary>
	public partial class SmileDesignView : UserControl, IDisposable, ICanDropFilesToMainWindow, IHotkeyHandler, SmileDesignInterface, INotifyPropertyChanged
	{
		/// <summary>
		/// Scheme driven by the start, step-back and skip handlers. While it is null, all three
		/// return without doing anything.
		/// </summary>
		private HelperPlacementScheme _helperPlacementScheme;

		/// <summary>
		/// Copies zoom and view matrix from the preview scene to the main scene, shifted along x by
		/// half the difference of the two frustum widths. Example: widths 120 and 100 give distance
		/// 20, so the main view is moved by +10. The mirror handler below applies -10. Because
		/// Math.Abs is used, the sign comes from which handler runs, not from which view is wider.
		/// </summary>
		private void SceneSecondary_OnViewerCameraChangedByUserInput(Viewer viewer)
		{
			if (_scene == null || _sideBySideViewPreview == null)
				return;

			_scene.ZoomFactor = _sideBySideViewPreview.SceneSecondary.ZoomFactor;

			float distance = Math.Abs(_scene.GetViewFrustumWidth() - _sideBySideViewPreview.SceneSecondary.GetViewFrustumWidth());

			var corr = Matrix4.Translation(new Vec3(distance * 0.5f, 0, 0));

			_scene.ViewMatrix = _sideBySideViewPreview.SceneSecondary.ViewMatrix * corr;
		}		
		/// <summary>
		/// Counterpart of the handler above, driven by the main scene. It pushes the camera to the
		/// preview with the opposite x shift, so either view can lead.
		/// </summary>
		private void _scene_OnViewerCameraChangedByUserInput(Viewer viewer)
		{
			if (_scene == null || _sideBySideViewPreview == null)
				return;

			_sideBySideViewPreview.SceneSecondary.ZoomFactor = _scene.ZoomFactor;

			float distance = Math.Abs(_scene.GetViewFrustumWidth() - _sideBySideViewPreview.SceneSecondary.GetViewFrustumWidth());

			var corr = Matrix4.Translation(new Vec3(-distance * 0.5f, 0, 0));

			_sideBySideViewPreview.SceneSecondary.ViewMatrix = _scene.ViewMatrix * corr;
		}
		/// <summary>
		/// Routes hover events from the preview into the shared hover logic, naming the preview
		/// scene as the source.
		/// </summary>
		private void OnMouseMoveOverObjectPreview(ViewerMouseEventArgs args)
		{
			OnMouseMovedOverObjectInScene(_sideBySideViewPreview.SceneSecondary, args);
		}

		/// <summary>
		/// Tears down the side-by-side preview in a fixed order: dispose the preview image, detach
		/// every handler on both scenes, leave the view, then drop the reference. Removing a C#
		/// event handler that was never added does nothing, so this is callable whatever was
		/// attached. _scene is dereferenced below without a null check.
		/// </summary>
		private void LeaveSideBySideViewPreview()
		{
			if (_sideBySideViewPreview == null)
				return;

			if (_sideBySideViewPreview.SceneSecondary == null)
				return;

			if (_previewImageSecondary != null)
			{
				_previewImageSecondary.Dispose();
				_previewImageSecondary = null;
			}

			_sideBySideViewPreview.SceneSecondary.OnMouseDownObject -= OnMouseDownObjectPreview;
			_sideBySideViewPreview.SceneSecondary.OnMouseMoveOverObject -= OnMouseMoveOverObjectPreview;
			_sideBySideViewPreview.SceneSecondary.OnMouseUpObject -= OnMouseUpObject;
			_sideBySideViewPreview.SceneSecondary.OnViewerCameraChangedByUserInput -= SceneSecondary_OnViewerCameraChangedByUserInput;
			_scene.OnViewerCameraChangedByUserInput -= _scene_OnViewerCameraChangedByUserInput;

			_sideBySideViewPreview.SceneSecondary.Resize -= SceneSecondary_ClientSizeChanged;
			_scene.Resize -= SceneSecondary_ClientSizeChanged;

			ViewManager.LeaveSideBySideView(_mainwindow, _sideBySideViewPreview);
			_sideBySideViewPreview = null;

			// Detaches a deferred init still waiting on Loaded, so it cannot run after the preview
			// is gone.
			if (delayPreviewInitAction != null)
			{
				Loaded -= delayPreviewInitAction;
				delayPreviewInitAction = null;
			}
		}

		/// <summary>
		/// Reacts only when the registration image itself was dragged directly. Objects moved along
		/// with another object pass a non-null third argument and are ignored.
		/// </summary>
		private void OnViewerFreeformMovementAdjustImage(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
		{
			if (vobjThatWasOriginallyMovedByMouseIfDifferent != null)
				return;

			if (_registrationImage != vobj)
				return;

			_registrationImage.UpdateAlignImageToViewMatrix();
		}

		/// <summary>
		/// Marker callback set in BeginAdjustImage. The image follows the two markers: space
		/// markers are rotated and scaled onto the plane markers, and bounds are recomputed. Then
		/// the depths of the image and both image markers are reset, and the image is realigned to
		/// the view.
		/// </summary>
		private void AdjustImageMarkerMoved(Marker marker, Matrix4 movement)
		{
			Image2DPart ri = _registrationImage;
			// Assigns the property to itself, which runs its setter again with the current
			// settings.
			_registrationImage.Viewer.FreeformSettings = _registrationImage.Viewer.FreeformSettings;
			RotateScaleSpaceMarkersToPlaneMarkers(_scene, _registrationImage, _registrationMarkersSpace, _registrationMarkersImage);
			CalculateBoundaries();
			SetImageDepth(ri, RegistrationImageDepth, true);
			SetMarkerObjectDepth(_registrationMarkersImage[0], HelperDepth, true);
			SetMarkerObjectDepth(_registrationMarkersImage[1], HelperDepth, true);
			ri.UpdateAlignImageToViewMatrix();
		}

		/// <summary>
		/// Hover callback for both adjust markers. It highlights on enter and clears the highlight
		/// on leave.
		/// </summary>
		private void HighlightAdjustMarker(Marker marker, bool onOff)
		{
			marker.Highlight = onOff;
		}

		/// <summary>
		/// Enters adjust-image mode. It needs _registrationImage to be set and both marker arrays
		/// to hold at least two entries. The image markers become visible, unhighlighted,
		/// mouse-pickable with a depth offset, and wired to the move and hover callbacks, while the
		/// space markers are hidden. The image itself gets ImageMove freeforming on the left
		/// button. CleanUpAdjustImageMode undoes the image-side part.
		/// </summary>
		private void BeginAdjustImage()
		{
			_adjustImageInitialViewAxisZ = _scene.ViewAxisZ;

			_registrationMarkersImage[0].Visible = true;
			_registrationMarkersImage[1].Visible = true;
			_registrationMarkersImage[0].Highlight = false;
			_registrationMarkersImage[1].Highlight = false;
			_registrationMarkersSpace[0].Visible = false;
			_registrationMarkersSpace[1].Visible = false;
			_registrationMarkersImage[0].MarkerObject.IsMouseCollider = MouseColliderState.MouseColliderManual;
			_registrationMarkersImage[1].MarkerObject.IsMouseCollider = MouseColliderState.MouseColliderManual;
			_registrationMarkersImage[0].SetMarkerMoved(AdjustImageMarkerMoved);
			_registrationMarkersImage[1].SetMarkerMoved(AdjustImageMarkerMoved);
			_registrationMarkersImage[0].SetMarkerHover(HighlightAdjustMarker);
			_registrationMarkersImage[1].SetMarkerHover(HighlightAdjustMarker);
			_registrationMarkersImage[0].MarkerObject.MouseColliderDepthOffset = RegistrationImageDepthOffset;
			_registrationMarkersImage[1].MarkerObject.MouseColliderDepthOffset = RegistrationImageDepthOffset;
			_registrationImage.FreeformingAllowed = true;
			_registrationImage.Viewer.OnViewerFreeformMovement += OnViewerFreeformMovementAdjustImage;
			_registrationImage.IsMouseCollider = MouseColliderState.MouseColliderManual;

			// Starts from defaults. It moves only the image rather than every selected object,
			// with movement fixed to the first object.
			FreeformSettings newSettings = FreeformSettings.GetDefaultSettings();
			newSettings.type = DentalBaseDotNet.FreeformType.ImageMove;
			newSettings.MoveRotateScaleAll = false;
			newSettings.FixedToFirstObject = true;

			_registrationImage.Viewer.FreeformSettings = newSettings;
			_registrationImage.Viewer.FreeformButtons = ViewerMouseButtons.ButtonLeft;
		}

		/// <summary>
		/// Cancel and apply both end the mode by the same cleanup. Nothing here reverts an
		/// adjustment on cancel.
		/// </summary>
		private void CancelAdjustImageMode()
		{
			CleanUpAdjustImageMode();
		}

		private void ApplyAdjustImageMode()
		{
			CleanUpAdjustImageMode();
		}

		/// <summary>
		/// When no registration image is set, it returns early, which also skips clearing
		/// registration points and leaving the registration side-by-side view.
		/// </summary>
		private void CleanUpAdjustImageMode()
		{
			if (_registrationImage == null)
				return;

			_registrationImage.FreeformingAllowed = false;
			_registrationImage.IsMouseCollider = MouseColliderState.MouseColliderManual;
			_registrationImage.Viewer.OnViewerFreeformMovement -= OnViewerFreeformMovementAdjustImage;
			_registrationImage.Viewer.FreeformButtons = ViewerMouseButtons.ButtonNothing;
			CleanUpRegistrationPoints();
			LeaveSideBySideViewRegistration();
		}


        /// <summary>
        /// Callback signature matches what LoadImageFormCamera receives. It replaces the current
        /// smile image with the new one and starts its registration. The steps run in this order:
        /// the old smile image is removed before the list refresh and before the new one is set.
        /// </summary>
        public void AddImportedSmileImage(Image2DPart image, Scene scene, Jaw jaw)
		{
			if (image == null)
				return;

			_forceManualRegistration = false;
			ImageList.SelectedItem = image;
            recentlyAddedImage = image;
			RemoveImage(_smileImage);
			UpdateImageList();
			SetSmileImage(image);
			_registrationImageWasLoaded = true;
            // Smile registration runs through SmileImage, Retracted and Clip. ViewAligned is added
            // only when the scene orientation is not yet locked. The literal 0 converts implicitly
            // to the enum in C#.
            BeginRegistration(image, RegistrationModes.SmileImage | RegistrationModes.Retracted | RegistrationModes.Clip | (SceneOrientationLocked(image) ? 0 : RegistrationModes.ViewAligned));
		}

		private void OnLoadSmileImageButtonClicked(object sender, RoutedEventArgs e)
		{
			// A cancelled dialog (null) or a disposed image stops here. Otherwise the image is
			// added to the scene first, and the scene copy is what gets registered.
			Image2DPart image = DentalData.SmileDesign.FeatureDetection.Image2DManager.LoadImage2DByDialog( ConfigBase.Translation["SmileDesignView.LoadSmileImageDialogTitle"], _scene, _jaw.ProjectDir);
			if (image == null || image.IsDisposedViewerObject)
				return;
			Image2DPart newimage = Image2DManager.AddImage2DToScene(_scene, _jaw, image, true);
			AddImportedSmileImage(newimage, _scene, _jaw);
		}

		private void OnTakeSmilePictureButtonClicked(object sender, RoutedEventArgs e)
		{
			DentalData.SmileDesign.FeatureDetection.Image2DManager.Instance.LoadImageFormCamera(_mainwindow, _scene, _jaw, _jaw.ProjectDir, _jaw.ProjectName, AddImportedSmileImage);
		}

		/// <summary>
		/// Same flow as the smile variant, but it replaces the retracted image and leaves Clip out
		/// of the starting mode.
		/// </summary>
		public void AddImportedRetractedImage(Image2DPart image, Scene scene, Jaw jaw)
		{
			if (image == null)
				return;

			_forceManualRegistration = false;
			ImageList.SelectedItem = image;
            recentlyAddedImage = image;
			RemoveImage(_retractedImage);
			UpdateImageList();
			SetRetractedImage(image);
			_registrationImageWasLoaded = true;
			BeginRegistration(image, RegistrationModes.SmileImage | RegistrationModes.Retracted | (SceneOrientationLocked(image) ? 0 : RegistrationModes.ViewAligned));
		}

		private void OnLoadRetractedImageButtonClicked(object sender, RoutedEventArgs e)
		{
			Image2DPart image = DentalData.SmileDesign.FeatureDetection.Image2DManager.LoadImage2DByDialog( ConfigBase.Translation["SmileDesignView.LoadRetractedImageDialogTitle"], _scene, _jaw.ProjectDir);
			if (image == null || image.IsDisposedViewerObject)
				return;
			Image2DPart newimage = Image2DManager.AddImage2DToScene(_scene, _jaw, image, true);
			AddImportedRetractedImage(newimage, _scene, _jaw);
		}

		private void OnTakeRetractedPictureButtonClicked(object sender, RoutedEventArgs e)
		{
			DentalData.SmileDesign.FeatureDetection.Image2DManager.Instance.LoadImageFormCamera(_mainwindow, _scene, _jaw, _jaw.ProjectDir, _jaw.ProjectName, AddImportedRetractedImage);
		}

		/// <summary>
		/// GetWindow returns null when the control is not hosted in a window. In that case nothing
		/// is closed.
		/// </summary>
		private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
		{
            Window w = Window.GetWindow(this);
            if (w != null)
				w.Close();
        }

        /// <summary>
        /// When at least one image is listed, it asks whether to leave. A result of 1 keeps the
        /// user here, and any other result closes. With an empty list it closes without asking.
        /// </summary>
        private void OnAbortButtonClicked(object sender, RoutedEventArgs e)
        {
            if(ImageList.Items.Count != 0)
            {
                List<MultiMessageBoxItemData> dataList = new List<MultiMessageBoxItemData>();

                dataList.Add(new MultiMessageBoxItemData(
                    ConfigBase.Translation["SmileDesign.CloseSmileDesignAndBackToCad.Title"],
                    ConfigBase.Translation["SmileDesign.CloseSmileDesignAndBackToCad"],
                    (ImageSource)ConfigBase.Icon["AcceptIcon"]));
                dataList.Add(new MultiMessageBoxItemData(
                    ConfigBase.Translation["SmileDesign.StayInSmileDesign.Title"],
                    ConfigBase.Translation["SmileDesign.StayInSmileDesign"],
                    (ImageSource)ConfigBase.Icon["Cancel.Icon"]));

                int result = MultiMessageBox.Show(ConfigBase.Translation["CloseSmileDesign"], "", null, dataList);
                if (result == 1)
                {
                    return;
                }
            }
            TerminateStartSmileDesignProcessor = false;
            OnCancelButtonClicked(sender, e);
        }

		private void OnLoadedImageRegistrationStepsBackButtonClicked(object sender, RoutedEventArgs e)
		{
			BackRegistration();
		}

		/// <summary>
		/// Walks the mode flags one step per click. Example: SmileImage|Retracted|Clip becomes
		/// Retracted|Clip, then Clip, and the next click applies. A start of Retracted|ViewAligned
		/// passes 0 on the second click, because only the Clip bit survives that mask.
		/// </summary>
		private void OnRegistrationStepsNextButtonClicked(object sender, RoutedEventArgs e)
		{
			if ((_imageRegistationMode & RegistrationModes.SmileImage) > 0)
			{
				ContinueRegistration(_imageRegistationMode & ~RegistrationModes.SmileImage);
				return;
			}
			
			if ((_imageRegistationMode & (RegistrationModes.Retracted|RegistrationModes.Display)) > 0)
            {
				ContinueRegistration(_imageRegistationMode & RegistrationModes.Clip);
				return;
            }

			// This is an equality test, so Clip combined with any other flag does not apply.
			if (_imageRegistationMode == RegistrationModes.Clip)
			{
				ApplyRegistration();
			}
		}

		/// <summary>
		/// Starts the scheme, passing the detection context only when the feature-detector setting
		/// is on. When both eye reference points are found, it zooms to the box around them scaled
		/// by 1.8. Otherwise it shows the whole retracted image, if there is one.
		/// </summary>
		private void StartHelperPlacementSchemeButtonClicked(object sender, RoutedEventArgs e)
		{
			if (_helperPlacementScheme == null)
				return;

            _helperPlacementScheme.Start(ApplicationSettings.SmileDesignUseFeatureDetector ? DetectionContext : null);

			var LeftEyePosition = _helperPlacementScheme.GetReferencePoint("Left Eye");
			var RightEyePosition = _helperPlacementScheme.GetReferencePoint("Right Eye");

            if (LeftEyePosition == Vec3.NaN || RightEyePosition == Vec3.NaN)
            {
                if(this._retractedImage != null)
                    _retractedImage.ZoomToImage(true);
            }
            else if (_scene != null)
            {
                var distance = LeftEyePosition.distanceTo(RightEyePosition);
                List<Vec3> _landmarks = new List<Vec3>() { LeftEyePosition, RightEyePosition };
                OBox3 view = new OBox3(_landmarks);
                view = view.GetScaled(1.8);
                _scene.ZoomToBox(view);
            }
		}

		/// <summary>
		/// Cancels the scheme before running the back-button logic, which receives null sender and
		/// args.
		/// </summary>
		private void OnHelperPlacementSchemeStepBackClicked(object sender, RoutedEventArgs e)
		{
			if (_helperPlacementScheme == null)
				return;

			_helperPlacementScheme.Cancel();

            backButtonHelperClicked(null, null);
		}

		/// <summary>
		/// Shows the whole retracted image, or else the smile image, then advances. When TryNext
		/// returns false, the scheme is cancelled.
		/// </summary>
		private void OnHelperPlacementSchemeStepSkipClicked(object sender, RoutedEventArgs e)
		{
			if (_helperPlacementScheme == null)
				return;

			if (_retractedImage != null)
				_retractedImage.ZoomToImage(true);
			else if (_smileImage != null)
				_smileImage.ZoomToImage(true);

			if (!_helperPlacementScheme.TryNext())
				_helperPlacementScheme.Cancel();
		}

		/// <summary>
		/// Decides whether a new registration may still realign the view. Both images loaded means
		/// locked. With one image loaded, registering that same image is unlocked. Otherwise it is
		/// locked unless the current mode has ViewAligned and the registration image is that loaded
		/// image. With no images it is unlocked.
		/// </summary>
		private bool SceneOrientationLocked(Image2DPart startingRegistrationWithThisImage = null)
		{
			if (_retractedImage != null)
			{
				if (_smileImage != null)
					return true;
				else if (startingRegistrationWithThisImage == _retractedImage)
					return false;
				else
					return (_imageRegistationMode & RegistrationModes.ViewAligned) != RegistrationModes.ViewAligned || _registrationImage != _retractedImage;
			}
			if (_smileImage != null) { 
				if (startingRegistrationWithThisImage == _smileImage)
					return false;
				else
					return (_imageRegistationMode & RegistrationModes.ViewAligned) != RegistrationModes.ViewAligned || _registrationImage != _smileImage;
			}
			return false;
		}
		
		/// <summary>
		/// True subtracts the artificial lip in the scene, false restores it.
		/// </summary>
		private void ActivateArtificialLipSubtraction (bool onOff)
		{
			if (onOff)
				_scene.SubtractArtificialLip();
			else
				_scene.ReStoreArtificialLip();
		}

		private void ProportionGuideSelectionChanged(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// True only when the objects of interest list exists and is not empty.
		/// </summary>
		private bool TeethPresent()
		{
			var lp = GetObjectsOfInterest();
			return lp != null && lp.Count != 0;
		}

		/// <summary>
		/// Acts only when the bridge models processor is in use, and never for full-denture or
		/// single-arch denture cases. A preplaced bridge, or a successful update from the
		/// proportion guide, enables the library controls and hides the warning. If the update
		/// fails, both are left as they were.
		/// </summary>
		private void PlaceLibraryTeeth()
		{
            if (usebridgeModelsProcessor)
            {
                if (_jaw != null && _jaw.IsFullDentureOrSingleArchDentureCase)
                    return;

                if (PreplacedBridgePresent())
                {
                    LibrarySelectionControls.IsEnabled = true;
                    BridgeModelNotDetectedWarning.Visibility = System.Windows.Visibility.Collapsed;

                    return;
                }
                else
                {
                    if (UpdateToothLibraryFromProportionGuide())
                    {
                        LibrarySelectionControls.IsEnabled = true;
                        BridgeModelNotDetectedWarning.Visibility = Visibility.Collapsed;
                    }
                }
            }
		}
		
		/// <summary>
		/// Rebuilds the tooth models. The library source is the current selection when a bridge is
		/// preplaced, otherwise the proportion guide. Each secondary-view object is re-added except
		/// the articulator model, frame and upper jaw. Drawing stays suppressed until the using
		/// block disposes its lock, even if an exception is thrown. It ends by clearing the pending
		/// flag that the next and previous handlers test.
		/// </summary>
		private void UpdateToothModels(bool updateVisualSetupAndToothpartPicking)
		{
			if (_scene == null)
				return;
			using (_scene.GetSuppressDrawLock())
			{
                RemoveEditFrames();
                ClearMeasurements();

                if (PreplacedBridgePresent())
                {
                    UpdateToothModelLibraryFromSelection();
                }
                else
                {
                    UpdateToothLibraryFromProportionGuide();
                }               

                var teeth = GetSecondaryViewObjectsOfInterest();
				foreach (var tp in teeth)
				{
					if (tp.PartType == ToothPartType.ToothPartArticulator_Articulator_Model || tp.PartType == ToothPartType.ToothPartArticulator_Frame || tp.PartType == ToothPartType.ToothPartArticulator_Upper_Jaw)
						continue;

                    AddToothPartToSmileDesignHandlerAndSecondaryViews(tp);

			

					// This runs inside the per-tooth loop, so stored outline states are reapplied
					// to each secondary view once for every added tooth.
					if (_secondaryViews != null)
					{
						for (int i = 0; i < _secondaryViews.Length; i++)
						{
							if (_secondaryViews[i] != null && _secondaryViewOutlineState.ContainsKey(_secondaryViews[i].SceneSecondary))
							{
								RenderEffectProvider.SetOutline(_secondaryViews[i].SceneSecondary, _secondaryViewOutlineState[_secondaryViews[i].SceneSecondary]);
							}
						}
					}
                    
                }

                if (ModelingTab.IsSelected)
					ActivateBasicPlacement(GetObjectsOfInterest());

				if (updateVisualSetupAndToothpartPicking)
					UpdateVisualSetupAndToothpartPicking(true);

				_UpdateToothModelsCallPendingFlag = false;
			}
		}

		/// <summary>
		/// Does nothing without undo/redo information. Otherwise it stores backup data for each of
		/// its parts.
		/// </summary>
		private void StoreAdditionalBackup()
		{
			if (m_UndoRedoInformation == null)
				return;

			foreach(ViewerObject vo in m_UndoRedoInformation.Parts)
			{
				vo.Backup_StoreData(false);
			}
		}

		/// <summary>
		/// Ignored while the suppression counter is above zero. It is also ignored when nothing was
		/// removed (such as a first selection) or nothing was added. Otherwise it rebuilds, then
		/// takes an extra backup.
		/// </summary>
		private void ModelLibrarySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ignoreModelLibrarySelectionChangedEventsLock > 0)
				return;

			if (e.RemovedItems.Count == 0)
				return;

			if (e.AddedItems.Count < 1)
				return;

			UpdateToothModels(true);
			_UpdateToothModelsCallPendingFlag = false;
            
            StoreAdditionalBackup();
            
        }

		private void UpdateVisualSetupAndToothpartPicking(bool enforceReapplySmileDesignMode)
		{
			var visualSetup = ModelingTabVisualSetupSelection.SelectedItem as VisualSetup;
			
			if(visualSetup != null)
				visualSetup.commit (_scene, _jaw, VisualSetupMetaInterpreter);

			ClearToothpartPicking();
			InitToothpartPicking();
			UpdateTeethOutlineColor();

			if (enforceReapplySmileDesignMode)
			{
				RenderEffectProvider.ReapplySmileDesignDrawMode();

				if (_scene != null)
					_scene.EnforceDrawNow();
			}
		}

		/// <summary>
		/// Steps to the next library entry, wrapping from the last to index 0 (with 3 items, 2
		/// becomes 0). The flag is set first, and UpdateToothModels clears it. So if changing
		/// SelectedIndex already led to a rebuild, the call at the end is skipped.
		/// </summary>
		private void NextToothModelClicked(object sender, RoutedEventArgs e)
		{
			_UpdateToothModelsCallPendingFlag = true;
            if (ModelLibrarySelection.SelectedIndex == ModelLibrarySelection.Items.Count-1)
            {
                ModelLibrarySelection.SelectedIndex = 0;
			}
			else
			{
                ModelLibrarySelection.SelectedIndex += 1;
			}

			if (_UpdateToothModelsCallPendingFlag == true)
				UpdateToothModels(true);
        }

		/// <summary>
		/// Mirror of the next handler: index 0 wraps to Count - 1, and the same pending-flag check
		/// avoids a second rebuild.
		/// </summary>
		private void PreviousToothModelClicked(object sender, RoutedEventArgs e)
		{
			_UpdateToothModelsCallPendingFlag = true;
            if (ModelLibrarySelection.SelectedIndex == 0)
            {
                ModelLibrarySelection.SelectedIndex = ModelLibrarySelection.Items.Count - 1;
			}
			else
			{
                ModelLibrarySelection.SelectedIndex -= 1;
			}

			if (_UpdateToothModelsCallPendingFlag == true)
				UpdateToothModels(true);
		}

		/// <summary>
		/// Acts only when Control is the sole modifier held, since the check is equality. A
		/// positive wheel delta moves to the next model, and zero or negative moves to the previous
		/// one.
		/// </summary>
		private void _scene_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control)
				return;

			if (e.Delta > 0)
			{
                NextToothModelClicked(null, null);
                return;
			}

            PreviousToothModelClicked(null, null);
        }
		/// <summary>
		/// WPF counterpart of the scene wheel handler. It marks the event handled so the wheel does
		/// nothing further once it has switched models.
		/// </summary>
		private void w_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control)
				return;

			if (e.Delta > 0)
			{
                NextToothModelClicked(null, null);
            }
			else
			{
                PreviousToothModelClicked(null, null);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Fallback used when mesh data lacks a static point. It asks the processor for a contact
        /// point with an unknown direction.
        /// </summary>
        private Vec3 GetFallBackBridgePoint(ToothPart tp)
        {
            return m_bridgeModelsProcessor.GetContactPoint(ToothDir.Unknown, tp);
        }

        /// <summary>
        /// method returns true only if both static points are available
        /// </summary>
        private bool RecoverBridgeModelPoints(out Vec3 staticPoint01, out Vec3 staticPoint02, out string staticPointType01, out string staticPointType02)
        {
            // Both points start as NaN and both types as empty, so any point not found below stays
            // NaN and makes the result false.
            staticPoint01 = Vec3.NaN;
            staticPoint02 = Vec3.NaN;
            staticPointType01 = "";
            staticPointType02 = "";
            bool pointsInMeshDataAvailable;
            int bridgeToothModelCounter = 0;
            

            // Only the first and last applicable teeth supply points, and teeth in between are
            // just counted. With teeth 11 to 13, tooth 11 gives point 01 and tooth 13 gives point
            // 02. With a single applicable tooth, that tooth is both first and last, so both
            // points come from it.
            foreach (Tooth t in m_bridgeModelsProcessor.ApplicableTeeth)
            {
                ToothPart tp = m_bridgeModelsProcessor.GetBridgeToothModel(t);

                // A tooth without a bridge model is skipped. If that tooth is the first or last
                // one, its point stays NaN.
                if (tp == null)
                    continue;

                if(t == m_bridgeModelsProcessor.ApplicableTeeth[0])
                {
                    // checks for meta information
                    pointsInMeshDataAvailable = tp.GetProcessorsUsed(m_bridgeModelsProcessor.GetType())
                                                && m_bridgeModelsProcessor.HasToothModelSpecificMetaData(tp);

                    // Without processor metadata and without the fallback setting, break ends the
                    // whole loop, so the last tooth is not read either.
                    if (!pointsInMeshDataAvailable && !ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                    {
                        break;
                    }

                    // If the first tooth's number is not above the last one's, it supplies point
                    // 01. Otherwise the order is reversed and it supplies point 02.
                    if(t.ToothNumber <= m_bridgeModelsProcessor.ApplicableTeeth[m_bridgeModelsProcessor.ApplicableTeeth.Count - 1].ToothNumber)
                    {
                        staticPoint01 = tp.GetMeshData_Point("StaticPoint01", true).GetValueOrDefault(Vec3.NaN);
                        staticPointType01 = tp.GetMeshData_String("LastStaticRegistrationPointType01");

                        // A missing point or an empty type is replaced by the fallback contact
                        // point, but only when the fallback setting is on.
                        if ((staticPoint01 == Vec3.NaN || staticPointType01 == "") && ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                        {
                            staticPoint01 = GetFallBackBridgePoint(tp);
                            staticPointType01 = "Static_Contact_Point_01";
                        }
                    }
                    else
                    {
                        staticPoint02 = tp.GetMeshData_Point("StaticPoint02", true).GetValueOrDefault(Vec3.NaN);
                        staticPointType02 = tp.GetMeshData_String("LastStaticRegistrationPointType02");

                        if (staticPoint02 == Vec3.NaN || staticPointType02 == "")
                        {
                            if (ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                            {
                                staticPoint02 = GetFallBackBridgePoint(tp);
                                staticPointType02 = "Static_Contact_Point_02";
                            }
                        }
                    }

                    // Read from the first tooth only. A stored value of 1 sets the flag, and any
                    // other value clears it.
                    m_bridgeModelsProcessor.IsDicomObjectClicked = tp.GetMeshData_Int("IsDicomObjectClicked") == 1 ? true : false;
                    double maxDistance = tp.GetMeshData_Double("MaximumAllowedDistance").GetValueOrDefault(Double.NaN);
                }

                // Same checks for the last tooth, with the roles swapped: a number not below the
                // first tooth's gives point 02, otherwise point 01.
                if(t == m_bridgeModelsProcessor.ApplicableTeeth[m_bridgeModelsProcessor.ApplicableTeeth.Count - 1])
                {
                    // checks for meta information
                    pointsInMeshDataAvailable = tp.GetProcessorsUsed(m_bridgeModelsProcessor.GetType())
                                                && m_bridgeModelsProcessor.HasToothModelSpecificMetaData(tp);

                    if (!pointsInMeshDataAvailable && !ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                    {
                        break;
                    }

                    if (t.ToothNumber >= m_bridgeModelsProcessor.ApplicableTeeth[0].ToothNumber)
                    {
                        staticPoint02 = tp.GetMeshData_Point("StaticPoint02", true).GetValueOrDefault(Vec3.NaN);
                        staticPointType02 = tp.GetMeshData_String("LastStaticRegistrationPointType02");

                        if (staticPoint02 == Vec3.NaN || staticPointType02 == "")
                        {
                            if (ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                            {
                                staticPoint02 = GetFallBackBridgePoint(tp);
                                staticPointType02 = "Static_Contact_Point_02";
                            }
                        }
                    }
                    else
                    {
                        staticPoint01 = tp.GetMeshData_Point("StaticPoint01", true).GetValueOrDefault(Vec3.NaN);
                        staticPointType01 = tp.GetMeshData_String("LastStaticRegistrationPointType01");

                        if (staticPoint01 == Vec3.NaN || staticPointType01 == "")
                        {
                            if (ApplicationSettings.SmileDesignUseFallbackBridgePoints)
                            {
                                staticPoint01 = GetFallBackBridgePoint(tp);
                                staticPointType01 = "Static_Contact_Point_01";
                            }
                        }
                    }

                }

                bridgeToothModelCounter++;
            }
            return (staticPoint01 != Vec3.NaN && staticPoint02 != Vec3.NaN);
        }
    }
}
