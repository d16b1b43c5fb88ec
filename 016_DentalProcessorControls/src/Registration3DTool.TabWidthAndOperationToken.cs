/*
 * Declares the tab-width attached property and two deviation fields on Registration3DTool, a
 * disposable token that runs a command when disposed, and a holder for up to four optional mesh
 * colors. Wrapping work in a using block with a token runs its command when the block ends, even
 * if an exception leaves it.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Color = System.Drawing.Color;
using FreeformProcessor = DentalProcessors.FreeformProcessor;
using Label = System.Windows.Controls.Label;
using SelectionMode = System.Windows.Controls.SelectionMode;
using Size = System.Windows.Size;

namespace DentalProcessorControls
{
	public partial class Registration3DTool
		: System.ComponentModel.INotifyPropertyChanged, IRegistration3DTool, DentalConfig.IUndoRedo, DentalConfig.IMouseOverHandler
	{
		/// <summary>
		/// The default must be the double 256d, because WPF rejects a default whose type differs
		/// from the registered double type.
		/// </summary>
		public static readonly DependencyProperty Registration3DToolTabWidthProperty = DependencyProperty.RegisterAttached(nameof(Registration3DToolTabWidth), typeof(double), typeof(Registration3DTool), new PropertyMetadata(256d));

		/// <summary>
		/// These start as NaN, which compares false with every number, itself included, so only
		/// double.IsNaN shows whether a value was set.
		/// </summary>
		private static double _MaxDeviationValue = double.NaN;
		private static double _AcceptedDeviationValue = double.NaN;

		public class LongTermOperationToken : IDisposable
		{
			public LongTermOperationToken()
				: base()
			{
			}
			public void Dispose()
			{
				Dispose(true /*disposing*/);
				GC.SuppressFinalize(obj: this);
			}

			/// <summary>
			/// The command runs whatever the disposing value, with a null parameter, and again on
			/// each further Dispose call.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (null != OnDisposeCommand)
					OnDisposeCommand.Execute(null);
			}
			public System.Windows.Input.ICommand OnDisposeCommand { get; set; }
		}
	}

	public class BrushingMeshColors
	{
		public BrushingMeshColors()
		{

		}
		/// <summary>
		/// ColorExtra and ColorFix stay null here, as all four do with the parameterless
		/// constructor.
		/// </summary>
		public BrushingMeshColors(System.Drawing.Color? colorMin, System.Drawing.Color? colorMax)
		{
			ColorMin = colorMin;
			ColorMax = colorMax;
		}

		public BrushingMeshColors(System.Drawing.Color? colorMin, System.Drawing.Color? colorMax, System.Drawing.Color? colorExtra, System.Drawing.Color? colorFix)
		{
			ColorMin = colorMin;
			ColorMax = colorMax;
			ColorExtra = colorExtra;
			ColorFix = colorFix;
		}

		public System.Drawing.Color? ColorMin { get; set; }
		public System.Drawing.Color? ColorMax { get; set; }
		public System.Drawing.Color? ColorExtra { get; set; }
		public System.Drawing.Color? ColorFix { get; set; }
	}
}
