/*
 * Helper members for the freeform processor control. Small static predicates test a tooth's
 * reconstruction type or a part's type, and are used as filters over teeth and parts. Instance
 * wrappers forward to `m_processor` or `_adjustingOcclusionsProcessor`. Hotkey handlers pick the
 * button of the selected tab and pass it to the matching click handler. A disposable lock switches
 * off preform intrusion visualization and counts nested uses in
 * `_DisablePreformVisualizationLockCount`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for FreeformProcessorControl.xaml
	/// </summary>
	public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
	{
		#region StaticMembers

		/// <summary>
		/// The extensions are lowercase and include the leading dot, so any file name compared
		/// against them must be normalized to that form.
		/// </summary>
		public static readonly string[] SupportedExtensions = new[] { ".stl", ".off", ".sdfa", ".obj" };

		#endregion StaticMembers

		/// <summary>
		/// Collects which occlusion and approximal steps ran. NotApplicableTeeth is left out of
		/// AtLeastOneExecuted, so that flag alone never counts as an executed step.
		/// </summary>
		private class AutoAdjustOcclusionsAndApproximalRetValue
		{
			public bool AutoAdjustApproximal { get; set; }
			public bool AutoAdjustOcclusal { get; set; }
			public bool CutOcclusions { get; set; }
			public bool CutApproximal { get; set; }
			public bool NotApplicableTeeth { get; set; }

			public bool AtLeastOneExecuted => AutoAdjustApproximal || AutoAdjustOcclusal || CutOcclusions || CutApproximal;
		}

		/// <summary>
		/// Meant for a using block: construction raises the control's counter and turns
		/// visualization off for every applicable tooth, and Dispose lowers the counter, so nested
		/// locks stay balanced.
		/// </summary>
		public class DisablePreformVisualizationLock : IDisposable
		{
			private FreeformProcessorControl ctrl = null;
			public DisablePreformVisualizationLock(FreeformProcessorControl ctrl)
			{
				// A null control gives a lock whose constructor and Dispose both do nothing.
				if (ctrl == null)
					return;

				this.ctrl = ctrl;
				ctrl._DisablePreformVisualizationLockCount++;
				//disable preform visualization for duration of the lock
				foreach (Tooth t in ctrl.Processor.ApplicableTeeth)
					CorrectPlacementProcessor.SetPreformIntrusionVisualization(t, ctrl.Processor.GetPartToModify(t), false, true);
			}

			public void Dispose()
			{
				if (ctrl == null)
					return;

				ctrl._DisablePreformVisualizationLockCount--;
				// The visualization is refreshed only while a processor is attached and the
				// control is not terminated, because the refresh needs live processor state.
				if (ctrl.Processor != null && !ctrl.Terminated)
					ctrl.UpdatePreformVisualuzationIfPossible(true);

				// Clearing the reference makes a second Dispose a no-op, so the counter is never
				// decremented twice.
				ctrl = null;
			}
		}


		/// <summary>
		/// Static, so every instance of the control shares one color-to-brush cache.
		/// </summary>
		static Dictionary<System.Windows.Media.Color, System.Windows.Media.Brush> _fallbackBrushes = new Dictionary<System.Windows.Media.Color, Brush>();

		private static bool hasAnatomic(DentalData.ToothPart p)
		{
			return p.PartType == ToothPartType.BridgeAnatomic || p.PartType == ToothPartType.Anatomic;
		}

		private static bool IsBridgeAntagonistModel(ToothPart tp)
		{
			return tp.PartType == ToothPartType.BridgeAntagonistModel;
		}

		private static bool IsAnatomic(ToothPart o)
		{
			return o.PartType == ToothPartType.Anatomic;
		}

		private static bool IsBridgePonticSplint(Tooth t)
		{
			return t.ReconstructionType == ReconstructionType.BridgePonticSplint;
		}

		private static bool IsExtCoping(ToothPart p)
		{
			return p.PartType == ToothPartType.ExtCoping;
		}

		private static bool IsAnatomicPart(ToothPart o)
		{
			return o.PartType == ToothPartType.Anatomic;
		}

		private static bool HasAttachment(Tooth o)
		{
			return o.Parts.Any(p => p.PartType == ToothPartType.Attachment);
		}

		private void ToothPart_BaseBaseVector3D_Freeform_InformationGet(ToothPart tp)
		{
			// Because && binds tighter than ||, an AdaptedToothModel part is always visible. Any
			// other part is visible only when its type is among the modified parts other than
			// PanDentalX and it shares at least one tooth with the applicable teeth.
			tp.Visible =
				m_processor.GetModifiedParts().Minus(ToothPartType.PanDentalX).Contains(tp.PartType)
				&& ToothList.TeethSharedWith(tp.Teeth, m_processor.ApplicableTeeth).Any()
				|| tp.PartType == ToothPartType.AdaptedToothModel;

			// PanDentalX is not removed here, so a modified PanDentalX part can be hidden yet
			// still get full opacity; types that are not modified are drawn at 0.75.
			tp.Opacity = m_processor.GetModifiedParts().Contains(tp.PartType) ? 1d : 0.75;
		}

		private bool IsNotShapePreservingPossibleTooth(Tooth t)
		{
			return !ShapePreservingPossibleTeeth.Contains(t);
		}

		//select those teeth that feature an abutment support part
		private static bool UsesLoadAbutmentSupportProcessor(Tooth t)
		{
			return t.Parts.Any(p => p.GetProcessorsUsed(typeof(LoadAbutmentSupportForPlannedImplantsProcessor)));
		}

		private static bool IsWaxup(ToothPart p)
		{
			return p.PartType == ToothPartType.Waxup;
		}

		private bool IsAutomaticOcclusionAdjustmentPossible(Tooth t)
		{
			return _adjustingOcclusionsProcessor.CanCutOnEmergence(t);
		}

		private static bool IsWaxupAnatomicFirstPart(ToothPart tp)
		{
			return ToothPartTypeCollection.WaxupsAnatomicFirst.Contains(tp.PartType);
		}

		private bool IsPossibleShapePreservingApproximalTooth(Tooth t)
		{
			// Returns true when the tooth is absent from ShapePreservingApproximalPossibleTeeth.
			return !ShapePreservingApproximalPossibleTeeth.Contains(t);
		}

		private static bool IsBridgeAntagonistModelPart(ToothPart tp)
		{
			return tp.PartType == ToothPartType.BridgeAntagonistModel;
		}

		private static bool IsAnatomicToothPart(ToothPart tp)
		{
			return tp.PartType == ToothPartType.Anatomic;
		}

		private static IEnumerable<ToothPart> GetPastedParts(Tooth t)
		{
			return t.GetPartsOfTypes(new ToothPartTypeCollection(new[] { ToothPartType.PastedBridgeAnatomic, ToothPartType.PastedAnatomic }));
		}

		private static bool IsExistingPastedPart(ToothPart tp)
		{
			return tp != null;
		}

		private ToothPart GetPartToModifyOfTooth(Tooth t)
		{
			return m_processor.GetPartToModify(t);
		}

		private static bool IsCopyAndPastePart(ToothPart tp)
		{
			return tp != null && tp.GetProcessorsUsed(typeof(CopyAndPasteToothProcessor));
		}

		private bool CanPasteIntoTooth(Tooth t)
		{
			var dst = m_processor.GetPartToModify(t);
			// Pasting needs three things: a part to modify, an Anatomic part on the tooth, and a
			// part-to-modify type in MergedBridgesOrWaxups.
			return dst != null && t[ToothPartType.Anatomic] != null && ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(m_processor.GetPartToModify(t).PartType);
		}

		private static bool IsBridgePonticSplintTooth(Tooth t)
		{
			return t.ReconstructionType == ReconstructionType.BridgePonticSplint;
		}

		private void OnHotkeyAdaptAll(object o)
		{
			// If none of the three tabs is selected, button stays null and the click handler
			// receives a null sender.
			Button button = null;
			if (tabItemAnatomic.IsSelected)
				button = buttonAdaptAllAnatomic;
			else if (tabItemAdaptation.IsSelected)
				button = buttonAdaptAll;
			else if (tabItemFreeform.IsSelected)
				button = buttonAdaptAllFree;
			buttonAdaptAll_Click(button, new RoutedEventArgs());
		}

		private void OnHotkeyCutOcclusions(object o)
		{
			// Same tab-to-button choice as the adapt-all hotkey, but it forwards to the occlusion
			// cut handler.
			Button button = null;
			if (tabItemAnatomic.IsSelected)
				button = buttonAdaptAllAnatomic;
			else if (tabItemAdaptation.IsSelected)
				button = buttonAdaptAll;
			else if (tabItemFreeform.IsSelected)
				button = buttonAdaptAllFree;
			OnButtonCutOcclusionsClick(button, new RoutedEventArgs());
		}

		private void OnHotkeyCutApproximal(object o)
		{
			// Same tab-to-button choice, but it forwards to the approximal cut handler.
			Button button = null;
			if (tabItemAnatomic.IsSelected)
				button = buttonAdaptAllAnatomic;
			else if (tabItemAdaptation.IsSelected)
				button = buttonAdaptAll;
			else if (tabItemFreeform.IsSelected)
				button = buttonAdaptAllFree;
			OnButtonCutApproximalClick(button, new RoutedEventArgs());
		}

		private void OnHotkeyAdaptToGingiva(object o)
		{
			// Same tab-to-button choice, but it forwards to the gingiva adaptation handler.
			Button button = null;
			if (tabItemAnatomic.IsSelected)
				button = buttonAdaptAllAnatomic;
			else if (tabItemAdaptation.IsSelected)
				button = buttonAdaptAll;
			else if (tabItemFreeform.IsSelected)
				button = buttonAdaptAllFree;
			buttonAdaptToGingiva_Click(button, new RoutedEventArgs());
		}

		private void ReattachExistingProcessorOfBase(IProcessor processor)
		{
			base.ReattachExistingProcessor(processor);
		}

		private static bool HasCopingParts(Tooth t)
		{
			return t.GetPartsOfTypes(new ToothPartTypeCollection(new[] { ToothPartType.Coping, ToothPartType.ExtCoping })).Count > 0;
		}

		private static bool HasWaxupsReducedFirstParts(Tooth t)
		{
			return t.GetPartsOfTypes(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0;
		}

		private static bool IsThimbleCrownGingivaAdaptationPending(ToothPart tp)
		{
			// A missing value counts as -1. With ThimbleCrownAdaptGingivaAskUser at 1 or less, the
			// threshold is -1, so the part is pending only when the value is missing or -1 or
			// lower. With the setting at 2, the threshold is 0, so a stored 0 is also pending.
			return tp.GetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone").GetValueOrDefault(-1) <= (Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUser <= 1 ? -1 : 0);
		}

		private static void ResetThimbleCrownGingivaAdaptationDone(ToothPart tp)
		{
			// Storing 0 makes the part pending again only when the ask-user setting is above 1;
			// otherwise 0 is above the -1 threshold and the part counts as done.
			tp.SetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone", 0);
		}

		private RetVal ApplyPremanufacturedToothConstraints(Tooth t)
		{
			return FreeformProcessor.ApplyConstraintsForPremanufacturedTooth(t, m_processor.GetPartToModify(t), true);
		}

		private static bool IsResultOk(KeyValuePair<Tooth, RetVal> s)
		{
			return s.Value == RetVal.OK;
		}

		private static Tooth GetToothOfResult(KeyValuePair<Tooth, RetVal> kv)
		{
			return kv.Key;
		}

		private void FinalizeProcessorAction()
		{
			m_processor.FinalizeAction();
		}

		private static ToothPart GetAnatomicPart(Tooth t)
		{
			return t[ToothPartType.Anatomic];
		}

		private static bool IsAnatomicWithChangedTypeString(ToothPart tp)
		{
			// Selects Anatomic parts whose stored SubObject_TypeString_0 differs from the part
			// type's name, including parts with no stored string if the getter returns null.
			return tp.PartType == ToothPartType.Anatomic && tp.GetMeshData_String("SubObject_TypeString_0") != tp.PartType.ToString();
		}

		private bool IsPartChangedSinceBackup(ToothPart tp)
		{
			// Without undo/redo information no part counts as changed. Comparing with true turns a
			// null result into false.
			if (m_processor.m_UndoRedoControlInformation != null)
				return m_processor.m_UndoRedoControlInformation.PartChangedSinceBackup(tp) == true;
			return false;
		}

		private static bool IsBridgePontic(ToothPart p)
		{
			return p.PartType == ToothPartType.BridgePontic;
		}

		private bool IsPonticAdaptationHardCutModeSkipCasePart(ToothPart p)
		{
			return IsPonticAdaptationHardCutModeSkipCase(p) == true;
		}

		private bool IsPonticAdaptationHardCutModeDone(ToothPart p)
		{
			// Done means all three hold: the part uses hard-cut mode, its
			// AdaptToGingivaHardDirectCutDone counter is above zero, and it is either not a skip
			// case or the user confirmed the skip.
			return
				IsPonticAdaptationHardCutModePart(p) == true
				&& p.GetMeshData_Int("AdaptToGingivaHardDirectCutDone").GetValueOrDefault() > 0
				&& (IsPonticAdaptationHardCutModeSkipCase(p) != true || ponticAdaptationHardCutModeSkipCaseAskedUserResult == true);
		}

		private bool IsPonticModelAdaptToGingivaPossible(Tooth t)
		{
			// Gives the single-argument form needed by predicate-taking calls, always passing true
			// as the second argument.
			return IsPonticModelAdaptToGingivaPossible(t, true);
		}

		private ToothPart GetPartToModifyOfApplicableTeeth(Tooth t)
		{
			return m_processor.GetPartToModify(t);
		}

		private void CutOcclusionsOcclusal()
		{
			// The boolean picks the direction: true acts on occlusal contacts, false on approximal
			// ones. The three wrappers below follow the same rule.
			_adjustingOcclusionsProcessor.CutOcclusions(true);
		}

		private void CutOcclusionsApproximal()
		{
			_adjustingOcclusionsProcessor.CutOcclusions(false);
		}

		private void AutoAdjustOcclusionsOcclusal()
		{
			_adjustingOcclusionsProcessor.AutoAdjustOcclusions(true);
		}

		private void AutoAdjustOcclusionsApproximal()
		{
			_adjustingOcclusionsProcessor.AutoAdjustOcclusions(false);
		}

		private static bool IsEmptyReconstruction(Tooth t)
		{
			return t.ReconstructionType == ReconstructionType.Empty;
		}

		private static ToothPart GetAttachmentMalePart(Tooth t)
		{
			return t[ToothPartType.AttachmentMale];
		}

		private static bool IsExistingAttachmentMalePart(ToothPart tp)
		{
			return tp != null;
		}

		private void WaitForAttachmentAddRemoveThread()
		{
			// Blocks the calling thread until the attachment add/remove thread ends; called on the
			// UI thread, the control stays unresponsive for that time.
			attachmentAddRemoveThread.Join();
		}

		private static ToothPart GetAttachmentFemalePart(Tooth t)
		{
			return t[ToothPartType.AttachmentFemale];
		}

		private static bool IsExistingAttachmentFemalePart(ToothPart p)
		{
			return p != null;
		}
	}
}
