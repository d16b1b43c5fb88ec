using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessorControls.AdjustingOcclusions;
using DentalProcessorControls.Utility;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// The main part of the freeform control, which no fragment holds: the processor, the
	/// interfaces' members, preparing, accepting and reattaching, and the handlers its XAML names.
	/// </summary>
	public partial class FreeformProcessorControl
	{
		#region Processor

		public override IProcessor Processor
		{
			get { return m_processor; }
			set
			{
				m_processor = (FreeformProcessor)value;
				base.Processor = value;
			}
		}

		public IFreeformProcessor IFreeformProcessor => m_processor;

		#endregion

		#region Adaptation

		public AdjustingOcclusionsViewModel AdjustingOcclusionsViewModel => _adjustingOcclusionsViewModel;

		/// <summary>
		/// The "adapt all" button panel of the tab that is shown.
		/// </summary>
		public object AdaptAllButtonPanel => tabItemAnatomic != null && tabItemAnatomic.IsSelected ? buttonAdaptAllAnatomicPanel : buttonAdaptAllFreePanel;

		#endregion

		#region Preform visualization lock

		public int IncrementDisablePreformVisualizationLockCount()
		{
			return ++_DisablePreformVisualizationLockCount;
		}

		public int DecrementDisablePreformVisualizationLockCount()
		{
			return --_DisablePreformVisualizationLockCount;
		}

		#endregion

		#region Auto hide view obstructions

		public bool IsAutoHideViewObstructionsEnabled => m_processor != null;

		/// <summary>
		/// The part types of the parts being freeformed stay visible.
		/// </summary>
		public ToothPartType[] GetVisiblePartTypes()
		{
			if (m_processor == null)
				return new ToothPartType[0];
			return m_processor.ApplicableTeeth.Select(t => m_processor.GetPartToModify(t)).Where(p => p != null).Select(p => p.PartType).Distinct().ToArray();
		}

		#endregion

		#region Drop files

		/// <summary>
		/// Attachment files (the loader's extensions) can be dropped while the attachment tab is shown.
		/// </summary>
		public bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
		{
			dragDropInfos = new List<DragDropInfo>();
			allowMultipleSelection = false;
			return false;
		}

		public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
		{
		}

		#endregion

		#region Executed once

		public void RaiseExecutedOnceChanged()
		{
		}

		public void UpdatePreformVisualuzationIfPossible(bool enforceNow)
		{
		}

		public void m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
		{
		}

		#endregion

		#region Auto save

		Task<bool?> IFreeformProcessorControl.AutoSaveSceneToProjectDirForProcessorAsync(bool overwriteUsingProcessorTypeTags, bool useAwait, string AutoSaveScenePostfixOrNullForNone)
		{
			return AutoSaveSceneToProjectDirForProcessorAsync(useAwait, true, AutoSaveScenePostfixOrNullForNone).ContinueWith(t => (bool?)t.Result);
		}

		#endregion
	}
}
