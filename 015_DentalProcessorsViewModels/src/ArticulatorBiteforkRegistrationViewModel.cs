/*
 * Runs the articulator bite-fork registration step around the main window's align-meshes tool. The
 * constructor prepares the processor and keeps accept off. PrepareControlAction turns accept on,
 * makes the jaw's preparation and restore lines visible and opens the tool, and Dispose closes the
 * tool again. Accept finalizes the processor's action and Reject undoes it.
 */
using DentalConfig.Ioc;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface.Articulator;
using System.Windows.Input;

namespace DentalProcessors.ViewModels
{
	public class ArticulatorBiteforkRegistrationViewModel : ProcessorViewModelBase<IArticulatorBiteforkRegistrationProcessor>, IArticulatorBiteforkRegistrationViewModel
	{
		internal IDentalCADWindowService DentalCADWindowService { get; set; } = DependencyLocator.GetDependency<IDentalCADWindowService>();

		public ArticulatorBiteforkRegistrationViewModel(IArticulatorBiteforkRegistrationProcessor processor) : base(processor)
		{
			this.m_processor.PrepareAction();

			AcceptEnabled = false;
		}

		/// <summary>
		/// The tool is closed inside try so that base disposal and clearing Processor still happen
		/// if closing throws. The null check returns early when no processor is held.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (null == this.m_processor)
				return;

			try
			{
				CloseAlignMeshesTool();
			}
			finally
			{
				base.Dispose(disposing);

				this.Processor = null;
			}
		}

		public override void PrepareControlAction()
		{
			AcceptEnabled = true;

			GetJaw().AllPartsOfType(ToothPartType.PreparationLine | ToothPartType.RestoreLine, true).ForEach(tp => tp.Visible = true);

			OpenAlignMeshesTool();
		}

		/// <summary>
		/// Re-attaching repeats the preparation, so the lines and the tool are shown again.
		/// </summary>
		public override void ReattachExistingProcessor(IProcessor processor)
		{
			PrepareControlAction();
		}

		public override bool Reject()
		{
			this.m_processor.UndoAction();
			return true;
		}

		public override bool Accept()
		{
			this.m_processor.FinalizeAction();
			return true;
		}

		private ICommand _openAlignMeshesToolCommand;
		/// <summary>
		/// The command is created on first read, and it can run only while IsAlignMeshesToolOpened
		/// returns null.
		/// </summary>
		public ICommand OpenAlignMeshesToolCommand
		{
			get
			{
				return _openAlignMeshesToolCommand ??= new RelayCommand(
					obj => { OpenAlignMeshesTool(); },
					obj => null == DentalCADWindowService.GetMainWindow().IsAlignMeshesToolOpened());
			}
		}

		private IRegistration3DTool OpenAlignMeshesTool()
		{
			return DentalCADWindowService.GetMainWindow().ShowAlignMeshesTool();
		}

		private bool CloseAlignMeshesTool()
		{
			return DentalCADWindowService.GetMainWindow().CloseAlignMeshesTool();
		}
	}
}
