/*
 * Handles the image tab of the smile design view, switching between its workflow tabs, and the
 * image registration steps. The image actions change the smile and retracted image roles, remove
 * images from the jaw and the scene, and move or rotate the current image with two sphere markers.
 * TabSelected runs on each tab change. It turns off the other tabs' modes, commits a named visual
 * setup, sets the state and help keyword, and then stores the state. Registration keeps its own
 * state in _imageRegistationMode and _registrationImage. BeginRegistration only starts when the
 * mode is Off, ContinueRegistration moves between steps, and ApplyRegistration finishes and resets
 * the mode to Off, which lets a following registration start.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.VisualSetupLibrary;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using AForge.Video.DirectShow;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using System.Windows.Documents;
using System.Windows.Media.Media3D;

namespace DentalProcessorControls.SmileDesign
{
    /// <summary>
    /// Interaction logic for SmileDesignView.xaml
    /// </summary>
    public partial class SmileDesignView : UserControl, IDisposable, ICanDropFilesToMainWindow, IHotkeyHandler, SmileDesignInterface, INotifyPropertyChanged
    {


        /// <summary>
        /// Selecting the image that is already the retracted one clears that role; selecting any
        /// other image gives it the role.
        /// </summary>
        private void SelectRetractedImage(object sender, RoutedEventArgs e)
        {
            Image2DPart image = ImageList.SelectedItem as Image2DPart;
            if (image == null)
                return;
            if(image==_retractedImage)
                SetRetractedImage(null);
            else
                SetRetractedImage(image);
            // Keeps the smile toggle in step with the roles, because changing the retracted role
            // can also change what CurrentImage returns.
            SmileImageToggleButton.IsChecked=(_smileImage==CurrentImage());
        }
        /// <summary>
        /// Clears the smile and retracted roles before removing the part, so neither role still
        /// points to an image that has left the jaw and the scene.
        /// </summary>
        private void RemoveImage(Image2DPart image)
        {
            if (image == null)
                return;
            if(image==_smileImage)
                SetSmileImage(null);
            if(image==_retractedImage)
                SetRetractedImage(null);
            _jaw.AllParts.Remove(image);
            _scene.RemoveObject(image);
            UpdateImageList();
        }
        private void RemoveImage(object sender, RoutedEventArgs e)
        {
            RemoveImage(ImageList.SelectedItem as Image2DPart);
        }
        private void SyncImageOrientation(Viewer viewer)
        {
            Image2DPart image = CurrentImage();
            if (image == null)
                return;
            // Combines the stored orientation matrix with the inverse of the current screen
            // matrix, so the image is placed relative to how the scene is viewed now.
            image.MatrixToWorld = _syncImageOrientationMatrix*_scene.ScreenMatrix.Inverse();
            // Resets every secondary view to its reset orientation as well, so those views match
            // the new image orientation.
            for(int i=0;i<_secondaryViews.Length;++i)
                _secondaryViews[i].SceneSecondary.ViewMatrix=GetSecondaryViewResetOrientation(i,true);
            // Boundaries are recalculated before the depth is set, the same order AlignImageToView
            // uses.
            CalculateBoundaries();
            SetImageDepth(image,RegistrationImageDepth);
        }

        private void AlignImageToView(object sender, RoutedEventArgs e)
        {
        }

        private void LockViewOrientationCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            
            if(LockViewOrientationCheckBox.IsChecked==true)
                LockViewRotation();
            else
                UnlockViewRotation();
        }

        /// <summary>
        /// When the checkbox is cleared, every object of interest is made visible again in each
        /// secondary view. When it is set, no visibility is changed here.
        /// </summary>
        private void AutoHideViewObstructionsCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            if (_secondaryViews == null)
                return;
            //we always show the main object, even if that might be hidden normally by the processor.
            List<ToothPart> genuineObjectsOfInterest=GetSecondaryViewObjectsOfInterest();
            foreach (SecondarySceneViewControl secCtrl in _secondaryViews)
            {
                if (AutoHideViewObstructionsCheckBox.IsChecked!=true)//if visible, then show again
                {
                    foreach (ToothPart tp in genuineObjectsOfInterest)
                    {
                        ViewerObject obj = secCtrl.GetSecondary(tp);
                        // Skips objects that have no counterpart in this secondary view.
                        if (obj == null)
                            continue;
                        obj.Visible = true;
                    }
                }
                // Each secondary view gets a redraw request, whether or not anything changed in
                // it.
                secCtrl.SceneSecondary.EnforceDrawSoon();
            }
        }

        /// <summary>
        /// Dragging the centre marker applies the same movement to the image and to the rotate
        /// marker. The rotate handle keeps its offset from the centre, so later rotate and scale
        /// drags still measure from the right place.
        /// </summary>
        private void AdjustImageCenterMoved(Marker marker, Matrix4 movement)
        {
            Image2DPart image = CurrentImage();
            image.MatrixToWorld *= movement;
            _adjustImageMarkerRotate.MatrixToWorld *= movement;
            image.UpdateAlignImageToViewMatrix();
        }


        /// <summary>
        /// Turns a drag of the rotate marker into a rotation and a uniform scale of the image about
        /// the centre marker. Both are measured in screen space around the centre.
        /// </summary>
        private void AdjustImageRotationMoved(Marker marker, Matrix4 movement)
        {
            Image2DPart image = CurrentImage();
            Vec3 center=_scene.ScreenMatrix * _adjustImageMarkerMove.Location;
            // The marker matrix already includes this drag, so multiplying by the inverse movement
            // gives its previous matrix. Row 3 of that matrix is read as the previous position.
            Vec3 oldPos=_scene.ScreenMatrix * (_adjustImageMarkerRotate.MatrixToWorld * movement.Inverse()).GetRow3(3);
            Vec3 newPos=_scene.ScreenMatrix * _adjustImageMarkerRotate.Location;
            Vec3 oldDiff = oldPos - center;
            Vec3 newDiff = newPos - center;
            // Worked example: an old offset of (300,0) and a new offset of (0,600) give
            // atan2(600,0) minus atan2(0,300), which is π/2. The scale ratio below is then 600/300
            // = 2.
            double angle=Math.Atan2(newDiff.y,newDiff.x)-Math.Atan2(oldDiff.y,oldDiff.x);
            Matrix4 rot=Matrix4.Rotation(_scene.ViewAxisZ,angle);     
            // Moves the centre marker to the origin, rotates about the view's Z axis, scales by
            // the ratio of the new offset length to the old one, and moves back. The centre point
            // itself stays fixed.
            image.MatrixToWorld=image.MatrixToWorld*Matrix4.Translation(-_adjustImageMarkerMove.Location) *rot*Matrix4.Scaling(newDiff.Length / oldDiff.Length)* Matrix4.Translation(_adjustImageMarkerMove.Location);
            image.UpdateAlignImageToViewMatrix();
        }

        /// <summary>
        /// Creates the move marker and the rotate/scale marker, each coloured from the config and
        /// wired to its drag callback.
        /// </summary>
        private void InitAdjustImage(Vec3 point, Vec3 point2)
        {
            _adjustImageMarkerMove = new SphereMarker(_scene, point, Config.ColorParams.GetColorDefinition("SmileDesign.AdjustImage.MoveControl").TypeColor, AdjustImageCenterMoved, null, null, null);
            if (point2 == Vec3.NaN)
                point2 = _scene.ScreenMatrix.Inverse() * (_scene.ScreenMatrix * (point) + new Vec3(300, 0, 0));
            _adjustImageMarkerRotate = new SphereMarker(_scene, point2, Config.ColorParams.GetColorDefinition("SmileDesign.AdjustImage.RotateScaleControl").TypeColor, AdjustImageRotationMoved, null, null, null);
        }
        /// <summary>
        /// Disposes each marker and sets it to null, so a second call does nothing;
        /// AdjustImageClicked relies on this by calling it first every time.
        /// </summary>
        private void DeinitAdjustImage()
        {
            if (_adjustImageMarkerMove != null)
            {
                _adjustImageMarkerMove.Dispose();
                _adjustImageMarkerMove = null;
            }
            if (_adjustImageMarkerRotate != null)
            {
                _adjustImageMarkerRotate.Dispose();
                _adjustImageMarkerRotate = null;
            }
        }
        /// <summary>
        /// Clears the old markers and any registration before switching. Checking the button makes
        /// the current image and its children 70 % opaque and visible at registration depth, so the
        /// model shows through. Unchecking restores full opacity, places the images again and shows
        /// the tab hint.
        /// </summary>
        private void AdjustImageClicked(object sender, RoutedEventArgs e)
        {
            DeinitAdjustImage();
            DisableAllImageTabModes(AdjustImageButton);
            if (AdjustImageButton.IsChecked==true)
            {
                Image2DPart image = CurrentImage();
                image.Opacity =0.7;
                image.Visible = true;
                SetImageDepth(image, RegistrationImageDepth);
                image.ChildObjects.ForEach((child) => { child.Opacity = 0.7; child.Visible = true; });
                HintText = "SmileDesignView.Hint.AdjustImage";
                HintTextAlignment = TextAlignment.Left;
            }
            else
            {
                Image2DPart image = CurrentImage();
                image.Opacity= 1.0;
                image.ChildObjects.ForEach((child) => { child.Opacity = 1.0; });
                PlaceImages();
                DisplayTabHint();
            }
        }
        private void ShowLipCurveButtonClicked(object sender, RoutedEventArgs e)
        {
            if (_lipCurve == null)
                return;
            _lipCurve.Visible = ShowLipCurveButton.IsChecked == true;
        }
        /// <summary>
        /// Keeps the button in step when the lip curve's visibility changes elsewhere. It writes
        /// only when the two differ, so the click handler and this callback do not keep setting
        /// each other.
        /// </summary>
        private void LipCurveVisiblityChanged(ViewerObject vo)
        {
            if (_lipCurve == null)
                return;
            if(_lipCurve.Visible!=ShowLipCurveButton.IsChecked)
                ShowLipCurveButton.IsChecked=_lipCurve.Visible;
        }
        private void SyncSceondaryViewVisibilityCheckBoxChanged(object sender, RoutedEventArgs e)
        {
        }
        private void Finish(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Cancels any registration in progress. This is all the image tab has to turn off.
        /// </summary>
        private void DisableAllImageTabModes(object exceptForControl =null)
        {
            CancelRegistration(true);
        }
        private void DisableAllHelperTabModes()
        {
            DisableAllEditModes();
            ModifyHelpersEnable(false);
        }
        private void DisableAllModelingTabModes()
        {
            DisableAllEditModes();
        }
        private void DisableAllPreviewTabModes()
        {
        }
        /// <summary>
        /// Turns off every tab's modes. It then resets the freeform settings used by the modeling
        /// tab, but only if a scene exists.
        /// </summary>
        private void DisableAllModes()
        {
            DisableAllImageTabModes();
            DisableAllHelperTabModes();
            DisableAllModelingTabModes();
            DisableAllPreviewTabModes();
            if(_scene!=null)
                _scene.FreeformSettingsResetAll();//for modeling tab
        }

        /// <summary>
        /// Ignores selection changes that bubble up from nested selectors, and any change that
        /// arrives before the control is initialized.
        /// </summary>
        private void TabSelected(object sender, SelectionChangedEventArgs e)
        {
            if ((e.Source != Tabs)||(!this.IsInitialized))
                return;
            if (e.RemovedItems.Count > 0)
            {
                // Leaving modeling ends modeling and locks the view orientation again. Leaving
                // preview closes the before/after popup and turns off clipping.
                if (e.RemovedItems[0] == ModelingTab)
                {
                    EndModeling();
                    if (LockViewOrientationCheckBox != null)
                    {
                        LockViewOrientationCheckBox.IsChecked = true;
                    }
                }
                else if (e.RemovedItems[0] == PreviewTab)
                {
                    beforeAfterPopup.IsOpen = false;
                    IsClippingEffectActive = false;
                }
            }
            // The scroll handlers are always detached here and attached again only in the modeling
            // branch. This way they are active only while modeling is shown.
            ModelingTab_IntScrollEvents(false);
            // Each branch turns off the other tabs' modes, commits its own named visual setup, and
            // sets the heading, the state and the help keyword.
            if (ImageTab.IsSelected)
            {
                ClearMeasurements();
                LeaveSideBySideViewPreview();
                RemoveSecondaryViewsFromMainWindow();
                DisableAllHelperTabModes();
                DisableAllModelingTabModes();
                DisableAllPreviewTabModes();
                _visualSetupLibrary.CommitSetupIfExists("SmileDesign.ImageTab", _scene, _jaw, VisualSetupMetaInterpreter);
                AlternateTabHeading.Text = ImageTab.Header as string;
                CurrentSmileDesignState = SmileDesignState.Image;
                onlineHelpButton.Keyword = "SmileDesignView.Image.OnlineHelp";
            }
            else if (HelperTab.IsSelected)
            {
                ClearMeasurements();
                LeaveSideBySideViewPreview();
                RemoveSecondaryViewsFromMainWindow();
                DisableAllImageTabModes();
                DisableAllModelingTabModes();
                DisableAllPreviewTabModes();

                ShowLipCurveButton.IsEnabled = _lipCurve != null;
                if (_lipCurve != null)
                {
                    ShowLipCurveButton.IsChecked = _lipCurve.Visible;
                }
                orientationLocked.IsChecked = false;

                ModifyHelpersEnable(true);
                MakeHelpersVisible();
                // A separate setup is used when no retracted image exists.
                if (_retractedImage != null) {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.HelperTab", _scene, _jaw, VisualSetupMetaInterpreter);
                } else {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.HelperTab.NoRetracted", _scene, _jaw, VisualSetupMetaInterpreter);
                }
                AlternateTabHeading.Text = this.HelperTab.Header as string;
                // Open helper tools if helpers present on scene
                bool isHelperPresent = false;
                // The type check uses exact GetType equality, so subclasses of these five helper
                // types do not count as present helpers.
                foreach (var tp in _jaw.AllPartsOfType(ToothPartType.Helper))
                {
                    if (tp.GetType() == typeof(HelperCurve) ||
                        tp.GetType() == typeof(HelperPlaneFree) ||
                        tp.GetType() == typeof(HelperPlaneHorizontal) ||
                        tp.GetType() == typeof(HelperPlaneVertical) ||
                        tp.GetType() == typeof(HelperProportionGuide))
                    {
                        isHelperPresent = true;
                        break;
                    }
                }

                // If helpers exist, the tools panel may be expanded, depending on a setting. If
                // none exist, the placement scheme may start, depending on another setting; it is
                // called with null sender and args.
                if (isHelperPresent)
                {
                    if (Config.ApplicationSettings.SmileDesignOpenHelperToolsIfLinesPresent)
                    {
                        this.HelperTabExpander.IsExpanded = true;
                    }
                }
                else
                {
                    if (Config.ApplicationSettings.SmileDesignEnterHelperScheme)
                    {
                        StartHelperPlacementSchemeButtonClicked(null, null);
                    }
                }

                CurrentSmileDesignState = SmileDesignState.Helper;
                UpdateTeethOutlineColor();
                onlineHelpButton.Keyword = "SmileDesignView.Helper.OnlineHelp";
            }
            else if (LibrarySelectionTab.IsSelected)
            {
                ClearMeasurements();
                LeaveSideBySideViewPreview();
                RemoveSecondaryViewsFromMainWindow();
                DisableAllImageTabModes();
                DisableAllModelingTabModes();
                DisableAllPreviewTabModes();

                if (_retractedImage != null)
                {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.LibrarySelection", _scene, _jaw, VisualSetupMetaInterpreter);
                }
                else
                {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.LibrarySelection.NoRetracted", _scene, _jaw, VisualSetupMetaInterpreter);
                }
                AlternateTabHeading.Text = this.LibrarySelectionTab.Header as string;
                CurrentSmileDesignState = SmileDesignState.Library;
                onlineHelpButton.Keyword = "SmileDesignView.Library.OnlineHelp";
            }
            else if (ModelingTab.IsSelected)
            {
                LeaveSideBySideViewPreview();
                // Library teeth are placed first when the jaw has none, so modeling always has
                // teeth to work on.
                if (!TeethPresent())
                {
                    PlaceLibraryTeeth();
                }
                // The Deinit and SecondaryViews setups are committed first. The transformations
                // are then updated before the secondary views are added to the main window.
                using (new HourGlassHolder())
                {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.Deinit", _scene, _jaw, VisualSetupMetaInterpreter);
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.SecondaryViews", _scene, _jaw, VisualSetupMetaInterpreter);
                    UpdateSecondrayViewTransformations();
                    AddViewsToMainWindow();
                }
                DisableAllImageTabModes();
                DisableAllHelperTabModes();
                DisableAllPreviewTabModes();

                SetStartFreeformButtonState();
                pickToothparts.IsChecked = true;
                basicPlacement.IsChecked = true;

                // Picking is cleared before it is set up again, so the old picking state is
                // dropped.
                ClearToothpartPicking();
                InitToothpartPicking();
                if (_retractedImage != null)
                {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.ModelingTab", _scene, _jaw, VisualSetupMetaInterpreter);
                }
                else
                {
                    _visualSetupLibrary.CommitSetupIfExists("SmileDesign.ModelingTab.NoRetracted", _scene, _jaw, VisualSetupMetaInterpreter);
                }


                // The setup chosen in the modeling combo box is committed after the tab's own
                // setup.
                VisualSetup selectedSetup = ModelingTabVisualSetupSelection.SelectedItem as VisualSetup;
                if (selectedSetup != null)
                    selectedSetup.commit(_scene, _jaw, VisualSetupMetaInterpreter);

                AlternateTabHeading.Text = this.ModelingTab.Header as string;
                ModelingTab_IntScrollEvents(true);
                CurrentSmileDesignState = SmileDesignState.Modeling;
                onlineHelpButton.Keyword = "SmileDesignView.Modeling.OnlineHelp";
                // Afterwards the combo box is switched to the setup named "Outline", if one
                // exists.
                foreach (VisualSetup vSetup in ModelingTabVisualSetupSelection.Items)
                {
                    if (vSetup.Name == "Outline")
                    {
                        ModelingTabVisualSetupSelection.SelectedItem = vSetup;
                        break;
                    }
                }
                BeginModeling();
            }
            else if (PreviewTab.IsSelected)
            {
                // Preview uses the side-by-side view only when the before/after slider is turned
                // off. It shows the smile image, or the retracted image when there is no smile
                // image.
                showColorSelectionTip = false;
                ClearMeasurements();
                RemoveSecondaryViewsFromMainWindow();
                DisableAllImageTabModes();
                DisableAllHelperTabModes();
                DisableAllModelingTabModes();

                if (!Config.ApplicationSettings.SmileDesignBeforeAfterSliderEnabled)
                {
                    EnterPreviewSideBySideView(_smileImage == null ? _retractedImage : _smileImage);
                }    
                UpdatePickerColors();
                if (_visualSetupLibrary != null)
                {
                    VisualSetup prevSetup = _visualSetupLibrary.GetSetupByAttribute("SmileDesignColorPreview");
                    
                    if (prevSetup != null)
                    {
                        // Commits directly when the colour preview setup is already selected,
                        // because assigning the item that is already selected raises no selection
                        // change.
                        if (PreviewTabVisualSetupSelection.SelectedItem == prevSetup)
                        {
                            prevSetup.commit(_scene, _jaw, VisualSetupMetaInterpreter);
                        }
                        else
                        {
                            PreviewTabVisualSetupSelection.SelectedItem = _visualSetupLibrary.GetSetupByAttribute("SmileDesignColorPreview");
                            
                        }
                    }
                }
                AlternateTabHeading.Text = this.PreviewTab.Header as string;
                // The colour slider starts at the x tint of the smile image, then of the retracted
                // image, and at 1.0 when there is neither.
                if (_smileImage != null)
                {
                    imageColorSlider.Value = _smileImage.Tint.x;
                }
                else if (_retractedImage != null)
                {
                    imageColorSlider.Value = _retractedImage.Tint.x;
                }
                else
                {
                    imageColorSlider.Value = 1.0;
                }

                CurrentSmileDesignState = SmileDesignState.Preview;
                onlineHelpButton.Keyword = "SmileDesignView.Preview.OnlineHelp";

                // The before/after popup and clipping are turned on last, after the colour setup
                // and the slider have been set.
                if (Config.ApplicationSettings.SmileDesignBeforeAfterSliderEnabled)
                {
                    beforeAfterPopup.IsOpen = true;
                    IsClippingEffectActive = true;
                    UpdateBeforeAfterClipping();
                }
            }
            // Runs after every branch, and also when no known tab is selected.
            UpdateTabObjectVisulaisation(false);
            DisplayTabHint();
            StoreSmileDesignState();
        }

        /// <summary>
        /// Index 0 stays identity. Index 1 flips the view from above or below, depending on which
        /// arches have teeth. Index 2 always turns 90° about Y.
        /// </summary>
        private void UpdateSecondrayViewTransformations()
        {
            if (SecondaryViewTransformations == null)
            {
                // The array is created once, with all three entries set to identity.
                SecondaryViewTransformations = new Matrix4[3];
                for (int i = 0; i < 3; i++)
                {
                    SecondaryViewTransformations[i] = Matrix4.Identity;
                }
            }
            List<ToothPart> objectsOfInterest = GetObjectsOfInterestModifiedByCorrectPlacementProcessor();
            int lowerCount = 0;
            int upperCount = 0;
            if (objectsOfInterest.Count == 0)
            {
                // With no objects of interest, the arch counts come from the applicable teeth of
                // one processor. This is skipped for full-denture or single-arch denture cases.
                if (!_jaw.IsFullDentureOrSingleArchDentureCase)
                {
                    IProcessor processor = null;

                    // The tooth library processor is used unless the bridge models flag is set or
                    // the library processor is null. In those cases the bridge models processor is
                    // used.
                    if (!usebridgeModelsProcessor && m_toothLibraryProcessor != null)
                    {
                        processor = m_toothLibraryProcessor;
                    }
                    else
                    {
                        processor = m_bridgeModelsProcessor;
                    }

                    if (processor != null)
                    {
                        foreach (Tooth tooth in processor.ApplicableTeeth)
                        {
                            // A tooth counts as lower when it is marked lower or not marked upper.
                            // A tooth with neither flag therefore counts as lower.
                            if (tooth.IsLower == true || tooth.IsUpper == false)
                                lowerCount += 1;
                            else
                                upperCount += 1;
                        }
                    }
                }
            }
            else
            {
                lowerCount = objectsOfInterest.Where(x => x.Tooth.IsLower == true).Count();
                upperCount = objectsOfInterest.Where(x => x.Tooth.IsUpper == true).Count();
            }
            // Worked example: 3 lower and 0 upper gives +π/2. 3 lower and 1 upper gives −π/2, and
            // so does 0 and 0, because only a case with lower teeth alone takes the first branch.
            if (lowerCount > 0 && upperCount == 0)
            {
                // only lower jaw
                SecondaryViewTransformations[1] = Matrix4.Rotation(Vec3.AxisX, Math.PI / 2.0);
            }
            else
            {
                //Some upper teeth, display anyway
                SecondaryViewTransformations[1] = Matrix4.Rotation(Vec3.AxisX, -Math.PI / 2.0);
            }
            SecondaryViewTransformations[2] = Matrix4.Rotation(Vec3.AxisY, Math.PI / 2.0);
        }

        private void SetStartFreeformButtonState()
        {
            // A temporary processor is given the jaw's teeth only to find out whether any tooth
            // qualifies. It is disposed right after.
            FreeformProcessor proc = new FreeformProcessor();
            proc.Teeth = _jaw.Teeth;
            StartFreeformButton.IsEnabled = (proc.ApplicableTeeth.Count > 0);
            proc.Dispose();
        }

        private void MakeHelpersVisible()
        {
            foreach (var helper in Helpers)
            {
                helper.Visible = true;
            }
        }

        private void SetFOVWindowVisibility(Visibility v)
        {
        }

        /// <summary>
        /// Each handler is removed before it may be added again. Repeated calls therefore never
        /// attach it twice, and passing false detaches it from the window, the main window and the
        /// scene.
        /// </summary>
        private void ModelingTab_IntScrollEvents(bool attachElesDetach)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(w_PreviewMouseWheel);
                if (attachElesDetach)
                    window.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(w_PreviewMouseWheel);
            }
            //Focus goes to the main window in freeform, im ModelingTab. cannot aquire focus only by mouse. thus i attach mousehweel callback to mainwindow, and to other visual elements cause me this mess...
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewMouseWheel -= new System.Windows.Input.MouseWheelEventHandler(w_PreviewMouseWheel);
                if (attachElesDetach)
                    Application.Current.MainWindow.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(w_PreviewMouseWheel);
            }
            if (_scene != null)
            {
                _scene.MouseWheel -= _scene_MouseWheel;
                if (attachElesDetach)
                {
                    _scene.MouseWheel += _scene_MouseWheel;
                }
            }
        }


        /// <summary>
        /// Does nothing before the control is loaded. Only the image, helper and modeling tabs set
        /// text; other tabs keep the previous hint.
        /// </summary>
        private void DisplayTabHint()
        {
            if (!this.IsLoaded)
                return;
            if (ImageTab.IsSelected)
            {
                HintText = "SmileDesignView.Hint.Images";
            }
            if (HelperTab.IsSelected)
            {
                HintText = "SmileDesignView.Hint.Helpers";
            }
            if (ModelingTab.IsSelected)
            {
                HintText = "SmileDesignView.Hint.Modeling";
            }
            HintTextAlignment = TextAlignment.Left;
        }
        private void UpdateTabObjectVisulaisation(bool startup = false)
        {
        }


        private void AlignImageToView(Viewer viewer, Image2DPart image,AlignImageToViewZ zPlacement, double zShift = 0.0)
        {
            CalculateBoundaries();
            // InfrontOfVisible uses the registration depth and BehindVisible uses the retracted
            // image depth. Any other value leaves the depth unchanged after the boundaries are
            // recalculated.
            switch (zPlacement)
            {
                case AlignImageToViewZ.InfrontOfVisible:
                    SetImageDepth(image, RegistrationImageDepth);
                    break;
                case AlignImageToViewZ.BehindVisible:
                    SetImageDepth(image, RetractedImageDepth);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false and changes nothing while another registration is active. The requested
        /// flags are stored as both the current and the initial mode.
        /// </summary>
        private bool BeginRegistration(Image2DPart image, RegistrationModes modes)
        {
            if (_imageRegistationMode != RegistrationModes.Off)
                return false;
            _imageRegistationMode = _initialImageRegistationMode = modes;
            _registrationImage = image;
            RotateImageButtons.Visibility = Visibility.Visible;
            // The Points flag takes precedence. Without it, ViewAligned starts align-to-view mode,
            // and a mode that is exactly Clip goes straight on to clip mode.
            if ((modes&RegistrationModes.Points)==RegistrationModes.Points)
            {
                BeginPointsRegistration(image);
            }
            else
            {
                if ((modes & RegistrationModes.ViewAligned) == RegistrationModes.ViewAligned)
                {
                    BeginAlignImageToViewMode(image);
                }else if (modes == RegistrationModes.Clip)
                {
                    ContinueRegistration(modes);
                }
                UpdateRegistrationControls();
            }
            
            return true;
        }

        private void ContinueRegistration(RegistrationModes modes)
        {
            // Stores the orientation when a step that was active is being dropped. Worked example:
            // the current mode Points|Adjust and the new mode Adjust give a Points bit of 1
            // against 0, so the orientation is stored.
            if (((_imageRegistationMode & RegistrationModes.Points) > (modes & RegistrationModes.Points))
                || ((_imageRegistationMode & RegistrationModes.ViewAligned) > (modes & RegistrationModes.ViewAligned)))
            {
                StoreRegisteredOrientation();
            }
            // Off finishes the registration. If both images exist and either is not aligned to the
            // geometry, registration then starts on the image that is not selected.
            if (modes == RegistrationModes.Off)
            {
                ApplyRegistration();
                adjustLipCurve.IsEnabled = CheckIfAdjustLipCurveButtonShouldBeActive();
                if ((_smileImage != null) && (_retractedImage != null) && ((_smileImage.AlignedToGeometry == false) || (_retractedImage.AlignedToGeometry == false)))
                {
                    if (_smileImage == ImageList.SelectedItem)
                    {
                        // ApplyRegistration has set the mode back to Off by this point, so this
                        // call can start. If ApplyClipMode fails, the mode is still set and the
                        // call returns false.
                        BeginRegistration(_retractedImage, RegistrationModes.Points | RegistrationModes.Adjust);
                    }
                    else
                    {
                        BeginRegistration(_smileImage, RegistrationModes.Points | RegistrationModes.Adjust);
                    }
                    RotateImageButtons.Visibility = Visibility.Visible;
                }
            }
            else if ((_imageRegistationMode & RegistrationModes.Points) > 0 && (modes&RegistrationModes.Points)==0)
            {
                FinishPointsRegistration();
                BeginAdjustImage();
                CleanUpPointsRegistration();
                AlignImageToView(_scene, _registrationImage, AlignImageToViewZ.InfrontOfVisible);
                _registrationImage.SetOpacity(0.6);
                if ((modes & RegistrationModes.ViewAligned) == RegistrationModes.ViewAligned)
                {
                    BeginAlignImageToViewMode(_registrationImage);
                }
                UpdateRegistrationControls();
            }
            else if (modes==RegistrationModes.Clip)
            {
                // Before clipping starts, the align and adjust steps are applied.
                ApplyAlignImageToViewMode();
                ApplyAdjustImageMode();
                BeginClipImageMode(_registrationImage);
            }

        }

        private void ApplyRegistration()
        {
            // In clip mode, a failed clip stops everything here: the mode, the image and the
            // queued images are all left as they are.
            if (_imageRegistationMode == RegistrationModes.Clip)
            {
                if (!ApplyClipMode())
                    return;
            }
            if ((_imageRegistationMode & RegistrationModes.Adjust) > 0)
            {
                ApplyAdjustImageMode();
            }
            if ((_imageRegistationMode & RegistrationModes.ViewAligned) > 0)
            {
                ApplyAlignImageToViewMode();
            }
            CleanUpRegistrationPoints();
            // When the registered image is the retracted image, the boundaries are recalculated
            // and all images placed again.
            if (_retractedImage == _registrationImage)
            {
                CalculateBoundaries();
                PlaceImages();
            }
            // Resets the state before the setup is committed, the view moves on, or queued images
            // are processed. This lets those steps start a new registration.
            _imageRegistationMode = RegistrationModes.Off;
            _registrationImage = null;
            UpdateRegistrationControls();

            _visualSetupLibrary.CommitSetupIfExists("SmileDesign.ApplyRegistration", _scene, _jaw, VisualSetupMetaInterpreter);
            // Moves to the next step automatically only when both images exist and the registered
            // image had just been loaded; the flag is cleared afterwards.
            if (_smileImage != null && _retractedImage != null && _registrationImageWasLoaded)
            {
                nextButtonImageClicked(null,null);
            }
            _registrationImageWasLoaded = false;
            ProcessEnqueuedImages();
        }
    }
}
