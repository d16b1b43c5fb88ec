using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views;
using DentalServices;
using DentalGUIHelper;
using Microsoft.Extensions.DependencyInjection;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls
{
    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region AutoDetection

        private void AutoDetectInnerCorrection_LowerLeft()
        {
            if (m_Data?.TuberculumAlveolareMandibulaeLeftCenterOrNull == null)
                return;

            Vec3 centerPoint;
            if (m_Data.TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface splineTAM_lowerLeft)
            {
                centerPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(splineTAM_lowerLeft, new CPlane(-m_Data.BasicStaticLowerLeft.GetValueOrDefault().Normal, m_Data.BasicStaticLowerLeft.GetValueOrDefault().Point));
            }
            else
            {
                centerPoint = m_Data.TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;
            }

            // Delete previous marker:
            m_TuberculumAlveolareMandibulae_InnermostPoint_Left?.Dispose();
            m_TuberculumAlveolareMandibulae_InnermostPoint_Left = GetScene().AddSphereMarker(centerPoint, ProstheticModelAnalysisData.Style.SphereMarkerRadius, ProstheticModelAnalysisData.Style.InnerCorrectionAreaLinesColor, highlightable: true);
            m_TuberculumAlveolareMandibulae_InnermostPoint_Left.Lighting = ProstheticModelAnalysisData.Style.SphereLighting;
            m_TuberculumAlveolareMandibulae_InnermostPoint_Left.Opacity = ProstheticModelAnalysisData.Style.SphereMarkerPointOpacity;
            
            m_Visualization.CreateOrUpdateInnerCorrectionVisualization(false, true);


        }
        private void AutoDetectInnerCorrection_LowerRight()
        {
            if (m_Data?.TuberculumAlveolareMandibulaeRightCenterOrNull == null)
                return;

            Vec3 centerPoint;
            if (m_Data.TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface splineTAM_lowerRight)
            {
                centerPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(splineTAM_lowerRight, m_Data.BasicStaticLowerRight.GetValueOrDefault());
            }
            else
            {
                centerPoint = m_Data.TuberculumAlveolareMandibulaeRightCenterOrNull.Value;
            }

            // Delete previous marker:
            m_TuberculumAlveolareMandibulae_InnermostPoint_Right?.Dispose();
            m_TuberculumAlveolareMandibulae_InnermostPoint_Right = GetScene().AddSphereMarker(centerPoint, ProstheticModelAnalysisData.Style.SphereMarkerRadius, ProstheticModelAnalysisData.Style.InnerCorrectionAreaLinesColor, highlightable: true);
            m_TuberculumAlveolareMandibulae_InnermostPoint_Right.Lighting = ProstheticModelAnalysisData.Style.SphereLighting;
            m_TuberculumAlveolareMandibulae_InnermostPoint_Right.Opacity = ProstheticModelAnalysisData.Style.SphereMarkerPointOpacity;

            m_Visualization.CreateOrUpdateInnerCorrectionVisualization(false, false);

        }
        private void AutoDetectFinalSetupLinesAndCommonCorrectionAreas()
        {
            m_Data.UpdateFinalSetupLineAndCommonCorrectionAreasInternal();
            m_Visualization.UpdateFinalSetupLineVisualization(Vec3.NaN);

        }
        
        private void AutoDetectCommonCorrectionAreas()
        {
            m_Data?.UpdateCommonCorrectionAreas();
        }

        #endregion


        /// <summary>
        ///     InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DentalProcessorControls;component/src/prostheticmodelanalysisprocessorcontrol.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.cancelButton = ((System.Windows.Controls.Button)(target));
            this.cancelButton.Click += new System.Windows.RoutedEventHandler(this.OnCancelButtonClicked);
            return;
            case 2:
            this.onlineHelpButton = ((DentalGUIHelper.OnlineHelpButton)(target));
            return;
            case 3:
            this.comboBox = ((System.Windows.Controls.ComboBox)(target));
            this.comboBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.comboBox_PreviewKeyDown);
            this.comboBox.PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.comboBox_PreviewMouseWheel);
            return;
            case 5:
            this.ContentGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.tabControl = ((System.Windows.Controls.TabControl)(target));
            this.tabControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.tabControl_SelectionChanged);
            return;
            case 7:
            this.tabOcclusalPlane = ((System.Windows.Controls.TabItem)(target));
            return;
            case 8:
            this.buttonDefineOcclusalPlaneBy3Points = ((System.Windows.Controls.Button)(target));
            this.buttonDefineOcclusalPlaneBy3Points.Click += new System.Windows.RoutedEventHandler(this.buttonDefineOcclusalPlaneBy3Points_Click);
            return;
            case 9:
            this.articulatorComboBox = ((System.Windows.Controls.ComboBox)(target));
            this.articulatorComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.articulatorControl_SelectionChanged);
            return;
            case 10:
            this.buttonDefineByProstheticPlaneRegistrationDevice = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            this.buttonDefineByProstheticPlaneRegistrationDevice.Click += new System.Windows.RoutedEventHandler(this.ButtonDefineByProstheticPlaneRegistrationDevice_OnClick);
            return;
            case 11:
            this.buttonOpeningBite = ((System.Windows.Controls.Button)(target));
            this.buttonOpeningBite.Click += new System.Windows.RoutedEventHandler(this.buttonOpeningBite_OnClick);
            return;
            case 12:
            this.ProstheticModelAnalysis_OcclusalPlane_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 13:
            this.tabPapillaIncisiva = ((System.Windows.Controls.TabItem)(target));
            return;
            case 14:
            this.tabPapillaIncisivaDescription = ((DentalGUIHelper.InfoBox)(target));
            return;
            case 15:
            this.ProstheticModelAnalysis_PapillaIncisiva_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 16:
            this.tabTuber = ((System.Windows.Controls.TabItem)(target));
            return;
            case 17:
            this.tabTuberDescription = ((DentalGUIHelper.InfoBox)(target));
            return;
            case 18:
            this.ProstheticModelAnalysis_Tuber_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 19:
            this.tabRapheMedianPlaneUpperJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 20:
            this.buttonAutoDetectRapheMedianPlane = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectRapheMedianPlane.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectRapheMedianPlaneUpperJaw_Click);
            return;
            case 21:
            this.ProstheticModelAnalysis_RapheMedianPlaneUpperJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 22:
            this.tabLabialSurfacesLimitUpperJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 23:
            this.buttonAutoDetectLabialSurfacesLimitUpperJaw = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectLabialSurfacesLimitUpperJaw.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectLabialSurfacesLimitUpperJaw_Click);
            return;
            case 24:
            this.ProstheticModelAnalysis_LabialSurfacesLimitUpperJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 25:
            this.tabFirstRugaLateral = ((System.Windows.Controls.TabItem)(target));
            return;
            case 26:
            this.ProstheticModelAnalysis_FirstRugaLateral_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 27:
            this.firstRugaLateralOptionalInformationExpander = ((System.Windows.Controls.Expander)(target));
            return;
            case 28:
            this.noseWidth = ((DentalGUIHelper.ValueSlider)(target));
            return;
            case 29:
            this.ProstheticModelAnalysis_NoseWidth = ((System.Windows.Controls.Image)(target));
            return;
            case 30:
            this.tabFirstPremolarPosition_Upper = ((System.Windows.Controls.TabItem)(target));
            return;
            case 31:
            this.ProstheticModelAnalysis_FirstPremolarPosition_Upper_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 32:
            this.tabRaphePterygomandibularis = ((System.Windows.Controls.TabItem)(target));
            return;
            case 33:
            this.ProstheticModelAnalysis_RaphePterygomandibularis_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 34:
            this.tabRelievedPapillaeArea = ((System.Windows.Controls.TabItem)(target));
            return;
            case 35:
            this.ProstheticModelAnalysis_RelievedPapillaeArea_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 36:
            this.tabCheekFraenum = ((System.Windows.Controls.TabItem)(target));
            return;
            case 37:
            this.ProstheticModelAnalysis_CheekFraenum_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 38:
            this.tabFirstPremolarPosition_Lower = ((System.Windows.Controls.TabItem)(target));
            return;
            case 39:
            this.ProstheticModelAnalysis_FirstPremolarPosition_Lower_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 40:
            this.tabLingualFrenulum = ((System.Windows.Controls.TabItem)(target));
            return;
            case 41:
            this.tabLingualFrenulumDescription = ((DentalGUIHelper.InfoBox)(target));
            return;
            case 42:
            this.ProstheticModelAnalysis_LingualFrenulum_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 43:
            this.tabTuberculumAlveolareMandibulae = ((System.Windows.Controls.TabItem)(target));
            return;
            case 44:
            this.tabTuberculumAlveolareMandibulaeDescription = ((DentalGUIHelper.InfoBox)(target));
            return;
            case 45:
            this.ProstheticModelAnalysis_TuberculumAlveolareMandibulae_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 46:
            this.tabRapheMedianPlaneLowerJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 47:
            this.buttonAutoDetectRapheMedianPlaneLowerJaw = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectRapheMedianPlaneLowerJaw.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectRapheMedianPlaneLowerJaw_Click);
            return;
            case 48:
            this.ProstheticModelAnalysis_RapheMedianPlaneLowerJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 49:
            this.tabFrontalRidgeLineCenter = ((System.Windows.Controls.TabItem)(target));
            return;
            case 50:
            this.buttonAutoDetectFrontalRidgeLineCenter = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectFrontalRidgeLineCenter.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectFrontalRidgeLineCenter_Click);
            return;
            case 51:
            this.ProstheticModelAnalysis_FrontalRidgeLineCenter_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 52:
            this.tabLabialSurfacesLimitLowerJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 53:
            this.buttonAutoDetectLabialSurfacesLimitLowerJaw = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectLabialSurfacesLimitLowerJaw.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectLabialSurfacesLimitLowerJaw_Click);
            return;
            case 54:
            this.ProstheticModelAnalysis_LabialSurfacesLimitLowerJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 55:
            this.tabAlveolarRidgeLine = ((System.Windows.Controls.TabItem)(target));
            return;
            case 56:
            this.buttonAutoDetectAlveolarRidgeLine = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectAlveolarRidgeLine.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectAlveolarRidgeLine_Click);
            return;
            case 57:
            this.ProstheticModelAnalysis_AlveolarRidgeLine_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 58:
            this.tabMolarPoints = ((System.Windows.Controls.TabItem)(target));
            return;
            case 59:
            this.buttonAutoDetectMolarPoints = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectMolarPoints.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectMolarPoints_Click);
            return;
            case 60:
            this.ProstheticModelAnalysis_MolarPoints_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 61:
            this.tabStopLine = ((System.Windows.Controls.TabItem)(target));
            return;
            case 62:
            this.buttonAutoDetectStopLine = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectStopLine.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectStopLine_Click);
            return;
            case 63:
            this.ProstheticModelAnalysis_StopLine_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 64:
            this.tabTransferMolarPointsToUpperJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 65:
            this.buttonAutoDetectMolarPointsOnUpperJaw = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectMolarPointsOnUpperJaw.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectMolarPointsOnUpperJaw_Click);
            return;
            case 66:
            this.ProstheticModelAnalysis_TransferMolarPointsToUpperJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 67:
            this.tabCorrectionAreasUpperJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 68:
            this.ProstheticModelAnalysis_CorrectionAreasUpperJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 69:
            this.tabCorrectionAreasLowerJaw = ((System.Windows.Controls.TabItem)(target));
            return;
            case 70:
            this.ProstheticModelAnalysis_CorrectionAreasLowerJaw_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 71:
            this.tabFinalSetupLines = ((System.Windows.Controls.TabItem)(target));
            return;
            case 72:
            this.buttonAutoDetectFinalSetupLines = ((System.Windows.Controls.Button)(target));
            this.buttonAutoDetectFinalSetupLines.Click += new System.Windows.RoutedEventHandler(this.buttonAutoDetectFinalSetupLines_Click);
            return;
            case 73:
            this.ProstheticModelAnalysis_FinalSetupLines_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 74:
            this.tabMolarPointsSingleArch = ((System.Windows.Controls.TabItem)(target));
            return;
            case 75:
            this.tabMolarPointsSingleArchDescription = ((DentalGUIHelper.InfoBox)(target));
            return;
            case 76:
            this.ProstheticModelAnalysis_MolarPointsSingleArch_Preview = ((System.Windows.Controls.Image)(target));
            return;
            case 77:
            this.backButton = ((DentalGUIHelper.ImageAndTextButton)(target));
            this.backButton.Click += new System.Windows.RoutedEventHandler(this.backButton_Click);
            return;
            case 78:
            this.buttonOK = ((System.Windows.Controls.Button)(target));
            this.buttonOK.Click += new System.Windows.RoutedEventHandler(this.buttonOK_Click);
            return;
            case 79:
            this.nextButton = ((DentalGUIHelper.ImageAndTextButton)(target));
            this.nextButton.Click += new System.Windows.RoutedEventHandler(this.nextButton_Click);
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 4)
            {
            System.Windows.EventSetter eventSetter;
            eventSetter = new System.Windows.EventSetter();
            eventSetter.Event = System.Windows.UIElement.PreviewMouseDownEvent;
            eventSetter.Handler = new System.Windows.Input.MouseButtonEventHandler(this.ComboBoxItem_PreviewMouseDown);
            ((System.Windows.Style)(target)).Setters.Add(eventSetter);
            eventSetter = new System.Windows.EventSetter();
            eventSetter.Event = System.Windows.UIElement.PreviewKeyDownEvent;
            eventSetter.Handler = new System.Windows.Input.KeyEventHandler(this.ComboBoxItem_PreviewKeyDown);
            ((System.Windows.Style)(target)).Setters.Add(eventSetter);
            }
        }
    }

    #region Analysis Step
    public partial class ProstheticModelAnalysisProcessorControl
    {
        public class AnalysisStep : System.ComponentModel.INotifyPropertyChanged
        {
            private string _name;
            private string _imageName;
            private Visibility _itemVisibility = Visibility.Collapsed;
            private bool _wasComplete = false;

            public Dictionary<ProstheticModelAnalysisData.ModelAnalyseType, List<TabItem>> RequiredSteps{ get; set; }

            public Func<ProstheticModelAnalysisData.ModelAnalyseType, bool> AllowAcceptModelAnalysis;
            public Func<ProstheticModelAnalysisData.ModelAnalyseType, List<ViewerObject>> GetCorrespondingViewerObjects;
            public Func<ProstheticModelAnalysisData.ModelAnalyseType, bool> RemoveData;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                        new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            public AnalysisStep(ProstheticModelAnalysisData.ModelAnalyseType mode)
            {
                Mode = mode;
            }
            
            private ProstheticModelAnalysisData.ModelAnalyseType Mode{ get; }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                }
            }

            public string ImageName
            {
                get
                {
                    return _imageName;
                }
                set
                {
                    _imageName = value;
                }
            }


            public Visibility ItemVisibility
            {
                get
                {
                    return _itemVisibility;
                }
                set
                {
                    _itemVisibility = value;
                }
            }

            public TabItem TabItem { get; set; } = null;

            public BitmapSource Image
            {
                get
                {
                    return ConfigBase.Icon[ImageName];
                }
            }

            public void UpdateName(string name)
            {
                Name = name;
            }
            
            public void UpdateImageName(string imageName)
            {
                ImageName = imageName;
            }

            public void UpdateVisibility(Visibility visibility)
            {
                ItemVisibility = visibility;
            }

            public bool IsComplete
            {
                get
                {
                    bool wasComplete = _wasComplete;
                    bool isComplete = AllowAcceptModelAnalysis?.Invoke(this.Mode) == true;

                    if (isComplete != wasComplete)
                    {
                        _wasComplete = isComplete;
                        NotifyPropertyChanged("IsComplete");
                    }

                    return isComplete;
                }
            }

            public void TriggerIsCompletePropertyChanged()
            {
                bool _ = IsComplete;
            }
        }

        private bool RemoveRapheMedianPlaneUpperJawData(ProstheticModelAnalysisData.ModelAnalyseType mt) {
            bool removed = false;
                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.BothJaws)
                {
                    m_Data.RapheMedianPlaneUpperJaw = null;
                    m_Visualization.RapheMedianPlaneUpperJaw.Dispose();
                    m_Visualization.RapheMedianPlaneUpperJaw = null;
                    m_Visualization.RapheMedianPlaneUpperJawBorder.Dispose();
                    m_Visualization.RapheMedianPlaneUpperJawBorder = null;
                    // remove meta data from the tooth part object:
                    ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.RapheMedianPlaneUpperJaw.Center", null);
                    ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.RapheMedianPlaneUpperJaw.Normal", null);  
                    removed = true;
                }
            return removed;
        }
        private bool RemoveFrontalRidgeLineCenterData(ProstheticModelAnalysisData.ModelAnalyseType mt) {
            bool removed = false;
            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.BothJaws)
            {
                m_Data.FrontalRidgeLineCenter = null;
                m_Visualization.FrontalRidgeLineCenter.Dispose();
                m_Visualization.FrontalRidgeLineCenter = null;
                // remove meta data from the ToothPart object:
                ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.FrontalRidgeLineCenter", null);
                removed = true;
            }

            return removed;
        }
        private bool RemoveAlveolarRidgeLineData(ProstheticModelAnalysisData.ModelAnalyseType mt) {
            bool removed = false;
            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.BothJaws)
            {
                m_Data.AlveolarRidgeLineLower.Dispose();
                m_Data.AlveolarRidgeLineLower = null;
                // remove meta data from the ToothPart object:
                ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.AlveolarRidgeLine_Lower", null);
                removed = true;
            }
            return removed;
        }
        private bool RemoveMolarPointsData(ProstheticModelAnalysisData.ModelAnalyseType mt) {
            bool removed = false;
            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.BothJaws)
            {
                m_Data.MolarPointLowerLeft = null;
                m_Data.MolarPointLowerRight = null;
                m_Visualization.MolarPointLowerLeft.Dispose();
                m_Visualization.MolarPointLowerLeft = null;
                m_Visualization.MolarPointLowerRight.Dispose();
                m_Visualization.MolarPointLowerRight = null;
                // remove meta data from the tooth part object:
                ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.MolarPoint_LowerLeft", null);
                ToothPartForStorage?.SetMeshData_Int("ModelAnalysis.MolarPoint_LowerRight", null);

                removed = true;
            }

            return removed;
        }
        #endregion

        #region Next Steps logic
        private AnalysisStep GetAnalysisStepForTab(TabItem x) => this.m_AnalysisStepPerTab[x];
        private void CompleteAllStepsAndAccept()
        {
            while (this.nextButton.IsEnabled)
            {
                this.nextButton_Click(this, null);
                
                VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);
            }

            this.UpdateButtonState();

            VisualTreeConfigurator.DoWPFRedrawEvents(System.Windows.Threading.DispatcherPriority.Render, true);

            if (AcceptEnabled)
            {
                DependencyObject x = this;
                while ((x = VisualTreeHelper.GetParent(x)) != null)
                {
                    if (IsInsideWizard)
                    {
                        ControlHostWizard h = x as ControlHostWizard;
                        if (h != null)
                        {
                            h.NextButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, h.NextButton));
                            return;
                        }
                    }
                    else
                    {
                        ControlHostDialog h = x as ControlHostDialog;
                        if (h != null)
                        {
                            h.buttonOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, h.buttonOK));
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Begin Occlusal Plane Tool View logic
        private void OnOcclusalPlaneToolAccepted()
        {
            if (this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView)
            {
                return;
            }
            this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = true;
            this.m_OcclusalPlane_Window.Close();
        }
        private void OnOcclusalPlaneToolCanceled()
        {
            if (this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView)
            {
                return;
            }
            this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = true;
            this.m_OcclusalPlane_Window.Close();
        }
        private void OcclusalPlaneWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView)
            {
                return;
            }
            this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = true;
            if (this.m_OcclusalPlane_Window?.Control?.DataContext is DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice.DefineOcclusalPlaneToolViewModel vm &&
                !vm.HandleAccept())
            {
                e.Cancel = true;
                this.m_OcclusalPlaneWindowIsClosingRightNow_DefineOcclusalPlaneToolView = false;
                return;
            }
        }

        #endregion
        #region Bite Opening tool
        private bool IsCompletedStepOtherThanOcclusalPlane(AnalysisStep step) => step.TabItem != this.tabOcclusalPlane && step.IsComplete;

        private void RemoveDenturePlacementMetaData(ToothPart t)
            => DenturePlacementCoordinatesService.RemoveMetaData(t);
        
        private void OnBiteOpeningToolAccepted()
        {
            if (this.m_BiteOpeningWindowIsClosingRightNow)
            {
                return;
            }
            this.m_BiteOpeningWindowIsClosingRightNow = true;
            this.m_OpeningBite_Window.Close();
        }
        private void OnBiteOpeningToolCanceled()
        {
            if (this.m_BiteOpeningWindowIsClosingRightNow)
            {
                return;
            }
            this.m_BiteOpeningWindowIsClosingRightNow = true;
            this.m_OpeningBite_Window.Close();
        }
        private void BiteOpeningWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.m_BiteOpeningWindowIsClosingRightNow)
            {
                return;
            }
            this.m_BiteOpeningWindowIsClosingRightNow = true;
            if (this.m_OpeningBite_Window?.Control?.DataContext is DentalProcessorControls.BiteOpening.ViewModels.BiteOpeningViewModel vm &&
                !vm.HandleAcceptCommand())
            {
                e.Cancel = true;
                this.m_BiteOpeningWindowIsClosingRightNow = false;
                return;
            }
        }

        #endregion
    }
}
