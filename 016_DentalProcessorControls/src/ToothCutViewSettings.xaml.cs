using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
	/// <summary>
	/// Settings panel of a <see cref="ToothCutView"/> (shown in a tool window or embedded); its controls are handled by the
	/// cut view it belongs to.
	/// </summary>
	public partial class ToothCutViewSettings : UserControl
	{
		private readonly ToothCutView _cutView;

		public ToothCutViewSettings(ToothCutView cutView)
		{
			_cutView = cutView;
			InitializeComponent();
		}

		/// <summary>
		/// Checks the auto rotation mode stored as the default (0 none, 1 discrete, 2 smooth) and the clipped mesh
		/// visualization when no visualization mode is chosen yet.
		/// </summary>
		public void InitializeFromApplicationSettings()
		{
			switch (Config.ApplicationSettings.ToothCutViewDefaultAutoRotationMode)
			{
				case 1:
					autoRotationDiscreteButton.IsChecked = true;
					break;
				case 2:
					autoRotationSmoothButton.IsChecked = true;
					break;
				default:
					autoRotationDisabledButton.IsChecked = true;
					break;
			}

			if (clippedMeshRadioButton.IsChecked != true && intersectionLineRadioButton.IsChecked != true &&
				clipCapRadioButton.IsChecked != true && clipCapWithoutBackRadioButton.IsChecked != true)
			{
				clippedMeshRadioButton.IsChecked = true;
			}
		}

		/// <summary>
		/// Without shader support intersection lines cannot be drawn: the mode is disabled and, when chosen, replaced by
		/// the clipped mesh.
		/// </summary>
		public void DisableIntersectionLineMode()
		{
			intersectionLineRadioButton.IsEnabled = false;
			if (intersectionLineRadioButton.IsChecked == true)
			{
				clippedMeshRadioButton.IsChecked = true;
			}
		}

		public bool ClippedMeshEnabled => clippedMeshRadioButton.IsChecked == true;

		public bool IntersectionLineEnabled => intersectionLineRadioButton.IsChecked == true;

		public bool ClipCapEnabled => clipCapRadioButton.IsChecked == true || clipCapWithoutBackRadioButton.IsChecked == true;

		public double GetContrastValue()
		{
			return contrastSlider.Value ?? 0;
		}

		private void ToothComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => _cutView.OnToothComboBoxSelectionChanged(sender, e);

		private void ShowCutsButton_Checked(object sender, RoutedEventArgs e) => _cutView.OnShowCutsChecked(sender, e);

		private void AllowMeasuringCheckBox_Checked(object sender, RoutedEventArgs e) => _cutView.allowMeasuringCheckBox_Checked(sender, e);

		private void VisualizationMode_Checked(object sender, RoutedEventArgs e) => _cutView.VisualizationModeChanged(sender, e);

		private void AutoRotationDisabledButton_Checked(object sender, RoutedEventArgs e) => _cutView.autoRotationDisabledButton_Checked(sender, e);

		private void AutoRotationDiscreteButton_Checked(object sender, RoutedEventArgs e) => _cutView.autoRotationDiscreteButton_Checked(sender, e);

		private void AutoRotationSmoothButton_Checked(object sender, RoutedEventArgs e) => _cutView.autoRotationSmoothButton_Checked(sender, e);

		private void AutoRotationExperimentButton_Checked(object sender, RoutedEventArgs e) => _cutView.autoRotationExperimentButton_Checked(sender, e);

		private void ResetViewButton_Click(object sender, RoutedEventArgs e) => _cutView.OnResetViewButtonClicked(sender, e);
	}
}
