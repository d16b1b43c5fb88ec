using System;
using System.ComponentModel;
using System.Windows;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
	/// <summary>
	/// The members of DistanceToAntagonists that its two files call and neither declares: the mode with its backup,
	/// the load and dispose handling and the property change notification.
	/// </summary>
	public partial class DistanceToAntagonists
	{
		public event PropertyChangedEventHandler PropertyChanged;

		void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		IDistanceToAntagonistVisualizationMode _mode = IDistanceToAntagonistVisualizationMode.None;

		/// <summary>
		/// The visualization mode. A change is remembered in LastMode for the next control and reported through
		/// ModeChangedCommand.
		/// </summary>
		public IDistanceToAntagonistVisualizationMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				if (_mode == value)
					return;
				_mode = value;
				LastMode = value;
				RaisePropertyChanged(nameof(Mode));
				RaisePropertyChanged(nameof(IsAnyBarEditInterfaceExisting));
				if (ModeChangedCommand != null && ModeChangedCommand.CanExecute(value))
					ModeChangedCommand.Execute(value);
			}
		}

		bool? _modeReducedPartsVisualizeOnShrinkedParts;

		/// <summary>
		/// For the reduced parts mode: whether the shrinked parts are coloured; null leaves it to the control.
		/// </summary>
		public bool? ModeReducedPartsVisualizeOnShrinkedParts
		{
			get
			{
				return _modeReducedPartsVisualizeOnShrinkedParts;
			}
			set
			{
				_modeReducedPartsVisualizeOnShrinkedParts = value;
				RaisePropertyChanged(nameof(ModeReducedPartsVisualizeOnShrinkedParts));
			}
		}

		/// <summary>
		/// Keeps the current mode, so that RestoreBackupMode can put it back when the opener closes the control.
		/// </summary>
		public void BackupCurrentMode()
		{
			BackupMode = Mode;
		}

		/// <summary>
		/// Puts back the mode kept by BackupCurrentMode, once.
		/// </summary>
		public void RestoreBackupMode()
		{
			if (BackupMode == null)
				return;
			Mode = BackupMode.Value;
			BackupMode = null;
		}

		/// <summary>
		/// Distances to antagonists need parts on teeth of both jaws; with onlyVisibleParts, hidden parts do not count.
		/// </summary>
		public static bool DistanceToAntagonistsPossible(Jaw jaw, bool onlyVisibleParts)
		{
			if (jaw == null)
				return false;
			bool upper = false;
			bool lower = false;
			foreach (Tooth t in jaw.Teeth)
			{
				foreach (ToothPart tp in t.Parts)
				{
					if (onlyVisibleParts && !tp.Visible)
						continue;
					bool? upperTooth = Tooth.IsUpperNumber(t.ToothNumber);
					if (upperTooth == true)
						upper = true;
					else if (upperTooth == false)
						lower = true;
				}
			}
			return upper && lower;
		}

		void DistanceToAntagonists_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_Initialized)
				return;
			m_Initialized = true;
			// The jaw is set now: the bindings read the possible modes anew.
			RaisePropertyChanged(null);
		}

		/// <summary>
		/// Sets the display up at once for a control that is never shown (the report draws it into its pages); without
		/// showControls the mode controls are hidden.
		/// </summary>
		public void CreateDistanceToAntagonist(bool showControls)
		{
			DistanceToAntagonists_Loaded(this, null);
			if (!showControls)
				HideElementsForReportScreenshot();
		}

		/// <summary>
		/// Leaves only the false colour legend visible, as the report shows it.
		/// </summary>
		public void HideElementsForReportScreenshot()
		{
			tbMiniMode.Visibility = Visibility.Collapsed;
			comboType.Visibility = Visibility.Collapsed;
			sliderMinMaxAngle.Visibility = Visibility.Collapsed;
			visualizeSpecialModeSlider.Visibility = Visibility.Collapsed;
		}

		public void Dispose()
		{
			Loaded -= DistanceToAntagonists_Loaded;
			if (DisposeCommand != null && DisposeCommand.CanExecute(this))
				DisposeCommand.Execute(this);
		}
	}
}
