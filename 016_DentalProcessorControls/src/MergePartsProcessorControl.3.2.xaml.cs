/*
 * Merges tooth parts for both jaws of the loaded case. Part selection starts on a worker thread at
 * once. Once the pending preparation task completes, the merge processor runs, and alongside it
 * the undo stream is visualized, part meshes are rebuilt and each tooth mesh is shrunk. Locks and
 * flags are then released, and only on success are model results refreshed, preparation points
 * updated and an undo file saved.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors.DentalProcessorHelpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DentalProcessors;
using FeatureDetection;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for MergePartsProcessorControl.xaml
	/// </summary>
	public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
	{
		private async Task MergeParts(SelectToothPartFunctor functor)
		{
			System.Collections.Generic.List<Tooth> upperTeeth = m_fileInfo.GetToothList(isGettingUpperTeeth: true),
				lowerTeeth = m_fileInfo.GetToothList(isGettingUpperTeeth: false);
			System.Collections.Generic.List<ToothPart> upperParts = null,
				lowerParts = null;
			// Without a functor every coronal part of each tooth is taken; upperParts and
			// lowerParts are read only after this task is awaited.
			var selectPartsTask = Task.Run(delegate
			{
				if (functor != null)
				{
					upperParts = SelectToothPartHelper.GetSelectiveToothPartList(upperTeeth, functor);
					lowerParts = SelectToothPartHelper.GetSelectiveToothPartList(lowerTeeth, functor);
				}
				else
				{
					upperParts = upperTeeth.SelectMany((Tooth tooth) => tooth.GetToothPartList(ToothSection.cCoronal)).ToList();
					lowerParts = lowerTeeth.SelectMany((Tooth tooth) => tooth.GetToothPartList(ToothSection.cCoronal)).ToList();
				}
			});
			// With no processor this returns before the try, so the flag is left untouched;
			// otherwise finally clears it even if Run throws.
			Action runMerge = delegate
			{
				if (m_processor == null)
				{
					return;
				}
				try
				{
					MergePartsHelper12();
					// The asserts bracket Run, which is expected to finish synchronously and
					// return the id kept in myMergeRunId.
					Trace.Assert(!m_processor.IsRunning);
					myMergeRunId = m_processor.Run();
					Trace.Assert(!m_processor.IsRunning);
				}
				finally
				{
					base.IsPrepareActionRunWithoutThreadRunning = false;
				}
			};
			DistanceToAntagonistVisualizationLock distanceLock = null;
			JawMovementLock jawMovementLock = null;
			try
			{
			// Both branches await the same preparation task and then run concurrently.
			await Task.WhenAll(
				((Func<Task>)async delegate
				{
					await base.IsPrepareActionRunWithoutThreadTask;
					runMerge();
				})(),
				((Func<Task>)async delegate
				{
					await base.IsPrepareActionRunWithoutThreadTask;
					// These locks are held until the outer finally disposes them; the
					// null-conditional disposal covers a branch failing before they are created.
					jawMovementLock = new JawMovementLock(m_fileInfo, isWithRepaint: false, isWithZoomSetToFit: false);
					distanceLock = new DistanceToAntagonistVisualizationLock(m_main.m_teeth3DVM);
					Stream stream = m_main.menu.UndoStream;
					if (stream != null)
					{
						new VisualizeProcessorMerge(m_fileInfo)
						{
							GetBestFitForScaledScrewOriginal_PreTooth10SystemOriginalMatrix3D = GetBestFitForScaledScrew_PreTooth10SystemOriginalMatrix3D
						}.VisualizeFromBeginning(stream);
					}
					await selectPartsTask;
					var shrinkTask = Task.Run(delegate
					{
						RecreateToothMesh(upperParts, doForceReSimplification: true);
						RecreateToothMesh(lowerParts, doForceReSimplification: true);
						// Shrinking runs after the part meshes are recreated within the same task,
						// with identical arguments for upper and lower teeth.
						foreach (Tooth item in upperTeeth)
						{
							LimitedSphereOrAdjacentTrianglesForToothReg limitedSphereOrAdjacentTrianglesForToothReg = new LimitedSphereOrAdjacentTrianglesForToothReg(item);
							limitedSphereOrAdjacentTrianglesForToothReg.ShrinkToothMesh(0.001, getWhileBiggerThanDistance: true, 300);
						}
						foreach (Tooth item2 in lowerTeeth)
						{
							LimitedSphereOrAdjacentTrianglesForToothReg limitedSphereOrAdjacentTrianglesForToothReg2 = new LimitedSphereOrAdjacentTrianglesForToothReg(item2);
							limitedSphereOrAdjacentTrianglesForToothReg2.ShrinkToothMesh(0.001, getWhileBiggerThanDistance: true, 300);
						}
					});
					await shrinkTask;
				})());
			}
			finally
			{
				base.IsFunctionRunning = false;
				this.LogEnd?.Invoke();
				distanceLock?.Dispose();
				jawMovementLock?.Dispose();
			}
			// Reached only when both branches succeed; an exception skips these updates and the
			// undo save.
			await UpdateModelResult(isGettingUpperTeeth: true);
			await UpdateModelResult(isGettingUpperTeeth: false);
			UpdateModelPreparationPoints();
			new SaveUndoFileProcessor(m_fileInfo, InnerXmlName.MergeParts).Save();
		}
	}
}
