/*
 * Offers a single command for scan data: each execution asks the processor to rotate it by the
 * fixed 90-degree value in _rotationAngle. PrepareControlAction only forwards to the processor's
 * PrepareAction.
 */
using DentalData;
using DentalConfig;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig.Services.UI;

namespace DentalProcessors.ViewModels
{
	public class MVVMProcessorViewModel : ProcessorViewModelBase<IMVVMProcessor>, IMVVMProcessorViewModel
	{
		public MVVMProcessorViewModel(IMVVMProcessor processor) : base(processor)
		{
			// The null-conditional call makes the command do nothing once m_processor is null.
			RotateScandataCommand = new RelayCommand((o) =>
			{
				this.m_processor?.RotateScandata(_rotationAngle);
			});
		}

		/// <summary>
		/// (Optional) contains the processor initialization logic.
		/// </summary>
		public override void PrepareControlAction()
		{
			this.Processor.PrepareAction();
		}

		public string Label
		{
			get => "Rotate Scandata 90 Degree";
		}

		public double RotationAngle { get; set; }
		readonly double _rotationAngle = 90;

		public ICommand RotateScandataCommand { get; }
	}
}
