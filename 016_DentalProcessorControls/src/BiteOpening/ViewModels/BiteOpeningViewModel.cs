using DentalProcessorControls.BiteOpening.Models;
using DentalProcessorControls.BiteOpening.Services;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using System.Windows;
using System.Windows.Input;
using DentalData.Services;
using DentalHelperLib;
using System;
using System.Windows.Media.Media3D;
using DentalGUIHelper;
using DentalData;
using static DentalHelperLib.UndoRedoControlInformation;
using System.IO;
using System.Text.Json.Serialization;
using System.Text.Json;
using DentalData.Config;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using System.Linq;
using DentalConfig;
using DentalBaseDotNet;
using Viewer = DentalBaseDotNet.Viewer;

namespace DentalProcessorControls.BiteOpening.ViewModels
{
    public class BiteOpeningViewModel : ViewModel
    {
        #region delegate

        /// <summary>
        /// Accept and Reject return whether the action may proceed. The Success events are raised
        /// only after the action completes.
        /// </summary>
        public delegate bool OnAcceptEventHandler();
        public delegate bool OnRejectEventHandler();
        public delegate void OnAcceptSuccessHandler();
        public delegate void OnRejectSuccessHandler();

        public event OnAcceptEventHandler? Accept;
        public event OnRejectEventHandler? Reject;
        public event OnAcceptSuccessHandler? AcceptSuccess;
        public event OnRejectSuccessHandler? RejectSuccess;

        #endregion

        #region Private Member
        /// <summary>
        /// Set in OnLoad. Any member that reads the model before then throws.
        /// </summary>
        private BiteOpeningModel? _model = null!;
        private ICommand? _Accept;
        private ICommand? _Reject;
        private UndoRedoControlInformation? _Backup;
        private Vec3 _PositionUpperSphere;
        private Vec3 _PositionLowerSphere;
        internal IBiteOpeningModelFactoryService BiteOpeningModelFactory { get; }
        internal IDenturePlacementCoordinatesMetaDataService CoordinatesMetaDataService { get; }
        internal IBiteOpeningService BiteOpeningService { get; }
        internal IDefineOcclusalPlaneToolAverageHeightService ShowDistancesService { get; }
        internal IBiteOpeningMetaDataService MetaDataService { get; }
        #endregion

        #region public Properties
        public double CurrentTranslationLowerJawValue
        {
            get
            {
                return _model!.CurrentTranslationLowerJawValue;
            }
            set
            {
                // Change notification fires only when the value actually differs. NaN never equals
                // itself, so assigning NaN always notifies.
                if (value != _model!.CurrentTranslationLowerJawValue)
                {
                    _model.CurrentTranslationLowerJawValue = value;
                    RaisePropertyChanged(nameof(CurrentTranslationLowerJawValue));
                }
            }
        }
        public double CurrentTranslationUpperJawValue
        {
            get
            {
                return _model!.CurrentTranslationUpperJawValue;
            }
            set
            {
                if (value != _model!.CurrentTranslationUpperJawValue)
                {
                    _model.CurrentTranslationUpperJawValue = value;
                    RaisePropertyChanged(nameof(CurrentTranslationUpperJawValue));
                }
            }
        }
        public double CurrentRotationUpperJawValue
        {
            get
            {
                return _model!.CurrentRotationUpperJawValue;
            }
            set
            {
                if (value != _model!.CurrentRotationUpperJawValue)
                {
                    _model.CurrentRotationUpperJawValue = value;
                    RaisePropertyChanged(nameof(CurrentRotationUpperJawValue));
                }
            }
        }
        public double CurrentRotationLowerJawValue
        {
            get
            {
                return _model!.CurrentRotationLowerJawValue;
            }
            set
            {
                if (value != _model!.CurrentRotationLowerJawValue)
                {
                    _model.CurrentRotationLowerJawValue = value;
                    RaisePropertyChanged(nameof(CurrentRotationLowerJawValue));
                }
            }
        }

        public RotationAxisModel RotationAxis => _model!.RotationAxis;
        public Vec3 OcclusalPlaneNormal => _model!.TargetOcclusalPlaneCoordinates.OcclusalPlaneNormal;
        /// <summary>
        /// A new list is built on every access, and LowerJaws and UpperJaws filter it again each
        /// time. Results reflect the jaw's parts at the moment of the call.
        /// </summary>
        public List<ToothPart> ModifiedToothParts => _model!.Jaw.AllPartsOfType(ModifiedPartTypes).ToList();

        #endregion

        #region internal properties

        internal ToothPartTypeCollection ModifiedPartTypes { get; set; }
        private ModelBackup ValuesAtStart { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// represents which part of the jaw is selected right now
        /// </summary>
        public JawSelectionMode SelectedMode
        {
            get
            {
                return _model!.JawSelectionMode;
            }
            set
            {
                // exits when the set value is the same as the current one or
                // when the handling of the changed Mode fails
                if (value == SelectedMode ||
                    (value == JawSelectionMode.Both &&
                    !HandleChangeToBothJaws()))
                {
                    return;
                }

                _model!.JawSelectionMode = value;
                RaisePropertyChanged(nameof(SelectedMode));
            }
        }

        /// <summary>
        /// representing an interface that visualizes the distance between the planes on which the
        /// selected upper jaws are resting
        /// </summary>
        private SpheresOnMeshEditInterface? SpheresEditInterfaceUpper { get; set; }

        /// <summary>
        /// representing an interface that visualizes the distance between the planes on which the
        /// selected lower jaws are resting
        /// </summary>
        private SpheresOnMeshEditInterface? SpheresEditInterfaceLower { get; set; }

        /// <summary>
        /// fetching the lower jaws out of all jaws currently in the process
        /// </summary>
        private List<ToothPart> LowerJaws => ModifiedToothParts.FindAll(p => (p.PartType == ToothPartType.LowerJaw || p.PartType == ToothPartType.JawRelationScan) && p.IsLower == true);

        /// <summary>
        /// fetching the upper jaws out of all jaws currently in the process
        /// </summary>
        private List<ToothPart> UpperJaws => ModifiedToothParts.FindAll(p => (p.PartType == ToothPartType.UpperJaw || p.PartType == ToothPartType.JawRelationScan) && p.IsUpper == true);

        /// <summary>
        /// gets the color profile used for the added bite elevations
        /// </summary>
        public Brush BiteElevationAddOnColor => DentalConfig.Utils.ColorUtil.ToBrush(ConfigBase.ColorParams.GetColor("BiteOpeningBiteElevationAddOnColor"));

        /// <summary>
        /// The color is read from configuration once, when the view model is constructed.
        /// </summary>
        private readonly System.Drawing.Color m_PlacedColor = ConfigBase.ColorParams.GetColor("DefineOcclusalPlaneToolAverageHeightDefined");

        #endregion

        #region Constructor
        /// <summary>
        /// Every service is optional. A missing one falls back to a default instance, so tests can
        /// inject substitutes.
        /// </summary>
        public BiteOpeningViewModel(ToothPartTypeCollection modifiedParts, IBiteOpeningModelFactoryService? biteOpeningModelFactory = null, IBiteOpeningService? biteOpeningService = null, IDenturePlacementCoordinatesMetaDataService? coordinatesMetaDataService = null, IDefineOcclusalPlaneToolAverageHeightService? showDistancesService = null, IBiteOpeningMetaDataService? biteOpeningMetaDataService = null)
        {
            BiteOpeningModelFactory = biteOpeningModelFactory ?? new BiteOpeningModelFactoryService();
            BiteOpeningService = biteOpeningService ?? new BiteOpeningService();
            CoordinatesMetaDataService = coordinatesMetaDataService ?? DenturePlacementCoordinatesMetaDataService.DefaultInstance;
            ShowDistancesService = showDistancesService ?? DefineOcclusalPlaneToolAverageHeightService.DefaultInstance;
            MetaDataService = biteOpeningMetaDataService ?? BiteOpeningMetaDataService.DefaultInstance;
            ModifiedPartTypes = modifiedParts;
        }


        #endregion

        #region Override Methods
        protected override void OnLoad(object model)
        {
            _model = model as BiteOpeningModel;
            // OnLoad throws if the model is not a BiteOpeningModel or has no Jaw. All later
            // members dereference _model without further checks.
            ArgumentNullException.ThrowIfNull(_model, nameof(_model));
            ArgumentNullException.ThrowIfNull(_model?.Jaw);
            // Snapshot of the four values before any edit. IsUnchanged compares against it, and
            // ResetValuesToInitial restores from it.
            ValuesAtStart = new(this._model.CurrentTranslationUpperJawValue, this._model.CurrentTranslationLowerJawValue,
                this._model.CurrentRotationUpperJawValue, this._model.CurrentRotationLowerJawValue);
            // The backup records every modified part at load, before any move. Reset undoes back
            // to this state.
            _Backup = new UndoRedoControlInformation();

            ModifiedToothParts?.ForEach(p => _Backup.AddPart(p, true));

            //add helper objects for distance measurement
            InitializeEditInterfaces();
            UpdateDistancesAndArrows();
        }

        /// <summary>
        /// The handlers are detached before disposing, so a late edit event cannot reach this view
        /// model. An interface that was never created is skipped.
        /// </summary>
        protected override void OnUnload()
        {
            //remove the custom made helper objects for distance measurement
            if (SpheresEditInterfaceUpper != null)
            {
                SpheresEditInterfaceUpper.EditActionFinishedEvent -= OnSphereEdit;
                SpheresEditInterfaceUpper.DeleteActionEvent -= OnSphereWasDeleted;
                SpheresEditInterfaceUpper.EditActionStartEvent -= OnSphereEdit;
            }
            if (SpheresEditInterfaceLower != null)
            {
                SpheresEditInterfaceLower.EditActionFinishedEvent -= OnSphereEdit;
                SpheresEditInterfaceLower.DeleteActionEvent -= OnSphereWasDeleted;
                SpheresEditInterfaceLower.EditActionStartEvent -= OnSphereEdit;
            }
            ShowDistancesService.RemoveVisualHelpersInScene(_model!.Jaw.SceneOfFirstPart);
            SpheresEditInterfaceUpper?.Dispose();
            SpheresEditInterfaceLower?.Dispose();
            SpheresEditInterfaceUpper = null;
            SpheresEditInterfaceLower = null;
            base.OnUnload();
        }
        #endregion

        #region Private Methods

        #region Distance Measuring

        /// <summary>
        /// This method responsible for initializing the SpheresOnMeshEditInterfaces and setting the PositionSphere Property correctly based on the all loaded positions,
        /// it updates the arrows and visual helper objects based on the updated positionSphere
        /// </summary>
        private void InitializeEditInterfaces()
        {
            SpheresEditInterfaceUpper = this.InitializeSphereEditInterface(this.UpperJaws, ref _PositionUpperSphere);
            SpheresEditInterfaceLower = this.InitializeSphereEditInterface(this.LowerJaws, ref _PositionLowerSphere);
        }

        /// <summary>
        /// Returns null when jaws is empty. Otherwise the sphere goes on the first jaw whose stored
        /// position is valid. If no jaw has one, an empty interface is created on the first jaw.
        /// Through the ref argument, positionSphere ends up holding the last value loaded in the
        /// loop.
        /// </summary>
        private SpheresOnMeshEditInterface? InitializeSphereEditInterface(List<ToothPart> jaws, ref Vec3 positionSphere)
        {
            SpheresOnMeshEditInterface? sphereInterface = null;

            if (jaws.Count > 0)
            {
                foreach (ToothPart jaw in jaws)
                {
                    positionSphere = ShowDistancesService.LoadPositionFromMetaData(jaw);
                    if (!positionSphere.isNaN_Or_Infinity)
                    {
                        sphereInterface = new(_model!.Jaw.SceneOfFirstPart, jaw, new SpheresOnMeshEditInterface.SpheresOnMeshEditObjectSettings()
                        {
                            ColorOfSpheres = m_PlacedColor,
                            RadiusOfSpheres = ApplicationSettings.SpheresOnMeshEditInterfaceRadius
                        });

                        if (positionSphere.isNaN_Or_Infinity)
                        {
                            break;
                        }
                        sphereInterface.AddSphereLocation(positionSphere);

                        break;
                    }
                }
                if (sphereInterface == null)
                {
                    sphereInterface = new(_model!.Jaw.SceneOfFirstPart, jaws.FirstOrDefault()!, new SpheresOnMeshEditInterface.SpheresOnMeshEditObjectSettings()
                    {
                        ColorOfSpheres = m_PlacedColor,
                        RadiusOfSpheres = ApplicationSettings.SpheresOnMeshEditInterfaceRadius
                    });
                }
                // Removing the handlers before adding them keeps each handler subscribed at most
                // once.
                sphereInterface.EditActionFinishedEvent -= OnSphereEdit;
                sphereInterface.DeleteActionEvent -= OnSphereWasDeleted;
                sphereInterface.EditActionStartEvent -= OnSphereEdit;

                sphereInterface.EditActionFinishedEvent += OnSphereEdit;
                // Edit start is also routed to OnSphereEdit, so the position is saved and the
                // helpers redrawn at both ends of a drag.
                sphereInterface.EditActionStartEvent += OnSphereEdit;
                sphereInterface.DeleteActionEvent += OnSphereWasDeleted;
            }

            return sphereInterface;
        }

        /// <summary>
        /// this Method gets called whenever a sphere gets removed, by clearing the collection that only holds one entry at max,
        /// it removes all visualizations (as well as arrows) and removes the Sphere meta data from file
        /// also sets the PositionSphere to NaN
        /// </summary>
        /// <param name="sender"></param>
        public void OnSphereWasDeleted(BasicEditInterface sender)
        {
            // A deleted sphere clears the stored position of the first jaw on that side. All
            // distance helpers are then removed, because a distance needs both spheres.
            if (sender is SpheresOnMeshEditInterface)
            {
                if (sender == SpheresEditInterfaceUpper)
                {
                    _PositionUpperSphere = Vec3.NaN;
                    ShowDistancesService.RemovePositionFromMetadata(this.UpperJaws.FirstOrDefault()!);
                }
                if (sender == SpheresEditInterfaceLower)
                {
                    _PositionLowerSphere = Vec3.NaN;
                    ShowDistancesService.RemovePositionFromMetadata(this.LowerJaws.FirstOrDefault()!);
                }
                ShowDistancesService.RemoveVisualHelpersInScene(_model!.Jaw.SceneOfFirstPart);
            }
        }

        /// <summary>
        /// This method represents an event handler that gets called once a sphere edit action is finished or started (or an old Sphere is loaded),
        /// it updates the position of the sphere on the worldspace and triggers the save of the meta data, finally updating the arrows
        /// and visual helpers accordingly
        /// </summary>
        /// <param name="sender"></param>
        public void OnSphereEdit(BasicEditInterface sender)
        {
            // Only the first sphere location is used, and an empty interface yields NaN. A NaN
            // position is not saved. UpdateDistancesAndArrows then reloads both fields from
            // metadata, so the stored value is what the field ends up holding.
            if (sender is SpheresOnMeshEditInterface interfce)
            {
                if (sender == SpheresEditInterfaceUpper)
                {
                    _PositionUpperSphere = interfce.GetSphereLocations().FirstOrDefault(Vec3.NaN);
                    if (_PositionUpperSphere.isNaN_Or_Infinity == false)
                        ShowDistancesService.SavePositionToMetaData(this.UpperJaws.FirstOrDefault()!, _PositionUpperSphere);
                }
                else if (sender == SpheresEditInterfaceLower)
                {
                    _PositionLowerSphere = interfce.GetSphereLocations().FirstOrDefault(Vec3.NaN);
                    if (_PositionLowerSphere.isNaN_Or_Infinity == false)
                        ShowDistancesService.SavePositionToMetaData(this.LowerJaws.FirstOrDefault()!, _PositionLowerSphere);
                }
                UpdateDistancesAndArrows();
            }
        }
        /// <summary>
        /// Metadata, not the fields, decides the positions here. Helpers are added or updated only
        /// when both positions are valid. If either is missing, helpers already in the scene are
        /// left as they are.
        /// </summary>
        private void UpdateDistancesAndArrows()
        {
            _PositionUpperSphere = ShowDistancesService.LoadPositionFromMetaData(this.UpperJaws.FirstOrDefault()!);
            _PositionLowerSphere = ShowDistancesService.LoadPositionFromMetaData(this.LowerJaws.FirstOrDefault()!);
            if (!_PositionUpperSphere.isNaN_Or_Infinity && !_PositionLowerSphere.isNaN_Or_Infinity)
            {
                // The plane passes through the incisal point with the occlusal normal; the
                // distances shown between the two spheres are measured against it.
                CPlane occlusalPlane = new CPlane(_model!.TargetOcclusalPlaneCoordinates.OcclusalPlaneNormal, _model!.TargetOcclusalPlaneCoordinates.IncisalPoint);
                Scene scene = _model.Jaw.SceneOfFirstPart;
                ShowDistancesService.AddOrUpdateVisualHelpersInScene(scene, occlusalPlane, _PositionUpperSphere, _PositionLowerSphere);
            }
        }
        #endregion
        public void RotateLowerJaw(double angleInDegOffset)
        {
            // Parts are picked by IsLower over all modified parts, not by the part-type filter
            // used for the spheres. The service's return value becomes the new rotation value.
            CurrentRotationLowerJawValue = BiteOpeningService.OpenBiteWithRotation(
                parts: ModifiedToothParts.Where(tp => tp.IsLower == true).ToList(),
                occlusalPlaneNormal: _model!.TargetOcclusalPlaneCoordinates.OcclusalPlaneNormal,
                rotationAxis: _model.RotationAxis, angleInDegOffset,
                currentRotationValue: CurrentRotationLowerJawValue,
                translationValue: CurrentTranslationLowerJawValue,
                upperElseLower: false);
            // After a move, the helpers are recomputed from stored positions and the spheres are
            // re-added to their interfaces.
            UpdateArrowsAndSphereObjectsForDistanceMeasuring();
        }

        public void RotateUpperJaw(double angleInDegOffset)
        {
            // Parts are picked by IsUpper.
            CurrentRotationUpperJawValue = BiteOpeningService.OpenBiteWithRotation(
                parts: ModifiedToothParts.Where(tp => tp.IsUpper == true).ToList(),
                occlusalPlaneNormal: _model!.TargetOcclusalPlaneCoordinates.OcclusalPlaneNormal,
                rotationAxis: _model.RotationAxis, angleInDegOffset,
                currentRotationValue: CurrentRotationUpperJawValue,
                translationValue: CurrentTranslationUpperJawValue,
                upperElseLower: true);
            UpdateArrowsAndSphereObjectsForDistanceMeasuring();
        }



        public void TranslateLowerJaw(double transOffset)
        {
            CurrentTranslationLowerJawValue = BiteOpeningService.OpenBiteWithTranslation(ModifiedToothParts.Where(tp => tp.IsLower == true).ToList(), occlusalPlaneNormal: OcclusalPlaneNormal, transOffset, CurrentTranslationLowerJawValue, false);
            UpdateArrowsAndSphereObjectsForDistanceMeasuring();
        }

        public void TranslateUpperJaw(double transOffset)
        {
            CurrentTranslationUpperJawValue = BiteOpeningService.OpenBiteWithTranslation(ModifiedToothParts.Where(tp => tp.IsUpper == true).ToList(), occlusalPlaneNormal: OcclusalPlaneNormal, transOffset, CurrentTranslationUpperJawValue, true);
            UpdateArrowsAndSphereObjectsForDistanceMeasuring();
        }
        #endregion

        #region Window specific Methods


        /// <summary>
        /// This method responisble for clearing the SpheresOnMeshEditInterfaces and re-adding the Spheres only in case they are valid positions
        /// </summary>
        private void ReplaceSphereInInterfaces()
        {
            SpheresEditInterfaceUpper?.Clear();
            SpheresEditInterfaceLower?.Clear();

            if (!_PositionUpperSphere.isNaN_Or_Infinity)
            {
                SpheresEditInterfaceUpper.AddSphereLocation(_PositionUpperSphere);
            }
            if (!_PositionLowerSphere.isNaN_Or_Infinity)
            {
                SpheresEditInterfaceLower.AddSphereLocation(_PositionLowerSphere);
            }
        }



        #endregion

        #region GalaSoft Mvvm

        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion

        #region Commands

        public ICommand AcceptCommand
            => _Accept ??= new RelayCommand(o => HandleAcceptCommand());

        public ICommand RejectCommand
            => _Reject ??= new RelayCommand(o => HandleRejectCommand());

        /// <summary>
        /// this Method gets triggered whenever the accept Button gets clicked and handles the Accept command,
        /// before the saving of the current Status happens a check is done if the current Values are the same as the startup ones,
        /// also the AcceptSuccess event that was assigned externally gets triggered
        /// </summary>
        /// <returns>a boolean value indicating the success of the action</returns>
        public bool HandleAcceptCommand()
        {
            // Accept handlers can veto by returning false. With no subscriber the comparison is
            // false and the accept goes ahead. With several subscribers, only the last handler's
            // return value counts.
            if (Accept?.Invoke() == false) return false;

            // Metadata is written only when at least one value differs from the snapshot taken in
            // OnLoad. AcceptSuccess is raised either way.
            if (!IsUnchanged()) SaveCurrentStatus();
            AcceptSuccess?.Invoke();

            return true;
        }
        /// <summary>
        /// Uses double.Equals, so NaN matches NaN here, unlike the == checks in the property
        /// setters. The comparison is exact, so 1.0 against 1.0000001 counts as changed.
        /// </summary>
        public bool IsUnchanged()
        {
            return CurrentTranslationUpperJawValue.Equals(ValuesAtStart.CurrentTranslationUpperJawValue) &&
                CurrentTranslationLowerJawValue.Equals(ValuesAtStart.CurrentTranslationLowerJawValue) &&
                CurrentRotationUpperJawValue.Equals(ValuesAtStart.CurrentRotationUpperJawValue) &&
                CurrentRotationLowerJawValue.Equals(ValuesAtStart.CurrentRotationLowerJawValue);
        }

        /// <summary>
        /// since it is possible to switch to the selection on both jaws during the job openjing the bite,
        /// this method ensures that when this happens the jaws are reset,also a message box is triggered to warn the user
        /// </summary>
        /// <returns>Boolean value whether the switch to both jaws may proceed</returns>
        public bool HandleChangeToBothJaws()
        {
            // The prompt appears only when upper and lower values differ. For example,
            // translations 2.0/2.0 and rotations 0/0 switch directly without a dialog.
            if (CurrentRotationLowerJawValue != CurrentRotationUpperJawValue || CurrentTranslationLowerJawValue != CurrentTranslationUpperJawValue)
            {
                var parameters = new List<MultiMessageBoxItemData>
                {
                    new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Ok.Title"],
                     DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Ok.Subtext"], DentalConfig.ConfigBase.Icon["BiteOpeningReset"]),

                     new MultiMessageBoxItemData(DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Cancel.Title"],
                     DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Cancel.Subtext"], DentalConfig.ConfigBase.Icon["Cancel.Icon"]),
                };
                int confirmationValue = MultiMessageBox.Show(DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Title"],
                            DentalConfig.ConfigBase.Translation["BiteOpeningControl.SwitchToBoth.Description"], parameters: parameters, icon: System.Windows.MessageBoxImage.Warning);

                // 1 is the position of the second item in parameters, the cancel entry. Any other
                // result falls through to the reset calls.
                if (confirmationValue == 1)
                    return false;
                else
                {
                    // Each call passes a zero offset to the service and stores the returned value
                    // in the matching property. Each call also refreshes the distance helpers.
                    this.TranslateUpperJaw(0);
                    this.RotateUpperJaw(0);
                    this.TranslateLowerJaw(0);
                    this.RotateLowerJaw(0);
                }
            }

            return true;
        }

        /// <summary>
        /// this method is responsible for resetting the values of the currentValue Properties to the ones they were
        /// with which the view model was initialized, helping to prevent new MetaData or Parts/Files to be saved on the Accept cmd
        /// However, this won't prevent actions like adding new a new ToothPart TransformMatrix Backup Step, so an undo operation has to be added to
        /// handle the resetting of the Jaws
        /// </summary>
        private void ResetValuesToInitial()
        {
            CurrentTranslationUpperJawValue = ValuesAtStart.CurrentTranslationUpperJawValue;
            CurrentTranslationLowerJawValue = ValuesAtStart.CurrentTranslationLowerJawValue;
            CurrentRotationUpperJawValue = ValuesAtStart.CurrentRotationUpperJawValue;
            CurrentRotationLowerJawValue = ValuesAtStart.CurrentRotationLowerJawValue;
        }

        /// <summary>
        /// the method created the MetaData object and passes it to the IDenturePlacementCoordinatesMetaDataService for savind it
        /// to the File in the current Assembly package
        /// </summary>
        private void SaveCurrentStatus()
        {
            var occlusalPlaneCenter = _model!.TargetOcclusalPlaneCoordinates.IncisalPoint;
            var occlusalMeshPlaneNormal = OcclusalPlaneNormal;
            var medialPlaneMeshNormal = _model!.TargetOcclusalPlaneCoordinates.MedianPlaneNormal;
            // The median normal is negated before it is used for both the median plane and the
            // saved metadata.
            medialPlaneMeshNormal.op_MultiplicationAssignment(-1);

            var occlusalPlaneDefinition = new CPlane(occlusalMeshPlaneNormal, occlusalPlaneCenter);
            var medianPlaneDefition = new CPlane(medialPlaneMeshNormal, occlusalPlaneCenter);

            // One metadata object is shared by both jaws. Each jaw's record holds the values of
            // both sides, not only its own.
            var savedInformation = new DenturePlacementCoordinatesMetaData(occlusalPlaneCenter,
                occlusalMeshPlaneNormal, medialPlaneMeshNormal, _model!.TargetOcclusalPlaneCoordinates!.ArticulatorFolderName);

            // Each side is saved only when it has a part. With no upper jaw, only the lower jaw
            // gets a record.
            var upperJaw = this.UpperJaws.FirstOrDefault();
            if (upperJaw != null)
            {
                CoordinatesMetaDataService!.Save(upperJaw, occlusalPlaneCenter, occlusalPlaneDefinition, medianPlaneDefition,
                     _model!.TargetOcclusalPlaneCoordinates!.ArticulatorFolderName);
                MetaDataService.SaveData(upperJaw, new BiteOpeningMetaData(_model.JawSelectionMode, CurrentTranslationLowerJawValue, CurrentTranslationUpperJawValue,
                    CurrentRotationLowerJawValue, CurrentRotationUpperJawValue, savedInformation, RotationAxis.Direction, RotationAxis.Location));
            }

            var lowerJaw = this.LowerJaws.FirstOrDefault();
            if (lowerJaw != null)
            {
                CoordinatesMetaDataService!.Save(lowerJaw, occlusalPlaneCenter, occlusalPlaneDefinition, medianPlaneDefition,
                     _model!.TargetOcclusalPlaneCoordinates!.ArticulatorFolderName);
                MetaDataService.SaveData(lowerJaw, new BiteOpeningMetaData(_model.JawSelectionMode, CurrentTranslationLowerJawValue,
                    CurrentTranslationUpperJawValue, CurrentRotationLowerJawValue, CurrentRotationUpperJawValue, savedInformation, RotationAxis.Direction, RotationAxis.Location));
            }
        }


        /// <summary>
        /// this method handles the Command coupled to the reject button, it assigns the actions to be performed accordingly and resets some changes,
        /// it also triggers the RejectSuccess event handler that was assigned externally
        /// </summary>
        /// <returns></returns>
        public bool HandleRejectCommand()
        {
            // Same veto rule as Accept. A false return leaves values and parts untouched and
            // raises no RejectSuccess.
            if (Reject?.Invoke() == false) return false;

            Reset();
            RejectSuccess?.Invoke();

            return true;
        }

        /// <summary>
        /// resets the bite opening amount, if new parts are placed in the scene this will trigger a savestep where no bite is open,
        /// by doing adding new bite open values right after wha will enable the the user to undo this step at the first clock of undo action,
        /// preventing the loss of backup informations when new parts are added
        /// </summary>
        public void Reset()
        {
            // The values are restored first, then every part transform recorded since the backup
            // in OnLoad is undone. The distance helpers are refreshed last, so they follow the
            // restored jaw positions.
            ResetValuesToInitial();
            _Backup.UndoAction_AllSteps(UndoActionStoreExistingNonSavedStateMode.DoNotStore, true);
            UpdateArrowsAndSphereObjectsForDistanceMeasuring();
        }

        /// <summary>
        /// whenever the values are changed, the arrows and the helper objects for measuring the distances are updated,
        /// additionally the SpheresOnMeshEditInterfaces are updated to keep them in sync with the PositionSphereProperties
        /// </summary>
        private void UpdateArrowsAndSphereObjectsForDistanceMeasuring()
        {
            UpdateDistancesAndArrows();
            ReplaceSphereInInterfaces();
        }

        #endregion
        /// <summary>
        /// Immutable snapshot of the four slider values taken at load. Equality compares all four
        /// fields.
        /// </summary>
        private readonly record struct ModelBackup(double CurrentTranslationUpperJawValue, double CurrentTranslationLowerJawValue, double CurrentRotationUpperJawValue, double CurrentRotationLowerJawValue)
        {
            public double CurrentTranslationUpperJawValue { get; init; } = CurrentTranslationUpperJawValue;
            public double CurrentTranslationLowerJawValue { get; init; } = CurrentTranslationLowerJawValue;
            public double CurrentRotationUpperJawValue { get; init; } = CurrentRotationUpperJawValue;
            public double CurrentRotationLowerJawValue { get; init; } = CurrentRotationLowerJawValue;
        }
    }
}
