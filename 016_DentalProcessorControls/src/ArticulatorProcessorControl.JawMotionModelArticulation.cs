/*
 * Imports a jaw movement file into the articulator control and uses it to drive the articulator.
 * The handler first checks for a configured movement register to articulator transformation and,
 * if it is missing, asks the user whether to go on with a best guess. It then lets the user pick a
 * file, parses it and rejects anything that fails to load, does not use the "axis_orbital"
 * coordinate system, or is not a dental_measurement. Only once every check passes is earlier jaw
 * motion state reset and the slider set, articulator settings and roms from the file stored in
 * fields. When the data has an upper position, its mark data rearticulates the model between two
 * UpdateArticulatorFromSelection calls, and UpdateArticulatorSettingsFromJawMotion runs last
 * either way.
 */
using DentalConfig;
using DentalData;
using static DentalData.JawMovementFileFormats.DentalMeasurement;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace DentalProcessorControls
{
	public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
	{
		/// <summary>
		/// The handler is async void, so the awaited articulator updates let the UI thread keep
		/// running. Every early return before ResetJawMotionData shows a message and leaves the
		/// previous jaw motion state unchanged.
		/// </summary>
		async void JawMotionModelArticulationButton_Click( object sender, RoutedEventArgs e )
		{
			// read settings to get the UI parameters to connect to jaw motion
			var articulatorSettings = Config.ArticulatorParameters.getArticulatorSettings();

			// check whether articulation settings are valid
			if( !articulatorSettings.MovementregisterToArticulatorTransformation.HasValue )
			{
				// ask user whether he still wants to load the jaw motion, but the articulator transformation can only be approximated from jaw data
				var dialogResult = MultiMessageBox.Show( ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.Title" ], ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.Description" ], new List<MultiMessageBoxItemData>()
				                                                                                                                                                                 {
					                                                                                                                                                                 new MultiMessageBoxItemData( ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Title" ], ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Description" ], ( ImageSource )ConfigBase.Icon[ "Ok.Icon" ] ),
					                                                                                                                                                                 new MultiMessageBoxItemData( ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.Cancel.Title" ], ConfigBase.Translation[ "Articulator.JawMotionArticulatorMatrixMissing.Cancel.Description" ], ( ImageSource )ConfigBase.Icon[ "Cancel.Icon" ] )
				                                                                                                                                                                 } );
				// Any nonzero result ends the handler before the file dialog opens, so nothing has
				// been changed at that point.
				if( dialogResult != 0 ) // 0 = user chose to continue with the best guess
					return;
			}

			// A WinForms file dialog is used here even though the control is WPF, so its result is
			// compared against System.Windows.Forms.DialogResult below.
			var openFileDialog = new System.Windows.Forms.OpenFileDialog();
			// Each entry is a "description|pattern" pair. Joining the entries with "|" gives the
			// dialog's alternating form, so entries "A|*.x" and "B|*.y" become "A|*.x|B|*.y".
			var filterBuilder = new List<String>();
			if( Config.ApplicationSettings.ZebrisFileParserPossible )
			{
				filterBuilder.Add( ConfigBase.Translation[ "JawMovementFiles.ZS" ] + "|" + Config.ApplicationSettings.ZebrisFileExtensionFilter );
			}
			openFileDialog.Filter = String.Join( "|", filterBuilder );

			// connect to the current directory, if possible
			var jaw = GetJaw();
			// The checks run in order: a null jaw, then an empty ProjectDir, then a directory that
			// no longer exists. Each one skips setting the start folder instead of failing.
			if( jaw != null && !String.IsNullOrEmpty( jaw.ProjectDir ) && Directory.Exists( jaw.ProjectDir ) )
			{
				openFileDialog.InitialDirectory = jaw.ProjectDir;
			}


			// The variable is assigned only inside the try block, and the catch block returns, so
			// it is always set by the time the checks below read it.
			JawMovementData jawData;
			// If the user cancels the dialog, the handler falls through and ends without a message
			// or any state change.
			if( openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
			{
				// read file
				// Any exception from parsing is shown to the user with its message, and the
				// handler returns, so a broken file never reaches the reset of previous jaw motion
				// data.
				try
				{
					jawData = JawMovementDataProvider.LoadDentalMeasurementFile( openFileDialog.FileName );
				}
				catch( Exception ex )
				{
					// StringFormat puts the exception message into the translated load-failure
					// text, so the user sees why parsing failed.
					SolverenMessageBox.Show( ConfigBase.Translation.StringFormat( "Articulator.JawMotion.LoadFailed", ex.Message ), ConfigBase.Translation[ "Articulator.JawMotion.LoadFailed.Title" ], MessageBoxButton.OK, MessageBoxImage.Error );
					return;
				}

				var dataCoordinateSystem = jawData.DataCoordinateSystem;
				// Only the exact, case-sensitive value "axis_orbital" passes. A null, blank or
				// different coordinate system ends the handler with an information notification
				// instead of an error.
				if( String.IsNullOrWhiteSpace( dataCoordinateSystem ) || !"axis_orbital".Equals( dataCoordinateSystem ) )
				{
					SolverenNotification.Show( "Articulator.Facebow.UnsupportedCoordinateSystem", "Articulator.Facebow.UnsupportedCoordinateSystem.Title", MessageBoxImage.Information, true );
					return;
				}

				// The as-cast gives null for any other JawMovementData subtype, so a file that
				// parsed but has a different format is rejected here.
				var jawDataZebris = jawData as dental_measurement;
				if( jawDataZebris == null )
				{
					SolverenMessageBox.Show( ConfigBase.Translation[ "Articulator.JawMotion.UnsupportedFormat" ], ConfigBase.Translation[ "Articulator.JawMotion.UnsupportedFormat.Title" ], MessageBoxButton.OK, MessageBoxImage.Error );
					return;
				}

				// get tooth part required for registration, if necessary
				var toothParts = jaw?.AllPartsOfTypes( ToothPartType.PreparedTooth | ToothPartType.PreparationModel | ToothPartType.PreparationModelAntagonist );
				ToothPart registrationToothPart = null;
				if( jawDataZebris.RequiresRegistration )
				{
					// When no jaw is available the part list above is null as well, since the
					// dialog setup allows for a null jaw. When registration is required, an empty or null
					// part list aborts before ResetJawMotionData, so earlier jaw motion state
					// stays as it was.
					if( toothParts == null || toothParts.Count == 0 )
					{
						// tell user jaw motion requires registration, but no prepared tooth is selected
						SolverenMessageBox.Show( ConfigBase.Translation[ "Articulator.Facebow.BiteRegisterRequired" ],
										   ConfigBase.Translation[ "Articulator.Facebow.BiteRegisterRequired.Title" ],
										   MessageBoxButton.OK, MessageBoxImage.Error );
						return;
					}
					else
					{
						// The first matching part in the list returned by AllPartsOfTypes becomes
						// the registration reference. Any further prepared teeth or models are
						// ignored.
						registrationToothPart = toothParts[ 0 ];
					}
				}

				// remove previous jaw motion data
				ResetJawMotionData();

				// get sliders that we want to automatically update
				_artiValuesAffectedByJawMotion = new List<ValueSlider>()
				                                 {
					                                 BennettLeftSlider,
					                                 BennettRightSlider,
					                                 TiltLeftSlider,
					                                 TiltRightSlider,
					                                 RotateFrontplateYLeftSlider,
					                                 RotateFrontplateYRightSlider,
					                                 ImmediateSideshiftLeftSlider,
					                                 ImmediateSideshiftRightSlider,
					                                 RetrusionRunLengthSlider,
					                                 ProtrusionRunLengthSlider,
					                                 TiltFrontplateSlider,
					                                 LaterotrusionRightRunLengthSlider,
					                                 LaterotrusionLeftRunLengthSlider
				                                 };

				// The display names are read from the current label and radio button texts when
				// the file is loaded, with a translated side suffix. For example, the Bennett
				// label becomes "<label> (<Left>)". Text changed on the labels later is not
				// reflected in these names.
				_jawMotionArtiParamTranslations = new Dictionary<ValueSlider, string>
				                                  {
					                                  {
						                                  BennettLeftSlider,
						                                  $"{BennetLabel.Content.ToString()} ({ConfigBase.Translation[ "Left" ]})"
					                                  },
					                                  {
						                                  BennettRightSlider,
						                                  $"{BennetLabel.Content.ToString()} ({ConfigBase.Translation[ "Right" ]})"
					                                  },
					                                  {
						                                  TiltLeftSlider,
						                                  $"{TiltLabel.Content.ToString()} ({ConfigBase.Translation[ "Left" ]})"
					                                  },
					                                  {
						                                  TiltRightSlider,
						                                  $"{TiltLabel.Content.ToString()} ({ConfigBase.Translation[ "Right" ]})"
					                                  },
					                                  {
						                                  RotateFrontplateYLeftSlider,
						                                  $"{RotateFrontplateYLabel.Content.ToString()} ({ConfigBase.Translation[ "Left" ]})"
					                                  },
					                                  {
						                                  RotateFrontplateYRightSlider,
						                                  $"{RotateFrontplateYLabel.Content.ToString()} ({ConfigBase.Translation[ "Right" ]})"
					                                  },
					                                  {
						                                  ImmediateSideshiftLeftSlider,
						                                  $"{ImmediateSideshiftLabel.Content.ToString()} ({ConfigBase.Translation[ "Left" ]})"
					                                  },
					                                  {
						                                  ImmediateSideshiftRightSlider,
						                                  $"{ImmediateSideshiftLabel.Content.ToString()} ({ConfigBase.Translation[ "Right" ]})"
					                                  },
					                                  {
						                                  RetrusionRunLengthSlider,
						                                  radioButtonRetrusion.Content.ToString()
					                                  },
					                                  {
						                                  ProtrusionRunLengthSlider,
						                                  radioButtonProtrusion.Content.ToString()
					                                  },
					                                  {
						                                  LaterotrusionLeftRunLengthSlider,
						                                  radioButtonLaterotrusionL.Content.ToString()
					                                  },
					                                  {
						                                  LaterotrusionRightRunLengthSlider,
						                                  radioButtonLaterotrusionR.Content.ToString()
					                                  },
					                                  {
						                                  TiltFrontplateSlider, ConfigBase.Translation[ "TiltFrontplate" ]
					                                  }
				                                  };

				// The settings and roms are taken from the parsed file as they are. Only the
				// settings list gets a fallback below; roms may stay null.
				_artiSettings = jawDataZebris.ArticulatorSettings;
				_roms = jawDataZebris.Roms;
				if( _artiSettings == null )
				{
					// An empty list replaces a missing settings list, so _artiSettings is never
					// null after this point in the handler.
					_artiSettings = new List<JMArticulatorSettingsBase>();
				}

				// make UI visible
				jawMotionModelArticulationContainer.Visibility = Visibility.Visible;


				if( registrationToothPart != null )
				{
					// This field is set only when registration was required and a tooth part was
					// found. Otherwise this handler leaves it as it is.
					_movementRegisterInfo = JawMovementHelper.ExtractMovementRegisterInfo( registrationToothPart);
				}

				if( jawDataZebris.UpperPosition != null ) // first data set available should suit registration needs
				{
					// make sure registration settings are up to date
					await UpdateArticulatorFromSelection( CorrectJawsButton );

					// remove previous deformations to reset to current articulator settings
					if( m_RemoveIntersectionsBetweenJawScanData_Result != null )
					{
						// Deformations are undone before Dispose, while the result object is still
						// usable. The field is then cleared so it is not undone or disposed a
						// second time.
						m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
						m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
						m_RemoveIntersectionsBetweenJawScanData_Result = null;

						if( panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible )
						{
							// The false color bar shows distances from the removed intersection
							// result, so it is hidden once that result is gone.
							panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
						}
					}

					// show jaw motion result
					_MarkDataFromJawMotion = jawDataZebris.UpperPosition.MarkData;

					// When no movement register info is available, the null-conditional access
					// passes a null plane, and the processor rearticulates from the mark data
					// alone.
					m_processor.RearticulateFromJawMotion( _MarkDataFromJawMotion, _movementRegisterInfo?.Plane );

					// update UI
					bJawMotionModelArticulationReapply.Visibility = Visibility.Collapsed; // data was already applied
					// Showing Undo while hiding Reapply lets the user revert the rearticulation
					// that was just applied.
					bJawMotionModelArticulationUndo.Visibility = Visibility.Visible;

					// update settings as needed by jaw motion and show deformation on mesh
					await UpdateArticulatorFromSelection( sender );
				}

				// This runs whether or not the file had an upper position, so the affected sliders
				// are updated from the file's articulator settings even when no rearticulation
				// took place.
				UpdateArticulatorSettingsFromJawMotion();
			}
		}

	}
}
