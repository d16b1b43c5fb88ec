/*
 * Code-behind for a view that only loads its XAML-defined content; it holds no logic of its own.
 */
using System.Windows.Controls;

namespace DentalProcessorControls.GothicArchTracer.Views
{
	/// <summary>
	/// Interaction logic for GothicArchTracerManualRegistrationControl.xaml
	/// </summary>
	public partial class GothicArchTracerManualRegistrationControl : UserControl
	{
		#region Init

		public GothicArchTracerManualRegistrationControl()
		{
			InitializeComponent();
		}
		#endregion
	}
}
