/*
 * Holds the editable parameter values of an abutment design for data binding: three numeric
 * parameters with min, max and value that can be bound to IValueSlider controls, and five
 * tri-state flags. Assigning AbutmentDesign runs SetCurrentValues, which copies each known
 * parameter's range, value and visibility into the matching property. Each value setter either
 * pushes the value into its attached slider or, when none is attached, raises
 * OnManualSliderBoundValueChanged, and then refreshes its label and the customized state.
 * IsParamChanged compares the current values with the library default entry of the same name; this
 * drives the asterisk labels, IsCustomized and ResetCustomizedToDefault.
 * GetAbutmentDesignInstanceWithCurrentValues writes the values back into a new design, which is
 * also exported into a tooth part's mesh metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using DentalGUIHelper;

namespace DentalProcessorControls.Abutment
{
    [System.Diagnostics.DebuggerDisplay("AbutmentV2PropertiesViewModel: {AbutmentDesign}")]
    public class AbutmentV2PropertiesViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Read by the AbutmentDesign setter. When true, every known parameter takes its range and
        /// value from the newly assigned design. When false, only parameters whose Visible flag is
        /// false do, so visible controls keep the user's values. Visibility is updated either way.
        /// </summary>
        public bool UpdateValuesFromAbutmentDesignSelection = true;

        /// <summary>
        /// Raised by the numeric value setters in place of updating a slider when no IValueSlider
        /// is attached for that parameter. It carries the ConstructionParam and the new value,
        /// which may be null.
        /// </summary>
        public event OnManualSliderBoundValueChangedEventHandler OnManualSliderBoundValueChanged;
        public delegate void OnManualSliderBoundValueChangedEventHandler(object sender, OnManualSliderBoundValueChangedEventArgs e);

        /// <summary>
        /// Invoked at the end of every UpdateIsCustomized. It is a public delegate field rather
        /// than an event, so assigning it with = replaces any handler already set.
        /// </summary>
        public System.EventHandler OnIsCustomizedChanged;

        private AbutmentDesign _abutmentDesign = null;
        public AbutmentDesign AbutmentDesign
        {
            get
            {
                return _abutmentDesign;
            }
            set
            {
                // The field is set before SetCurrentValues so that the setters it calls, and the
                // IsCustomized and label checks they trigger, compare against the new design
                // rather than the old one.
                _abutmentDesign = value;
                SetCurrentValues(_abutmentDesign, UpdateValuesFromAbutmentDesignSelection);
                RaisePropertyChanged("AbutmentDesign");
                RaisePropertyChanged("IsCustomDesign");
                // Raises Description together with IsCustomized, CanResetToDefault and
                // OnIsCustomizedChanged.
                UpdateIsCustomized("Description");
            }
        }

        /// <summary>
        /// Copies the known parameters of sourceAbutmentDesign into this model; names not handled
        /// in the switch are ignored, and a null design changes nothing. Every assignment goes
        /// through the public setters, so sliders, manual-slider events and change notifications
        /// all fire as if the user had set the value.
        /// </summary>
        public void SetCurrentValues(AbutmentDesign sourceAbutmentDesign, bool updateValueFromAbutmentDesignSelection)
        {
            if (sourceAbutmentDesign == null)
                return;
            // The try wraps the whole loop, so an exception on one parameter skips every parameter
            // after it and is handed to ErrorReporting instead of propagating to the caller.
            try
            {
                foreach (AbutmentDesign.AbutmentDesignParameter param in sourceAbutmentDesign.Parameters)
                {
                    // Hidden parameters always take the design's value because the user cannot
                    // edit them; visible ones take it only when the caller asks for it.
                    bool performValueUpdate = updateValueFromAbutmentDesignSelection || !param.Visible;

                    switch (param.Name)
                    {
                        case "AbutmentSideAngle":
                            if (performValueUpdate)
                            {
                                // A NaN value leaves both range and value untouched. Min and Max
                                // are set before the value so that an attached slider already has
                                // the new range when the value arrives.
                                if (!double.IsNaN(param.Value))
                                {
                                    AbutmentSideAngleMin = param.Min;
                                    AbutmentSideAngleMax = param.Max;
                                    AbutmentSideAngle = param.Value;
                                }
                            }
                            // Visibility follows the parameter on every call, whether or not the
                            // value was updated.
                            AbutmentSideAngleVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "TopSideMarginSize":
                            if (performValueUpdate)
                            {
                                if (!double.IsNaN(param.Value))
                                {
                                    TopSideMarginSizeMin = param.Min;
                                    TopSideMarginSizeMax = param.Max;
                                    TopSideMarginSize = param.Value;
                                }
                            }
                            TopSideMarginSizeVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "TopSideAngularity":
                            if (performValueUpdate)
                            {
                                if (!double.IsNaN(param.Value))
                                {
                                    TopSideAngularityMin = param.Min;
                                    TopSideAngularityMax = param.Max;
                                    TopSideAngularity = param.Value;
                                }
                            }
                            TopSideAngularityVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "TopCPsExpertMode":
                            if (performValueUpdate)
                            {
                                // Flags have no NaN check; turning param.Value into true, false or
                                // null is left to AbutmentUtils.ParamValueToNullableBool.
                                TopCPsExpertMode = AbutmentUtils.ParamValueToNullableBool(param.Value);
                            }
                            TopCPsExpertModeVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "ShowFissureLine":
                            if (performValueUpdate)
                            {
                                ShowFissureLine = AbutmentUtils.ParamValueToNullableBool(param.Value);
                            }
                            ShowFissureLineVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "MaintainTopMarginSize":
                            if (performValueUpdate)
                            {
                                MaintainTopMarginSize = AbutmentUtils.ParamValueToNullableBool(param.Value);
                            }
                            MaintainTopMarginSizeVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        case "MinThicknessConstraint":
                            if (performValueUpdate)
                            {
                                MinThicknessConstraint = AbutmentUtils.ParamValueToNullableBool(param.Value);
                            }
                            MinThicknessConstraintVisibility = param.Visible ? Visibility.Visible :Visibility.Collapsed;
                            break;
                        case "MinAnatomyConstraint":
                            if (performValueUpdate)
                            {
                                MinAnatomyConstraint = AbutmentUtils.ParamValueToNullableBool(param.Value);
                            }
                            MinAnatomyConstraintVisibility = param.Visible ? Visibility.Visible : Visibility.Collapsed;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
            }
        }

        public string Description
        {
            get
            {
                // Recomputed on every read from the current design, but change notification for it
                // is raised only when AbutmentDesign is assigned.
                return AbutmentDesignToDescriptionConverter.Convert(AbutmentDesign);
            }
        }

        /// <summary>
        /// Attaching a slider copies the current min, max and value into it, and from then on the
        /// value and range setters write to that slider. Assigning null detaches it, after which
        /// value changes go out through OnManualSliderBoundValueChanged.
        /// </summary>
        public IValueSlider SliderAbutmentSideAngle
        {
            get { return _sliderAbutmentSideAngle; }
            set
            {
                _sliderAbutmentSideAngle = value;
                if (_sliderAbutmentSideAngle != null)
                {
                    _sliderAbutmentSideAngle.MinSlider = AbutmentSideAngleMin;
                    _sliderAbutmentSideAngle.MaxSlider = AbutmentSideAngleMax;
                    _sliderAbutmentSideAngle.Value = AbutmentSideAngle;
                }
                RaisePropertyChanged("SliderAbutmentSideAngle");
            }
        }
        private IValueSlider _sliderAbutmentSideAngle = null;

        /// <summary>
        /// Same attach and detach behaviour as SliderAbutmentSideAngle, applied to the top side
        /// margin size.
        /// </summary>
        public IValueSlider SliderTopSideMarginSize
        {
            get { return _sliderTopSideMarginSize; }
            set
            {
                _sliderTopSideMarginSize = value;
                if (_sliderTopSideMarginSize != null)
                {
                    _sliderTopSideMarginSize.MinSlider = TopSideMarginSizeMin;
                    _sliderTopSideMarginSize.MaxSlider = TopSideMarginSizeMax;
                    _sliderTopSideMarginSize.Value = TopSideMarginSize;
                }
                RaisePropertyChanged("SliderTopSideMarginSize");
            }
        }
        private IValueSlider _sliderTopSideMarginSize = null;

        /// <summary>
        /// Same attach and detach behaviour as SliderAbutmentSideAngle, applied to the top side
        /// angularity.
        /// </summary>
        public IValueSlider SliderTopSideAngularity
        {
            get { return _sliderTopSideAngularity; }
            set
            {
                _sliderTopSideAngularity = value;
                if (_sliderTopSideAngularity != null)
                {
                    _sliderTopSideAngularity.MinSlider = TopSideAngularityMin;
                    _sliderTopSideAngularity.MaxSlider = TopSideAngularityMax;
                    _sliderTopSideAngularity.Value = TopSideAngularity;
                }
                RaisePropertyChanged("SliderTopSideAngularity");
            }
        }
        private IValueSlider _sliderTopSideAngularity = null;

        /// <summary>
        /// The range setters only forward the bound to an attached slider; they neither clamp the
        /// current value nor check that min stays below max.
        /// </summary>
        public double AbutmentSideAngleMin
        {
            get
            {
                return _abutmentSideAngleMin;
            }
            set
            {
                _abutmentSideAngleMin = value;
                if (SliderAbutmentSideAngle != null)
                {
                    SliderAbutmentSideAngle.MinSlider = _abutmentSideAngleMin;
                }
                RaisePropertyChanged("AbutmentSideAngleMin");
            }
        }
        private double _abutmentSideAngleMin = 0;

        public double AbutmentSideAngleMax
        {
            get
            {
                return _abutmentSideAngleMax;
            }
            set
            {
                _abutmentSideAngleMax = value;
                if (SliderAbutmentSideAngle != null)
                {
                    SliderAbutmentSideAngle.MaxSlider = _abutmentSideAngleMax;
                }
                RaisePropertyChanged("AbutmentSideAngleMax");
            }
        }
        /// <summary>
        /// Defaults that apply before any design is loaded: side angle 0 to 8, margin size 0 to
        /// 1.5, angularity 0 to 1.
        /// </summary>
        private double _abutmentSideAngleMax = 8;

        /// <summary>
        /// Starts as null and stays null until a non-NaN design value or a caller sets it. With a
        /// slider attached the value goes only to the slider; otherwise the manual event is raised.
        /// Both paths then notify the property and its label.
        /// </summary>
        public double? AbutmentSideAngle
        {
            get
            {
                return _abutmentSideAngle;
            }
            set
            {
                _abutmentSideAngle = value;
                if (SliderAbutmentSideAngle != null)
                {
                    SliderAbutmentSideAngle.Value = _abutmentSideAngle;
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.AbutmentSideAngle, _abutmentSideAngle);
                }
                RaisePropertyChanged("AbutmentSideAngle");
                UpdateIsCustomized("AbutmentSideAngleLabel");
            }
        }

        /// <summary>
        /// Writes the same backing field as AbutmentSideAngle, but hands the slider a complete
        /// ValueSliderState through CommitState, with null passed as NaN, instead of setting its
        /// Value. It notifies under the name AbutmentSideAngle so that bindings to that property
        /// refresh. Without a slider it raises the manual event with
        /// ConstructionParam.AbutmentV2SideAngle.
        /// </summary>
        public double? AbutmentSideAngleWithoutThrowingSliderChangedEvent
        {
            get
            {
                return _abutmentSideAngle;
            }
            set
            {
                _abutmentSideAngle = value;
                if (SliderAbutmentSideAngle != null)
                {
                    SliderAbutmentSideAngle.CommitState(new ValueSliderState(
                        AbutmentSideAngleMin,
                        AbutmentSideAngleMax,
                        _abutmentSideAngle.GetValueOrDefault(Double.NaN),
                        true));
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.AbutmentV2SideAngle, _abutmentSideAngle);
                }
                RaisePropertyChanged("AbutmentSideAngle");
                UpdateIsCustomized("AbutmentSideAngleLabel");
            }
        }

        /// <summary>
        /// Shared by both side angle properties, so a value written through either one is read back
        /// by both.
        /// </summary>
        private double? _abutmentSideAngle = null;

        public Visibility AbutmentSideAngleVisibility
        {
            get
           {
                return _abutmentSideAngleVisibility;
            }
            set
            {
                _abutmentSideAngleVisibility = value;
                RaisePropertyChanged("AbutmentSideAngleVisibility");
            }
        }
        private Visibility _abutmentSideAngleVisibility = Visibility.Visible;

        public double TopSideMarginSizeMin
        {
            get
            {
                return _topSideMarginSizeMin;
            }
            set
            {
                _topSideMarginSizeMin = value;
                if (SliderTopSideMarginSize != null)
                {
                    SliderTopSideMarginSize.MinSlider = _topSideMarginSizeMin;
                }
                RaisePropertyChanged("TopSideMarginSizeMin");
            }
        }
        private double _topSideMarginSizeMin = 0;

        public double TopSideMarginSizeMax
        {
            get
            {
                return _topSideMarginSizeMax;
            }
            set
            {
                _topSideMarginSizeMax = value;
                if (SliderTopSideMarginSize != null)
                {
                    SliderTopSideMarginSize.MaxSlider = _topSideMarginSizeMax;
                }
                RaisePropertyChanged("TopSideMarginSizeMax");
            }
        }
        private double _topSideMarginSizeMax = 1.5;

        public double? TopSideMarginSize
        {
            get
            {
                return _topSideMarginSize;
            }
            set
            {
                _topSideMarginSize = value;
                if (SliderTopSideMarginSize != null)
                {
                    SliderTopSideMarginSize.Value = _topSideMarginSize;
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.TopSideMarginSize, _topSideMarginSize);
                }
                RaisePropertyChanged("TopSideMarginSize");
                UpdateIsCustomized("TopSideMarginSizeLabel");
            }
        }
        /// <summary>
        /// Follows the same CommitState path as AbutmentSideAngleWithoutThrowingSliderChangedEvent,
        /// for the top side margin size. Without a slider it raises the manual event with
        /// ConstructionParam.TopSideMarginSize, as the plain setter does.
        /// </summary>
        public double? TopSideMarginSize_WithoutThrowingSliderChangedEvent
        {
            get
            {
                return _topSideMarginSize;
            }
            set
            {
                _topSideMarginSize = value;
                if (SliderTopSideMarginSize != null)
                {
                    SliderTopSideMarginSize.CommitState(new ValueSliderState(
                        TopSideMarginSizeMin,
                        TopSideMarginSizeMax,
                        _topSideMarginSize.GetValueOrDefault(Double.NaN),
                        true));
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.TopSideMarginSize, _topSideMarginSize);
                }
                RaisePropertyChanged("TopSideMarginSize");
                UpdateIsCustomized("TopSideMarginSizeLabel");
            }
        }
        private double? _topSideMarginSize = null;

        public Visibility TopSideMarginSizeVisibility
        {
            get
            {
                return _topSideMarginSizeVisibility;
            }
            set
            {
                _topSideMarginSizeVisibility = value;
                RaisePropertyChanged("TopSideMarginSizeVisibility");
            }
        }
        private Visibility _topSideMarginSizeVisibility = Visibility.Visible;

        public double TopSideAngularityMin
        {
            get
            {
                return _topSideAngularityMin;
            }
            set
            {
                _topSideAngularityMin = value;
                if (SliderTopSideAngularity != null)
                {
                    SliderTopSideAngularity.MinSlider = _topSideAngularityMin;
                }
                RaisePropertyChanged("TopSideAngularityMin");
            }
        }
        private double _topSideAngularityMin = 0;

        public double TopSideAngularityMax
        {
            get
            {
                return _topSidAngularityMax;
            }
            set
            {
                _topSidAngularityMax = value;
                if (SliderTopSideAngularity != null)
                {
                    SliderTopSideAngularity.MaxSlider = _topSidAngularityMax;
                }
                RaisePropertyChanged("TopSideAngularityMax");
            }
        }
        private double _topSidAngularityMax = 1;

        public double? TopSideAngularity
        {
            get
            {
                return _topSideAngularity;
            }
            set
            {
                _topSideAngularity = value;
                if (SliderTopSideAngularity != null)
                {
                    SliderTopSideAngularity.Value = _topSideAngularity;
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.TopSideAngularity, _topSideAngularity);
                }
                RaisePropertyChanged("TopSideAngularity");
                UpdateIsCustomized("TopSideAngularityLabel");
            }
        }

        /// <summary>
        /// Follows the same CommitState path as the margin size variant above, applied to the top
        /// side angularity and sharing _topSideAngularity with TopSideAngularity.
        /// </summary>
        public double? TopSideAngularity_WithoutThrowingSliderChangedEvent
        {
            get
            {
                return _topSideAngularity;
            }
            set
            {
                _topSideAngularity = value;
                if (SliderTopSideAngularity != null)
                {
                    SliderTopSideAngularity.CommitState(new ValueSliderState(
                       TopSideAngularityMin,
                       TopSideAngularityMax,
                       _topSideAngularity.GetValueOrDefault(Double.NaN),
                       true));
                }
                else
                {
                    RaiseManualSliderBoundValueChanged(ConstructionParam.TopSideAngularity, _topSideAngularity);
                }
                RaisePropertyChanged("TopSideAngularity");
                UpdateIsCustomized("TopSideAngularityLabel");
            }
        }

        private double? _topSideAngularity = null;

        public Visibility TopSideAngularityVisibility
        {
            get
            {
                return _topSideAngularityVisibility;
            }
            set
            {
                _topSideAngularityVisibility = value;
                RaisePropertyChanged("TopSideAngularityVisibility");
            }
        }
        private Visibility _topSideAngularityVisibility = Visibility.Visible;

        /// <summary>
        /// Flag properties have no slider; setting one only stores the value and refreshes its
        /// label and the customized state.
        /// </summary>
        public bool? MinThicknessConstraint
        {
            get
            {
                return _minThicknessConstraint;
            }
            set
            {
                _minThicknessConstraint = value;
                RaisePropertyChanged("MinThicknessConstraint");
                UpdateIsCustomized("MinThicknessConstraintLabel");
            }
        }
        private bool? _minThicknessConstraint = null;

        public Visibility MinThicknessConstraintVisibility
        {
            get
            {
                return _minThicknessConstraintVisibility;
            }
            set
            {
                _minThicknessConstraintVisibility = value;
                RaisePropertyChanged("MinThicknessConstraintVisibility");
            }
        }
        private Visibility _minThicknessConstraintVisibility = Visibility.Visible;

        public bool? MaintainTopMarginSize
        {
            get
            {
                return _maintainTopMarginSize;
            }
            set
            {
                _maintainTopMarginSize = value;
                RaisePropertyChanged("MaintainTopMarginSize");
                UpdateIsCustomized("MaintainTopMarginSizeLabel");
            }
        }

        /// <summary>
        /// Writes the same field and raises the same notifications as MaintainTopMarginSize.
        /// </summary>
        public bool? MaintainTopMarginSize_WithoutThrowingChangedEvent
        {
            get
            {
                return _maintainTopMarginSize;
            }
            set
            {
                _maintainTopMarginSize = value;
                RaisePropertyChanged("MaintainTopMarginSize");
                UpdateIsCustomized("MaintainTopMarginSizeLabel");
            }
        }

        private bool? _maintainTopMarginSize = null;

        public Visibility MaintainTopMarginSizeVisibility
        {
            get
            {
                return _maintainTopMarginSizeVisibility;
            }
            set
            {
                _maintainTopMarginSizeVisibility = value;
                RaisePropertyChanged("MaintainTopMarginSizeVisibility");
            }
        }
        private Visibility _maintainTopMarginSizeVisibility = Visibility.Visible;

        public bool? TopCPsExpertMode
        {
            get
            {
                return _topCPsExpertMode;
            }
            set
            {
                _topCPsExpertMode = value;
                RaisePropertyChanged("TopCPsExpertMode");
                UpdateIsCustomized("TopCPsExpertModeLabel");
            }
        }

        /// <summary>
        /// Writes the same field and raises the same notifications as TopCPsExpertMode.
        /// </summary>
        public bool? TopCPsExpertMode_WithoutThrowingChangedEvent
        {
            get
            {
                return _topCPsExpertMode;
            }
            set
            {
                _topCPsExpertMode = value;
                RaisePropertyChanged("TopCPsExpertMode");
                UpdateIsCustomized("TopCPsExpertModeLabel");
            }
        }

        private bool? _topCPsExpertMode = null;

        public Visibility TopCPsExpertModeVisibility
        {
            get
            {
                return _topCPsExpertModeVisibility;
            }
            set
            {
                _topCPsExpertModeVisibility = value;
                RaisePropertyChanged("TopCPsExpertModeVisibility");
            }
        }
        private Visibility _topCPsExpertModeVisibility = Visibility.Visible;

        public bool? ShowFissureLine
        {
            get
            {
                return _showFissureLine;
            }
            set
            {
                _showFissureLine = value;
                RaisePropertyChanged("ShowFissureLine");
                UpdateIsCustomized("ShowFissureLineLabel");
            }
        }

        /// <summary>
        /// Writes the same field and raises the same notifications as ShowFissureLine.
        /// </summary>
        public bool? ShowFissureLine_WithoutThrowingChangedEvent
        {
            get
            {
                return _showFissureLine;
            }
            set
            {
                _showFissureLine = value;
                RaisePropertyChanged("ShowFissureLine");
                UpdateIsCustomized("ShowFissureLineLabel");
            }
        }

        private bool? _showFissureLine = null;

        public Visibility ShowFissureLineVisibility
        {
            get
            {
                return _showFissureLineVisibility;
            }
            set
            {
                _showFissureLineVisibility = value;
                RaisePropertyChanged("ShowFissureLineVisibility");
            }
        }
        private Visibility _showFissureLineVisibility = Visibility.Visible;

        public bool? MinAnatomyConstraint
        {
            get
            {
                return _minAnatomyConstraint;
            }
            set
            {
                _minAnatomyConstraint = value;
                RaisePropertyChanged("MinAnatomyConstraint");
                UpdateIsCustomized("MinAnatomyConstraintLabel");
            }
        }

        /// <summary>
        /// Writes the MinAnatomyConstraint field and notifies under that property's name.
        /// </summary>
        public bool? AnatomyConstraint_WithoutThrowingChangedEvent
        {
            get
            {
                return _minAnatomyConstraint;
            }
            set
            {
                _minAnatomyConstraint = value;
                RaisePropertyChanged("MinAnatomyConstraint");
                UpdateIsCustomized("MinAnatomyConstraintLabel");
            }
        }

        private bool? _minAnatomyConstraint = null;

        /// <summary>
        /// Independent of MinAnatomyConstraint: changing it touches neither that value nor the
        /// customized state.
        /// </summary>
        public bool MinAnatomyConstraintEnabled
        {
            get
            {
                return _minAnatomyConstraintEnabled;
            }
            set
            {
                _minAnatomyConstraintEnabled = value;
                RaisePropertyChanged("MinAnatomyConstraintEnabled");
            }
        }
        private bool _minAnatomyConstraintEnabled = true;

        public Visibility MinAnatomyConstraintVisibility
        {
            get
            {
                return _minAnatomyConstraintVisibility;
            }
            set
            {
                _minAnatomyConstraintVisibility = value;
                RaisePropertyChanged("MinAnatomyConstraintVisibility");
            }
        }
        private Visibility _minAnatomyConstraintVisibility = Visibility.Visible;

        /// <summary>
        /// Every value setter ends here. It raises the changed label name so its asterisk can
        /// update, then IsCustomized and CanResetToDefault, and then calls OnIsCustomizedChanged if
        /// a handler is set.
        /// </summary>
        private void UpdateIsCustomized(string changingLabelPropertyName)
        {
            RaisePropertyChanged(changingLabelPropertyName);
            RaisePropertyChanged("IsCustomized");
            RaisePropertyChanged("CanResetToDefault");
            if (OnIsCustomizedChanged != null)
            {
                OnIsCustomizedChanged(this, new EventArgs());
            }

        }

        /// <summary>
        /// True when no design is assigned; otherwise true when any parameter of the design differs
        /// from its reference according to IsParamChanged. Example: a default TopSideMarginSize of
        /// 0.5 while the property holds 0.6 reports true.
        /// </summary>
        public bool IsCustomized
        {
            get
            {
                return AbutmentDesign == null || AbutmentDesign.Parameters.Where(param => IsParamChanged(param)).Any();
            }
        }

        /// <summary>
        /// Excludes the no-design case that IsCustomized reports as true, because
        /// ResetCustomizedToDefault needs a design name to look up.
        /// </summary>
        public bool CanResetToDefault => AbutmentDesign != null && IsCustomized;

        public bool IsCustomDesign
        {
            get
            {
                return AbutmentDesign != null && AbutmentDesign.IsCustomDesign;
            }
        }

        /// <summary>
        /// Each label is built from a translation key plus the parameter name that decides whether
        /// it gets an asterisk.
        /// </summary>
        public string AbutmentSideAngleLabel => GetParamLabelWithChangedIndicator("APSideAngleHeader", "AbutmentSideAngle");
        public string TopSideMarginSizeLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.TopSideMarginSize", "TopSideMarginSize");
        public string TopSideAngularityLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.TopSideAngularity", "TopSideAngularity");
        public string TopCPsExpertModeLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.TopCPsExpertMode", "TopCPsExpertMode");
        public string ShowFissureLineLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.ShowFissureLine", "ShowFissureLine");
        public string MaintainTopMarginSizeLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.MaintainTopMarginSize", "MaintainTopMarginSize");
        public string MinThicknessConstraintLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.MinThicknessConstraint", "MinThicknessConstraint");
        public string MinAnatomyConstraintLabel => GetParamLabelWithChangedIndicator("DentalProcessors.AbutmentProcessorControl.AnatomyConstraint", "MinAnatomyConstraint");

        /// <summary>
        /// Compares one parameter with a reference value. The reference is the same-named parameter
        /// in the library default entry for the current design's name, or the parameter's own
        /// stored value when the library has no such entry. Comparisons use lifted double?
        /// operators, so a null property always counts as changed. Null parameters, blank names and
        /// names not listed report false.
        /// </summary>
        private bool IsParamChanged(AbutmentDesign.AbutmentDesignParameter param)
        {
            if ((param == null) || string.IsNullOrWhiteSpace(param.Name))
                return false;

            double referenceValue = AbutmentDesignLibrary.Instance.GetDefaultEntryByName(AbutmentDesign.Name)?.GetParameterValue(param.Name) ?? param.Value;

            switch (param.Name)
            {
                case "AbutmentSideAngle":
                    if (referenceValue != AbutmentSideAngle)
                        return true;
                    break;
                case "TopSideMarginSize":
                    if (referenceValue != TopSideMarginSize)
                        return true;
                    break;
                case "TopSideAngularity":
                    if (referenceValue != TopSideAngularity)
                        return true;
                    break;
                // Flags are compared through NullableBoolParamToDouble, which turns the tri-state
                // property back into the numeric form the design stores.
                case "TopCPsExpertMode":
                    if (referenceValue != AbutmentUtils.NullableBoolParamToDouble(TopCPsExpertMode))
                        return true;
                    break;
                case "ShowFissureLine":
                    if (referenceValue != AbutmentUtils.NullableBoolParamToDouble(ShowFissureLine))
                        return true;
                    break;
                case "MaintainTopMarginSize":
                    if (referenceValue != AbutmentUtils.NullableBoolParamToDouble(MaintainTopMarginSize))
                        return true;
                    break;
                case "MinThicknessConstraint":
                    if (referenceValue != AbutmentUtils.NullableBoolParamToDouble(MinThicknessConstraint))
                        return true;
                    break;
                case "MinAnatomyConstraint":
                    if (referenceValue != AbutmentUtils.NullableBoolParamToDouble(MinAnatomyConstraint))
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Looks up the translated text for baseLabelKeyword. It appends an asterisk when
        /// highlighting is enabled in ApplicationSettings, a design is assigned and the parameter
        /// has changed. Example: a translated label X becomes X* for a changed parameter. If
        /// GetParameter yields null, no asterisk is added, because IsParamChanged returns false for
        /// null.
        /// </summary>
        private string GetParamLabelWithChangedIndicator(string baseLabelKeyword, string paramName)
        {
            string label = ConfigBase.Translation[baseLabelKeyword];
            if (Config.ApplicationSettings.AbutmentV2ChangedParametersHighlightedWithAsterisk &&
                AbutmentDesign != null && 
                IsParamChanged(AbutmentDesign.GetParameter(paramName)))
            {
                label += "*";
            }
            return label;
        }

        /// <summary>
        /// Reassigns all eight values from the library default entry for the current name, or from
        /// the current design when the library has none. It goes through the normal setters, so
        /// sliders or manual events and labels update. Requires AbutmentDesign to be set; callers
        /// can check CanResetToDefault first.
        /// </summary>
        public void ResetCustomizedToDefault()
        {
            var defaultAbutmentDesign = AbutmentDesignLibrary.Instance.GetDefaultEntryByName(AbutmentDesign.Name) ??
                                        AbutmentDesign;
            AbutmentSideAngle = defaultAbutmentDesign.GetParameterValue("AbutmentSideAngle");
            TopSideMarginSize = defaultAbutmentDesign.GetParameterValue("TopSideMarginSize");
            TopSideAngularity = defaultAbutmentDesign.GetParameterValue("TopSideAngularity");
            TopCPsExpertMode = AbutmentUtils.ParamValueToNullableBool(defaultAbutmentDesign.GetParameterValue("TopCPsExpertMode"));
            ShowFissureLine = AbutmentUtils.ParamValueToNullableBool(defaultAbutmentDesign.GetParameterValue("ShowFissureLine"));
            MaintainTopMarginSize = AbutmentUtils.ParamValueToNullableBool(defaultAbutmentDesign.GetParameterValue("MaintainTopMarginSize"));
            MinThicknessConstraint = AbutmentUtils.ParamValueToNullableBool(defaultAbutmentDesign.GetParameterValue("MinThicknessConstraint"));
            MinAnatomyConstraint = AbutmentUtils.ParamValueToNullableBool(defaultAbutmentDesign.GetParameterValue("MinAnatomyConstraint"));
        }

        /// <summary>
        /// Detaches all three sliders through their setters, so later value changes go out through
        /// OnManualSliderBoundValueChanged instead.
        /// </summary>
        public void ResetSliders()
        {
            SliderTopSideMarginSize = null;
            SliderTopSideAngularity = null;
            SliderAbutmentSideAngle = null;
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void RaiseManualSliderBoundValueChanged(ConstructionParam param, double? value)
        {
            if (OnManualSliderBoundValueChanged == null)
            {
                return;
            }
            OnManualSliderBoundValueChanged(this, new OnManualSliderBoundValueChangedEventArgs()
            {
                Param = param,
                Value = value,
            });
        }

        /// <summary>
        /// Builds a new AbutmentDesign from the current one and writes each current value, its
        /// range and its decimal count into it. Numeric parameters take their live min and max with
        /// 1 or 2 decimals; flags get range 0 to 1 and no decimals. Example: TopCPsExpertMode true
        /// is written as 1, false as 0, and null as NaN.
        /// </summary>
        public AbutmentDesign GetAbutmentDesignInstanceWithCurrentValues()
        {
            AbutmentDesign a = new AbutmentDesign(AbutmentDesign);
            SetParameter(ref a, "AbutmentSideAngle", AbutmentSideAngle, AbutmentSideAngleMin, AbutmentSideAngleMax, 1);
            SetParameter(ref a, "TopSideMarginSize", TopSideMarginSize, TopSideMarginSizeMin, TopSideMarginSizeMax, 2);
            SetParameter(ref a, "TopSideAngularity", TopSideAngularity, TopSideAngularityMin, TopSideAngularityMax, 2);
            SetParameter(ref a, "TopCPsExpertMode", TopCPsExpertMode, 0, 1, 0);
            SetParameter(ref a, "ShowFissureLine", ShowFissureLine, 0, 1, 0);
            SetParameter(ref a, "MaintainTopMarginSize", MaintainTopMarginSize, 0, 1, 0);
            SetParameter(ref a, "MinThicknessConstraint", MinThicknessConstraint, 0, 1, 0);
            SetParameter(ref a, "MinAnatomyConstraint", MinAnatomyConstraint, 0, 1, 0);

            return a;
        }

        /// <summary>
        /// Maps true to 1, false to 0 and null to null; the numeric overload then turns null into
        /// NaN.
        /// </summary>
        private static void SetParameter(ref AbutmentDesign abutmentDesign, string name, bool? value, double min, double max, int decimals)
        {
            double? convertedValue = value.HasValue ? (value.Value ? 1 : 0) : null;
            SetParameter(ref abutmentDesign, name, convertedValue, min, max, decimals);
        }

        /// <summary>
        /// Updates an existing parameter and assigns it back to its slot in Parameters, or appends
        /// a new parameter when the design has none with that name. A null design is left alone.
        /// </summary>
        private static void SetParameter(ref AbutmentDesign abutmentDesign, string name, double? value, double min, double max, int decimals)
        {
            if (abutmentDesign == null)
            {
                return;
            }
            if (abutmentDesign.GetParameter(name) != null)
            {
                var param = abutmentDesign.GetParameter(name);
                var index = abutmentDesign.Parameters.IndexOf(param);
                param.Value = value.GetValueOrDefault(Double.NaN);
                param.Min = min;
                param.Max = max;
                param.Decimals = decimals;
                abutmentDesign.Parameters[index] = param;
            }
            else
            {
                abutmentDesign.AddParameter(new AbutmentDesign.AbutmentDesignParameter(name, true, value.GetValueOrDefault(Double.NaN), min, max, decimals));
            }
        }

        /// <summary>
        /// Stores the export string of the current values, not of the assigned design, under
        /// AbutmentDesignLibraryEntryXML, and the given name under AbutmentDesignCurrentName. A
        /// null tooth part writes nothing.
        /// </summary>
        public virtual void WriteAbutmentDesignDescriptorIntoMeshMetaData(ToothPart tp, string currentAbutmentDesignName)
        {
            if (tp == null)
                return;

            tp.SetMeshData_String("AbutmentDesignLibraryEntryXML",
                this.ExportDesignToString());

            tp.SetMeshData_String("AbutmentDesignCurrentName", 
                currentAbutmentDesignName);
        }

        /// <summary>
        /// Reads back only the design string written above; the stored name is not used here.
        /// Returns null for a null tooth part.
        /// </summary>
        public static AbutmentDesign ReadAbutmentDesignDescriptorFromMeshMetaData(ToothPart tp)
        {
            if (tp == null)
                return null;

            return AbutmentDesign.LoadFromExportString(tp.GetMeshData_String("AbutmentDesignLibraryEntryXML"));
        }

        /// <summary>
        /// Exports a freshly built instance so that edits held only in this model are included.
        /// </summary>
        private string ExportDesignToString()
        {
            AbutmentDesign abutmentDesign = this.GetAbutmentDesignInstanceWithCurrentValues();
            return abutmentDesign.ExportToString();
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every call in this class passes the property name explicitly; the CallerMemberName
        /// default applies only when a caller omits it.
        /// </summary>
        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
