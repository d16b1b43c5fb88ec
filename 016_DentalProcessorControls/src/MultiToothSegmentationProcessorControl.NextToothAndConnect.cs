using DentalData;
using DentalHelperLib;
using System;
using System.Threading;
using System.Windows;

namespace DentalProcessorControls
{
    public partial class MultiToothSegmentationProcessorControl : IProcessorControl, IAsyncDisposable, System.Windows.Markup.IComponentConnector
    {
        #region Members

        #region ArrowKey button press handling

        protected static string ToothMarkedKeyword = "MultiToothSegmentation.Segmented";
        protected static string ToothToMarkKeyword = "MultiToothSegmentation.ForSegmentation";
        protected static string CurrentToothKeyword = "MultiToothSegmentation.CurrentTooth";
        protected static string UnplausibleSegmentationKeyword = "MultiToothSegmentation.UnplausibleSegmentation";
        protected static string UndefinedToothKeyword = "MultiToothSegmentation.UndefinedTooth";
        protected static string NotExistingToothKeyword = "MultiToothSegmentation.NotExistingTooth";
        protected static string NotExistingToothKeywordBiteSplintGap = "BiteSplintGap";
        protected static string NotApplicableToothKeyword = "MultiToothSegmentation.NotApplicableTooth";

        #endregion

        #endregion

        #region Events
        private void buttonNextTooth_Click(object sender, RoutedEventArgs e)
        {
            bool shift;
            bool ctrl = shift = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control;
            var tCurrent = CurrentTooth;
            if (!SelectNextTooth(false, tCurrent, shift, true, ctrl) || CurrentTooth == tCurrent)
            {
                if (ctrl || !SelectNextTooth(false, tCurrent, shift, true, ctrl = true) || CurrentTooth == tCurrent)
                    if (shift || !SelectNextTooth(false, tCurrent, shift = true, true, ctrl = true) || CurrentTooth == tCurrent)
                        SelectNextTooth(true, tCurrent, false, false, true);
            }
            this.UpdateAcceptEnabled(false);
        }
        #endregion

        #region Private Methods
        #region AutoMarking actions
        private void RestoreCorrectionsOfApplicableTeeth()
        {
            using (var cursor = new DentalBaseDotNet.HourGlassHolder())
            {
                _processor.PrepareAction();

                foreach (Tooth t in _processor.ApplicableTeeth)
                    _processor.RestoreCorrection(t, true);
            }
        }
        private bool HasSegmentedToothPart(Tooth x) => _processor.HasSegmentedToothPart(x);
        private bool IsSkippingWizardStepForbidden(Tooth t) => !(_processor.SkippingWizardStep_IsAllowed(t) ?? true);
        private bool IsSkippingWizardStepForbiddenForTooth(Tooth t) => !(_processor.SkippingWizardStep_IsAllowed(t) ?? true);
        private bool HasNoSegmentedToothPart(Tooth t) => _processor.GetSegmentedToothPart(t) == null;

        private void FinalizeProcessorAction()
        {
            using (var cursor = new DentalBaseDotNet.HourGlassHolder())
            {
                _processor.FinalizeAction();
            }
        }
        private bool IsToothMarked(Tooth t) => _teethMarked.Contains(t);
        private bool IsToothNotToMark(Tooth t) => !_teeth2Mark.Contains(t);
        private bool IsSegmentationImplausible(Tooth t) => !_processor.SegmentationPlausabilityCheck(t, false);
        public class IsBusyLock : IDisposable
        {
            private MultiToothSegmentationProcessorControl _ctrl;

            public IsBusyLock(MultiToothSegmentationProcessorControl ctrl)
            {
                _ctrl = ctrl;
                if (ctrl != null)
                    if (Interlocked.Increment(ref ctrl._IsBusyOrBusySoonCounter) == 1)
                        if (ctrl.Processor != null)
                            ctrl.UpdateIsBusyToUI();
            }

            protected virtual void Dispose(bool disposing)
            {
                var ctrl = _ctrl;
                _ctrl = null;
                if (ctrl != null)
                    if (Interlocked.Decrement(ref ctrl._IsBusyOrBusySoonCounter) == 0)
                        if (ctrl.Processor != null)
                            ctrl.UpdateIsBusyToUI();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
        public class AutoUpdateIsBusyToUI : IDisposable
        {
            private MultiToothSegmentationProcessorControl o;
            private AsyncAwaitHelper ah;
            public AutoUpdateIsBusyToUI(MultiToothSegmentationProcessorControl o)
            {
                this.o = o;
                if (o != null)
                {
                    ah = o.AsyncAwaitHelper;
                    if (ah != null)
                        ah.OnIsRunningChanged += AsyncAwaitHelper_OnIsRunningChanged;

                    o.UpdateIsBusyToUI();
                }
            }

            private void AsyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
            {
                if (o != null)
                    o.UpdateIsBusyToUI();
            }

            public void Dispose()
            {
                if (ah != null)
                    ah.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                if (o != null)
                {
                    o.UpdateIsBusyToUI();
                    o = null;
                }
            }
        }
        #endregion #AutoMarking actions
        #endregion Private Methods
        #region WPF Designer
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DentalProcessorControls;component/src/multitoothsegmentationprocessorcontrol.xaml", System.UriKind.Relative);

#line 1 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.myMainPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 2:
                    this.tabControl = ((System.Windows.Controls.TabControl)(target));

#line 208 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.tabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TabControl_SelectionChanged);

#line default
#line hidden
                    return;
                case 3:
                    this.tiAutoSegmentation = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 4:
                    this.tsc = ((WPFToothSelectionControlv2.ToothSelectionControl)(target));
                    return;
                case 5:
                    this.buttonPreviousTooth = ((System.Windows.Controls.Button)(target));

#line 231 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.buttonPreviousTooth.Click += new System.Windows.RoutedEventHandler(this.buttonPreviousTooth_Click);

#line default
#line hidden
                    return;
                case 6:
                    this.buttonSkipAsMissingTooth = ((System.Windows.Controls.Button)(target));

#line 238 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.buttonSkipAsMissingTooth.Click += new System.Windows.RoutedEventHandler(this.buttonSkipAsMissingTooth_Click);

#line default
#line hidden
                    return;
                case 7:
                    this.buttonSkipAsMissingToothImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 8:
                    this.buttonSkipAsMissingToothText = ((DentalGUIHelper.AutoSizingTextBlock)(target));
                    return;
                case 9:
                    this.buttonNextTooth = ((System.Windows.Controls.Button)(target));

#line 253 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.buttonNextTooth.Click += new System.Windows.RoutedEventHandler(this.buttonNextTooth_Click);

#line default
#line hidden
                    return;
                case 10:
                    this.btnDefineToothCenters = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;
                case 11:
                    this.btnAutosegmentAll = ((System.Windows.Controls.Button)(target));

#line 274 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.btnAutosegmentAll.Click += new System.Windows.RoutedEventHandler(this.btnAutosegmentAll_Click);

#line default
#line hidden
                    return;
                case 12:
                    this.cbUseSegmentedTeethAsLibraryModels = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 13:
                    this.tiAdvancedOptions = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 14:
                    this.tbToothHint = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 15:
                    this.correctionTabCorrectionSelectionList = ((System.Windows.Controls.ListBox)(target));

#line 363 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.correctionTabCorrectionSelectionList.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.correctionTabCorrectionSelectionList_SelectionChanged);

#line default
#line hidden
                    return;
                case 16:
                    this.rbCorrectToothArea = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 17:
                    this.MultiToothSegmentationCorrectArea_32x32 = ((System.Windows.Controls.Image)(target));
                    return;
                case 18:
                    this.rbAdjustOcclusalAxis = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 19:
                    this.MultiToothSegmentationCorrectOcclusalAxis_32x32 = ((System.Windows.Controls.Image)(target));
                    return;
                case 20:
                    this.markBrushSize = ((DentalGUIHelper.ValueSlider)(target));

#line 385 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.markBrushSize.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.markBrushSize_ValueChanged);

#line default
#line hidden
                    return;
                case 21:
                    this.bApply = ((System.Windows.Controls.Button)(target));

#line 407 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.bApply.Click += new System.Windows.RoutedEventHandler(this.bApply_Click);

#line default
#line hidden
                    return;
                case 22:
                    this.bReset = ((System.Windows.Controls.Button)(target));

#line 410 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.bReset.Click += new System.Windows.RoutedEventHandler(this.bRemovePart_Click);

#line default
#line hidden
                    return;
                case 23:
                    this.expAdvancedGenerationParameters = ((System.Windows.Controls.Expander)(target));
                    return;
                case 24:
                    this.panelAdvancedBottomGenerationParameters = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 25:
                    this.buttonApplyAdvancedGenerationParameters = ((System.Windows.Controls.Button)(target));

#line 496 "..\..\..\..\UserControls\ProcessorControls\MultiToothSegmentationProcessorControl.xaml"
                    this.buttonApplyAdvancedGenerationParameters.Click += new System.Windows.RoutedEventHandler(this.buttonApplyAdvancedGenerationParameters_Click);

#line default
#line hidden
                    return;
                case 26:
                    this.HourGlass_64x64 = ((System.Windows.Controls.Image)(target));
                    return;
                case 27:
                    this.progressBar = ((DentalGUIHelper.ExostyleProgressBar)(target));
                    return;
            }
            this._contentLoaded = true;
        }
        #endregion #WPF Designer
    }
}
