/*
 * Private helpers of the prosthetic tooth model editor control. They copy data between a
 * ProstheticToothSet, or a loaded non-prosthetic library tooth bow, and the editor's properties
 * and panels. They also turn tooth freeforming in the 3D viewer on and off, write dragged tooth
 * poses back into the edited teeth, work out which tooth parts are selected, and fill the
 * articulator list. UpdateViewFromSet and UpdateSetFromView mirror each other and both clear
 * m_TeethPositionsModified; UpdateAxisForTooth sets that flag whenever a pose differs from the
 * stored one. The selection helpers read comboBoxSelectToothToEdit2 while the nesting tab is
 * selected and comboBoxSelectToothToEdit otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using DentalProcessors.Views;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for ProstheticToothModelEditorControl.xaml
	/// </summary>
	public partial class ProstheticToothModelEditorControl : IProcessorControl, IUndoRedo, System.ComponentModel.IDataErrorInfo
	{
		#region Private functions

		/// <summary>
		/// Picks one of three layouts. A loaded non-prosthetic bow wins even when a set is passed.
		/// With no set, or in non-prosthetic editor mode without a loaded bow, everything is
		/// hidden. Otherwise the full set layout is shown and filled from currentSet.
		/// </summary>
		private void UpdateViewFromSet(ProstheticToothSet currentSet)
		{
			// This runs before the branch choice, so in non-prosthetic editor mode the new-set
			// button is hidden whichever layout follows.
			if (this.IsNonProstheticLibraryToothEditorMode == true)
			{
				buttonNewSet.Visibility = Visibility.Hidden;
				buttonNewSet.IsEnabled = false;
			}

			if (m_CurrentNonProstheticLibraryToothBow != null)
			{
				// Non-prosthetic library tooth
				this.groupBoxType.Visibility = Visibility.Collapsed;
				this.groupBoxInfo.Visibility = Visibility.Collapsed;
				this.groupBoxInfoNonProsthetic.Visibility = Visibility.Visible;
				this.groupBoxHeadShape.Visibility = Visibility.Collapsed;
				this.groupBoxCompatibleWith.Visibility = Visibility.Collapsed;
				this.groupBoxFinalSetupPlanes.Visibility = Visibility.Collapsed;
				this.groupBoxDistances.Visibility = Visibility.Collapsed;
				this.groupBoxOcclusalPlane.Visibility = Visibility.Collapsed;
				this.tabItemToothModel.IsEnabled = true;
				this.tabItemNesting.IsEnabled = false;
				this.buttonSaveSet.IsEnabled = true;
				this.checkBoxEditAxisInBlankHolderPosition.Visibility = Visibility.Collapsed;
				this.expanderAdvancedPinSettings.Visibility = Visibility.Collapsed;

				// The set name is the name of the folder holding the bow file, not the file name
				// itself.
				this.SetName = new FileInfo(m_CurrentNonProstheticLibraryToothBowFilename).Directory.Name;
				this.textBoxNameNonProsthetic.Text = this.SetName;

				// Only number, position and the occlusal and mesial axes are carried over; every
				// other field of the new Tooth objects keeps its default.
				List<ProstheticToothSet.Tooth> teethList = new List<ProstheticToothSet.Tooth>();
				foreach (ModelTooth toothIterator in m_CurrentNonProstheticLibraryToothBow.ModelTeeth)
				{
					ProstheticToothSet.Tooth tooth1 = new ProstheticToothSet.Tooth();
					tooth1.Number = toothIterator.Number;
					tooth1.Position = toothIterator.Position;
					tooth1.AxisOcclusal = toothIterator.AxisOcclusal;
					tooth1.AxisMesial = toothIterator.AxisMesial;
					teethList.Add(tooth1);
				}

				this.Teeth = teethList;
				// A freshly loaded bow counts as unmodified until UpdateAxisForTooth sees a pose
				// change.
				m_TeethPositionsModified = false;
			}
			else if (currentSet == null || this.IsNonProstheticLibraryToothEditorMode == true)
			{
				this.groupBoxType.Visibility = Visibility.Collapsed;
				this.groupBoxInfo.Visibility = Visibility.Collapsed;
				this.groupBoxInfoNonProsthetic.Visibility = Visibility.Collapsed;
				this.groupBoxHeadShape.Visibility = Visibility.Collapsed;
				this.groupBoxCompatibleWith.Visibility = Visibility.Collapsed;
				this.groupBoxFinalSetupPlanes.Visibility = Visibility.Collapsed;
				this.groupBoxDistances.Visibility = Visibility.Collapsed;
				this.groupBoxOcclusalPlane.Visibility = Visibility.Collapsed;
				// The bow tab is selected here because the model and nesting tabs are disabled
				// just below and must not stay active.
				this.tabItemToothBow.IsSelected = true;
				this.tabItemToothModel.IsEnabled = false;
				this.tabItemNesting.IsEnabled = false;
				this.buttonSaveSet.IsEnabled = false;

				this.comboBoxType.SelectedIndex = 0;
			}
			else
			{
				this.groupBoxType.Visibility = Visibility.Visible;
				this.groupBoxInfo.Visibility = Visibility.Visible;
				this.groupBoxInfoNonProsthetic.Visibility = Visibility.Collapsed;
				this.groupBoxHeadShape.Visibility = Visibility.Visible;
				this.groupBoxCompatibleWith.Visibility = Visibility.Visible;
				this.groupBoxFinalSetupPlanes.Visibility = Visibility.Visible;
				this.groupBoxDistances.Visibility = Visibility.Visible;
				this.groupBoxOcclusalPlane.Visibility = Visibility.Visible;
				this.tabItemToothModel.IsEnabled = true;
				this.tabItemNesting.IsEnabled = true;
                this.buttonSaveSet.IsEnabled = true;

				// Selects the type entry whose name maps to the set's runtime type. If no entry
				// matches, the previous selection stays.
				foreach (object item in this.comboBoxType.Items)
				{
					if (currentSet.GetType() == GetProstheticToothSetTypeByName(item.ToString()))
					{
						this.comboBoxType.SelectedItem = item;
						break;
					}
				}

				this.checkBoxEditAxisInBlankHolderPosition.Visibility = Visibility.Visible;
				this.expanderAdvancedPinSettings.Visibility = Visibility.Visible;

				SetName = currentSet.Name;
				Supplier = currentSet.Supplier;
				Series = currentSet.Series;
				HeadShape = currentSet.HeadShape;
				OcclusalPlane = currentSet.OcclusalPlane;
				UniqueIdentifier = currentSet.UniqueIdentifier;
				Version = currentSet.Version;
				CompatibleWith = currentSet.CompatibleWith;
				Teeth = currentSet.Teeth;
				this.TeethRequireMachining = currentSet.TeethRequireMachining.GetValueOrDefault(false);

				// Posterior sets show the 34-36 and 44-46 distance rows and collapse the 13-23 row
				// to zero height. Anterior upper sets do the reverse and clear both planes to NaN.
				// Anterior lower sets hide both group boxes.
				if (currentSet is ProstheticToothSet.PosteriorSet)
				{
					ProstheticToothSet.PosteriorSet posteriorSet = currentSet as ProstheticToothSet.PosteriorSet;
					this.Distance3436 = posteriorSet.Distance3436;
					this.Distance4446 = posteriorSet.Distance4446;
					this.FinalSetupPlaneLeft = posteriorSet.FinalSetupPlaneLeft;
					this.FinalSetupPlaneRight = posteriorSet.FinalSetupPlaneRight;
					this.groupBoxFinalSetupPlanes.Visibility = Visibility.Visible;
					this.groupBoxDistances.Visibility = Visibility.Visible;
					this.rowDistance1323.Height = new GridLength(0);
					this.rowDistance3436.Height = new GridLength(1, GridUnitType.Star);
					this.rowDistance4446.Height = new GridLength(1, GridUnitType.Star);
				}
				else if (currentSet is ProstheticToothSet.AnteriorUpperSet)
				{
					ProstheticToothSet.AnteriorUpperSet anteriorUpperSet = currentSet as ProstheticToothSet.AnteriorUpperSet;
					this.Distance1323 = anteriorUpperSet.Distance1323;
					this.FinalSetupPlaneLeft = CPlane.NaN;
					this.FinalSetupPlaneRight = CPlane.NaN;
					this.groupBoxFinalSetupPlanes.Visibility = Visibility.Collapsed;
					this.groupBoxDistances.Visibility = Visibility.Visible;
					this.rowDistance1323.Height = new GridLength(1, GridUnitType.Star);
					this.rowDistance3436.Height = new GridLength(0);
					this.rowDistance4446.Height = new GridLength(0);
				}
				else if (currentSet is ProstheticToothSet.AnteriorLowerSet)
				{
					this.FinalSetupPlaneLeft = CPlane.NaN;
					this.FinalSetupPlaneRight = CPlane.NaN;
					this.groupBoxFinalSetupPlanes.Visibility = Visibility.Collapsed;
					this.groupBoxDistances.Visibility = Visibility.Collapsed;
				}

				// Finds the item whose Tag equals the set's nullable value, with a null Tag
				// matching null. An unknown value gets a new item carrying that value, e.g. mode 7
				// adds an item shown as "7". This keeps the stored value displayable and lets
				// UpdateSetFromView write it back unchanged.
				var comboBoxItem = comboBoxFreeformMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i => ((i.Tag == null && currentSet.FreeformMode == null) || (i.Tag != null && currentSet.FreeformMode != null && (int)i.Tag == currentSet.FreeformMode)));
				if (comboBoxItem == null)
				{
					comboBoxItem = new ComboBoxItem { Tag = currentSet.FreeformMode, Content = currentSet.FreeformMode.ToString() };
					comboBoxFreeformMode.Items.Add(comboBoxItem);
				}
				comboBoxFreeformMode.SelectedItem = comboBoxItem;

				var comboBoxItemSingleArch = comboBoxFreeformModeSingleArch.Items.Cast<ComboBoxItem>().FirstOrDefault(i => ((i.Tag == null && currentSet.FreeformModeSingleArch == null) || (i.Tag != null && currentSet.FreeformModeSingleArch != null && (int)i.Tag == currentSet.FreeformModeSingleArch)));
				if (comboBoxItemSingleArch == null)
				{
					comboBoxItemSingleArch = new ComboBoxItem { Tag = currentSet.FreeformModeSingleArch, Content = currentSet.FreeformModeSingleArch.ToString() };
					comboBoxFreeformModeSingleArch.Items.Add(comboBoxItemSingleArch);
				}
				comboBoxFreeformModeSingleArch.SelectedItem = comboBoxItemSingleArch;

				var comboBoxItemScalingMode = comboBoxScalingMode.Items.Cast<ComboBoxItem>().FirstOrDefault(i => ((i.Tag == null && currentSet.ScalingMode == null) || (i.Tag != null && currentSet.ScalingMode != null && (int)i.Tag == currentSet.ScalingMode)));
				if (comboBoxItemScalingMode == null)
				{
					comboBoxItemScalingMode = new ComboBoxItem { Tag = currentSet.ScalingMode, Content = currentSet.ScalingMode.ToString() };
					comboBoxScalingMode.Items.Add(comboBoxItemScalingMode);
				}
				comboBoxScalingMode.SelectedItem = comboBoxItemScalingMode;

				// When the set has no scale-factor pair, both bounds become null.
				this.MinScalingFactor = currentSet.ProstheticToothScalingMinMaxInitialScaleFactor?.Min;
				this.MaxScalingFactor = currentSet.ProstheticToothScalingMinMaxInitialScaleFactor?.Max;

				var comboBoxItemAvailibility = comboBoxAvailabilityRestriction.Items.Cast<ComboBoxItem>().FirstOrDefault(i => ((i.Tag == null && currentSet.AvailabilityRestriction == null) || (i.Tag != null && currentSet.AvailabilityRestriction != null && (int)i.Tag == currentSet.AvailabilityRestriction)));
				if(comboBoxItemAvailibility == null)
                {
					comboBoxItemAvailibility = new ComboBoxItem { Tag = currentSet.AvailabilityRestriction.Value, Content = currentSet.AvailabilityRestriction.ToString() };
					comboBoxAvailabilityRestriction.Items.Add(comboBoxItemAvailibility);
				}
				this.comboBoxAvailabilityRestriction.SelectedItem = comboBoxItemAvailibility;

				// Set once the combo boxes are done; UpdateSetFromView writes this property back
				// to the same set field.
				ToothPocketOffsetMinimum = currentSet.ToothPocketOffsetMinimum;

				m_TeethPositionsModified = false;
			}
		}

		/// <summary>
		/// Writes the editor state back into currentSet. While a non-prosthetic bow is loaded
		/// nothing is written and only the modified flag is cleared. Otherwise currentSet must be
		/// non-null.
		/// </summary>
		private void UpdateSetFromView(ProstheticToothSet currentSet)
		{
			if (m_CurrentNonProstheticLibraryToothBow != null)
			{
				m_TeethPositionsModified = false;
				return;
			}

			currentSet.Name = SetName;
			currentSet.Supplier = Supplier;
			currentSet.Series = Series;
			currentSet.HeadShape = HeadShape;
			currentSet.OcclusalPlane = OcclusalPlane;
			currentSet.UniqueIdentifier = UniqueIdentifier;
			currentSet.Version = Version;
			currentSet.CompatibleWith = CompatibleWith;
			currentSet.Teeth = Teeth;
			currentSet.TeethRequireMachining = TeethRequireMachining.GetValueOrDefault(false);

			// Only posterior and anterior upper sets receive distance values; anterior lower sets
			// get none.
			if (currentSet is ProstheticToothSet.PosteriorSet)
			{
				(currentSet as ProstheticToothSet.PosteriorSet).Distance3436 = this.Distance3436;
				(currentSet as ProstheticToothSet.PosteriorSet).Distance4446 = this.Distance4446;
				(currentSet as ProstheticToothSet.PosteriorSet).FinalSetupPlaneLeft = this.FinalSetupPlaneLeft;
				(currentSet as ProstheticToothSet.PosteriorSet).FinalSetupPlaneRight = this.FinalSetupPlaneRight;
			}
			else if (currentSet is ProstheticToothSet.AnteriorUpperSet)
			{
				(currentSet as ProstheticToothSet.AnteriorUpperSet).Distance1323 = this.Distance1323;
			}

			// Each combo value is written only when a ComboBoxItem is selected; with no selection
			// the set keeps its earlier value. The cast to int? matches the Tag values placed by
			// UpdateViewFromSet.
			if (comboBoxFreeformMode.SelectedItem is ComboBoxItem item)
			{
				currentSet.FreeformMode = (int?)item.Tag;
			}

			if (comboBoxFreeformModeSingleArch.SelectedItem is ComboBoxItem itemSingle)
			{
				currentSet.FreeformModeSingleArch = (int?)itemSingle.Tag;
			}

			if (comboBoxScalingMode.SelectedItem is ComboBoxItem itemScale)
			{
				currentSet.ScalingMode = (int?)itemScale.Tag;
			}
			
			// A pair is stored when either bound is given, e.g. Min 0.9 with Max null keeps a pair
			// with an open maximum. Both null removes the pair.
			if(MinScalingFactor !=null || MaxScalingFactor != null)
            {
				currentSet.ProstheticToothScalingMinMaxInitialScaleFactor = new MinMaxDoubleNullable(MinScalingFactor, MaxScalingFactor);
			}
			else
			{
				currentSet.ProstheticToothScalingMinMaxInitialScaleFactor = null;
			}
			
			if (this.comboBoxAvailabilityRestriction.SelectedItem is ComboBoxItem itemAvailability)
			{
				currentSet.AvailabilityRestriction = (int?)itemAvailability.Tag;
			}

			currentSet.ToothPocketOffsetMinimum = ToothPocketOffsetMinimum;

			m_TeethPositionsModified = false;
		}

		/// <summary>
		/// Returns early without a processor or scene. Otherwise it locks the library part of each
		/// applicable tooth against freeforming and picking, sets the freeform type to None with no
		/// mouse buttons, and detaches the movement handler.
		/// </summary>
		private void DisableToothFreeforming()
		{
			if (m_processor == null)
				return;

			Scene scene = m_processor.GetScene();
			if (scene == null)
				return;

			foreach (Tooth tooth in m_processor.ApplicableTeeth)
			{
				ToothPart tp = tooth[this.LibraryToothPartType];
				if (tp != null)
				{
					tp.FreeformingAllowed = false;
					tp.Pickable = false;
				}
			}

			var freeformSettings = m_processor.GetScene().FreeformSettings;
			freeformSettings.type = FreeformType.None;

			var v = scene as Viewer;
			v.FreeformSettings = freeformSettings;
			v.FreeformButtons = ViewerMouseButtons.None;
			v.OnViewerFreeformMovement -= this.OnViewerFreeformMovement;
		}

		/// <summary>
		/// First locks every applicable library part, then unlocks only the selected ones, so a
		/// tooth edited before a selection change stays locked. With no selection it returns after
		/// the locking and leaves the viewer settings as they were.
		/// </summary>
		private void EnableToothFreeforming()
		{
			if (m_processor == null)
				return;

			Scene scene = m_processor.GetScene();
			if (scene == null)
				return;

			foreach (Tooth tooth in m_processor.ApplicableTeeth)
			{
				ToothPart tp = tooth[this.LibraryToothPartType];
				if (tp != null)
				{
					tp.FreeformingAllowed = false;
					tp.Pickable = false;
				}
			}

			List<ToothPart> toothParts = this.GetSelectedToothPartsToEdit();
			if (toothParts == null)
				return;

			foreach (ToothPart toothPart in toothParts)
			{
				ViewerObject v = toothPart;
				v.FreeformingAllowed = true;
				v.Pickable = true;
			}

			var freeformSettings = m_processor.GetScene().FreeformSettings;
			// Selected parts can be moved and rotated with the left mouse button.
			freeformSettings.type = FreeformType.Movement | FreeformType.Rotation;

			var v2 = scene as Viewer;
			v2.FreeformSettings = freeformSettings;
			v2.FreeformButtons = ViewerMouseButtons.LeftButton;

			// Removing before adding keeps exactly one subscription, however often this is called.
			v2.OnViewerFreeformMovement -= this.OnViewerFreeformMovement;
			v2.OnViewerFreeformMovement += this.OnViewerFreeformMovement;
		}

		/// <summary>
		/// Refreshes the part's axes from its metadata. It then multiplies the stored
		/// ToothModelInitialMatrix (identity when absent) by the part's world matrix and splits the
		/// result into position, rotation and scale, which are compared against the edited tooth's
		/// values.
		/// </summary>
		private void UpdateAxisForTooth(Tooth tooth, ToothPart tp)
		{
			if (tp == null)
				return;

			tp.UpdateMesialAndOcclusalAxisFromMetaData(tooth);

			ProstheticToothSet.Tooth myTooth = this.GetToothByToothNumber(tooth.ToothNumber);
			if (myTooth != null && tp != null)
			{
				Matrix4 m1 = tp.GetMeshData_Matrix4("ToothModelInitialMatrix").GetValueOrDefault(Matrix4.Identity) * tp.MatrixToWorld;
				Vec3 pos = Vec3.NaN;
				Vec3 scale = Vec3.NaN;
				Matrix4 rot = Matrix4.Identity;
				Matrix4 rotNoScale = Matrix4.Identity;
				m1.GetTransform(ref pos, ref rot, ref scale, ref rotNoScale);

				// On the nesting tab the pose is stored as an alignment matrix. It combines a
				// fixed frame from the X axis, Z axis and derived buccal axis with the frame built
				// from the part's mesial and occlusal axes at the part's origin.
				if (this.tabItemNesting.IsSelected)
				{
					Vec3 yAxisBuccal = tooth.CalculateAxisBuccal(Vec3.AxisX, Vec3.AxisZ);
					Matrix4 buccalCoordinateSystemMatrix = Matrix4.TransformationFromCoordinateSystem(Vec3.AxisX, Vec3.AxisZ, yAxisBuccal);
					buccalCoordinateSystemMatrix = buccalCoordinateSystemMatrix.GetOrthonormalized3(false);

					Vec3 yAxisBuccal2 = tooth.CalculateAxisBuccal(tp.AxisMesial, tp.AxisOcclusal);
					Matrix4 nestingCoordinateSystemMatrix = Matrix4.TransformationToCoordinateSystem(tp.AxisMesial, tp.AxisOcclusal, yAxisBuccal2, m1 * Vec3.Zero);
					nestingCoordinateSystemMatrix = nestingCoordinateSystemMatrix.GetOrthonormalized3(false);

					Matrix4 alignmentMatrix = buccalCoordinateSystemMatrix * nestingCoordinateSystemMatrix;
					// The flag stays true once set and is cleared only by the view and set sync
					// methods. So after any change the matrix is rewritten on every later call,
					// even when it is equal.
					m_TeethPositionsModified = m_TeethPositionsModified || !myTooth.BlankHolderAlignmentMatrix.GetValueOrDefault(Matrix4.Identity).isAlmostEqual(alignmentMatrix);

					if (m_TeethPositionsModified)
					{
						myTooth.BlankHolderAlignmentMatrix = alignmentMatrix;
					}
				}
				else
				{
					// Outside nesting, position and axes are always copied; the flag only records
					// whether any of them differed.
					m_TeethPositionsModified = m_TeethPositionsModified || myTooth.Position != pos || myTooth.AxisOcclusal != tp.AxisOcclusal || myTooth.AxisMesial != tp.AxisMesial;
					myTooth.Position = pos;
					myTooth.AxisOcclusal = tp.AxisOcclusal;
					myTooth.AxisMesial = tp.AxisMesial;
				}

				// Colour indicators are refreshed after either branch.
				UpdateToothColorIndicators(tooth, myTooth, tp);
			}
		}

		/// <summary>
		/// Disposes the hosted registration tool, then closes its window. Exceptions from each step
		/// are swallowed so the field is cleared in every case.
		/// </summary>
		private void CloseRegistrationToolWindow()
		{
			if (m_RegistrationToolWindow != null)
			{
				Registration3DTool registration3DTool = m_RegistrationToolWindow.Control as Registration3DTool;
				if (registration3DTool != null)
				{
					try
					{
						registration3DTool.Dispose();
					}
					catch (Exception)
					{
					}
				}

				try
				{
					m_RegistrationToolWindow.Close();
				}
				catch (Exception)
				{
				}
				m_RegistrationToolWindow = null;
			}
		}

		/// <summary>
		/// Matches by comparing each tooth number's string form with the selected value of the
		/// active tab's combo. "All", no selection or an unmatched value returns null.
		/// </summary>
		private ProstheticToothSet.Tooth GetSelectedToothToEdit()
		{
			if (m_Teeth == null)
				return null;

			string i_selected_number = tabItemNesting.IsSelected ? this.comboBoxSelectToothToEdit2.SelectedValue as String : this.comboBoxSelectToothToEdit.SelectedValue as String;
			foreach (var t in m_Teeth)
			{
				if (t.Number.ToString() == i_selected_number)
				{
					return t;
				}
			}

			return null;
		}
		/// <summary>
		/// Returns null when the editor holds no teeth or no tooth is given.
		/// </summary>
		public Tooth FindToothInMirroredQuadrant(Tooth t)
		{
			if (m_Teeth == null || t == null)
				return null;

			return t.ToothInOpposedQuadrant;
		}
		/// <summary>
		/// Looks up the part of the same type on the opposing-quadrant tooth. By default it is
		/// returned only when IsMirroredTooth flags either part, so two independent copies are not
		/// paired.
		/// </summary>
		public ToothPart GetMirroredOrMirrorSourceToothPart(ToothPart tp, bool onlyIfTheGivenToothModelOrTheOppositIsActuallyMirroredAndNotASeparateCopy = true)
		{
			if (tp == null || tp.Tooth == null)
				return null;

			// get mirror tooth
			Tooth mirTooth = FindToothInMirroredQuadrant(tp.Tooth);
			if (mirTooth == null)
				return null;

			// get mirrored part
			ToothPart mirTp = mirTooth[tp.PartType];
			if (mirTp == null)
				return null;

			// check
			if (onlyIfTheGivenToothModelOrTheOppositIsActuallyMirroredAndNotASeparateCopy)
			{
				if (DentalProcessors.ProstheticToothModelEditor.IsMirroredTooth(mirTp) == false && DentalProcessors.ProstheticToothModelEditor.IsMirroredTooth(tp) == false)
					return null;
			}

			return mirTp;
		}
		/// <summary>
		/// Tabs other than nesting and model behave like "All". "All" collects the library part of
		/// each edited tooth present in the jaw, skipping duplicates. When mirrored parts are
		/// requested, each mirror is added before its source. An empty result returns null, not an
		/// empty list.
		/// </summary>
		private List<ToothPart> GetSelectedToothPartsToEdit(bool includeMirroredParts = false)
		{
			if (m_Teeth == null)
				return null;
			string i_selected_number;
			if (tabItemNesting.IsSelected)
			{
				i_selected_number = this.comboBoxSelectToothToEdit2.SelectedValue as String;
			}
			else if(tabItemToothModel.IsSelected)
			{
				i_selected_number = this.comboBoxSelectToothToEdit.SelectedValue as String;
			}
			else
            {
				i_selected_number = ConfigBase.Translation["All"];
            }

			// Compared with the translated "All" text, so the combo entries must use the same
			// translation.
			if (i_selected_number == ConfigBase.Translation["All"])
			{
				List<ToothPart> parts = new List<ToothPart>();
				foreach (var t in m_Teeth)
				{
					Tooth tooth = this.GetJaw()[t.Number];
					if (tooth != null)
					{
						ToothPart tp = tooth[this.LibraryToothPartType];
						if (tp != null && !parts.Contains(tp))
						{
							if(includeMirroredParts)
                            {
								var tpMirrored = GetMirroredOrMirrorSourceToothPart(tp);
								if (tpMirrored != null && !parts.Contains(tpMirrored))
								{
									parts.Add(tpMirrored);
								}
							}
							parts.Add(tp);
						}
					}
				}

				if (parts.Count > 0)
					return parts;
			}
			else
			{
				// Only the first tooth whose number matches and has a library part is returned,
				// plus its mirror when requested.
				foreach (var t in m_Teeth)
				{
					if (t.Number.ToString() == i_selected_number)
					{
						Tooth tooth = this.GetJaw()[t.Number];
						if (tooth != null)
						{
							ToothPart tp = tooth[this.LibraryToothPartType];
							if (tp != null)
							{
								List<ToothPart> parts = new List<ToothPart>();
								parts.Add(tp);

								if (includeMirroredParts)
								{
									var tpMirrored = GetMirroredOrMirrorSourceToothPart(tp);
									if (tpMirrored != null && !parts.Contains(tpMirrored))
									{
										parts.Add(tpMirrored);
									}
								}

								return parts;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scans the articulator library subfolders. Each folder with a settings entry is added to
		/// ArticulatorModelList, with its display text defaulting to the folder name. Any exception
		/// ends the scan silently and leaves the list partly filled.
		/// </summary>
		private void PopulateButtonDefineOcclusalPlaneByArticulatorPlane_ContextMenu()
		{
			try
			{
				var dir = new DirectoryInfo(ApplicationSettings.LibDir + @"\articulator");
				ArticulatorSettingsXML articulatorSettingsXml = new ArticulatorSettingsXML();
				// The preferred names depend on the jaw of the first applicable tooth, so at least
				// one applicable tooth must exist.
				var articulatorLibFolders = ArticulatorProcessorControl.GetPreferredArticulatorNamesInOrder(articulatorSettingsXml, m_processor.ApplicableTeeth[0].Jaw);
				int highestPriority = -1;
				foreach (var fi in dir.GetDirectories())
				{
					var articulator = articulatorSettingsXml.GetArticulatorByKey(fi.Name);
					if (articulator != null)
					{
						if (String.IsNullOrEmpty(articulator.DisplayInformation))
						{
							articulator.DisplayInformation = fi.Name;
						}
						this.ArticulatorModelList.Add(articulator);

						var order = ArticulatorProcessorControl.GetPreferredArticulatorNameCost(fi.Name.ToLowerInvariant().Trim(), articulatorLibFolders);
						// A lower cost means a higher preference. For example, folder costs 2 then
						// 0 pick the second folder. On a tie the earlier folder is kept.
						if (PreferredArticulatorFolderName == null || order < highestPriority)
						{
							highestPriority = order;
							PreferredArticulatorFolderName = articulator.FolderName;
						}
					}
				}
			}
			catch (Exception)
			{

			}
		}
		#endregion Private functions
	}
}
