/*
 * Manages how surgical guide add/subtract structures are selected, dragged by their two sphere
 * handles, rotated by keyboard and built as mount connectors between two mounts. It also aligns
 * the camera on the guide top and finds where a window structure sits during placement preview.
 * Most methods share CurrentStructure, the processor in m_processor and the two handle spheres,
 * whose Tag holds a bool grabbed flag. Settings controls are looked up by name inside the
 * structureSettings panel. A structure is always deselected through DeselectStructure before
 * CurrentStructure is replaced or cleared, so its transform and settings are kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DentalHelperLib;
using DentalProcessors;
using DentalBaseDotNet;
using DentalData;
using ImplantPlanningData = DentalData.ImplantPlanning;
using SurgicalGuideData = DentalData.SurgicalGuideData.SurgicalGuideData;
using DentalConfig;
using DentalGUIHelper;
using System.Windows.Threading;

namespace DentalProcessorControls.SurgicalGuide
{
	/// <summary>
	/// Interaction logic for SurgicalGuideAddRemoveStructuresProcessorControl.xaml
	/// </summary>
	public partial class SurgicalGuideAddRemoveStructuresProcessorControl : IProcessorControl, IHotkeyHandler
	{
		/// <summary>
		/// Bakes the structure's transform into its mesh, stops freeforming, dims it to the
		/// inactive opacity, stores its settings and hides the handles. For a text label, the
		/// structure takes the attachment's self-intersection-free adapted mesh, so label edits
		/// made on the attachment are kept.
		/// </summary>
		private void DeselectStructure(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null)
				return;

			// Runs before the settings are saved, so they are saved with the mesh already holding
			// the transform.
			sgs.ApplyTransformationToMesh();
			sgs.FreeformingAllowed = false;
			sgs.Opacity = InactiveStrutureOpacity;

			SaveCurrentStructureSettings();

			ShowHideStructureHandles(false);

			// Only a connector with both mounts set releases its mounts and resets the connector
			// slots; one still waiting for its second mount keeps them.
			if (sgs.Settings.IsConnector && (sgs.Settings as MountConnectorStructureSettings).Mount01 != null && (sgs.Settings as MountConnectorStructureSettings).Mount02 != null)
			{
				(sgs.Settings as MountConnectorStructureSettings).DeselectConnectedMounts();
				ResetMountConnectorInformation();
			}

			if (sgs.Settings.IsTextLabel && TextLabelStructureConfiguratorControl != null && TextLabelStructureConfiguratorControl.Attachement != null)
				sgs.CopyMeshFrom(TextLabelStructureConfiguratorControl.Attachement.ComputeSelfIntersectionFreeAdaptedMesh());
		}

		/// <summary>
		/// Acts only when editing is unlocked and the part is one of the processor's structure
		/// objects; clicking the current structure again changes nothing.
		/// </summary>
		private void UpdateCurrentStructureInCaseAnotherObjectIsSelected(ToothPart tp)
		{
			if (IsAllLocked || m_processor == null)
				return;

			if (m_processor.IsToothPartStructureObject(tp))
			{
				if (tp.Equals(CurrentStructure))
					return;

				if (CurrentStructure != null)
				{
					// The old structure is deselected while CurrentStructure still points to it.
					// Its text label attachment is then hidden, because the attachment was shown
					// in place of the label.
					DeselectStructure(CurrentStructure);
					if (CurrentStructure.Settings.IsTextLabel)
						TextLabelStructureConfiguratorControl.Attachement.SetVisible(false);
				}
				// The IsToothPartStructureObject check above is what allows this cast to be used
				// without a null check.
				CurrentStructure = (tp as SurgicalGuideAddSubtractStructure);
				UpdateComboBoxAndSettingsControl(CurrentStructure);

				// Handles are built only for structures placed by handles whose stored handle
				// positions are valid; otherwise the handles stay hidden from the deselect above.
				if (CurrentStructure.IsEnabledToPlaceByHandles && CurrentStructure.HasValidHandlePositions)
				{
					SetupStructureHandles(CurrentStructure);
				};

				// The processor first rebuilds the undo/redo information for the new structure,
				// then the control is pointed at it, so undo acts on the selected structure only.
				m_processor.UpdateUndoRedoControlInformationOfCurrentStructure(CurrentStructure);
				undoRedoControl.UndoRedoControlInformation = m_processor.UndoRedoInformationOfCurrentStructure;

				GetScene().EnforceDrawSoon();
			}
		}
		/// <summary>
		/// Called after a click has made a structure current. Clicking an ordinary structure a
		/// second time allows freeforming. A text label swaps its mesh for the editable text
		/// attachment, and a connector highlights its two mounts.
		/// </summary>
		private void PrepareSelectedStructure(ToothPart selectedStructure, ViewerMouseEventArgs argsMayBeNull)
		{
			if (CurrentStructure == null || selectedStructure == null || argsMayBeNull == null)
				return;

			if (IsProcessorRunningForFixationGuide)
			{
				useAttachmentAlsoForFixationGuide.Visibility = CurrentStructure.IsOnlyUsedForFixationGuide ? Visibility.Collapsed : Visibility.Visible;
				useAttachmentAlsoForFixationGuide.IsEnabled = !CurrentStructure.IsOnlyUsedForFixationGuide;
			}
			// While the fixation guide is being built, a structure used only for the surgical
			// guide gets nothing beyond the visibility change above.
			if (IsCurrentAttachmentOnlyUsedForSurgicalGuideButProcessorIsRunningForFixationGuide)
			{
				return;
			}

			if (selectedStructure != null && selectedStructure.Equals(CurrentStructure) && !CurrentStructure.Settings.IsTextLabel && !CurrentStructure.Settings.IsConnector)
			{
				CurrentStructure.FreeformingAllowed = true;
				UpdateFreeformSettings(CurrentStructure);
				return;
			}
			if (CurrentStructure.Settings.IsTextLabel)
			{
				TextLabelStructureConfiguratorControl.Attachement.SetVisible(true);
				TextLabelStructureConfiguratorControl.Attachement.Text = (CurrentStructure.Settings as TextStructureSettings).Text;
				CurrentStructure.Visible = false;
				// The label mesh is hidden while the attachment shows the same text. Clearing
				// IgnoreFurtherEvents lets this mouse event go on to be handled.
				argsMayBeNull.IgnoreFurtherEvents = false;
				return;
			}
			if (CurrentStructure.Settings.IsConnector)
			{
				(CurrentStructure.Settings as MountConnectorStructureSettings).SelectConnectedMounts();
			}
		}

		/// <summary>
		/// Projects the handle into screen space, flattens z and measures the distance to the
		/// mouse. Example: a handle at (100,100) and the mouse at (118,124) are 30 apart, so the
		/// result is true.
		/// </summary>
		private bool IsMouseCursorCloseToHandle(ViewerObject handle)
		{
			if (GetScene() == null || handle == null)
				return false;

			Vec3 screenLoc = GetScene().ScreenMatrix * handle.Location;
			screenLoc.z = 0;
			Vec3 mouseLoc = Vec3.Zero;
			mouseLoc.x = GetScene().GetMousePositionInScreenCoordinates().X;
			mouseLoc.y = GetScene().GetMousePositionInScreenCoordinates().Y;
			double dist = screenLoc.distanceTo(mouseLoc);
			double margin = 30;
			return dist <= margin;
		}

		/// <summary>
		/// Hover feedback: a handle grows to the grabbed radius while the cursor is near it and
		/// shrinks back once the cursor leaves. Nothing changes during freeforming, during
		/// placement preview, or while handles or their Tag flags are missing.
		/// </summary>
		private void EnlargeStructureHandleIfCloseEnough()
		{
			if (CurrentStructure == null || GetScene() == null || GetScene().IsFreeformingGoingOnRightNow(false) || _structureHandle01 == null || _structureHandle01.Tag == null || _structureHandle02 == null || _structureHandle02.Tag == null || IsPlacementPreview)
				return;

			bool isMouseCloseToLeftHandle = IsMouseCursorCloseToHandle(_structureHandle01);
			bool isMouseCloseToRightHandle = IsMouseCursorCloseToHandle(_structureHandle02);
			// The tolerance compares radii held as doubles. The early return skips radius writes
			// when the cursor is far from both handles and both are already at normal size.
			double margin = 0.0000001;
			if (!isMouseCloseToLeftHandle && !isMouseCloseToRightHandle && Math.Abs(_structureHandle01.Radius - _structureHandleRadius) < margin && Math.Abs(_structureHandle02.Radius - _structureHandleRadius) < margin)
				return;

			// A handle is not enlarged while the other one is flagged as grabbed, so only the
			// handle being dragged looks active.
			if (isMouseCloseToLeftHandle && _structureHandle01.Radius < _structureHandleGrabbedRadius && !(bool)_structureHandle02.Tag)
				_structureHandle01.Radius = _structureHandleGrabbedRadius;
			else if (!isMouseCloseToLeftHandle && _structureHandle01.Radius > _structureHandleRadius)
				_structureHandle01.Radius = _structureHandleRadius;

			if (isMouseCloseToRightHandle && _structureHandle02.Radius < _structureHandleGrabbedRadius && !(bool)_structureHandle01.Tag)
				_structureHandle02.Radius = _structureHandleGrabbedRadius;
			else if (!isMouseCloseToRightHandle && _structureHandle02.Radius > _structureHandleRadius)
				_structureHandle02.Radius = _structureHandleRadius;
		}
		/// <summary>
		/// Tag is used as the handle's grabbed flag. A drag counts only while the left button alone
		/// is held, or during the placed-by-handles preview.
		/// </summary>
		private bool IsAnyStructureHandleGrabbed()
		{
			if (_structureHandle01 == null || _structureHandle02 == null || CurrentStructure == null || (!MouseHelper.IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons.Left) && !CurrentStructure.IsPlacedByHandlesPreview))
				return false;

			// An existing grab is kept without new hit tests, so a fast drag that leaves the
			// 30-unit margin does not drop the handle.
			if (CurrentStructure.IsPlacedByHandlesPreview || ((_structureHandle01.Tag != null && (bool)_structureHandle01.Tag) || (_structureHandle02.Tag != null && (bool)_structureHandle02.Tag)))
				return true;

			// A handle becomes grabbed when it is the sphere under the cursor or lies within the
			// proximity margin.
			_structureHandle01.Tag = GetHandleIfUnderMouse() == _structureHandle01 || IsMouseCursorCloseToHandle(_structureHandle01) || (_structureHandle01.Tag != null && (bool)_structureHandle01.Tag && MouseHelper.IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons.Left));
			_structureHandle02.Tag = GetHandleIfUnderMouse() == _structureHandle02 || IsMouseCursorCloseToHandle(_structureHandle02) || (_structureHandle02.Tag != null && (bool)_structureHandle02.Tag && MouseHelper.IsMouseButtonPressedExclusively(System.Windows.Forms.MouseButtons.Left));

			// When the handles are close on screen, both may qualify; the nearer one wins.
			// Example: dist01 = 12 and dist02 = 20 give handle 01. A tie goes to handle 02.
			if ((bool)_structureHandle01.Tag && (bool)_structureHandle02.Tag)
			{
				Vec3 screenLoc01 = GetScene().ScreenMatrix * _structureHandle01.Location;
				screenLoc01.z = 0;
				Vec3 screenLoc02 = GetScene().ScreenMatrix * _structureHandle02.Location;
				screenLoc02.z = 0;
				Vec3 mouseLoc = Vec3.Zero;
				mouseLoc.x = GetScene().GetMousePositionInScreenCoordinates().X;
				mouseLoc.y = GetScene().GetMousePositionInScreenCoordinates().Y;
				double dist01 = screenLoc01.distanceTo(mouseLoc);
				double dist02 = screenLoc02.distanceTo(mouseLoc);
				_structureHandle01.Tag = dist01 < dist02;
				_structureHandle02.Tag = !(bool)_structureHandle01.Tag;
			}
			return (bool)_structureHandle01.Tag || (bool)_structureHandle02.Tag;
		}
		/// <summary>
		/// Returns the first sphere under the cursor of any kind. Callers compare the reference
		/// against a specific handle.
		/// </summary>
		private ViewerObject GetHandleIfUnderMouse()
		{
			foreach (ObjectPartInfo opi in GetScene().ObjectsUnderCursor)
			{
				if (opi.ViewerObject.GetType() == typeof(SphereObject))
					return opi.ViewerObject;
			}
			return null;
		}
		/// <summary>
		/// Shows a notification only when the requested undo or redo step did not run.
		/// </summary>
		private void CheckAndShowInformationAboutUnavailableUndoRedoAction(bool undoOrRedoWasPerformed)
		{
			if (!undoOrRedoWasPerformed)
			{
				SolverenNotification.Show("DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.UnavailableUndoRedo.Message", "DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.UnavailableUndoRedo.Caption", MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Returns the control to placement preview mode. The preview flag is set first, and the
		/// steps that use CurrentStructure run before it is cleared.
		/// </summary>
		private void ResetForNewStructurePlacement()
		{
			IsPlacementPreview = true;
			DeselectStructure(CurrentStructure);
			DeleteStructureHandles();
			ResetSizeSliderInCaseLongDistanceMountConnectorWasUsedBefore(CurrentStructure);
			ResetTextLabelAttachment();

			CurrentStructure = null;
			// Every existing structure is made a mouse collider again, so it can be clicked for
			// selection while a new structure is being placed.
			List<SurgicalGuideAddSubtractStructure> l = m_processor.GetAllExistingStructures(GetScene());
			l.ForEach((SurgicalGuideAddSubtractStructure sgs) => 
			{
				sgs.IsMouseCollider = MouseColliderState.Yes;
			});

			useAttachmentAlsoForFixationGuide.Visibility = Visibility.Collapsed;
			structureSettings.IsEnabled = true;
		}

		/// <summary>
		/// Both mounts must already be chosen. The requested length goes in as the contact size,
		/// and the generator writes back through ref the size it actually used.
		/// </summary>
		private ViewerObject CreateMountConnector()
		{
			if (m_processor == null || m_processor.MountConnectorStructureMount01 == null || m_processor.MountConnectorStructureMount02 == null)
				return null;

			ViewerObject mountConnector = null;

			ValueSlider structureThicknessSlider = UIHelper.FindChild<ValueSlider>(structureSettings, _structureThicknessSliderName);
			ValueSlider structureLengthSlider = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
			if (structureLengthSlider != null)
			{
				var requestedStructureLength = structureLengthSlider.Value.GetValueOrDefault();
				double computedContactSize = requestedStructureLength;
				// Without a thickness slider, zero is passed as the requested thickness.
				double requestedThickness = structureThicknessSlider != null ? structureThicknessSlider.Value.GetValueOrDefault() : 0.0;
				mountConnector = m_processor.GenerateMountConnector(requestedThickness, computedContactSize, null, ref computedContactSize);
				// If the connector needed more than requested, the length slider is widened to 1.5
				// times that size and moved to it. Example: 8 requested and 12 computed gives a
				// maximum of 18 and a value of 12. The handler is detached so this change does not
				// regenerate the connector.
				if (requestedStructureLength < computedContactSize)
				{
					structureLengthSlider.ValueChanged -= ConnectorSliders_ValueChanged;
					structureLengthSlider.MaxSlider = 1.5 * computedContactSize;
					structureLengthSlider.Value = computedContactSize;
					structureLengthSlider.ValueChanged += ConnectorSliders_ValueChanged;
				}
			}

			// With no length slider, or when generation fails, the user is told and the mount
			// choice starts over.
			if (mountConnector == null)
			{
				SolverenNotification.Show("DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnectorNotGenerated.Description", "DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnectorNotGenerated.Caption", MessageBoxImage.Asterisk);
				ResetMountConnectorInformation();
			}
			return mountConnector;
		}
		/// <summary>
		/// Handles clicks on mounts while the connector type is selected. The two radio buttons
		/// mark which slot the next click fills, and filling one checks the other, so clicks
		/// alternate. Example: slot 01 is checked and mount A is clicked, so A becomes mount 01 and
		/// slot 02 is checked; clicking B then fills mount 02.
		/// </summary>
		private void SetMountForMountConnectorStructure(ToothPart mount, Vec3 clickedLocation)
		{
			StructureSettings.ObjectType selectedStructureObjectType = GetSelectedStructureObjectType();
			if (m_processor == null || mount == null || !m_processor.GetMountParts().Contains(mount.PartType) || selectedStructureObjectType != StructureSettings.ObjectType.Connector || structureSettings == null)
				return;

			IconAndTextRadioButton removeL = UIHelper.FindChild<IconAndTextRadioButton>(structureSettings, _btnNameSelectedMount01);
			IconAndTextRadioButton removeR = UIHelper.FindChild<IconAndTextRadioButton>(structureSettings, _btnNameSelectedMount02);
			if (removeL == null || removeR == null)
				return;

			// clicking on one of the already selected mounts does nothing
			if (object.ReferenceEquals(m_processor.MountConnectorStructureMount01, mount) || object.ReferenceEquals(m_processor.MountConnectorStructureMount02, mount) || !(removeL.IsChecked.GetValueOrDefault() || removeR.IsChecked.GetValueOrDefault()))
				return;

			// The structure built for the previous mount pair is removed from the scene before a
			// slot changes.
			if (CurrentStructure != null)
			{
				ResetSizeSliderInCaseLongDistanceMountConnectorWasUsedBefore(CurrentStructure);
				RemoveStructureFromScene(CurrentStructure);
			}

			// The mount replaced in the slot is deselected first, so only the mounts currently in
			// the slots appear selected.
			if (removeL.IsChecked.GetValueOrDefault())
			{
				// currently selecting first mount
				if (m_processor.MountConnectorStructureMount01 != null)
					m_processor.MountConnectorStructureMount01.IsSelected = false;
				m_processor.MountConnectorStructureMount01 = mount;
				UpdateDisplayedInfoOfSelectedMount(mount, _infoNameOfSelectedMount01);
				removeR.IsChecked = true;
			}
			else if (removeR.IsChecked.GetValueOrDefault())
			{
				// currently selecting second mount
				if (m_processor.MountConnectorStructureMount02 != null)
					m_processor.MountConnectorStructureMount02.IsSelected = false;
				m_processor.MountConnectorStructureMount02 = mount;
				UpdateDisplayedInfoOfSelectedMount(mount, _infoNameOfSelectedMount02);
				removeL.IsChecked = true;
			}

			mount.IsSelected = true;

			// Once both slots are filled, neither radio is checked, so further mount clicks are
			// ignored until the slots are reset.
			if (m_processor.MountConnectorStructureMount01 != null && m_processor.MountConnectorStructureMount02 != null)
			{
				removeL.IsChecked = false;
				removeR.IsChecked = false;

				// If a connector already joins these two mounts, it is selected instead and no
				// duplicate is added.
				SurgicalGuideAddSubtractStructure structureMayBeNull = m_processor.CheckIfMountConnectorBetweenSelectedMountsAlreadyExists();
				if (structureMayBeNull != null)
				{
					UpdateCurrentStructureInCaseAnotherObjectIsSelected(structureMayBeNull);
					(CurrentStructure.Settings as MountConnectorStructureSettings).SelectConnectedMounts();

					SolverenNotification.Show("DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnectorAlreadyExists.Description", "DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnectorAlreadyExists.Caption", MessageBoxImage.Asterisk);
					return;
				}
			}

			// Also reached after the first mount of a pair is chosen, not only once both are set.
			AddSelectedStructureToScene();
			AddStructureToUndoRedoInformation(CurrentStructure);
		}
		/// <summary>
		/// Clears the processor's mount slots and restores the default text in both info fields.
		/// Checking the first slot's radio makes the next mount click fill mount 01. If the
		/// controls are not found, the connector settings are added instead.
		/// </summary>
		private void ResetMountConnectorInformation()
		{
			if (m_processor != null)
				m_processor.ResetMountConnectorInformation();
			TextBlock infoTextBlock01 = UIHelper.FindChild<TextBlock>(structureSettings, _infoNameOfSelectedMount01);
			TextBlock infoTextBlock02 = UIHelper.FindChild<TextBlock>(structureSettings, _infoNameOfSelectedMount02);
			IconAndTextRadioButton removeFromConnectorStructureBtn = UIHelper.FindChild<IconAndTextRadioButton>(structureSettings, _btnNameSelectedMount01);
			if (infoTextBlock01 != null && infoTextBlock02 != null && removeFromConnectorStructureBtn != null)
			{
				infoTextBlock01.Text = ConfigBase.Translation["DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnector.SelectedMountDefaultDescription"];
				infoTextBlock02.Text = ConfigBase.Translation["DentalProcessorControls.SurgicalGuideAddRemoveStructuresProcessorControl.MountConnector.SelectedMountDefaultDescription"];
				removeFromConnectorStructureBtn.IsChecked = true;
			}
			else
			{
				AddMountConnectorStructureSettings();
			}
		}
		/// <summary>
		/// Writes the mount's display type and an identifier on a second line into the named text
		/// block.
		/// </summary>
		private void UpdateDisplayedInfoOfSelectedMount(ToothPart selectedMount, string selectedMountInfoName)
		{
			if (selectedMount == null || String.IsNullOrEmpty(selectedMountInfoName) || m_processor == null)
				return;

			TextBlock selectedMountInfoTextBlockMayBeNull = UIHelper.FindChild<TextBlock>(structureSettings, selectedMountInfoName);

			switch (selectedMount.PartType)
			{
				case ToothPartType.ImplantMount:
					selectedMountInfoTextBlockMayBeNull.Text = selectedMount.PartTypeForDisplay + Environment.NewLine + "(" + selectedMount.ToothNumberStringForDisplay + ")";
					break;
				// An anchor pin is numbered by its 1-based position in the anchor pin list.
				// Example: the third pin shows "(# 3)". First requires a pin whose associated
				// anchor pin part is this mount.
				case ToothPartType.AnchorPin:
					ImplantPlanningData.AnchorPin selectedAnchorPin = ImplantPlanningHelper.AnchorPins.First((p) => p.GetAssociatedPartOfType(ToothPartType.AnchorPin).Equals(selectedMount));
					string pinNumber = (ImplantPlanningHelper.AnchorPins.IndexOf(selectedAnchorPin) + 1).ToString();
					selectedMountInfoTextBlockMayBeNull.Text = selectedMount.PartTypeForDisplay + Environment.NewLine + "(# " + pinNumber + ")";
					break;
				default:
					// With a debugger attached, an unexpected part type throws; otherwise the text
					// is left as it was.
					if (Debugger.IsAttached)
						throw new Exception("Dear developer: A non valid mount type is detected. This should not happen!");
					break;
			}
		}
		/// <summary>
		/// Rebuilds a connector's mesh with new thickness and size, keeping the structure's
		/// long-distance flag. The temporary object is disposed by the using block after its mesh
		/// is copied. If generation fails, the method returns false and the mesh stays unchanged.
		/// </summary>
		private bool UpdateMountConnectorStructure(SurgicalGuideAddSubtractStructure sgs, double minimumThickess, double contactSize)
		{
			if (sgs == null || m_processor == null)
				return false;

			double computedContactSize = contactSize;
			bool isLongDistanceConnector = (sgs.Settings as MountConnectorStructureSettings).IsLongDistanceConnector;
			using (ViewerObject updatedMountConnector = m_processor.GenerateMountConnector(minimumThickess, contactSize, isLongDistanceConnector, ref computedContactSize))
			{
				if (updatedMountConnector != null)
				{
					sgs.CopyMeshFrom(updatedMountConnector);
					sgs.Refresh();
					GetScene().EnforceDrawSoon();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// For a long-distance connector, the length slider goes back to a maximum of 100 and a
		/// value of 10. The handler is detached so the reset does not regenerate the connector.
		/// </summary>
		private void ResetSizeSliderInCaseLongDistanceMountConnectorWasUsedBefore(SurgicalGuideAddSubtractStructure sgs)
		{
			if (sgs == null || !sgs.Settings.IsConnector)
				return;

			ValueSlider sizeSlider = UIHelper.FindChild<ValueSlider>(structureSettings, _structureLengthSliderName);
			if (sizeSlider != null && (sgs.Settings as MountConnectorStructureSettings).IsLongDistanceConnector)
			{
				sizeSlider.ValueChanged -= ConnectorSliders_ValueChanged;
				sizeSlider.MaxSlider = 100;
				sizeSlider.Value = 10.0;
				sizeSlider.ValueChanged += ConnectorSliders_ValueChanged;
			}
		}

		/// <summary>
		/// Up rotates about the negative occlusal axis and Down about the positive one; any other
		/// key leaves the axis NaN and does nothing. Text labels and connectors are not rotated
		/// this way.
		/// </summary>
		private void RotateStructureByKeyboard(SurgicalGuideAddSubtractStructure sgs, System.Windows.Forms.KeyEventArgs e)
		{
			if (sgs == null || sgs.Settings.IsTextLabel || sgs.Settings.IsConnector)
				return;

			Vec3 axis = Vec3.NaN;
			if (e.KeyCode == System.Windows.Forms.Keys.Up)
				axis = -CurrentStructure.AxisOcclusal;
			if (e.KeyCode == System.Windows.Forms.Keys.Down)
				axis = CurrentStructure.AxisOcclusal;

			if (!axis.isNaN_Or_Infinity)
			{
				// The configured step is in degrees and is converted to radians. Example: 5
				// degrees gives about 0.0873 radians. The rotation is about the structure's
				// center, and the backup is stored after it.
				double angle = DentalData.ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance.SurgicalGuideAddRemoveStructureManualRotationValue * Math.PI / 180;
				Matrix4 r = Matrix4.Rotation(axis, angle, CurrentStructure.GetCenter());
				CurrentStructure.MatrixToWorld *= r;
				CurrentStructure.Backup_StoreData(false);
				ImplantPlanningHelper.EnforceDrawSoonAll();
			}
		}

		/// <summary>
		/// Queued at ContextIdle priority, so it runs after pending dispatcher work, and rechecks
		/// every object it needs at that time.
		/// </summary>
		private void AlignCameraViewOnTopPart()
		{
			Application.Current.Dispatcher.InvokeAsync(() =>
			{
				if (m_processor != null && GetScene() != null && GetJaw() != null && GetJaw().ImplantPlanningData != null && GetJaw().SurgicalGuideData != null)
				{
					ToothPart top = m_processor.GetSurgicalGuideTop();
					if (top != null)
					{
						Vec3 axisOcc = m_processor.GetOcclusalAxis();
						// When an existing template is adjusted and no fixation guide is pending,
						// the occlusal axis is flipped, so the camera looks from the other side.
						if (m_processor.SurgicalGuideWorkflow == SurgicalGuideData.SurgicalGuideWorkflows.AdjustingExistentTemplate && !GetJaw().SurgicalGuideData.FixationGuideCreationIsPending)
							axisOcc *= -1;

						GetScene().AnimateFrom();
						GetScene().SetViewAxes(GetJaw().ImplantPlanningData.JawAxisLeft, -GetJaw().ImplantPlanningData.JawAxisFront, axisOcc);
						GetScene().SetRotationCenter(top.BoundingBoxO.Center);
						// Zooms to the top part's bounding box scaled by 1.4, which leaves room
						// around the part.
						GetScene().ZoomToBox(top.BoundingBoxO.GetScaled(1.4));
						GetScene().AnimateTo(true);
						GetScene().EnforceDrawNow();
					}
				}
			}, DispatcherPriority.ContextIdle);
		}

		/// <summary>
		/// Finds a point inside the top part between two of its surface hits, pulled back from the
		/// top surface by a given distance. If a step finds no hit, the mouse location on the top
		/// part is returned unchanged.
		/// </summary>
		private Vec3 GetCenterPointOfWindowStructureAtDefinedDistanceFromTopPart(ToothPart bottomPart, ToothPart topPart, Vec3 contactPointToBottom, Vec3 currentMouseLocationOnTopPart, Vec3 nearestNormalOnCurve, double minIntersectionDistance, double maxIntersectionDistance, double distanceFromTopPartForWindowStructuresForPlacementPreview)
		{
			if (bottomPart == null || topPart == null)
				return currentMouseLocationOnTopPart;

			// Rays go both ways along the curve normal from the contact point on the bottom part
			// to find where the top part is entered.
			ObjectPartInfo ppF = topPart.findRayIntersection(new Ray(contactPointToBottom, nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
			ObjectPartInfo ppB = topPart.findRayIntersection(new Ray(contactPointToBottom, -nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
			if (ppF != null || ppB != null)
			{
				Vec3 entry;
				if (ppF != null)
					entry = ppF.LocationGlobal;
				else
					entry = ppB.LocationGlobal;
				bool loopExit = false;
				double movementDistance = 0.1;
				// The entry moves 0.1 along the top part's occlusal axis until rays no longer hit
				// the bottom part either way. Example: a bottom hit that persists for 1.0 of
				// travel takes 10 steps.
				while (!loopExit)
				{
					ppF = bottomPart.findRayIntersection(new Ray(entry, nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
					ppB = bottomPart.findRayIntersection(new Ray(entry, -nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
					if (ppF != null || ppB != null)
					{
						entry += topPart.AxisOcclusal * movementDistance;
					}
					else
					{
						loopExit = true;
					}
				}
				ppF = topPart.findRayIntersection(new Ray(entry, nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
				ppB = topPart.findRayIntersection(new Ray(entry, -nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
				// If one side finds no hit, a single ray that passes through both walls can still
				// give the two hits needed.
				if (ppF == null || ppB == null)
				{
					var hits = topPart.findRayIntersections(new Ray(entry, nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
					if (hits != null && hits.Count >= 2)
					{
						ppF = hits[0];
						ppB = hits[1];
					}
					else
					{
						hits = topPart.findRayIntersections(new Ray(entry, -nearestNormalOnCurve), minIntersectionDistance, maxIntersectionDistance);
						if (hits != null && hits.Count >= 2)
						{
							ppF = hits[0];
							ppB = hits[1];
						}
					}
				}
				if (ppF != null && ppB != null)
				{
					// Midpoint of the two wall hits. Example: hits at (0,0,0) and (4,0,0) give
					// (2,0,0). A ray along the occlusal axis from there finds the top surface.
					Vec3 avgCenter = (ppF.LocationGlobal + ppB.LocationGlobal) * 0.5;
					var ppT = topPart.findRayIntersection(new Ray(avgCenter, topPart.AxisOcclusal), minIntersectionDistance, maxIntersectionDistance);
					if (ppT != null)
					{
						// The result sits the given distance back from that top surface hit,
						// against the occlusal axis.
						entry = ppT.LocationGlobal - topPart.AxisOcclusal * distanceFromTopPartForWindowStructuresForPlacementPreview;
						return entry;
					}
					else
					{
						if (Debugger.IsAttached)
							Trace.WriteLine("No intersection found with top part!");
					}
				}
			}
			return currentMouseLocationOnTopPart;
		}
	}
}
