/*
 * A WPF control lists the surgical guide workflow modes in the DesignModeOptions list box and
 * converts between a selected row and a workflow enum value. Selection changes are passed on
 * through GuideDesignWorkflowModeChanged. When the enabled state of the DesignGuide or UseDenture
 * row changes, that row's tooltip is swapped, and the UseDenture row also consults the linked
 * DesignInformationControl.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalData.SurgicalGuideData;

namespace DentalProcessorControls.SurgicalGuide
{
	public partial class SurgicalGuideDesignModeControl: UserControl
	{
		public delegate void OnDesignModeChangedHandler();

		public event OnDesignModeChangedHandler GuideDesignWorkflowModeChanged;

		public SurgicalGuideDesignModeControl()
		{
			InitializeComponent();

			VisualTreeConfigurator.Walk(this);

			DesignModeOptions.SelectionChanged += (o, e) =>
			{
				GuideDesignWorkflowModeChanged?.Invoke();
				// Marking the routed event handled stops the selection change from bubbling up to
				// ancestor controls.
				e.Handled = true;
			};
		}

		public static readonly DependencyProperty DesignInformationControlProperty = DependencyProperty.Register(nameof(DesignInformationControl), typeof(SurgicalGuideDesignInformationControl), typeof(SurgicalGuideDesignModeControl), new PropertyMetadata(null));

		public SurgicalGuideDesignInformationControl DesignInformationControl
		{
			get => (SurgicalGuideDesignInformationControl)GetValue(DesignInformationControlProperty);
			set => SetValue(DesignInformationControlProperty, value);
		}

		public SurgicalGuideData.SurgicalGuideWorkflows GetCurrentMode()
		{
			// An index of -1 means no row is selected.
			if (DesignModeOptions.SelectedIndex == -1)
			{
				return SurgicalGuideData.SurgicalGuideWorkflows.NOT_DEFINED;
			}
			// The index is cast straight to the enum, so row 2 yields the workflow whose numeric
			// value is 2.
			return (SurgicalGuideData.SurgicalGuideWorkflows)DesignModeOptions.SelectedIndex;
		}

		public void SetCurrentMode(SurgicalGuideData.SurgicalGuideWorkflows mode)
		{
			// An undefined or NOT_DEFINED mode clears the selection instead of picking a row.
			if (mode == SurgicalGuideData.SurgicalGuideWorkflows.NOT_DEFINED || !System.Enum.IsDefined(typeof(SurgicalGuideData.SurgicalGuideWorkflows), mode))
			{
				DesignModeOptions.SelectedIndex = -1;
				return;
			}

			// The row index is the mode's position in the array returned by Enum.GetValues, which
			// is sorted by numeric value.
			int index = System.Array.IndexOf(System.Enum.GetValues(mode.GetType()), mode);
			DesignModeOptions.SelectedIndex = index;
		}

		public ListBoxItem GetWorkflowModeAsItem(SurgicalGuideData.SurgicalGuideWorkflows mode)
		{
			if (!System.Enum.IsDefined(typeof(SurgicalGuideData.SurgicalGuideWorkflows), mode) || mode == SurgicalGuideData.SurgicalGuideWorkflows.NOT_DEFINED)
			{
				return null;
			}

			int index = System.Array.IndexOf(System.Enum.GetValues(mode.GetType()), mode);
			return DesignModeOptions.Items.GetItemAt(index) as ListBoxItem;
		}

		/// <summary>
		/// The sender is the list item whose IsEnabled value changed, and it is matched against the
		/// two known rows.
		/// </summary>
		private void IsEnabledChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
		{
			ListBoxItem listBoxItemDesign = GetWorkflowModeAsItem(SurgicalGuideData.SurgicalGuideWorkflows.DesignGuide);
			ListBoxItem listBoxItemDenture = GetWorkflowModeAsItem(SurgicalGuideData.SurgicalGuideWorkflows.UseDenture);

			if (Equals(sender, listBoxItemDesign))
			{
				bool isEnabled = (bool)e.NewValue;
				listBoxItemDesign.ToolTip = isEnabled
					? ConfigBase.Translation["SurgicalGuideDesignModeControl.ListBoxItem.DesignGuide.ToolTip"]
					: ConfigBase.Translation["SurgicalGuideDesignInformationControl.BoneSupportedGuide.DisabledOptions.Tooltip"];
			}

			if (Equals(sender, listBoxItemDenture) && DesignInformationControl != null)
			{
				// The row counts as enabled when a gingiva contact surface is requested, even if
				// the item itself was disabled.
				bool isEnabled = (bool)e.NewValue | DesignInformationControl.DefineGingivaContactSurfaceRequested;
				listBoxItemDenture.ToolTip = isEnabled
					? ConfigBase.Translation["SurgicalGuideDesignModeControl.ListBoxItem.UseDenture.ToolTip"]
					: ConfigBase.Translation["SurgicalGuideDesignInformationControl.BoneSupportedGuide.DisabledOptions.Tooltip"];
			}
		}
	}
}
