/*
 * Declares delegate and flag-enum types nested in the partial GroupSelector control. They cover
 * user visibility-change notifications, custom handlers that adjust visibility for treatment-plan
 * options, and bit flags describing a visibility query or the restoration-versus-patient-tooth
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;

namespace DentalProcessorControls
{
    public partial class GroupSelector : UserControl, IDisposable, IHotkeyHandler, INotifyPropertyChanged
    {
        public delegate void VisibilityChangedByUserEventHandler(object sender, ICollection<ViewerObject> e);

        /// <summary>
        /// The two ref parameters let a handler replace the suggested visibility through
        /// out_overrideResultWithThisValue and set out_wasHandledIgnoreFurtherHandling to stop
        /// further handling.
        /// </summary>
        public delegate void TreatmentPlanOptionChangedAdjustVisibilityCustomHandler(
            object sender,
            TreatmentPlanOptions to,
            ToothPart tp,
            EventArgs args,
        bool? TreatmentPlanOptionTryShowFinalOutcomeOnly,
        bool IsGroupSelectorGroupQuery,
        bool? in_should_be_visible_now_suggestion,
        ref bool? out_overrideResultWithThisValue,
        ref bool out_wasHandledIgnoreFurtherHandling);

        /// <summary>
        /// Each value is a distinct bit, so kinds combine with OR; for example,
        /// IsGroupSelectorGroupQuery | IsTeethVisibilityControlQuery equals 9.
        /// </summary>
        [Flags]
        public enum TreatmentPlanOptionsDetermineVisibilityFlags : int
        {
            None = 0,
            IsGroupSelectorGroupQuery = 1,
            IsGeneralAutoHideQuery = 2,
            IsTreatmentPlanVisibilityAdjustment = 4,
            IsTeethVisibilityControlQuery = 8
        }

        private delegate bool CheckStateConfiguratorDelegate(ViewerObject vobj);

        /// <summary>
        /// Bits run from 1 &lt;&lt; 1 (2) to 1 &lt;&lt; 6 (64), so several tooth states can be
        /// recorded in one value.
        /// </summary>
        [Flags]
        private enum RestoVsPatientToothApplyVisibilityStatus : int
        {
            None = 0,
            ToothExistsWhereNoneIsVisible = 1 << 1,
            ToothExistsWhereRestorationsOnlyVisibleAndPatientTeethExist = 1 << 2,
            ToothExistsWhereRestorationsOnlyVisibleAndNoPatientTeethExist = 1 << 3,
            ToothExistsWherePatientTeethOnlyVisibleAndRestorationsExist = 1 << 4,
            ToothExistsWherePatientTeethOnlyVisibleAndNoRestorationsExist = 1 << 5,
            ToothExistsWhereBothVisible = 1 << 6,
        }

        [Flags]
        public enum ApplyAutoHideOpposingJawLogicFlags : int
        {
            None = 0,
            IsSmileDesignOpen = 1 << 0,
        }
    }
}
