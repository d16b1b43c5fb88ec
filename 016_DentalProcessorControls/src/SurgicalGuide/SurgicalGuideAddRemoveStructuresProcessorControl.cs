using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalData;
using DentalData.SurgicalGuideData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.SurgicalGuide
{
	/// <summary>
	/// Fields, construction, processor and scene wiring of the control; the private helpers are in the .xaml.cs.
	/// </summary>
	public partial class SurgicalGuideAddRemoveStructuresProcessorControl
	{
		/// <summary>
		/// Opacity of the parts of the working jaw's other layers while the attachments are shown.
		/// </summary>
		private const double InactiveStrutureOpacity = 0.5;

		private const string _structureThicknessSliderName = "structureThicknessSlider";
		private const string _structureLengthSliderName = "structureLengthSlider";
		private const string _btnNameSelectedMount01 = "selectedMount01Button";
		private const string _btnNameSelectedMount02 = "selectedMount02Button";
		private const string _infoNameOfSelectedMount01 = "selectedMount01Info";
		private const string _infoNameOfSelectedMount02 = "selectedMount02Info";

		private readonly double _structureHandleRadius = 0.5;
		private readonly double _structureHandleGrabbedRadius = 1.0;

		private SurgicalGuideAddRemoveStructuresProcessor m_processor;
		private SphereObject _structureHandle01;
		private SphereObject _structureHandle02;

		public SurgicalGuideAddRemoveStructuresProcessorControl()
		{
			InitializeComponent();

			structureTypeComboBox.ItemsSource = Enum.GetValues(typeof(StructureSettings.ObjectType));
			structureTypeComboBox.SelectionChanged += StructureTypeComboBox_SelectionChanged;
			useAttachmentAlsoForFixationGuide.Checked += UseAttachmentAlsoForFixationGuide_Changed;
			useAttachmentAlsoForFixationGuide.Unchecked += UseAttachmentAlsoForFixationGuide_Changed;
			// Only the result is used; whether it was an undo or a redo is ignored.
			undoRedoControl.OnUndoRedoAfter += (isUndo, result) => CheckAndShowInformationAboutUnavailableUndoRedoAction(result);
			// The layer creator calls back into this control through this reference.
			surgicalGuideLayerCreatorControl.ProcessorControl = this;
		}

		public override IProcessor Processor
		{
			get { return m_processor; }
			set
			{
				// A processor of another type is ignored, and the previous one stays set.
				if (value is SurgicalGuideAddRemoveStructuresProcessor processor)
					m_processor = processor;
			}
		}

		/// <summary>
		/// The structure being edited; null while a new structure is being placed.
		/// </summary>
		public SurgicalGuideAddSubtractStructure CurrentStructure { get; private set; }

		/// <summary>
		/// While set, no structure can be selected or changed.
		/// </summary>
		public bool IsAllLocked { get; set; }

		/// <summary>
		/// Set while the next click places a new structure.
		/// </summary>
		public bool IsPlacementPreview { get; private set; } = true;

		/// <summary>
		/// The configurator of the text label structures; created when a text label is first chosen.
		/// </summary>
		public TextAttachmentConfiguratorControl TextLabelStructureConfiguratorControl { get; private set; }

		/// <summary>
		/// The guide layer attachments are placed on (the processor's).
		/// </summary>
		public SurgicalGuideLayerInformation ActiveGuideLayer
		{
			get { return m_processor?.ActiveGuideLayer; }
		}

		/// <summary>
		/// The guide layers of both jaws.
		/// </summary>
		public List<SurgicalGuideLayerInformation> AllGuideLayers
		{
			// Without a processor this is a new empty list each time, so anything added to it is
			// lost.
			get { return m_processor?.AllSurgicalGuideLayers ?? new List<SurgicalGuideLayerInformation>(); }
		}

		/// <summary>
		/// The base layer of the working jaw, null while none is defined.
		/// </summary>
		public SurgicalGuideLayerInformation ActiveBaseGuideLayer
		{
			// Only the first base layer of the working jaw counts.
			get { return m_processor?.AllSurgicalGuideLayersForCurrentWorkingJaw.FirstOrDefault(layer => layer.IsBaseLayer); }
		}

		public bool IsAnyBaseLayerDefined
		{
			get { return ActiveBaseGuideLayer != null; }
		}

		/// <summary>
		/// Set while the attachment expander of the layer creator is open.
		/// </summary>
		public bool IsAttachmentExpanded { get; set; }

		public bool PreviewModeIsRunning
		{
			get { return m_processor?.PreviewModeIsRunning == true; }
		}

		/// <summary>
		/// The attachment selected when the merged guide preview was started; shown again when the preview ends.
		/// </summary>
		public ViewerObject ViewerObjectOfLastSelectedAttachmentBeforeMergePreview { get; set; }

		public void SetTouchScreenButtonActivationStates(TouchScreenButtonActivationStates first, TouchScreenButtonActivationStates second)
		{
			GetScene()?.SetTouchScreenButtonActivationStates(first, second);
		}

		/// <summary>
		/// The helper the attachment steps (merged guide preview) run through.
		/// </summary>
		public void SetupAsyncAwaitHelper()
		{
			// Created once; later calls keep the existing helper.
			if (AsyncAwaitHelper == null)
				AsyncAwaitHelper = new AsyncAwaitHelper(Dispatcher);
		}

		/// <summary>
		/// True shows the layers of the working jaw other than the active one transparent; false restores them.
		/// </summary>
		public void ShowHideLayersWithAttachments(bool show)
		{
			if (m_processor == null)
				return;

			foreach (SurgicalGuideLayerInformation layer in m_processor.AllSurgicalGuideLayersForCurrentWorkingJaw)
			{
				foreach (ToothPart part in layer.GetContainedParts())
					part.Opacity = show && layer != ActiveGuideLayer ? InactiveStrutureOpacity : 1.0;
			}
		}

		/// <summary>
		/// True shows the merged guides of the preview in place of their layers' parts; false shows the layers again,
		/// drops the previews and shows the attachment selected before the preview.
		/// </summary>
		public void UpdateViewsWithMergedGuidePreview(bool showPreview)
		{
			if (m_processor == null)
				return;

			// A preview and its layer's parts are always shown in turn, never together.
			foreach (var layerAndMergedGuide in m_processor.SurgicalGuideLayersToMergedGuidePreviews)
			{
				layerAndMergedGuide.Value.Visible = showPreview;
				foreach (ToothPart part in layerAndMergedGuide.Key.GetContainedParts())
					part.Visible = !showPreview;
			}

			if (!showPreview)
			{
				// The previews are deleted only after the loop, because the loop needs the preview
				// map to show the layer parts again.
				m_processor.DeleteAllMergedGuidesForPreview();
				if (ViewerObjectOfLastSelectedAttachmentBeforeMergePreview != null)
					ViewerObjectOfLastSelectedAttachmentBeforeMergePreview.Visible = true;
			}
		}

		/// <summary>
		/// Shows the parts of the working jaw and hides those of the other jaw.
		/// </summary>
		public void UpdateVisibilityOfDefaultObjectsForWorkingJaw()
		{
			if (m_processor == null || GetJaw() == null)
				return;

			foreach (ToothPart part in GetJaw().AllParts)
				part.Visible = part.JawType == m_processor.CurrentWorkingJaw;
		}

		public bool IsProcessorRunningForFixationGuide
		{
			// False when there is no jaw or no guide data.
			get { return GetJaw()?.SurgicalGuideData != null && GetJaw().SurgicalGuideData.FixationGuideCreationIsPending; }
		}

		public bool IsCurrentAttachmentOnlyUsedForSurgicalGuideButProcessorIsRunningForFixationGuide
		{
			// True only for a structure marked neither as only nor as also for the fixation guide.
			get { return IsProcessorRunningForFixationGuide && CurrentStructure != null && !CurrentStructure.IsOnlyUsedForFixationGuide && !CurrentStructure.IsAlsoUsedForFixationGuide; }
		}

		public override void PrepareControlAction()
		{
			Scene scene = GetScene();
			if (m_processor == null || scene == null)
				return;

			// Every handler added here is removed again in DetachFromScene.
			scene.OnMouseDownObject += Scene_OnMouseDownObject;
			scene.MouseMove += Scene_MouseMove;
			scene.OnViewerKeyDown += Scene_OnViewerKeyDown;
			scene.OnViewerFreeformMovement += Scene_OnViewerFreeformMovement;

			// This raises SelectionChanged only when it changes the selection, which rebuilds the
			// settings panel for the first type.
			structureTypeComboBox.SelectedIndex = 0;
			AlignCameraViewOnTopPart();

			surgicalGuideLayerCreatorControl.SelectedJawType = m_processor.CurrentWorkingJaw;
			surgicalGuideLayerCreatorControl.Init();
		}

		public override void ReattachExistingProcessor(IProcessor processor)
		{
			base.ReattachExistingProcessor(processor);
			surgicalGuideLayerCreatorControl.Activate();
		}

		public override bool Accept()
		{
			// Accept deselects the current structure before its handles go; Reject leaves the
			// selection and only unhooks the layer creator events.
			surgicalGuideLayerCreatorControl.Deactivate();
			DeselectStructure(CurrentStructure);
			DeleteStructureHandles();
			DetachFromScene();
			return true;
		}

		public override bool Reject()
		{
			surgicalGuideLayerCreatorControl.AddRemoveEvents(false);
			DeleteStructureHandles();
			DetachFromScene();
			return true;
		}

		private void DetachFromScene()
		{
			Scene scene = GetScene();
			if (scene == null)
				return;

			scene.OnMouseDownObject -= Scene_OnMouseDownObject;
			scene.MouseMove -= Scene_MouseMove;
			scene.OnViewerKeyDown -= Scene_OnViewerKeyDown;
			scene.OnViewerFreeformMovement -= Scene_OnViewerFreeformMovement;
		}

		private void Scene_OnMouseDownObject(ViewerMouseEventArgs args)
		{
			ToothPart tp = args.ViewerObject as ToothPart;
			if (tp == null || IsAllLocked || m_processor == null)
				return;

			// Mounts are checked first: a click on a mount picks it for a connector and never
			// selects or places a structure.
			if (m_processor.GetMountParts().Contains(tp.PartType))
			{
				// Falls back to the part's location when the click has no hit point.
				SetMountForMountConnectorStructure(tp, args.ObjectPartInfo?.LocationGlobal ?? tp.Location);
				return;
			}

			if (m_processor.IsToothPartStructureObject(tp))
			{
				// Selecting an existing structure ends the placement preview.
				IsPlacementPreview = false;
				UpdateCurrentStructureInCaseAnotherObjectIsSelected(tp);
				PrepareSelectedStructure(tp, args);
				return;
			}

			// A click on the guide top places a new structure of the chosen type there.
			ToothPart top = m_processor.GetSurgicalGuideTop();
			// Connectors are never placed by a click; they are built from two chosen mounts.
			if (IsPlacementPreview && top != null && tp == top && args.ObjectPartInfo != null && GetSelectedStructureObjectType() != StructureSettings.ObjectType.Connector)
			{
				Vec3 location = args.ObjectPartInfo.LocationGlobal;
				if (GetSelectedStructureObjectType() == StructureSettings.ObjectType.Window)
				{
					ToothPart bottom = m_processor.GetSurgicalGuideBottom();
					Vec3 contactPointToBottom;
					Vec3 nearestNormalOnCurve;
					// Without a bottom part or a contact point, the window keeps the clicked
					// point.
					if (bottom != null && m_processor.GetContactPointToBottomAndNormalOnCurve(location, out contactPointToBottom, out nearestNormalOnCurve))
						location = GetCenterPointOfWindowStructureAtDefinedDistanceFromTopPart(bottom, top, contactPointToBottom, location, nearestNormalOnCurve, 0.0, double.MaxValue, m_processor.DistanceFromTopPartForWindowStructures);
				}
				AddSelectedStructureToScene(location);
				// The placement is recorded for undo only after the structure is in the scene.
				AddStructureToUndoRedoInformation(CurrentStructure);
			}
		}

		private void Scene_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			EnlargeStructureHandleIfCloseEnough();
		}

		private void Scene_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (!IsAllLocked)
				RotateStructureByKeyboard(CurrentStructure, e);
		}

		/// <summary>
		/// A dragged handle moves alone; the structure then follows both handles.
		/// </summary>
		private void Scene_OnViewerFreeformMovement(ViewerObject obj, Matrix4 relativeMatrix, ViewerObject mouseMovedObject)
		{
			if (CurrentStructure == null || m_processor == null || !IsAnyStructureHandleGrabbed())
				return;

			// Tag holds the grabbed flag as a bool. The second handle is taken whenever the first
			// is not grabbed.
			SphereObject grabbed = (bool)_structureHandle01.Tag ? _structureHandle01 : _structureHandle02;
			// Only the grabbed handle moves; the structure is then rebuilt from both handle
			// positions.
			grabbed.Location = relativeMatrix * grabbed.Location;
			m_processor.PlaceStructureByHandles(CurrentStructure, _structureHandle01.Location, _structureHandle02.Location);
			// The positions are kept on the structure so that SetupStructureHandles puts the
			// handles back there when it is selected again.
			CurrentStructure.HandlePosition01 = _structureHandle01.Location;
			CurrentStructure.HandlePosition02 = _structureHandle02.Location;
			GetScene().EnforceDrawSoon();
		}

		private void StructureTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_processor == null)
				return;

			ResetForNewStructurePlacement();
			if (GetSelectedStructureObjectType() == StructureSettings.ObjectType.Connector)
				AddMountConnectorStructureSettings();
			else
				AddStructureSettings(GetSelectedStructureObjectType());
		}

		private void UseAttachmentAlsoForFixationGuide_Changed(object sender, RoutedEventArgs e)
		{
			if (CurrentStructure != null)
				CurrentStructure.IsAlsoUsedForFixationGuide = useAttachmentAlsoForFixationGuide.IsChecked == true;
		}

		private StructureSettings.ObjectType GetSelectedStructureObjectType()
		{
			// Falls back to Cylinder while nothing is selected.
			return structureTypeComboBox.SelectedItem is StructureSettings.ObjectType type ? type : StructureSettings.ObjectType.Cylinder;
		}

		/// <summary>
		/// Shows the chosen structure's type and its settings.
		/// </summary>
		private void UpdateComboBoxAndSettingsControl(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null)
				return;

			// The handler is detached so that showing the structure's type does not reset
			// placement and rebuild the settings a second time.
			structureTypeComboBox.SelectionChanged -= StructureTypeComboBox_SelectionChanged;
			structureTypeComboBox.SelectedItem = sgs.Settings.Type;
			structureTypeComboBox.SelectionChanged += StructureTypeComboBox_SelectionChanged;

			if (sgs.Settings.IsConnector)
			{
				AddMountConnectorStructureSettings();
				// IsConnector is taken to mean the settings are MountConnectorStructureSettings.
				UpdateDisplayedInfoOfSelectedMount((sgs.Settings as MountConnectorStructureSettings).Mount01, _infoNameOfSelectedMount01);
				UpdateDisplayedInfoOfSelectedMount((sgs.Settings as MountConnectorStructureSettings).Mount02, _infoNameOfSelectedMount02);
			}
			else
			{
				AddStructureSettings(sgs.Settings.Type);
			}

			// The panel was just rebuilt with default slider values, so the structure's values are
			// written over them.
			ValueSlider thickness = UIHelper.FindChild<ValueSlider>(structureSettings, _structureThicknessSliderName);
			ValueSlider length = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
			if (thickness != null)
				thickness.Value = sgs.Settings.Thickness;
			if (length != null)
				length.Value = sgs.Settings.Size;

			// This raises the Checked or Unchecked handler, which writes the value back to
			// CurrentStructure.
			useAttachmentAlsoForFixationGuide.IsChecked = sgs.IsAlsoUsedForFixationGuide;
			sgs.Opacity = 1.0;
			sgs.IsMouseCollider = MouseColliderState.Yes;
		}

		/// <summary>
		/// Thickness and size sliders of a structure, and the label configurator for text labels.
		/// </summary>
		private void AddStructureSettings(StructureSettings.ObjectType type)
		{
			structureSettings.Children.Clear();
			// Thickness starts at 1.0 (up to 10) and size at 10.0 (up to 100). These sliders have
			// no change handler; their values reach a structure only through
			// SaveCurrentStructureSettings.
			structureSettings.Children.Add(new ValueSlider { Name = _structureThicknessSliderName, MaxSlider = 10, Value = 1.0 });
			structureSettings.Children.Add(new ValueSlider { Name = _structureLengthSliderName, MaxSlider = 100, Value = 10.0 });

			if (type == StructureSettings.ObjectType.TextLabel)
			{
				// Created once and reused, keeping the tooth parts it was given when first
				// created.
				if (TextLabelStructureConfiguratorControl == null)
					TextLabelStructureConfiguratorControl = new TextAttachmentConfiguratorControl(ProcessorControlHostWindow, GetScene(), GetJaw(), m_processor.GetAllApplicableToothPartsForTextAttachments(), true, false);
				structureSettings.Children.Add(TextLabelStructureConfiguratorControl);
			}
		}

		/// <summary>
		/// The two mount slots of a connector with the names of their mounts, and its thickness and size sliders.
		/// </summary>
		private void AddMountConnectorStructureSettings()
		{
			structureSettings.Children.Clear();
			string noMount = ConfigBase.Translation["DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnector.SelectedMountDefaultDescription"];
			// Both buttons share the first one's group name, so only one mount slot is checked at
			// a time; the first starts checked.
			structureSettings.Children.Add(new IconAndTextRadioButton { Name = _btnNameSelectedMount01, GroupName = _btnNameSelectedMount01, IsChecked = true });
			structureSettings.Children.Add(new TextBlock { Name = _infoNameOfSelectedMount01, Text = noMount });
			structureSettings.Children.Add(new IconAndTextRadioButton { Name = _btnNameSelectedMount02, GroupName = _btnNameSelectedMount01 });
			structureSettings.Children.Add(new TextBlock { Name = _infoNameOfSelectedMount02, Text = noMount });

			ValueSlider thickness = new ValueSlider { Name = _structureThicknessSliderName, MaxSlider = 10, Value = 1.0 };
			ValueSlider length = new ValueSlider { Name = _structureLengthSliderName, MaxSlider = 100, Value = 10.0 };
			thickness.ValueChanged += ConnectorSliders_ValueChanged;
			length.ValueChanged += ConnectorSliders_ValueChanged;
			structureSettings.Children.Add(thickness);
			structureSettings.Children.Add(length);
		}

		private void ConnectorSliders_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			// Only connectors follow the sliders live.
			if (CurrentStructure == null || !CurrentStructure.Settings.IsConnector)
				return;

			ValueSlider thickness = UIHelper.FindChild<ValueSlider>(structureSettings, _structureThicknessSliderName);
			ValueSlider length = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
			if (thickness == null || length == null)
				return;

			// The settings are kept only when the connector update succeeds.
			if (UpdateMountConnectorStructure(CurrentStructure, thickness.Value.GetValueOrDefault(), length.Value.GetValueOrDefault()))
				SaveCurrentStructureSettings();
		}

		/// <summary>
		/// Keeps the slider values in the current structure's settings.
		/// </summary>
		private void SaveCurrentStructureSettings()
		{
			if (CurrentStructure == null)
				return;

			ValueSlider thickness = UIHelper.FindChild<ValueSlider>(structureSettings, _structureThicknessSliderName);
			ValueSlider length = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
			// A slider without a value leaves that setting unchanged.
			if (thickness?.Value != null)
				CurrentStructure.Settings.Thickness = thickness.Value.Value;
			if (length?.Value != null)
				CurrentStructure.Settings.Size = length.Value.Value;
			// IsTextLabel is taken to mean the settings are TextStructureSettings.
			if (CurrentStructure.Settings.IsTextLabel && TextLabelStructureConfiguratorControl?.Attachement != null)
				(CurrentStructure.Settings as TextStructureSettings).Text = TextLabelStructureConfiguratorControl.Attachement.Text;
		}

		/// <summary>
		/// Adds a structure of the chosen type with the slider values; a connector is built between the two chosen mounts.
		/// </summary>
		private void AddSelectedStructureToScene(Vec3 location = default)
		{
			if (m_processor == null)
				return;

			StructureSettings.ObjectType type = GetSelectedStructureObjectType();
			SurgicalGuideAddSubtractStructure structure;
			if (type == StructureSettings.ObjectType.Connector)
			{
				// A connector is long-distance when the processor needed a larger contact size than the size slider asked
				// for; CreateMountConnector then raises the slider to that size.
				ValueSlider length = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
				// Read before CreateMountConnector. For example, if the slider asks for 10 and the
				// processor raises it to 14, then 14 > 10 and the connector is long-distance.
				double requestedContactSize = length?.Value ?? 0.0;
				ViewerObject mountConnector = CreateMountConnector();
				// Without a connector nothing is added, and CurrentStructure stays as it was.
				if (mountConnector == null)
					return;
				bool isLongDistanceConnector = length != null && length.Value.GetValueOrDefault() > requestedContactSize;
				structure = new SurgicalGuideAddSubtractStructure(new MountConnectorStructureSettings(m_processor.MountConnectorStructureMount01, m_processor.MountConnectorStructureMount02, isLongDistanceConnector));
				// The mesh is copied, so the temporary connector can be disposed.
				structure.CopyMeshFrom(mountConnector);
				mountConnector.Dispose();
			}
			else
			{
				structure = new SurgicalGuideAddSubtractStructure(type == StructureSettings.ObjectType.TextLabel ? new TextStructureSettings() : new StructureSettings(type));
				structure.Location = location;
			}

			// CurrentStructure is set first so that the slider values are saved into the new
			// structure.
			CurrentStructure = structure;
			SaveCurrentStructureSettings();
			m_processor.AddStructure(GetScene(), structure);
			IsPlacementPreview = false;
			GetScene().EnforceDrawSoon();
		}

		private void RemoveStructureFromScene(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null || m_processor == null)
				return;

			m_processor.RemoveStructure(GetScene(), sgs);
			// Handles belong only to the current structure.
			if (sgs == CurrentStructure)
			{
				DeleteStructureHandles();
				CurrentStructure = null;
			}
		}

		private void AddStructureToUndoRedoInformation(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null || m_processor == null)
				return;

			m_processor.UpdateUndoRedoControlInformationOfCurrentStructure(sgs);
			// The control shows the processor's undo/redo information for the current structure.
			undoRedoControl.UndoRedoControlInformation = m_processor.UndoRedoInformationOfCurrentStructure;
		}

		/// <summary>
		/// The chosen structure can be moved and turned freely.
		/// </summary>
		private void UpdateFreeformSettings(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null || GetScene() == null)
				return;

			FreeformSettings settings = FreeformSettings.GetDefaultSettings();
			// Freeform dragging is limited to moving.
			settings.type = FreeformType.JustMove;
			GetScene().FreeformSettings = settings;
		}

		private void SetupStructureHandles(SurgicalGuideAddSubtractStructure sgs)
		{
			// Old handles are removed first, so at most two exist.
			DeleteStructureHandles();
			// A Tag of false means not grabbed; Scene_OnViewerFreeformMovement reads it as a bool.
			_structureHandle01 = new SphereObject(GetScene(), sgs.HandlePosition01, _structureHandleRadius, true) { Tag = false };
			_structureHandle02 = new SphereObject(GetScene(), sgs.HandlePosition02, _structureHandleRadius, true) { Tag = false };
			GetScene().AddObject(_structureHandle01);
			GetScene().AddObject(_structureHandle02);
		}

		private void ShowHideStructureHandles(bool show)
		{
			if (_structureHandle01 != null)
				_structureHandle01.Visible = show;
			if (_structureHandle02 != null)
				_structureHandle02.Visible = show;
		}

		private void DeleteStructureHandles()
		{
			if (_structureHandle01 != null)
				GetScene()?.RemoveObject(_structureHandle01, true);
			if (_structureHandle02 != null)
				GetScene()?.RemoveObject(_structureHandle02, true);
			// The fields are cleared even when there is no scene.
			_structureHandle01 = null;
			_structureHandle02 = null;
		}

		private void ResetTextLabelAttachment()
		{
			if (TextLabelStructureConfiguratorControl?.Attachement == null)
				return;

			TextLabelStructureConfiguratorControl.Attachement.SetVisible(false);
			// Hidden and emptied, but the configurator keeps the attachment.
			TextLabelStructureConfiguratorControl.Attachement.Text = string.Empty;
		}
	}
}
