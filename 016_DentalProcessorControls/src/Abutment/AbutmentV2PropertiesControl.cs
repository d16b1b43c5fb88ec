/*
 * Code-behind for a WPF panel that edits an abutment design. Three sliders write their values into
 * the view model and also forward value and drag events to an optional slider handler. Buttons
 * open the custom-design folder, save the current values as a new custom design, reset the values,
 * or delete the design. The constructor hands the slider instances to the view model and
 * subscribes to its customization change, so slider descriptions follow the view model's labels.
 * Saving asks for a validated name, makes it unique in the library, copies the view model's values
 * into design parameters and stores the design; Save and Delete events let the host react.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DentalConfig;
using DentalData;
using DentalConfig.Behavior;
using DentalConfig.Extensions;
using DentalConfig.Ioc;
using DentalConfig.Services.FileSystem;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using DentalGUIHelper;
using Microsoft.Xaml.Behaviors;
using Newtonsoft.Json;
using Application = System.Windows.Application;

namespace DentalProcessorControls.Abutment
{
	/// <summary>
	///     Interaction logic for AbutmentV2PropertiesControl.xaml
	/// </summary>
	public partial class AbutmentV2PropertiesControl : UserControl
	{
		private IFileSystemService _fileSystemService;
		/// <summary>
		/// The service is resolved from the dependency locator on first read, unless one was
		/// assigned before; the setter lets a caller supply a different service.
		/// </summary>
		internal IFileSystemService FileSystemService
		{
			get => _fileSystemService ??= DependencyLocator.GetDependency<IFileSystemService>();
			set => _fileSystemService = value;
		}

		/// <summary>
		/// May be null; every forwarding method checks it before calling.
		/// </summary>
		private IAbutmentV2SliderHandler SliderHandler;
		public AbutmentV2PropertiesViewModel ViewModel { get; init; }

		public delegate void OnAbutmentDesignSaveEventHandler(object sender, OnAbutmentDesignSaveEventArgs e);

		public delegate void OnAbutmentDesignDeleteEventHandler(object sender, OnAbutmentDesignDeleteEventArgs e);

		public event OnAbutmentDesignSaveEventHandler OnAbutmentDesignSave;
		public event OnAbutmentDesignDeleteEventHandler OnAbutmentDesignDelete;
		public event RoutedEventHandler OnForceConstantConeAngleClick;
		public event RoutedEventHandler OnRestoreStandardAbutmentShapeClick;

		public AbutmentV2PropertiesControl(AbutmentV2PropertiesViewModel viewModel,IAbutmentV2SliderHandler sliderHandler)
		{
			ViewModel = viewModel;
			SliderHandler = sliderHandler;

			// InitializeComponent creates the slider fields, so it must run before UpdateLabels
			// and before the sliders are handed to the view model.
			InitializeComponent();
			UpdateLabels();

			if (ViewModel == null)
			{
				return;
			}
			// Slider_ValueChanged identifies the raising slider by reference against these
			// properties, so the view model must hold these exact instances.
			ViewModel.SliderTopSideMarginSize = sliderTopSideMarginSize;
			ViewModel.SliderTopSideAngularity = sliderTopSideAngularity;
			ViewModel.SliderAbutmentSideAngle = sliderAbutmentSideAngle;
			ViewModel.OnIsCustomizedChanged += OnIsCustomizedChanged;
		}

		/// <summary>
		/// Removes the options panel from its current parent, when that parent is a Panel, so the
		/// caller can host it elsewhere; a WPF element can have only one parent.
		/// </summary>
		public Panel ExtractOptionsPanel()
		{
			if (panelOptions.Parent is Panel parentPanel)
			{
				parentPanel.Children.Remove(panelOptions);
			}
			return panelOptions;
		}
		
		/// <summary>
		/// A null new value is not written to the view model but is still forwarded to the handler.
		/// A sender that matches none of the three sliders only reaches the handler.
		/// </summary>
		private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			if (ViewModel != null)
			{
				if (e.NewValue != null)
				{
					if (sender == ViewModel.SliderAbutmentSideAngle)
					{
						ViewModel.AbutmentSideAngle = e.NewValue.Value;
					}
					else if (sender == ViewModel.SliderTopSideMarginSize)
						ViewModel.TopSideMarginSize = e.NewValue.Value;
					else if (sender == ViewModel.SliderTopSideAngularity)
						ViewModel.TopSideAngularity = e.NewValue.Value;
				}
			}
			if (SliderHandler == null)
			{
				return;
			}
			SliderHandler.AbutmentV2Slider_ValueChanged(sender,e);
		}

		private void Slider_DragStart(object sender, RoutedEventArgs e)
		{
			if (SliderHandler == null)
			{
				return;
			}
			SliderHandler.AbutmentV2Slider_DragStart(sender, e);
		}

		private void Slider_DragCompleted(object sender,RoutedEventArgs e)
		{
			if (SliderHandler == null)
			{
				return;
			}
			SliderHandler.AbutmentV2Slider_DragCompleted(sender, e);
		}

		/// <summary>
		/// Copies the design's stored TopSideAngularity parameter into the view model; nothing
		/// happens when the design has no parameter of that name.
		/// </summary>
		private void checkBoxMaintainTopMarginSize_Checked(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null || ViewModel.AbutmentDesign == null)
			{
				return;
			}
			var marginSizeParam =
				ViewModel.AbutmentDesign.Parameters.Where(x => x.Name == "TopSideAngularity").FirstOrDefault();
			if (marginSizeParam != null)
			{
				ViewModel.TopSideAngularity = marginSizeParam.Value;
			}
		}

		/// <summary>
		/// Creates the custom design folder if it is missing, then opens it in the file explorer.
		/// When there is at least one top-level .abutmentDesign file, those files are selected.
		/// Failures go to ErrorReporting instead of propagating.
		/// </summary>
		private void bOpenExplorer_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!Directory.Exists(AbutmentDesignLibrary.Instance.CustomDesignDir))
				{
					Directory.CreateDirectory(AbutmentDesignLibrary.Instance.CustomDesignDir);
				}

				var filePathsList =
					Directory.GetFiles(AbutmentDesignLibrary.Instance.CustomDesignDir, "*.abutmentDesign",
						SearchOption.TopDirectoryOnly).ToList();
				if (filePathsList.Count <= 0)
				{
					FileUtil.OpenInExplorer(AbutmentDesignLibrary.Instance.CustomDesignDir);
				}
				else
				{
					FileUtil.OpenFolderInExplorerAndSelectItems(AbutmentDesignLibrary.Instance.CustomDesignDir,
						filePathsList);
				}
			}
			catch (Exception exc)
			{
				ErrorReporting.HandleException(exc, false);
			}
		}

		/// <summary>
		/// Binding source for the popup's text box; the edited name is read back from Name after
		/// the popup closes.
		/// </summary>
		private class SaveCustomNameBindingProxy
		{
			public string Name { get; set; }
		}

		private void bSaveCustom_Click(object sender, RoutedEventArgs e)
		{
			var namePopup = new SaveCustomNameBindingProxy();
			namePopup.Name = ConfigBase.Translation["AbutmentDesign.SaveCustom.DefaultName"];

			var nameInputTemplate = new DataTemplate();

			FrameworkElementFactory fileNameTextbox = new FrameworkElementFactory(typeof(TextBox));
			fileNameTextbox.SetValue(TextBox.HeightProperty, 32.0);
			// Caps the input at the file system's file name length, since the name becomes the
			// stored design's file name.
			fileNameTextbox.SetValue(TextBox.MaxLengthProperty, FileSystemService.GetFileNameMaxLength());
			// The input restriction behavior is attached per text box when it loads; see
			// FileNameTextBox_Loaded.
			fileNameTextbox.AddHandler(LoadedEvent, new RoutedEventHandler(FileNameTextBox_Loaded));

			// The PropertyChanged trigger validates on every keystroke, so the OK button, which is
			// disabled on validation errors, reacts at once.
			var bindingTextbox = new Binding
			{
				Path = new System.Windows.PropertyPath("Name"),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				NotifyOnValidationError = true
			};
			bindingTextbox.ValidationRules.Add(new FileNameValidationRule());

			fileNameTextbox.SetBinding(TextBox.TextProperty, bindingTextbox);

			// The theme foreground is applied only when the resource is found; otherwise the text
			// box keeps its default brush.
			var bodyTextBrush = Application.Current?.TryFindResource("MaterialDesignBody") as Brush;
			if (bodyTextBrush is not null)
			{
				fileNameTextbox.SetValue(Control.ForegroundProperty, bodyTextBrush);
			}

			nameInputTemplate.VisualTree = fileNameTextbox;

			var messageBoxSetting = new SolverenMessageBoxSetting {IsOkButtonRaised = true, DisableOkButtonOnValidationError = true};

			var result = SolverenMessageGroupBox.Show(ConfigBase.Translation["AbutmentDesign.SaveCustom.PopupHeader"],
				nameInputTemplate, namePopup,
				iconRelativePath: null,
				buttons: MessageBoxButton.OKCancel, messageBoxSetting: messageBoxSetting);
			// Saving happens only on OK with a non-empty name; cancelling leaves the library
			// untouched.
			if (result == MessageBoxResult.OK)
			{
				if (!namePopup.Name.IsNullOrEmpty())
				{
					SaveCustom(namePopup.Name);
				}
			}
		}
		
		private void FileNameTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			var fileNameTextBox = sender as TextBox;
			if (fileNameTextBox != null)
			{
				var behaviors = Interaction.GetBehaviors(fileNameTextBox);
				// Loaded can fire more than once for the same text box, so this check keeps a
				// single instance of the behavior.
				if (!behaviors.OfType<FileNameInputRestrictionBehavior>().Any())
				{
					behaviors.Add(new FileNameInputRestrictionBehavior());
				}
			}
		}

		private void SaveCustom(string name)
		{
			// This literal is the fallback that TryTranslate may replace with a translated suffix.
			var copySuffix = "(Copy)";
			ConfigBase.Translation.TryTranslate("AbutmentDesign.SaveCustom.CopySuffix", ref copySuffix);
			// Appends the suffix until the name is free. For example, "Mine" becomes "Mine(Copy)",
			// and then "Mine(Copy)(Copy)" if both names already exist.
			while (AbutmentDesignLibrary.Instance.DesignExists(name))
			{
				name += copySuffix;
			}
			
			if (ViewModel == null)
			{
				return;
			}
			AbutmentDesign abutmentDesign = ViewModel.GetAbutmentDesignInstanceWithCurrentValues();
			abutmentDesign.DisplayName = name;
			abutmentDesign.IsCustomDesign = true;
			// Slider values are stored with the view model's current min/max and 1 or 2 decimals.
			// The boolean options are stored as 0/1 parameters with range 0..1 and no decimals,
			// and null becomes NaN.
			SetParameter(ref abutmentDesign, "AbutmentSideAngle", ViewModel.AbutmentSideAngle, ViewModel.AbutmentSideAngleMin, ViewModel.AbutmentSideAngleMax, 1);
			SetParameter(ref abutmentDesign, "TopSideMarginSize", ViewModel.TopSideMarginSize, ViewModel.TopSideMarginSizeMin, ViewModel.TopSideMarginSizeMax, 2);
			SetParameter(ref abutmentDesign, "TopSideAngularity", ViewModel.TopSideAngularity, ViewModel.TopSideAngularityMin, ViewModel.TopSideAngularityMax, 2);
			SetParameter(ref abutmentDesign, "TopCPsExpertMode", ViewModel.TopCPsExpertMode, 0.0, 1.0, 0);
			SetParameter(ref abutmentDesign, "ShowFissureLine", ViewModel.ShowFissureLine, 0.0, 1.0, 0);
			SetParameter(ref abutmentDesign, "MaintainTopMarginSize", ViewModel.MaintainTopMarginSize, 0.0, 1.0, 0);
			SetParameter(ref abutmentDesign, "MinThicknessConstraint", ViewModel.MinThicknessConstraint, 0.0, 1.0, 0);
			SetParameter(ref abutmentDesign, "MinAnatomyConstraint", ViewModel.MinAnatomyConstraint, 0.0, 1.0, 0);
			// The unique name is passed as both name arguments. The Save event is raised only when
			// StoreDesign reports success.
			if (AbutmentDesignLibrary.Instance.StoreDesign(name, abutmentDesign, name,
					AbutmentDesignLibrary.Instance.CustomDesignDir))
			{
				if (OnAbutmentDesignSave != null)
				{
					OnAbutmentDesignSave(this, new OnAbutmentDesignSaveEventArgs {AbutmentDesign = abutmentDesign});
				}
			}
		}

		/// <summary>
		/// Maps true to 1.0, false to 0.0 and null to null before delegating to the double
		/// overload.
		/// </summary>
		private static void SetParameter(ref AbutmentDesign abutmentDesign, string name, bool? value, double min,
			double max, int decimals)
		{
			SetParameter(ref abutmentDesign, name, value.HasValue ? (value.Value ? 1.0 : 0.0) : null, min, max, decimals);
		}

		/// <summary>
		/// Overwrites an existing parameter's value, range and decimals and writes it back at its
		/// own index. Otherwise a new parameter is appended. In both cases a null value is stored
		/// as NaN.
		/// </summary>
		private static void SetParameter(ref AbutmentDesign abutmentDesign, string name, double? value, double min,
			double max, int decimals)
		{
			if (abutmentDesign == null)
			{
				return;
			}
			var existingParameter = abutmentDesign.GetParameter(name);
			if (existingParameter != null)
			{
				int index = abutmentDesign.Parameters.IndexOf(existingParameter);
				existingParameter.Value = value ?? Double.NaN;
				existingParameter.Min = min;
				existingParameter.Max = max;
				existingParameter.Decimals = decimals;
				abutmentDesign.Parameters[index] = existingParameter;
				return;
			}
			abutmentDesign.AddParameter(new AbutmentDesign.AbutmentDesignParameter(name, true,
				value ?? Double.NaN, min,
				max, decimals));
		}

		/// <summary>
		/// Re-raises the button click with the original sender and arguments for the host.
		/// </summary>
		private void forceConstantConeAngle_Click(object sender, RoutedEventArgs e)
		{
			if (OnForceConstantConeAngleClick != null)
			{
				OnForceConstantConeAngleClick(sender,e);
			}
		}

		private void restoreStandardAbutmentShape_Click(object sender, RoutedEventArgs e)
		{
			if (OnRestoreStandardAbutmentShapeClick != null)
			{
				OnRestoreStandardAbutmentShapeClick(sender, e);
			}
		}

		/// <summary>
		/// The slider labels depend on the customization state, so they are refreshed whenever it
		/// changes.
		/// </summary>
		private void OnIsCustomizedChanged(object sender,EventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}
			UpdateLabels();
		}

		/// <summary>
		/// Each slider's Description mirrors the matching label text from the view model.
		/// </summary>
		private void UpdateLabels()
		{
			if (ViewModel == null)
			{
				return;
			}
			sliderAbutmentSideAngle.Description = ViewModel.AbutmentSideAngleLabel;
			sliderTopSideMarginSize.Description = ViewModel.TopSideMarginSizeLabel;
			sliderTopSideAngularity.Description = ViewModel.TopSideAngularityLabel;
		}

		private void bReset_Click(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}
			ViewModel.ResetCustomizedToDefault();
		}

		/// <summary>
		/// Deletes the design by its Name, not its DisplayName. The Delete event follows without
		/// checking any outcome, and the clicked button is passed as sender.
		/// </summary>
		private void bDelete_Click(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null || ViewModel.AbutmentDesign == null)
			{
				return;
			}
			AbutmentDesignLibrary.Instance.DeleteDesign(ViewModel.AbutmentDesign.Name);
			if (OnAbutmentDesignDelete != null)
			{
				OnAbutmentDesignDelete(sender, new OnAbutmentDesignDeleteEventArgs {AbutmentDesign = ViewModel.AbutmentDesign});
			}
		}
	}

	/// <summary>
	/// Carries the stored design, including its new display name and custom flag.
	/// </summary>
	public class OnAbutmentDesignSaveEventArgs : EventArgs
	{
		public AbutmentDesign AbutmentDesign;
	}

	public class OnAbutmentDesignDeleteEventArgs : EventArgs
	{
		public AbutmentDesign AbutmentDesign;
	}
}
