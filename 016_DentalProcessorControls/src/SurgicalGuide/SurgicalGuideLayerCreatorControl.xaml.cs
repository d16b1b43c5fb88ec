/*
 * Keeps the surgical guide layers of one jaw editable in the UI. It mirrors the processor's
 * persisted SurgicalGuideLayerInformation objects as LayerObjectViewModel instances, matched to
 * them by case-insensitive name. Tooth parts are assigned to the selected layer through checkboxes
 * or by left-clicking parts in the 3D scene, and the changes stay in the view models until
 * Deactivate writes them back with MakeAllLayersPersistentIfNecessary. Two expander popups each
 * open a satellite tool window, one for defining layers and one for stacking and attachments; each
 * window is docked beside its expander by a bridge adorner and repositioned when the host window
 * moves. ProcessorControl and SelectedJawType must be set before Init, which UserControl_Loaded
 * calls; Activate and Deactivate bracket each use, and Dispose detaches everything at the end.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using EnumerableExtensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalConfigControl;
using DentalData.SurgicalGuideData;

namespace DentalProcessorControls.SurgicalGuide
{
    /// <summary>
    /// Interaction logic for SurgicalGuideLayerCreatorControl.xaml
    /// </summary>
    public partial class SurgicalGuideLayerCreatorControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Null until the layer-guides expander is first expanded.
        /// SolverenExpanderPopupLayerGuides_Expanded creates it and DefineLayerToolWindow_OnClosed
        /// sets it back to null, so null means no window is open and the next expand builds a new
        /// window around a new SurgicalGuideDefineLayerControl.
        /// </summary>
        private DentalToolWindow defineLayerToolWindow;

        /// <summary>
        /// Same lifecycle as defineLayerToolWindow, but for the stacking-and-attachment window.
        /// SolverenExpanderAttachment_Expanded creates it and
        /// StackingAndAttachmentToolWindow_OnClosed sets it back to null.
        /// </summary>
        private DentalToolWindow stackingAndAttachmentToolWindow;

        /// <summary>
        /// Content of defineLayerToolWindow; it is non-null exactly while that window exists. The
        /// scene mouse handlers, TurnOffAllHiglightingOfSelectedObjects and the
        /// SelectedLayerViewModel getter check it to tell whether the define-layer window is open.
        /// </summary>
        public SurgicalGuideDefineLayerControl surgicalGuideDefineLayerControl;
        /// <summary>
        /// Content of stackingAndAttachmentToolWindow, nulled when that window closes.
        /// DisableTheseFrameworkElementsOnAsync and RemoveStackableLayer_Click read its members
        /// without checking it, so they need this window to be open.
        /// </summary>
        public SurgicalGuideStackingAndAttachmentControl surgicalGuideStackingAndAttachmentControl;

        /// <summary>
        /// Raised through OnLayerPropertiesHaveChanged with the currently selected layer as
        /// argument, which can be null when no layer exists.
        /// </summary>
        public delegate void LayerPropertiesHaveChangedHandler(LayerObjectViewModel layerViewModel);

        /// <summary>
        /// Raised by PopulateSelectableToothPartsList after the list of selectable parts has been
        /// rebuilt.
        /// </summary>
        public delegate void VisualizationUpdateRequiredHandler();

        /// <summary>
        /// These routed events bubble, so any ancestor can react to the expanders and the
        /// attachment layer list without a reference to this control. The handlers here raise them
        /// with the expander or original click source as the event source.
        /// </summary>
        public static readonly RoutedEvent SolverenExpanderLayerGuideExpandedEvent = EventManager.RegisterRoutedEvent("SolverenExpanderLayerGuideExpanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SurgicalGuideLayerCreatorControl));
        public static readonly RoutedEvent SolverenExpanderAttachmentExpandedEvent = EventManager.RegisterRoutedEvent("SolverenExpanderAttachmentExpanded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SurgicalGuideLayerCreatorControl));
        public static readonly RoutedEvent SolverenExpanderAttachmentClickToShowHideLayerEvent = EventManager.RegisterRoutedEvent("SolverenExpanderAttachmentClickToShowHideLayer", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SurgicalGuideLayerCreatorControl));
        /// <summary>
        /// Registered with SelectionChangedEventHandler because
        /// ActiveLayerAttachment_SelectionChanged re-raises it with the removed and added items of
        /// the original selection change.
        /// </summary>
        public static readonly RoutedEvent SolverenExpanderAttachmentActiveLayerSelectionChangedEvent = EventManager.RegisterRoutedEvent("SolverenExpanderAttachmentActiveLayerSelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(SurgicalGuideLayerCreatorControl));

        /// <summary>
        /// Editable in-memory copy of one guide layer: name, jaw, contained parts, and base or
        /// stackable flags. It is built either from a persisted layer or empty for a new layer. A
        /// new layer gets a persisted counterpart only when MakeAllLayersPersistentIfNecessary runs
        /// while it has at least one part.
        /// </summary>
        public class LayerObjectViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Created lazily by the Parts getter, so code that goes through Parts never sees null.
            /// </summary>
            private List<ToothPart> _parts;
            /// <summary>
            /// Plain field without change notification. The copy constructor or
            /// CreateLayerObjectViewModel sets it, and
            /// UpdateStackedLayerWithExistingConnectorAttachments matches on it together with the
            /// name.
            /// </summary>
            public JawType JawType;
            private string _name = string.Empty;

            private bool _isBaseLayer;
            /// <summary>
            /// Latches true the first time IsBaseLayer is set true. Setting IsBaseLayer back to
            /// false does not reset it. SolverenExpanderAttachment_Expanded reads it to tell whether a
            /// layer has already been made base.
            /// </summary>
            private bool _masterGuideWasInitiallySetAsBaseLayerIfRequested;
            /// <summary>
            /// Public field without change notification. It is loaded from the persisted layer and
            /// set when a layer that had been base is unset. While true,
            /// SolverenExpanderAttachment_Expanded does not turn that layer into the base layer
            /// automatically.
            /// </summary>
            public bool MasterGuideWasUnsetAsBaseLayer;
            private bool _isUsedAsStackableLayer;
            private bool _isVisible;

            public LayerObjectViewModel()
            { }

            /// <summary>
            /// Copies the persisted layer's state. Because the IsBaseLayer setter latches
            /// MasterGuideWasInitiallySetAsBaseLayerIfRequested, a layer that loads as base counts
            /// as already made base. A layer that loads as non-base starts with the latch false,
            /// even if it was base before.
            /// </summary>
            public LayerObjectViewModel(SurgicalGuideLayerInformation layer)
            {
                Name = layer.Name;
                // The Parts getter creates the empty list first, so AddRange fills a list owned by
                // this view model.
                Parts.AddRange(layer.GetContainedParts());
                JawType = layer.JawType;
                IsBaseLayer = layer.IsBaseLayer;
                IsUsedAsStackableLayer = layer.IsUsedAsStackableLayer;
                IsVisible = layer.IsVisible;
                MasterGuideWasUnsetAsBaseLayer = layer.MasterGuideWasUnsetAsBaseLayer;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            // This method is called by the Set accessor of each property.  
            // The CallerMemberName attribute that is applied to the optional propertyName  
            // parameter causes the property name of the caller to be substituted as an argument.  
            protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            {
                var handler = PropertyChanged;
                handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Mutable list that callers such as SelectablePart_UnChecked change directly. Adding
            /// or removing parts raises no notification, so those callers raise
            /// IsLayerSelectedAndHasComponents themselves.
            /// </summary>
            public List<ToothPart> Parts
            {
                get
                {
                    if (_parts == null)
                    {
                        _parts = new List<ToothPart>();
                    }
                    return _parts;
                }
            }

            /// <summary>
            /// The name is the key that links this view model to its persisted layer.
            /// MakeAllLayersPersistentIfNecessary, UpdateActiveGuideLayer and others look the layer
            /// up by case-insensitive name. After renaming "A" to "B", the next persist finds no
            /// layer "B", so it creates one from this view model and removes "A" in its second
            /// pass.
            /// </summary>
            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    RaisePropertyChanged();
                    // SortPriorityString embeds the name, so bindings that sort by it must refresh
                    // too.
                    RaisePropertyChanged("SortPriorityString");
                }
            }

            /// <summary>
            /// Changes the sort order because a base layer's key becomes "0", so SortPriorityString
            /// is raised as well.
            /// </summary>
            public bool IsBaseLayer
            {
                get { return _isBaseLayer; }
                set
                {
                    _isBaseLayer = value;

                    if (value)
                    {
                        // Only the transition to true is recorded; setting false leaves the latch
                        // set.
                        MasterGuideWasInitiallySetAsBaseLayerIfRequested = true;
                    }

                    RaisePropertyChanged();
                    RaisePropertyChanged("SortPriorityString");
                }
            }

            /// <summary>
            /// Plain property without notification. SolverenExpanderAttachment_Expanded sets it
            /// directly on the chosen candidate before making that candidate base.
            /// </summary>
            public bool MasterGuideWasInitiallySetAsBaseLayerIfRequested
            {
                get { return _masterGuideWasInitiallySetAsBaseLayerIfRequested; }
                set { _masterGuideWasInitiallySetAsBaseLayerIfRequested = value; }
            }

            /// <summary>
            /// Moves the layer between the "0_" and "1_" groups of SortPriorityString.
            /// </summary>
            public bool IsUsedAsStackableLayer
            {
                get { return _isUsedAsStackableLayer; }
                set
                {
                    _isUsedAsStackableLayer = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged("SortPriorityString");
                }
            }

            /// <summary>
            /// True when any part is a vestibular or labial side, or a full jaw whose jaw's design
            /// information for that part's jaw type enables stackable guide design. An empty Parts
            /// list gives false. SolverenExpanderAttachment_Expanded uses this to pick a layer to
            /// make base automatically.
            /// </summary>
            public bool IsMasterGuideLayerCandidate
            {
                get
                {
                    return Parts.FirstOrDefault(tp =>
                    (
                        tp.PartType == ToothPartType.VestibularSide
                        || tp.PartType == ToothPartType.LabialSide
                        || (
                            tp.PartType == ToothPartType.FullJaw
                            && tp.Jaw.SurgicalGuideData.SurgicalGuideDesignInformation.GetForJaw(tp.JawType).EnableStackableGuideDesign
                        )
                    )
                    ) != null;
                }
            }

            /// <summary>
            /// Sort key: the base layer is "0", stackable layers are "0_" plus the name, and others
            /// are "1_" plus the name. Example: base "A", stackable "C" and plain "B" give "0",
            /// "0_C" and "1_B", so ordering by key yields A, C, B.
            /// </summary>
            public string SortPriorityString
            {
                get
                {
                    if (IsBaseLayer)
                    {
                        return "0";
                    }
                    return IsUsedAsStackableLayer ? "0_" + Name : "1_" + Name;
                }
            }

            public bool IsVisible
            {
                get { return _isVisible; }
                set
                {
                    _isVisible = value;
                    RaisePropertyChanged();
                }
            }

            public bool IsBaseOrStackedLayer
            {
                get { return IsBaseLayer || IsUsedAsStackableLayer; }
            }

            public bool ContainsPart(ToothPart part)
            {
                return Parts.Contains(part);
            }

            /// <summary>
            /// Replaces the contents of the existing list in place and ignores null, so anything
            /// holding the Parts list sees the new parts.
            /// </summary>
            public void UpdateParts(List<ToothPart> parts)
            {
                if (parts == null)
                {
                    return;
                }

                Parts.Clear();
                foreach (ToothPart part in parts)
                {
                    Parts.Add(part);
                }
            }
        }

        private JawType _selectedJawType;
        private string _selectedJawGroupTitle = string.Empty;

        private SurgicalGuideAddRemoveStructuresProcessorControl _processorControl;

        /// <summary>
        /// One wireframe box reused for every hover preview. ShowHideBoundingBoxPreview creates it
        /// on the first call that passes an object, it is then moved or hidden, and Dispose removes
        /// it from its viewer.
        /// </summary>
        private BoxObject _boundingBoxOfCurrentSelectedObject;

        /// <summary>
        /// Visibility of the hovered part saved by ListBoxItem_MouseEnter and restored by
        /// ListBoxItem_MouseLeave. It holds one value shared by one enter/leave pair, and
        /// SelectablePart_UnChecked resets it.
        /// </summary>
        private bool _hoveredPartWasVisibleBeforeShowing;

        /// <summary>
        /// Per-layer override for whether a layer's attachments are shown, keyed by
        /// LayerObjectViewModel instance. ToolWindow_OnContentRendered and
        /// ActiveLayerAttachment_SelectionChanged read it in place of their computed default.
        /// PopulateAvailableLayersForSelectedJaw creates new view model instances, and those do not
        /// match keys stored for the old ones.
        /// </summary>
        public Dictionary<object, bool> LayerWithAttachmentsShownOrHiddenDictionary { get; set; } = new Dictionary<object, bool>();

        /// <summary>
        /// The same collection instance is kept for the control's lifetime; it is only cleared and
        /// refilled, so bindings to it stay valid.
        /// </summary>
        private ObservableCollection<LayerObjectViewModel> _allLayerViewModelsForSelectedJaw = new ObservableCollection<LayerObjectViewModel>();

        /// <summary>
        /// DataContext is the control itself, so the XAML binds directly to the properties below.
        /// RegisterHotkeys may not find its parent yet and then retries on Loaded.
        /// </summary>
        public SurgicalGuideLayerCreatorControl()
        {
            InitializeComponent();

            VisualTreeConfigurator.Walk(this);

            DataContext = this;

            SelectableToothPartsList = new ObservableCollection<SelectableViewerObject>();

            RegisterHotkeys();
        }


        public event LayerPropertiesHaveChangedHandler LayerPropertiesHaveChanged;

        public event VisualizationUpdateRequiredHandler SceneVisualizationUpdateRequired;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Must be set before Init. With JawType.Unknown, PopulateAvailableLayersForSelectedJaw
        /// returns without loading anything. The setter raises no notification and does not reload
        /// the layers.
        /// </summary>
        public JawType SelectedJawType
        {
            get { return _selectedJawType; }
            set { _selectedJawType = value; }
        }

        public string SelectedJawGroupTitle
        {
            get { return _selectedJawGroupTitle; }
            set { _selectedJawGroupTitle = value; }
        }

        /// <summary>
        /// Null when ProcessorControl is missing or holds a processor of another type. Almost every
        /// method here returns early on null.
        /// </summary>
        public SurgicalGuideAddRemoveStructuresProcessor Processor
        {
            get
            {
                if (ProcessorControl == null || !(ProcessorControl.Processor is SurgicalGuideAddRemoveStructuresProcessor))
                {
                    return null;
                }

                return ProcessorControl.Processor as SurgicalGuideAddRemoveStructuresProcessor;
            }
        }

        public SurgicalGuideAddRemoveStructuresProcessorControl ProcessorControl
        {
            get { return _processorControl; }
            set { _processorControl = value; }
        }

        public ObservableCollection<LayerObjectViewModel> AllLayerViewModelsForSelectedJaw
        {
            get { return _allLayerViewModelsForSelectedJaw; }
        }

        /// <summary>
        /// Deferred query, evaluated again on every read, so it always reflects the current flags.
        /// </summary>
        public IEnumerable<LayerObjectViewModel> AllStackableLayers
        {
            get { return AllLayerViewModelsForSelectedJaw.Where(item => item.IsUsedAsStackableLayer); }
        }

        public bool HasLayers
        {
            get { return !AllLayerViewModelsForSelectedJaw.IsNullOrEmpty(); }
        }

        /// <summary>
        /// Lists up to four layer names in sort order. With more layers it shows the first four
        /// plus the rest as a count through a translation format. Example: six layers give four
        /// names and the number 2. No layers gives the empty-summary text.
        /// </summary>
        public string GuidesSummaryString
        {
            get
            {
                if (!AllLayerViewModelsForSelectedJaw.IsNullOrEmpty())
                {
                    if (AllLayerViewModelsForSelectedJaw.Count <= 4)
                    {
                        return string.Join(", ", AllLayerViewModelsForSelectedJaw.OrderBy(s => s.SortPriorityString).Select(s => s.Name));
                    }

                    return ConfigBase.Translation.StringFormat("SurgicalGuideLayerCreatorControl.GuidesSummary.Text",
                                                               string.Join(", ", AllLayerViewModelsForSelectedJaw.OrderBy(s => s.SortPriorityString).Take(4).Select(s => s.Name)),
                                                               AllLayerViewModelsForSelectedJaw.Count - 4);
                }

                return ConfigBase.Translation["SurgicalGuideAllLayersDataGrid.GuidesSummary.Empty.Text"];
            }
        }

        /// <summary>
        /// The header and the info box text both format the current layer count into a translation
        /// string.
        /// </summary>
        public string GuideGroupBoxHeaderString
        {
            get { return ConfigBase.Translation.StringFormat("SurgicalGuideLayerCreatorControl.CreateGuides.Title", AllLayerViewModelsForSelectedJaw.Count); }
        }

        public string GuideGroupBoxInfoBoxString
        {
            get { return ConfigBase.Translation.StringFormat("SurgicalGuideLayerCreatorControl.CreateGuides.InfoBoxText", AllLayerViewModelsForSelectedJaw.Count); }
        }

        private LayerObjectViewModel _selectedLayerViewModel;

        /// <summary>
        /// Only while one of the tool windows exists does the getter fill an empty selection: the
        /// base layer if there is one, otherwise the layer with the smallest SortPriorityString. It
        /// writes the backing field without raising a notification. With both windows closed it
        /// returns the stored value, which may be null.
        /// </summary>
        public LayerObjectViewModel SelectedLayerViewModel
        {
            get
            {
                if (surgicalGuideStackingAndAttachmentControl != null || surgicalGuideDefineLayerControl != null)
                {
                    if (_selectedLayerViewModel == null)
                    {
                        if (BaseLayer != null)
                        {
                            _selectedLayerViewModel = BaseLayer;
                        }
                        else
                        {
                            _selectedLayerViewModel = AllLayerViewModelsForSelectedJaw.Count > 0 ? AllLayerViewModelsForSelectedJaw.MinBy(layer => layer.SortPriorityString) : null;
                        }
                        return _selectedLayerViewModel;
                    }
                }

                return _selectedLayerViewModel;
            }
            set
            {
                // Assigning the same instance does nothing. While the processor control's preview
                // mode runs, every assignment is ignored, so callers keep the previous selection.
                if (_selectedLayerViewModel == value || ProcessorControl?.PreviewModeIsRunning == true)
                {
                    return;
                }

                _selectedLayerViewModel = value;
                RaisePropertyChanged();

                RaisePropertyChanged("IsLayerSelected");
            }
        }

        /// <summary>
        /// First layer with IsBaseLayer set. UseAsBaseLayerSwitcher_Checked refuses when one
        /// exists, and SolverenExpanderAttachment_Expanded only sets one when none is defined, so
        /// at most one is expected; with several, the first in list order wins.
        /// </summary>
        public LayerObjectViewModel BaseLayer
        {
            get { return AllLayerViewModelsForSelectedJaw.FirstOrDefault(layer => layer.IsBaseLayer); }
        }

        private bool _isCreateGuidesExpanded;

        public bool IsCreateGuidesExpanded
        {
            get { return _isCreateGuidesExpanded; }
            set
            {
                _isCreateGuidesExpanded = value;
                RaisePropertyChanged();
            }
        }

        public bool IsLayerSelected
        {
            get { return SelectedLayerViewModel != null; }
        }

        /// <summary>
        /// True when any layer of the jaw is base; it does not look at which layer is selected. The
        /// set-as-base button's icon, text and tooltip switch on this.
        /// </summary>
        public bool IsBaseLayerSelected
        {
            get { return AllLayerViewModelsForSelectedJaw?.Any(layer => layer.IsBaseLayer) == true; }
        }

        public ObservableCollection<SelectableViewerObject> SelectableToothPartsList { get; set; }

        public bool IsLayerSelectedAndHasComponents
        {
            get { return SelectedLayerViewModel != null && SelectedLayerViewModel.Parts.Count > 0; }
        }

        /// <summary>
        /// Same test as BaseLayer != null, used by SolverenExpanderAttachment_Expanded.
        /// </summary>
        private bool IsAnyBaseLayerDefined
        {
            get { return AllLayerViewModelsForSelectedJaw.FirstOrDefault(layer => layer.IsBaseLayer) != null; }
        }

        #region Attachment Expander

        /// <summary>
        /// CLR wrappers that attach handlers to the routed events registered above.
        /// </summary>
        public event RoutedEventHandler SolverenExpanderLayerGuideExpanded
        {
            add => AddHandler(SolverenExpanderLayerGuideExpandedEvent, value);
            remove => RemoveHandler(SolverenExpanderLayerGuideExpandedEvent, value);
        }

        public event RoutedEventHandler SolverenExpanderAttachmentExpanded
        {
            add => AddHandler(SolverenExpanderAttachmentExpandedEvent, value);
            remove => RemoveHandler(SolverenExpanderAttachmentExpandedEvent, value);
        }

        public event RoutedEventHandler SolverenExpanderAttachmentClickToShowHideLayer
        {
            add => AddHandler(SolverenExpanderAttachmentClickToShowHideLayerEvent, value);
            remove => RemoveHandler(SolverenExpanderAttachmentClickToShowHideLayerEvent, value);
        }

        public event SelectionChangedEventHandler SolverenExpanderAttachmentActiveLayerSelectionChanged
        {
            add => AddHandler(SolverenExpanderAttachmentActiveLayerSelectionChangedEvent, value);
            remove => RemoveHandler(SolverenExpanderAttachmentActiveLayerSelectionChangedEvent, value);
        }

        /// <summary>
        /// Defaults to half opacity and not hit-testable through its property metadata.
        /// </summary>
        public static readonly DependencyProperty AttachmentGroupBoxOpacityProperty = DependencyProperty.Register("AttachmentGroupBoxOpacity", typeof(double), typeof(SurgicalGuideLayerCreatorControl), new FrameworkPropertyMetadata(0.5d));

        public double AttachmentGroupBoxOpacity
        {
            get { return (double)GetValue(AttachmentGroupBoxOpacityProperty); }
            set { SetValue(AttachmentGroupBoxOpacityProperty, value); }
        }

        public static readonly DependencyProperty AttachmentGroupBoxIsHitTestVisibleProperty = DependencyProperty.Register("AttachmentGroupBoxIsHitTestVisible",
                                                                                                                          typeof(bool),
                                                                                                                          typeof(SurgicalGuideLayerCreatorControl),
                                                                                                                          new FrameworkPropertyMetadata(false));

        public bool AttachmentGroupBoxIsHitTestVisible
        {
            get { return (bool)GetValue(AttachmentGroupBoxIsHitTestVisibleProperty); }
            set { SetValue(AttachmentGroupBoxIsHitTestVisibleProperty, value); }
        }

        /// <summary>
        /// Separate from ProcessorControl.IsAttachmentExpanded, which is what
        /// UpdateSelectableToothParts reads and SolverenExpanderPopupAttachment_Closed clears.
        /// </summary>
        public static readonly DependencyProperty IsAttachmentExpandedProperty = DependencyProperty.Register("IsAttachmentExpanded", typeof(bool), typeof(SurgicalGuideLayerCreatorControl), new FrameworkPropertyMetadata(false));

        public bool IsAttachmentExpanded
        {
            get { return (bool)GetValue(IsAttachmentExpandedProperty); }
            set { SetValue(IsAttachmentExpandedProperty, value); }
        }

        /// <summary>
        /// Copied from the jaw's design information by UpdateStackableGuideDesignRequested. When
        /// false, the attachment expander uses the plain attachment header, icon and text, and
        /// SolverenExpanderAttachment_Expanded does not pick a base layer automatically.
        /// </summary>
        public bool StackableGuideDesignRequested { get; set; }

        /// <summary>
        /// True after the attachment expander opens and false after the layer-guides expander
        /// opens. The setter does not notify; the expand handlers raise it.
        /// </summary>
        public bool AttachmentExpanderPopupStaysOpen { get; set; }

        public string StackableGuideAttachmentsSummary
        {
            get
            {
                if (BaseLayer != null)
                {
                    return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.BaseGuide.Prefix.Text"] + BaseLayer.Name;
                }

                return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.BaseGuide.Empty.Text"];
            }
        }

        public string StackableGuideAttachmentsExpanderHeader
        {
            get
            {
                if (!StackableGuideDesignRequested)
                {
                    return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.AttachmentTab"];
                }

                return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.StackableGuideAttachmentTab"];
            }
        }

        /// <summary>
        /// Pass-through to the processor's active layer. It reads null without a processor, and a
        /// set without a processor is silently dropped.
        /// </summary>
        public SurgicalGuideLayerInformation ActiveGuideLayer
        {
            get
            {
                if (Processor == null)
                {
                    return null;
                }

                return Processor.ActiveGuideLayer;
            }
            set
            {
                if (Processor != null)
                {
                    Processor.ActiveGuideLayer = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read. It dereferences
        /// surgicalGuideStackingAndAttachmentControl directly, so it may only be read while the
        /// stacking-and-attachment window is open.
        /// </summary>
        public List<FrameworkElement> DisableTheseFrameworkElementsOnAsync
        {
            get
            {
                return new List<FrameworkElement>
                {
                    SolverenExpanderPopupLayerGuides,
                    SolverenExpanderPopupAttachment,
                    surgicalGuideStackingAndAttachmentControl.SetAsBaseToggleButton,
                    surgicalGuideStackingAndAttachmentControl.AttachmentLayersDataGrid
                };
            }
        }

        /// <summary>
        /// Icon, button text and tooltip flip together on whether any base layer exists, not on the
        /// selected layer.
        /// </summary>
        public ImageSource SetAsBaseToggleButtonImageSource
        {
            get
            {
                if (!IsBaseLayerSelected)
                {
                    return ConfigBase.Icon["SurgicalGuide.BaseLayer.Icon_16x16"];
                }

                return ConfigBase.Icon["Undo_16x16"];
            }
        }

        public ImageSource AttachmentExpanderInfoBoxImageSource
        {
            get
            {
                if (!StackableGuideDesignRequested)
                {
                    return ConfigBase.Icon["SurgicalGuide.Attachment.InfoBox.LightBulb.Icon_24x24"];
                }

                return ConfigBase.Icon["SurgicalGuide.BaseLayer.Icon_24x24"];
            }
        }

        public string SetAsBaseToggleButtonString
        {
            get
            {
                if (!IsBaseLayerSelected)
                {
                    return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.SetAsBaseGuideButton.Inactive.Text"];
                }
                return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.SetAsBaseGuideButton.Active.Text"];
            }
        }

        public string SetAsBaseToggleButtonToolTipString
        {
            get
            {
                if (!IsBaseLayerSelected)
                {
                    return ConfigBase.Translation["SurgicalGuideAllLayersDataGrid.UseAsBaseGuide.ToolTip"];
                }
                return ConfigBase.Translation["SurgicalGuideAllLayersDataGrid.UndoAsBaseGuide.ToolTip"];
            }
        }

        /// <summary>
        /// Four cases: a non-stackable design gets one text. A stackable design gets one text
        /// without a base layer, one with a base but no stackable layers, and one with both.
        /// </summary>
        public string AttachmentExpanderInfoBoxTextString
        {
            get
            {
                if (StackableGuideDesignRequested)
                {
                    if (IsBaseLayerSelected)
                    {
                        if (AllStackableLayers.IsNullOrEmpty())
                        {
                            return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.AttachmentExpander.Stackable.WithBaseGuideButNonStackedGuides.InfoBox.Text"];
                        }

                        return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.AttachmentExpander.Stackable.WithBaseGuideAndStackedGuides.InfoBox.Text"];
                    }

                    return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.AttachmentExpander.Stackable.NoBaseGuide.InfoBox.Text"];
                }

                return ConfigBase.Translation["SurgicalGuideAddRemoveStructuresProcessorControl.AttachmentExpander.NonStackable.InfoBox.Text"];
            }
        }

        #endregion

        /// <summary>
        /// Looked up on every use, so it is null when no "PopupToolWindow" resource is reachable
        /// from this control.
        /// </summary>
        private Style PopupToolWindowStyle => TryFindResource("PopupToolWindow") as Style;

        private ICommand _closePopupsCommand;

        public ICommand ClosePopupsCommand
        {
            // Created once on first access; RegisterHotkeys binds Escape to it.
            get { return _closePopupsCommand ?? (_closePopupsCommand = new RelayCommand(ClosePopups)); }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Order matters: the preview box is removed from its viewer and highlighting is cleared
        /// while Processor and the lists still exist. Scene events are detached next.
        /// RenderEffectSettingsChanged handlers are removed before SelectableToothPartsList is
        /// cleared so no wrapper keeps a handler to this control. The tool windows close last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_boundingBoxOfCurrentSelectedObject != null)
            {
                _boundingBoxOfCurrentSelectedObject.Viewer.RemoveObject(_boundingBoxOfCurrentSelectedObject, true);
            }

            TurnOffAllHiglightingOfSelectedObjects();

            AddRemoveEvents(false);

            AllLayerViewModelsForSelectedJaw?.Clear();

            SelectableToothPartsList?.ForEach(svo => svo.RenderEffectSettingsChanged -= OnRenderEffectSettingsChangeForSelectableViewerObject);

            SelectableToothPartsList?.Clear();

            // Closing a window runs its Closed handler, which nulls the window and control fields
            // and collapses the matching expander.
            defineLayerToolWindow?.Close();
            stackingAndAttachmentToolWindow?.Close();
        }


        /// <summary>
        /// The hosting processor view can only be found once the control is in the visual tree.
        /// Before Loaded, or when no IProcessorControl ancestor exists, the method subscribes to
        /// Loaded and retries there; the -= before += keeps a single subscription. A found parent
        /// is cast to ProcessorViewBase, so it must be one.
        /// </summary>
        private void RegisterHotkeys()
        {
            IProcessorControl processorControl = null;
            if (IsLoaded)
            {
                processorControl = this.FindParent<IProcessorControl>();
            }

            if (processorControl == null)
            {
                Loaded -= RegisterHotkeys_Loaded;
                Loaded += RegisterHotkeys_Loaded;
                return;
            }

            ((ProcessorViewBase)processorControl).RegisterHotkey(new HotkeyDefinition { Key = Key.Escape, HotkeyCommand = ClosePopupsCommand });
        }

        private void RegisterHotkeys_Loaded(object sender, RoutedEventArgs e)
        {
            RegisterHotkeys();
        }

        /// <summary>
        /// Collapsing the expanders runs their Closed handlers, which close the tool windows.
        /// </summary>
        private void ClosePopups(object obj)
        {
            SolverenExpanderPopupLayerGuides.IsExpanded = false;
            SolverenExpanderPopupAttachment.IsExpanded = false;
        }

        /// <summary>
        /// Called with the layer list's selection change. The added item is adopted only when
        /// something was also removed or nothing is selected yet, so an initial add does not
        /// override an existing selection. The rest of the steps always run: clear highlighting and
        /// attachment selection, sync ActiveGuideLayer, refresh part checkboxes, hide the preview
        /// box, update default object visibility and redraw.
        /// </summary>
        public void Layer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Processor == null || Processor.GetScene() == null || ProcessorControl == null)
            {
                return;
            }

            if (e != null && e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is LayerObjectViewModel lovm)
                {
                    if (e.RemovedItems.Count > 0 || SelectedLayerViewModel == null)
                    {
                        SelectedLayerViewModel = lovm;
                    }
                }
            }

            TurnOffAllHiglightingOfSelectedObjects();

            DeselectActiveAttachments();

            UpdateActiveGuideLayer();

            UpdateSelectableToothParts(SelectedLayerViewModel);

            ShowHideBoundingBoxPreview(false);

            ProcessorControl.UpdateVisibilityOfDefaultObjectsForWorkingJaw();
            Processor.GetScene().EnforceDrawNow();

            RaisePropertyChanged("IsLayerSelected");
        }

        /// <summary>
        /// Finds the persisted layer with the selected layer's name, ignoring case, and makes it
        /// the processor's active layer. A newly created layer has no persisted counterpart yet, so
        /// ActiveGuideLayer then keeps its previous value. Only a null selection clears it.
        /// </summary>
        private void UpdateActiveGuideLayer()
        {
            if (Processor == null)
            {
                return;
            }

            if (SelectedLayerViewModel == null)
            {
                Processor.ActiveGuideLayer = null;
                return;
            }

            List<SurgicalGuideLayerInformation> allSurgicalGuideLayerInformationForCurrentJaw = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType);
            if (allSurgicalGuideLayerInformationForCurrentJaw != null)
            {
                SurgicalGuideLayerInformation containingLayer = allSurgicalGuideLayerInformationForCurrentJaw.Find(layer => string.Equals(layer.Name, SelectedLayerViewModel.Name, StringComparison.InvariantCultureIgnoreCase));
                if (containingLayer != null)
                {
                    Processor.ActiveGuideLayer = containingLayer;
                }
            }

            RaisePropertyChanged("ActiveGuideLayer");
        }

        /// <summary>
        /// Reads the design information for the processor's CurrentWorkingJaw, not SelectedJawType.
        /// When none exists, the flag keeps its previous value. Processor is not checked here, so
        /// callers must have one.
        /// </summary>
        private void UpdateStackableGuideDesignRequested()
        {
            SurgicalGuideDesignInformation sgdi = Processor.GetJaw().SurgicalGuideData.SurgicalGuideDesignInformation.GetForJaw(Processor.CurrentWorkingJaw);

            if (sgdi != null)
            {
                StackableGuideDesignRequested = sgdi.EnableStackableGuideDesign;
            }

            RaisePropertyChanged("StackableGuideDesignRequested");
            RaisePropertyChanged("StackableGuideAttachmentsExpanderHeader");
        }

        /// <summary>
        /// Order matters: the selectable parts list is built first because
        /// PopulateAvailableLayersForSelectedJaw drops layer parts that are not in it. A layer is
        /// selected before scene events are attached, so the mouse handlers find a selection.
        /// </summary>
        public void Init()
        {
            if (Processor == null)
            {
                return;
            }

            PopulateSelectableToothPartsList();

            PopulateAvailableLayersForSelectedJaw();

            SelectNextPossibleLayer();

            AddRemoveEvents(true);

            UpdateStackableGuideDesignRequested();

            RaisePropertyChanged("IsLayerSelectedAndHasComponents");
            RaisePropertyChanged("SelectedLayerViewModel");
        }

        /// <summary>
        /// Rebuilds every view model from the processor's layers for SelectedJawType. Before
        /// copying, each persisted layer loses the parts that are not among the selectable
        /// wrappers, compared by reference, so the processor's data is changed too. Example: a
        /// layer holding parts A and B, with only A selectable, has B removed and its view model
        /// holds only A.
        /// </summary>
        private void PopulateAvailableLayersForSelectedJaw()
        {
            if (Processor == null || SelectedJawType == JawType.Unknown)
            {
                return;
            }

            AllLayerViewModelsForSelectedJaw.Clear();

            List<SurgicalGuideLayerInformation> tmpLayers = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType);
            foreach (SurgicalGuideLayerInformation layer in tmpLayers)
            {
                // clean up parts that are not included in the selectable tooth part lists
                List<ToothPart> partsToRemove = new List<ToothPart>();
                foreach (ToothPart tp in layer.GetContainedParts())
                {
                    if (!SelectableToothPartsList.Any(svo => ReferenceEquals(svo.SelectedObject, tp)))
                    {
                        partsToRemove.Add(tp);
                    }
                }

                foreach (ToothPart partToRemove in partsToRemove)
                {
                    layer.RemovePart(partToRemove);
                }

                LayerObjectViewModel lovm = new LayerObjectViewModel(layer);
                AllLayerViewModelsForSelectedJaw.Add(lovm);
            }

            RaisePropertyChanged("AllLayerViewModelsForSelectedJaw");
            RaisePropertyChanged("GuidesSummaryString");
            RaisePropertyChanged("HasLayers");
            RaisePropertyChanged("GuideGroupBoxHeaderString");
            RaisePropertyChanged("GuideGroupBoxInfoBoxString");
            RaisePropertyChanged("BaseLayer");
            RaisePropertyChanged("StackableGuideAttachmentsSummary");
            RaisePropertyChanged("StackableGuideAttachmentsExpanderHeader");
            RaisePropertyChanged("IsBaseLayerSelected");
            RaisePropertyChanged("AllStackableLayers");
            RaisePropertyChanged("SetAsBaseToggleButtonImageSource");
            RaisePropertyChanged("SetAsBaseToggleButtonString");
            RaisePropertyChanged("SetAsBaseToggleButtonToolTipString");
            RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
        }

        /// <summary>
        /// Keeps the preferred layer if it is still in the list, otherwise takes the smallest
        /// SortPriorityString, or null for an empty list. The setter may ignore the assignment
        /// during preview. The checkboxes are refreshed from whatever is selected afterwards.
        /// </summary>
        public void SelectNextPossibleLayer(LayerObjectViewModel useThisLayerIfExisting = null)
        {
            if (useThisLayerIfExisting != null && AllLayerViewModelsForSelectedJaw.Contains(useThisLayerIfExisting))
            {
                SelectedLayerViewModel = useThisLayerIfExisting;
            }
            else
            {
                SelectedLayerViewModel = AllLayerViewModelsForSelectedJaw.Count > 0 ? AllLayerViewModelsForSelectedJaw.MinBy(layer => layer.SortPriorityString) : null;
            }

            UpdateSelectableToothParts(SelectedLayerViewModel);
        }

        /// <summary>
        /// Appends the smallest non-negative counter whose result no existing name matches,
        /// ignoring case. Example: with base "B" and layers "B0" and "b1", the loop tests 0 and 1
        /// and returns "B2". Without a processor it returns an empty string.
        /// </summary>
        private string GetDefaultLayerName()
        {
            if (Processor == null)
            {
                return string.Empty;
            }

            string baseString = Processor.DefaultLayerName;

            int counter = 0;
            bool exists = AllLayerViewModelsForSelectedJaw.FirstOrDefault(layer => string.Equals(layer.Name, baseString + counter, StringComparison.InvariantCultureIgnoreCase)) != null;
            while (exists)
            {
                counter++;
                exists = AllLayerViewModelsForSelectedJaw.FirstOrDefault(layer => string.Equals(layer.Name, baseString + counter, StringComparison.InvariantCultureIgnoreCase)) != null;
            }

            baseString += counter;

            return baseString;
        }

        /// <summary>
        /// The new layer exists only in memory, with no parts and no base or stackable flag. It is
        /// persisted once it has parts and MakeAllLayersPersistentIfNecessary runs.
        /// </summary>
        private LayerObjectViewModel CreateLayerObjectViewModel()
        {
            LayerObjectViewModel newLayerVM = new LayerObjectViewModel();
            // create new layer and add it to AllLayerViewModelsForCurrentJaw

            newLayerVM.Name = GetDefaultLayerName();
            newLayerVM.JawType = SelectedJawType;

            AllLayerViewModelsForSelectedJaw.Add(newLayerVM);

            RaisePropertyChanged("GuidesSummaryString");
            RaisePropertyChanged("HasLayers");
            RaisePropertyChanged("BaseLayer");
            RaisePropertyChanged("GuideGroupBoxHeaderString");
            RaisePropertyChanged("GuideGroupBoxInfoBoxString");
            RaisePropertyChanged("StackableGuideAttachmentsSummary");

            return newLayerVM;
        }

        /// <summary>
        /// Breaks into an attached debugger when called without a processor or model. The new layer
        /// copies name, jaw, parts and both flags, but not MasterGuideWasUnsetAsBaseLayer. If the
        /// model is the selected layer, ActiveGuideLayer is refreshed because the layer can now be
        /// found by name.
        /// </summary>
        private void MakePersistentLayerFromViewModel(LayerObjectViewModel model)
        {
            if (Processor == null || model == null)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                return;
            }

            SurgicalGuideLayerInformation layer = new SurgicalGuideLayerInformation();
            layer.Name = model.Name;
            layer.JawType = model.JawType;
            layer.SetContainedParts(model.Parts);
            layer.IsBaseLayer = model.IsBaseLayer;
            layer.IsUsedAsStackableLayer = model.IsUsedAsStackableLayer;

            Processor.AddSurgicalGuideLayer(layer);

            if (ReferenceEquals(model, SelectedLayerViewModel))
            {
                UpdateActiveGuideLayer();
            }
        }

        /// <summary>
        /// Wraps each selectable part of the processor's CurrentWorkingJaw, highlights selection by
        /// colour, and hooks its render-effect events. The list is sorted by DisplayName and
        /// refilled in place so bindings keep their instance. Listeners are told that the scene
        /// needs a visual update.
        /// </summary>
        private void PopulateSelectableToothPartsList()
        {
            if (Processor == null || ProcessorControl == null || SelectableToothPartsList == null)
            {
                return;
            }

            List<SelectableViewerObject> svos = new List<SelectableViewerObject>();
            foreach (ToothPart tp in Processor.GetSelectableToothPartsForGuideLayer(Processor.CurrentWorkingJaw))
            {
                SelectableViewerObject svo = new SelectableViewerObject(tp);
                svo.HighlightMode = SelectableViewerObject.HighlightModeForSelectedObject.ByDifferentColor;

                svo.RenderEffectSettingsChanged -= OnRenderEffectSettingsChangeForSelectableViewerObject;
                svo.RenderEffectSettingsChanged += OnRenderEffectSettingsChangeForSelectableViewerObject;

                svos.Add(svo);
            }

            // sorting needed for better Usability
            svos.Sort((svo1, svo2) => (svo1 != null && svo2 != null) ? svo1.DisplayName.CompareTo(svo2.DisplayName) : 0);
            SelectableToothPartsList.Clear();
            foreach (SelectableViewerObject svo in svos)
            {
                SelectableToothPartsList.Add(svo);
            }
            OnSceneVisualizationUpdateRequired();
        }

        /// <summary>
        /// For each wrapper, checked and highlighted means the part is in model.Parts, and by
        /// default only checked parts are visible. While the attachment expander is open and the
        /// active base guide is visible, tooth parts whose type that base guide contains stay
        /// visible even when unchecked. Example: an unchecked part whose type the visible base
        /// contains stays shown.
        /// </summary>
        public void UpdateSelectableToothParts(LayerObjectViewModel model)
        {
            if (model == null || ProcessorControl == null || ProcessorControl.GetScene() == null)
            {
                return;
            }

            bool currentBaseLayerTransparent = ProcessorControl.IsAttachmentExpanded && ProcessorControl.ActiveBaseGuideLayer?.IsVisible == true;

            foreach (SelectableViewerObject svo in SelectableToothPartsList)
            {
                var part = model.Parts.Find(
                                            part => Equals(part, svo.SelectedObject));

                svo.IsSelected = part != null;

                svo.HighlightSelectedObject(svo.IsSelected);

                // Check if the base layer that is being displayed for the current applied attachment is also applied 
                // show it anyway
                bool isVisible = svo.IsSelected;
                if (currentBaseLayerTransparent && svo.IsToothPart)
                {
                    if (ProcessorControl.ActiveBaseGuideLayer.ContainsThisPartType(((ToothPart)svo.SelectedObject).PartType))
                    {
                        isVisible = true;
                    }
                }

                svo.Visible = isVisible;
            }
        }

        /// <summary>
        /// On the first call with an object, the box is created in that object's viewer. Each later
        /// call with an object moves the box to that object's bounding box. A call without an
        /// object only toggles visibility, and does nothing before the box exists.
        /// </summary>
        private void ShowHideBoundingBoxPreview(bool show, ViewerObject voToShow = null)
        {
            if (_boundingBoxOfCurrentSelectedObject == null && voToShow != null)
            {
                _boundingBoxOfCurrentSelectedObject = new BoxObject(voToShow.Viewer);
                // The preview box is excluded from serialization and drawn as a wireframe in the
                // preview highlight colour.
                _boundingBoxOfCurrentSelectedObject.SerializationDisabled = true;
                _boundingBoxOfCurrentSelectedObject.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SelectedObjectHighlightingColorPreview"));
                _boundingBoxOfCurrentSelectedObject.Wireframe = true;
                _boundingBoxOfCurrentSelectedObject.LineThickness = 2;
                _boundingBoxOfCurrentSelectedObject.DrawStyle3D = DrawStyle3D.Surface;
                _boundingBoxOfCurrentSelectedObject.RenderDepthOffset = 0.01;

                voToShow.Viewer.AddObject(_boundingBoxOfCurrentSelectedObject);
            }

            if (voToShow != null)
            {
                _boundingBoxOfCurrentSelectedObject.Box = voToShow.BoundingBox;
            }

            if (_boundingBoxOfCurrentSelectedObject != null)
            {
                _boundingBoxOfCurrentSelectedObject.Visible = show;
            }
        }

        /// <summary>
        /// Hides the preview box for the item selected in the define-layer list and removes
        /// highlighting from all wrappers. IsSelected and visibility are not changed.
        /// </summary>
        private void TurnOffAllHiglightingOfSelectedObjects()
        {
            if (Processor == null || Processor.GetScene() == null)
            {
                return;
            }

            SelectableViewerObject svo = surgicalGuideDefineLayerControl?.selectablePartsList?.SelectedItem as SelectableViewerObject;
            if (svo != null)
            {
                ShowHideBoundingBoxPreview(false, svo.SelectedObject);
            }
            
            SelectableToothPartsList?.ForEach(s => s.HighlightSelectedObject(false));
        }

        /// <summary>
        /// Two passes. The first goes over the view models: a matched persisted layer is updated,
        /// or removed when the view model has no parts; an unmatched view model with parts becomes
        /// a new persisted layer; an unmatched empty one stays in memory only. The second pass
        /// removes persisted layers whose name no view model has.
        /// </summary>
        private void MakeAllLayersPersistentIfNecessary()
        {
            if (Processor == null)
            {
                return;
            }

            List<SurgicalGuideLayerInformation> tmpLayerInformation = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType);
            foreach (LayerObjectViewModel lovm in AllLayerViewModelsForSelectedJaw)
            {
                SurgicalGuideLayerInformation persistenceLayerInformation = tmpLayerInformation.Find(layer => string.Equals(layer.Name, lovm.Name, StringComparison.InvariantCultureIgnoreCase));

                if (persistenceLayerInformation != null)
                {
                    if (lovm.Parts.Count == 0)
                    {
                        Processor.RemoveSurgicalGuideLayer(persistenceLayerInformation);
                    }
                    else
                    {
                        persistenceLayerInformation.SetContainedParts(lovm.Parts);
                        persistenceLayerInformation.Name = lovm.Name;
                        persistenceLayerInformation.IsBaseLayer = lovm.IsBaseLayer;
                        persistenceLayerInformation.IsUsedAsStackableLayer = lovm.IsUsedAsStackableLayer;
                    }
                }
                else
                {
                    if (lovm.Parts.Count > 0)
                    {
                        MakePersistentLayerFromViewModel(lovm);
                    }
                }
            }

            // now remove all the layers that are no longer needes
            tmpLayerInformation = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType);
            foreach (SurgicalGuideLayerInformation sgli in tmpLayerInformation)
            {
                if (AllLayerViewModelsForSelectedJaw.FirstOrDefault(lovm => string.Equals(lovm.Name, sgli.Name, StringComparison.InvariantCultureIgnoreCase)) == null)
                {
                    Processor.RemoveSurgicalGuideLayer(sgli);
                }
            }
        }

        /// <summary>
        /// Re-attaches the scene events and re-selects, keeping the current layer if it still
        /// exists.
        /// </summary>
        public void Activate()
        {
            AddRemoveEvents(true);
            SelectNextPossibleLayer(SelectedLayerViewModel);
        }

        /// <summary>
        /// Persists before detaching events, so the processor holds every edit made while active.
        /// </summary>
        public void Deactivate()
        {
            TurnOffAllHiglightingOfSelectedObjects();

            MakeAllLayersPersistentIfNecessary();

            AddRemoveEvents(false);
        }

        /// <summary>
        /// Collapsing the attachment expander runs SolverenExpanderPopupAttachment_Closed, which
        /// closes the tool window.
        /// </summary>
        public void DeactivateAttachmentControl()
        {
            if (surgicalGuideStackingAndAttachmentControl == null)
            {
                return;
            }

            surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.Deactivate();


            SolverenExpanderPopupAttachment.IsExpanded = false;
        }

        /// <summary>
        /// Clears only the checkbox state; the layer's Parts list and part visibility are left as
        /// they are.
        /// </summary>
        private void ResetSelectableToothPartsList()
        {
            if (Processor == null)
            {
                return;
            }

            foreach (SelectableViewerObject svo in SelectableToothPartsList)
            {
                svo.IsSelected = false;
            }

            TurnOffAllHiglightingOfSelectedObjects();
        }

        /// <summary>
        /// Handlers are always removed first, so repeated calls with true (Init and Activate both
        /// make one) never attach them twice. Processor.GetScene() must be non-null.
        /// </summary>
        public void AddRemoveEvents(bool trueAddFalseRemove)
        {
            if (Processor == null)
            {
                return;
            }

            Processor.GetScene().OnMouseMoveOverObject -= Scene_OnMouseMoveOverObject;
            Processor.GetScene().OnMouseLeaveObject -= Scene_OnMouseLeaveObject;
            Processor.GetScene().OnMouseDownObject -= Scene_OnMouseDownObject;

            if (trueAddFalseRemove)
            {
                Processor.GetScene().OnMouseMoveOverObject += Scene_OnMouseMoveOverObject;
                Processor.GetScene().OnMouseLeaveObject += Scene_OnMouseLeaveObject;
                Processor.GetScene().OnMouseDownObject += Scene_OnMouseDownObject;
            }
        }

        public bool IsPartContainedInSelectableToothPartsList(ToothPart tp)
        {
            return GetSelectableViewerObjectByPart(tp) != null;
        }

        public SelectableViewerObject GetSelectableViewerObjectByPart(ToothPart tp)
        {
            if (tp == null || SelectableToothPartsList == null)
            {
                return null;
            }

            // Matches on the wrapper's Part with Equals; returns null for a null part or list.
            return SelectableToothPartsList.FirstOrDefault(svo => Equals(svo.Part, tp));
        }

        /// <summary>
        /// Copies the view model's base and stackable flags to the persisted layer of the same name
        /// and gives its model base, if any, the persisted layer's LayerType read after the flags
        /// are copied. A stacked layer loses its FullJaw parts, while an unstacked layer has its
        /// parts restored by the processor. The view model's parts are then reloaded so they match
        /// the processor.
        /// </summary>
        private void UpdateStackingInformationInPersistenceLayersIfNecessary(LayerObjectViewModel lovm)
        {
            if (Processor == null || ProcessorControl == null || lovm == null)
            {
                return;
            }

            // save layer stacking information in the persistent layers
            List<SurgicalGuideLayerInformation> tmpLayers = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType);
            SurgicalGuideLayerInformation persistenceLayer = tmpLayers.Find(layer => string.Equals(layer.Name, lovm.Name, StringComparison.InvariantCultureIgnoreCase));

            if (persistenceLayer != null)
            {
                persistenceLayer.IsBaseLayer = lovm.IsBaseLayer;
                persistenceLayer.IsUsedAsStackableLayer = lovm.IsUsedAsStackableLayer;

                // Only layers that already have a model base in the processor's map are updated.
                if (Processor.SurgicalGuideLayersToModelBases.ContainsKey(persistenceLayer))
                {
                    Processor.SurgicalGuideLayersToModelBases[persistenceLayer].SetLayerType(persistenceLayer.LayerType);
                }

                if (persistenceLayer.IsUsedAsStackableLayer && persistenceLayer.ContainsThisPartType(ToothPartType.FullJaw))
                {
                    Processor.RemovePartsFromStackedLayerAndUpdateModelBase(persistenceLayer, new List<ToothPartType> { ToothPartType.FullJaw });
                }
                else if (!persistenceLayer.IsUsedAsStackableLayer)
                {
                    Processor.RestorePartsOfUnstackedLayerAndUpdateModelBase(persistenceLayer);
                }

                lovm.UpdateParts(persistenceLayer.GetContainedParts());
            }

            if (ReferenceEquals(BaseLayer, lovm) && !lovm.IsBaseLayer)
            {
                AllLayerViewModelsForSelectedJaw.ForEach(layer =>
                {
                    layer.IsUsedAsStackableLayer = false;
                });

                tmpLayers.ForEach(layer =>
                {
                    Processor.RestorePartsOfUnstackedLayerAndUpdateModelBase(layer);
                    lovm = AllLayerViewModelsForSelectedJaw.FirstOrDefault(l => string.Equals(l.Name, layer.Name, StringComparison.InvariantCultureIgnoreCase));

                    if (lovm != null)
                    {
                        lovm.UpdateParts(layer.GetContainedParts());
                    }

                    layer.IsBaseLayer = false;
                    layer.IsUsedAsStackableLayer = false;

                    if (Processor.SurgicalGuideLayersToModelBases.ContainsKey(layer))
                    {
                        Processor.SurgicalGuideLayersToModelBases[layer].SetLayerType(layer.LayerType);
                    }
                });
            }

            // The checkboxes follow the reloaded parts of the layer.
            UpdateSelectableToothParts(lovm);

            RaisePropertyChanged("AllLayerViewModelsForSelectedJaw");
            RaisePropertyChanged("AllStackableLayers");
            RaisePropertyChanged("StackableGuideAttachmentsExpanderHeader");
        }

        /// <summary>
        /// Clears both the selected model attachment and the selected text attachment in the
        /// attachment control. It does nothing while the stacking-and-attachment window is closed.
        /// </summary>
        private void DeselectActiveAttachments()
        {
            if (surgicalGuideStackingAndAttachmentControl == null || surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander == null)
            {
                return;
            }

            if (surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.SelectedModelAttachment != null)
            {
                surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.SelectedModelAttachment = null;
            }

            if (surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.textAttachmentControl != null)
            {
                surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.textAttachmentControl.SelectedTextAttachment = null;
            }
        }

        /// <summary>
        /// Returns the first layer whose name matches, ignoring case; null or empty input gives
        /// null.
        /// </summary>
        public LayerObjectViewModel GetLayerViewModelByName(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return null;
            }

            foreach (LayerObjectViewModel lovm in AllLayerViewModelsForSelectedJaw)
            {
                if (lovm.Name.Equals(layerName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return lovm;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies to every selectable part. An existing backup is replaced by the current settings
        /// when turning on with an effect other than "None", or when turning off with "None"
        /// current. IsSollaDorEnabled is then set for every part.
        /// </summary>
        public void UpdateRenderEffectsOfSelectableToothParts(bool trueOnFalseOff)
        {
            SelectableToothPartsList.ForEach(svo =>
            {
                if (svo.RenderEffectSettingsBackup != null)
                {
                    // Override existing Backup if new rendering effect (not "None") is requested
                    if (trueOnFalseOff && !string.Equals(RenderEffectSettingsHelper.GetRenderEffectSettings(svo.Part).RenderEffectName, "None", StringComparison.InvariantCultureIgnoreCase) ||
                        // Override existing backup if backup existed but none ("None") wants to be applied
                        !trueOnFalseOff && string.Equals(RenderEffectSettingsHelper.GetRenderEffectSettings(svo.Part).RenderEffectName, "None", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // But keep the very first existing backup
                        svo.RenderEffectSettingsBackup = RenderEffectSettingsHelper.GetRenderEffectSettings(svo.Part);
                    }
                }

                // Enable SollaDor for certain Selectable Tooth Parts
                // unconditional of failing of Backup condition above
                svo.IsSollaDorEnabled = trueOnFalseOff;
            });
        }

        /// <summary>
        /// With true, the part's current render-effect settings become the backup and overwrite any
        /// earlier one. With false, an existing backup is applied back and then cleared, so a
        /// second restore does nothing.
        /// </summary>
        public void OnRenderEffectSettingsChangeForSelectableViewerObject(SelectableViewerObject svo, bool trueStoreBackupFalseRestoreBackup)
        {
            if (svo == null || svo.Part == null)
            {
                return;
            }

            if (trueStoreBackupFalseRestoreBackup)
            {
                svo.RenderEffectSettingsBackup = RenderEffectSettingsHelper.GetRenderEffectSettings(svo.Part);
            }
            else
            {
                if (svo.RenderEffectSettingsBackup != null)
                {
                    RenderEffectSettingsHelper.SetRenderEffectSettings(svo.Part, svo.RenderEffectSettingsBackup, true);
                    svo.RenderEffectSettingsBackup = null;
                }
            }
        }

        #region UI

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Needs implant planning data on the jaw; otherwise the control stays uninitialised. After
        /// Init, listeners receive the selected layer.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.GetJaw()?.ImplantPlanningData == null)
            {
                return;
            }

            Init();

            OnLayerPropertiesHaveChanged();
        }

        /// <summary>
        /// Opening the attachment expander on load runs SolverenExpanderAttachment_Expanded, which
        /// creates the attachment window.
        /// </summary>
        private void SolverenExpanderPopupAttachment_Loaded(object sender, RoutedEventArgs e)
        {
            SolverenExpanderPopupAttachment.IsExpanded = true;
        }

        /// <summary>
        /// Creates and selects an empty layer, then unchecks all parts since the new layer holds
        /// none. ActiveGuideLayer does not change because the new layer is not persisted yet.
        /// </summary>
        public void CreateNewLayerButton_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
            {
                return;
            }

            LayerObjectViewModel vm = CreateLayerObjectViewModel();
            SelectedLayerViewModel = vm;

            ResetSelectableToothPartsList();
            TurnOffAllHiglightingOfSelectedObjects();

            UpdateActiveGuideLayer();

            OnLayerPropertiesHaveChanged();
        }

        /// <summary>
        /// The clicked button's DataContext is the row's layer. A persisted material guide layer
        /// with connector attachments needs confirmation first. The processor then removes the
        /// persisted layer and its attachments, and the view model is removed even without a
        /// persisted counterpart. Deleting the selected layer moves the selection to the first
        /// remaining layer, or clears the checkboxes when none is left.
        /// </summary>
        public void DeleteLayerFromTheList_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null)
            {
                return;
            }

            if (e.OriginalSource is Button targetButton)
            {
                LayerObjectViewModel layerInListToBeDeleted = targetButton.DataContext as LayerObjectViewModel;
                if (layerInListToBeDeleted != null)
                {
                    SurgicalGuideLayerInformation correspondingLayer = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType)
                                                                                .Find(layer => string.Equals(layer.Name, layerInListToBeDeleted.Name, StringComparison.InvariantCultureIgnoreCase));

                    if (correspondingLayer != null)
                    {
                      
                        if (correspondingLayer.LayerType == Layer.MaterialGuide && Processor.HasLayerAnyConnectorAttachments(correspondingLayer))
                        {
                            List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();

                            MultiMessageBoxItemData youCanUseAsAnAllJawGuide = new MultiMessageBoxItemData(
                                                                                                           ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Delete"],
                                                                                                           ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Delete.Description"],
                                                                                                           ConfigBase.Icon["AcceptIcon"]);

                            MultiMessageBoxItemData cancel = new MultiMessageBoxItemData(
                                                                                         ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Cancel"],
                                                                                         ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Cancel.Description"],
                                                                                         ConfigBase.Icon["Cancel.Icon"]);

                            items.Add(youCanUseAsAnAllJawGuide);
                            items.Add(cancel);
                            int decision = MultiMessageBoxMoveable.Show(ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Caption"],
                                                                        ConfigBase.Translation["SurgicalGuideLayerCreatorControl.DeleteBaseLayer.Description"],
                                                                        ProcessorControl.DentalCADWindow,
                                                                        items,
                                                                        MessageBoxImage.Warning);

                            // Items were added as delete then cancel, so index 1 is cancel and
                            // aborts the deletion.
                            if (decision == 1)
                            {
                                return;
                            }

                        }

                        Processor.RemoveLayerAndItsAttachments(correspondingLayer);

                        // Removing the base layer leaves stacking without its base, so every layer
                        // loses its stackable flag.
                        if (layerInListToBeDeleted.IsBaseLayer == true)
                        {
                            // Because a multi stack layer is always bound to base layer we can't initialize a new stack MGU even it becomes a base layer again
                            foreach (LayerObjectViewModel item in AllLayerViewModelsForSelectedJaw)
                            {
                                item.IsUsedAsStackableLayer = false;
                            }
                        }
                    }

                    AllLayerViewModelsForSelectedJaw.Remove(layerInListToBeDeleted);

                    if (ReferenceEquals(layerInListToBeDeleted, SelectedLayerViewModel))
                    {
                        LayerObjectViewModel baseLayer = AllLayerViewModelsForSelectedJaw.FirstOrDefault(item => !ReferenceEquals(item, layerInListToBeDeleted));
                        SelectNextPossibleLayer(baseLayer);

                        if (baseLayer != null)
                        {
                            UpdateSelectableToothParts(baseLayer);
                        }
                        else
                        {
                            ResetSelectableToothPartsList();
                        }
                    }

                    OnLayerPropertiesHaveChanged();

                    RaisePropertyChanged("IsLayerSelected");
                    RaisePropertyChanged("GuidesSummaryString");
                    RaisePropertyChanged("HasLayers");
                    RaisePropertyChanged("BaseLayer");
                    RaisePropertyChanged("GuideGroupBoxHeaderString");
                    RaisePropertyChanged("GuideGroupBoxInfoBoxString");
                    RaisePropertyChanged("StackableGuideAttachmentsSummary");
                }
            }
        }

        private void OnLayerPropertiesHaveChanged()
        {
            LayerPropertiesHaveChanged?.Invoke(SelectedLayerViewModel);
        }

        /// <summary>
        /// The sender is the checkbox of a part row. The part's visibility is saved, then the part
        /// is forced visible, boxed and redrawn so it can be seen while hovered.
        /// </summary>
        public void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                if (cb.DataContext is SelectableViewerObject svo)
                {
                    _hoveredPartWasVisibleBeforeShowing = svo.Visible;

                    svo.Visible = true;
                    ShowHideBoundingBoxPreview(true, svo.SelectedObject);
                    svo.SelectedObject.Viewer.EnforceDrawSoon();
                }
            }
        }

        /// <summary>
        /// Visible afterwards when checked, or when it was visible before hovering.
        /// </summary>
        public void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                if (cb.DataContext is SelectableViewerObject svo)
                {
                    // Make part visible or not when we browse and hover the tooth part list
                    // Keep it visible if it was visible before - useful when jaw is small and overlaps the tooth parts
                    svo.Visible = svo.IsSelected || _hoveredPartWasVisibleBeforeShowing;

                    ShowHideBoundingBoxPreview(false, svo.SelectedObject);
                }
            }
        }

        /// <summary>
        /// Handles both checking and unchecking by reading svo.IsSelected, not the event type. A
        /// checked part is added once to the selected layer; an unchecked part is removed,
        /// unhighlighted and made visible. The change stays in the view model until the next
        /// persist.
        /// </summary>
        public void SelectablePart_UnChecked(object sender, RoutedEventArgs e)
        {
            if (SelectedLayerViewModel == null)
            {
                return;
            }

            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                if (cb.DataContext is SelectableViewerObject svo)
                {
                    if (svo.Part != null)
                    {
                        if (svo.IsSelected)
                        {
                            if (!SelectedLayerViewModel.Parts.Contains(svo.Part))
                            {
                                SelectedLayerViewModel.Parts.Add(svo.Part);
                            }

                            svo.HighlightSelectedObject(true);
                        }
                        else
                        {
                            SelectedLayerViewModel.Parts.Remove(svo.Part);
                            svo.HighlightSelectedObject(false);

                            // default visibility when deselecting a tooth part
                            svo.Visible = true;
                            // With this reset, the following MouseLeave computes false or false,
                            // so the unchecked part is hidden again.
                            _hoveredPartWasVisibleBeforeShowing = false;
                        }

                        ShowHideBoundingBoxPreview(true, svo.SelectedObject);
                        OnLayerPropertiesHaveChanged();

                        RaisePropertyChanged("IsLayerSelectedAndHasComponents");
                    }
                }
            }
        }

        /// <summary>
        /// A left click on a tooth part in the scene toggles its wrapper's checkbox and selects
        /// that row in the define-layer list. The event is marked so later handlers ignore it.
        /// Nothing happens without a selected layer or with the define-layer window closed.
        /// </summary>
        private void Scene_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (SelectedLayerViewModel == null || argsMayBeNull == null || argsMayBeNull.IgnoreFurtherEvents || argsMayBeNull.ViewerObject == null || Processor == null)
            {
                return;
            }

            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            if (surgicalGuideDefineLayerControl == null || surgicalGuideDefineLayerControl.selectablePartsList == null)
            {
                return;
            }

            // Uses the first part among all objects under the cursor, not only the event's own
            // object.
            ObjectPartInfo opInfo = ImplantPlanningHelper.GetFirstPartInList(argsMayBeNull.ViewerObject.Viewer.ObjectsUnderCursor);
            if (opInfo != null)
            {
                var vo = opInfo.ViewerObject;
                if (vo is ToothPart tp)
                {
                    SelectableViewerObject svo = SelectableToothPartsList.FirstOrDefault(s => Equals(s.SelectedObject, tp));
                    if (svo != null && surgicalGuideDefineLayerControl != null)
                    {
                        svo.IsSelected = !svo.IsSelected;
                        surgicalGuideDefineLayerControl.selectablePartsList.SelectedItem = svo;

                        argsMayBeNull.IgnoreFurtherEvents = true;
                    }
                }
            }
        }

        /// <summary>
        /// Hovering a part in the scene shows its box and selects its row in the define-layer list;
        /// the row is only reassigned when it differs.
        /// </summary>
        private void Scene_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (SelectedLayerViewModel == null || argsMayBeNull == null || argsMayBeNull.IgnoreFurtherEvents || argsMayBeNull.ViewerObject == null || Processor == null)
            {
                return;
            }

            if (surgicalGuideDefineLayerControl == null || surgicalGuideDefineLayerControl.selectablePartsList == null)
            {
                return;
            }

            ObjectPartInfo opInfo = ImplantPlanningHelper.GetFirstPartInList(argsMayBeNull.ViewerObject.Viewer.ObjectsUnderCursor);
            if (opInfo != null)
            {
                var vo = opInfo.ViewerObject;
                if (vo is ToothPart tp)
                {
                    SelectableViewerObject svo = SelectableToothPartsList.FirstOrDefault(s => Equals(s.SelectedObject, tp));
                    if (svo != null && surgicalGuideDefineLayerControl != null)
                    {
                        ShowHideBoundingBoxPreview(true, svo.SelectedObject);

                        if (!ReferenceEquals(svo, surgicalGuideDefineLayerControl.selectablePartsList.SelectedItem))
                        {
                            surgicalGuideDefineLayerControl.selectablePartsList.SelectedItem = svo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the event's own object, not the objects under the cursor, and only hides the box.
        /// </summary>
        private void Scene_OnMouseLeaveObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (SelectedLayerViewModel == null || argsMayBeNull == null || argsMayBeNull.IgnoreFurtherEvents || argsMayBeNull.ViewerObject == null || Processor == null)
            {
                return;
            }

            ViewerObject vo = argsMayBeNull.ViewerObject;
            if (vo is ToothPart tp)
            {
                SelectableViewerObject svo = SelectableToothPartsList.FirstOrDefault(s => Equals(s.SelectedObject, tp));
                if (svo != null)
                {
                    ShowHideBoundingBoxPreview(false, svo.SelectedObject);
                }
            }
        }

        /// <summary>
        /// Renames the selected layer from the combo box text on every key release; empty text
        /// gives an empty name. The persisted layer follows only at the next persist.
        /// </summary>
        private void LayerSelection_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (SelectedLayerViewModel == null)
            {
                return;
            }

            SelectedLayerViewModel.Name = allLayersComboBox.Text;
        }

        /// <summary>
        /// Does nothing when a base layer already exists or the attachment window is closed.
        /// Otherwise the selected layer becomes base, the persisted layer and its model base are
        /// updated, the dependent texts and icons refresh, and the attachment libraries are
        /// reloaded.
        /// </summary>
        public void UseAsBaseLayerSwitcher_Checked(object sender, RoutedEventArgs e)
        {
            if (SelectedLayerViewModel == null || AllLayerViewModelsForSelectedJaw == null || AllLayerViewModelsForSelectedJaw.Count == 0 || Processor == null || surgicalGuideStackingAndAttachmentControl == null || BaseLayer != null)
            {
                return;
            }

            SelectedLayerViewModel.IsBaseLayer = true;

            // update visuals of attachment control
            UpdateStackingInformationInPersistenceLayersIfNecessary(SelectedLayerViewModel);

            RaisePropertyChanged("BaseLayer");
            RaisePropertyChanged("StackableGuideAttachmentsSummary");
            RaisePropertyChanged("SetAsBaseToggleButtonImageSource");
            RaisePropertyChanged("SetAsBaseToggleButtonString");
            RaisePropertyChanged("SetAsBaseToggleButtonToolTipString");
            RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
            RaisePropertyChanged("GuidesSummaryString");

            surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.PopulateAttachmentLibraries();
        }

        /// <summary>
        /// Works on the persisted base layer of the jaw. If it has connector attachments, the user
        /// chooses: index 0 removes all connector attachments of the working jaw and continues; any
        /// other answer re-checks the toggle and stops. Then the base flag is cleared and every
        /// layer loses its stackable flag, each synced to its persisted layer.
        /// </summary>
        public void UseAsBaseLayerSwitcher_Unchecked(object sender, RoutedEventArgs e)
        {
            if (AllLayerViewModelsForSelectedJaw == null || AllLayerViewModelsForSelectedJaw.Count == 0 || Processor == null || BaseLayer == null || surgicalGuideStackingAndAttachmentControl == null)
            {
                return;
            }

            SurgicalGuideLayerInformation baseLayerInformation = Processor.GetAllSurgicalGuideLayerInformation(SelectedJawType)?.Find(layer => layer.IsBaseLayer);
            if (baseLayerInformation == null)
            {
                return;
            }

            if (Processor.HasLayerAnyConnectorAttachments(baseLayerInformation))
            {
                List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();

                MultiMessageBoxItemData deleteConnectedAttachments = new MultiMessageBoxItemData(
                                                                                                 ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.TurnOffBaseLayer"],
                                                                                                 ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.TurnOffBaseLayer.Description"],
                                                                                                 ConfigBase.Icon["AcceptIcon"]);

                MultiMessageBoxItemData cancelUnsettingBase = new MultiMessageBoxItemData(
                                                                                          ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.Cancel"],
                                                                                          ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.Cancel.Description"],
                                                                                          ConfigBase.Icon["Cancel.Icon"]);

                items.Add(deleteConnectedAttachments);
                items.Add(cancelUnsettingBase);
                int decision = MultiMessageBoxMoveable.Show(ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.Caption"],
                                                            ConfigBase.Translation["SurgicalGuideLayerCreatorControl.BaseLayer.TurnOff.Description"],
                                                            ProcessorControl.DentalCADWindow,
                                                            items,
                                                            MessageBoxImage.Question);

                // first element means delete connector attachments
                if (decision == 0)
                {
                    Processor.RemoveAllConnectorAttachments(Processor.CurrentWorkingJaw);
                }
                else
                {
                    if (surgicalGuideStackingAndAttachmentControl != null)
                    {
                        // BaseLayer is still set at this point, so a Checked handler like
                        // UseAsBaseLayerSwitcher_Checked would return at its BaseLayer guard.
                        surgicalGuideStackingAndAttachmentControl.SetAsBaseToggleButton.IsChecked = true;
                        return;
                    }
                }
            }

            // Only a layer that has been base before is marked as unset. That marker stops
            // SolverenExpanderAttachment_Expanded from making it base again automatically.
            if (BaseLayer.MasterGuideWasInitiallySetAsBaseLayerIfRequested)
            {
                BaseLayer.MasterGuideWasUnsetAsBaseLayer = true;

                baseLayerInformation.MasterGuideWasUnsetAsBaseLayer = true;
            }

            BaseLayer.IsBaseLayer = false;

            // set for all layers that the IsStackableLayer property is false, because we removed the base layer, and this means 
            // that there are no more stackable layers available
            // otherwise they are considered stackable but dont have any attachment, this will result in a runtime scan error
            foreach (LayerObjectViewModel lovm in AllLayerViewModelsForSelectedJaw)
            {
                lovm.IsUsedAsStackableLayer = false;

                UpdateStackingInformationInPersistenceLayersIfNecessary(lovm);
            }

            surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.PopulateAttachmentLibraries();

            RaisePropertyChanged("BaseLayer");
            RaisePropertyChanged("StackableGuideAttachmentsSummary");
            RaisePropertyChanged("SetAsBaseToggleButtonImageSource");
            RaisePropertyChanged("SetAsBaseToggleButtonString");
            RaisePropertyChanged("SetAsBaseToggleButtonToolTipString");
            RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
            RaisePropertyChanged("GuidesSummaryString");
        }

        private void OnSceneVisualizationUpdateRequired()
        {
            if (SceneVisualizationUpdateRequired != null)
            {
                SceneVisualizationUpdateRequired();
            }
        }

        /// <summary>
        /// The routed event is raised first so containers react before the window opens. A window
        /// is only built under a DentalCADWindow main window and only when none exists. Its
        /// position follows the host window's moves, and after Show it is placed as a sticky child
        /// window. The bridge adorner is added on every expand.
        /// </summary>
        private void SolverenExpanderPopupLayerGuides_Expanded(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SolverenExpanderLayerGuideExpandedEvent, sender));

            DeselectActiveAttachments();

            AttachmentExpanderPopupStaysOpen = false;

            if (Application.Current?.MainWindow is DentalCADWindow)
            {
                if (defineLayerToolWindow == null)
                {
                    const AnchorPositon anchor = AnchorPositon.Flexible;

                    surgicalGuideDefineLayerControl = new SurgicalGuideDefineLayerControl(this);

                    defineLayerToolWindow = DentalHelperLib.Util.SatelliteWindowFactory.Create(
                                                                                               Window.GetWindow(this),
                                                                                               surgicalGuideDefineLayerControl,
                                                                                               style: PopupToolWindowStyle,
                                                                                               targetAnchorPosition: anchor);
                    defineLayerToolWindow.Closed -= DefineLayerToolWindow_OnClosed;
                    defineLayerToolWindow.Closed += DefineLayerToolWindow_OnClosed;

                    Window activeDentalWindow = Window.GetWindow(this);
                    if (activeDentalWindow != null)
                    {
                        activeDentalWindow.LocationChanged -= ToolWindow_OnLocationChanged;
                        activeDentalWindow.LocationChanged += ToolWindow_OnLocationChanged;
                    }

                    defineLayerToolWindow.ResizeMode = ResizeMode.NoResize;
                    defineLayerToolWindow.SizeToContent = SizeToContent.WidthAndHeight;

                    defineLayerToolWindow.DockingAllowed = true;

                    defineLayerToolWindow.ContentRendered -= ToolWindow_OnContentRendered;
                    defineLayerToolWindow.ContentRendered += ToolWindow_OnContentRendered;
                    defineLayerToolWindow.UpdateAnchorFromWindowPosition();

                    defineLayerToolWindow.XOffset = -25;

                    defineLayerToolWindow.Show();

                    // Called directly so the new window gets its anchor and bridge adorner right
                    // away.
                    ToolWindow_OnLocationChanged(null, null);

                    RaisePropertyChanged("AllLayerViewModelsForSelectedJaw");
                    RaisePropertyChanged("SelectedLayerViewModel");
                    RaisePropertyChanged("SelectableToothPartsList");
                }
            }

            AddBridgeAdorner(defineLayerToolWindow, solverenExpanderPopupGuides);

            RaisePropertyChanged("AttachmentExpanderPopupStaysOpen");
        }

        /// <summary>
        /// Detaches the control and nulls the fields so the next expand builds a new window.
        /// Collapsing the expander then runs SolverenExpanderPopupLayerGuides_Closed, which returns
        /// early because the control is already null.
        /// </summary>
        private void DefineLayerToolWindow_OnClosed(object sender, EventArgs e)
        {
            if (defineLayerToolWindow != null)
            {
                BridgeAdornerPopup.RemoveAdorner(surgicalGuideDefineLayerControl);

                surgicalGuideDefineLayerControl.ParentControl = null;
                surgicalGuideDefineLayerControl = null;
                defineLayerToolWindow.Closed -= DefineLayerToolWindow_OnClosed;
                defineLayerToolWindow.ContentRendered -= ToolWindow_OnContentRendered;
                defineLayerToolWindow = null;

                SolverenExpanderPopupLayerGuides.IsExpanded = false;
            }
        }

        /// <summary>
        /// As with the define-layer window, the control is set to null before collapsing.
        /// SolverenExpanderPopupAttachment_Closed then returns early and does not close the window
        /// again. Colliding parts shown during attachment editing are hidden afterwards.
        /// </summary>
        private void StackingAndAttachmentToolWindow_OnClosed(object sender, EventArgs e)
        {
            if (stackingAndAttachmentToolWindow != null)
            {
                DeselectActiveAttachments();
                BridgeAdornerPopup.RemoveAdorner(surgicalGuideStackingAndAttachmentControl);

                surgicalGuideStackingAndAttachmentControl.ParentControl = null;
                surgicalGuideStackingAndAttachmentControl = null;
                stackingAndAttachmentToolWindow.Closed -= DefineLayerToolWindow_OnClosed;
                stackingAndAttachmentToolWindow.ContentRendered -= ToolWindow_OnContentRendered;
                stackingAndAttachmentToolWindow = null;

                SolverenExpanderPopupAttachment.IsExpanded = false;
                Processor?.HideAllCollidingParts();
            }
        }

        #region Guide Handling

        /// <summary>
        /// Returns when the window is already gone; otherwise closing it runs
        /// DefineLayerToolWindow_OnClosed. Highlighting is cleared only when the attachment window
        /// is not open.
        /// </summary>
        private void SolverenExpanderPopupLayerGuides_Closed(object sender, RoutedEventArgs e)
        {
            if (surgicalGuideDefineLayerControl == null)
            {
                return;
            }

            defineLayerToolWindow.Close();

            if (surgicalGuideStackingAndAttachmentControl == null)
            {
                TurnOffAllHiglightingOfSelectedObjects();
            }
        }

        #endregion

        #region Attachment Control

        /// <summary>
        /// Closes the window, clears the processor control's attachment-expanded state, removes
        /// highlighting and hides all attachments in the scene.
        /// </summary>
        private void SolverenExpanderPopupAttachment_Closed(object sender, RoutedEventArgs e)
        {
            if (surgicalGuideStackingAndAttachmentControl == null ||
                surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander == null || ProcessorControl == null)
            {
                return;
            }

            stackingAndAttachmentToolWindow.Close();

            ProcessorControl.IsAttachmentExpanded = false;

            TurnOffAllHiglightingOfSelectedObjects();
            Processor?.ShowHideAllAttachments(false);
        }

        /// <summary>
        /// Shared by both tool windows, but it only sets layer visibility while the stacking data
        /// grid exists. By default the base layer's attachments show, or without a base the layer
        /// with the smallest sort key; an entry in LayerWithAttachmentsShownOrHiddenDictionary
        /// overrides that default. Outside preview mode, combined layer rendering is then switched
        /// off.
        /// </summary>
        private void ToolWindow_OnContentRendered(object o, EventArgs sizeChangedEventArgs)
        {
            if (surgicalGuideStackingAndAttachmentControl?.AttachmentLayersDataGrid != null)
            {
                bool baseLayerExists = AllLayerViewModelsForSelectedJaw.FirstOrDefault(layer => layer.IsBaseLayer) != null;
                foreach (LayerObjectViewModel layer in AllLayerViewModelsForSelectedJaw)
                {
                    bool show = (baseLayerExists && layer.IsBaseLayer) || (!baseLayerExists && AllLayerViewModelsForSelectedJaw.MinBy(l => l.SortPriorityString) == layer);
                    if (LayerWithAttachmentsShownOrHiddenDictionary.ContainsKey(layer))
                    {
                        show = LayerWithAttachmentsShownOrHiddenDictionary[layer];
                    }

                    surgicalGuideStackingAndAttachmentControl.UpdateLayerWithAttachmentsVisibility(layer, show);
                }

                // Deactivates all Transparency rendering and restores the color of all guides
                if (!ProcessorControl.PreviewModeIsRunning)
                {
                    ProcessorControl?.ShowHideLayersWithAttachments(false);
                }
            }

            // Repositions the windows once their content has a size.
            ToolWindow_OnLocationChanged(this, null);
        }

        /// <summary>
        /// Anchor in the dental cockpit depends on either in/out -> then update the window position
        /// </summary>
        private void ToolWindow_OnLocationChanged(object sender, EventArgs e)
        {
            if (defineLayerToolWindow != null)
            {
                // The bridge adorner is removed and added again so it follows the moved window.
                defineLayerToolWindow.UpdateAnchorFromWindowPosition();
                defineLayerToolWindow.CalculateAndPositionAsStickyChildWindow();
                BridgeAdornerPopup.RemoveAdorner(defineLayerToolWindow);
                AddBridgeAdorner(defineLayerToolWindow, solverenExpanderPopupGuides);
            }

            if (stackingAndAttachmentToolWindow != null)
            {
                stackingAndAttachmentToolWindow.CalculateAndPositionAsStickyChildWindow();
                stackingAndAttachmentToolWindow.UpdateAnchorFromWindowPosition();
                BridgeAdornerPopup.RemoveAdorner(stackingAndAttachmentToolWindow);
                AddBridgeAdorner(stackingAndAttachmentToolWindow, solverenExpanderPopupAttachments);
            }
        }

        /// <summary>
        /// Builds the attachment window once, under a DentalCADWindow main window. The attachment
        /// control gets the processor control and its async helper is set up before the window is
        /// shown. For a stackable design with a selected layer and no base, a base is proposed
        /// automatically. In every case the adorner is added and the selected layer's attachments
        /// are shown.
        /// </summary>
        private void SolverenExpanderAttachment_Expanded(object sender, RoutedEventArgs e)
        {
            AttachmentExpanderPopupStaysOpen = true;

            if (Application.Current?.MainWindow is DentalCADWindow)
            {
                if (stackingAndAttachmentToolWindow == null)
                {
                    const AnchorPositon anchor = AnchorPositon.Flexible;

                    surgicalGuideStackingAndAttachmentControl = new SurgicalGuideStackingAndAttachmentControl(this, SolverenExpanderPopupAttachment);

                    surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.ProcessorControl = ProcessorControl;
                    ProcessorControl.SetupAsyncAwaitHelper();

                    stackingAndAttachmentToolWindow = DentalHelperLib.Util.SatelliteWindowFactory.Create(
                                                                                                         Window.GetWindow(this),
                                                                                                         surgicalGuideStackingAndAttachmentControl,
                                                                                                         style: PopupToolWindowStyle,
                                                                                                         targetAnchorPosition: anchor);
                    stackingAndAttachmentToolWindow.Closed -= StackingAndAttachmentToolWindow_OnClosed;
                    stackingAndAttachmentToolWindow.Closed += StackingAndAttachmentToolWindow_OnClosed;

                    Window activeDentalWindow = Window.GetWindow(this);
                    if (activeDentalWindow != null)
                    {
                        activeDentalWindow.LocationChanged -= ToolWindow_OnLocationChanged;
                        activeDentalWindow.LocationChanged += ToolWindow_OnLocationChanged;
                    }

                    stackingAndAttachmentToolWindow.DockingAllowed = true;
                    stackingAndAttachmentToolWindow.ContentRendered -= ToolWindow_OnContentRendered;
                    stackingAndAttachmentToolWindow.ContentRendered += ToolWindow_OnContentRendered;
                    stackingAndAttachmentToolWindow.UpdateAnchorFromWindowPosition();

                    stackingAndAttachmentToolWindow.XOffset = -25;

                    stackingAndAttachmentToolWindow.Show();

                    ToolWindow_OnLocationChanged(null, null);

                    // Example: L1 has a vestibular part and was unset before, L2 has a labial
                    // part. With L2 selected and not latched, L1 is the first candidate, so the
                    // toggle is checked. With L1 selected, !MasterGuideWasUnsetAsBaseLayer is
                    // false, so it is left unchecked.
                    if (SelectedLayerViewModel != null && StackableGuideDesignRequested && !IsAnyBaseLayerDefined)
                    {
                        LayerObjectViewModel bestMasterGuideLayerCandidate = AllLayerViewModelsForSelectedJaw.FirstOrDefault(item => item.IsMasterGuideLayerCandidate);

                        if (SelectedLayerViewModel.IsMasterGuideLayerCandidate && !SelectedLayerViewModel.MasterGuideWasInitiallySetAsBaseLayerIfRequested)
                        {
                            surgicalGuideStackingAndAttachmentControl.SetAsBaseToggleButton.IsChecked = ReferenceEquals(SelectedLayerViewModel, bestMasterGuideLayerCandidate)
                                                                                                            ? !bestMasterGuideLayerCandidate.MasterGuideWasUnsetAsBaseLayer
                                                                                                            : true;
                        }
                        else if (bestMasterGuideLayerCandidate != null && !bestMasterGuideLayerCandidate.MasterGuideWasUnsetAsBaseLayer)
                        {
                            bestMasterGuideLayerCandidate.MasterGuideWasInitiallySetAsBaseLayerIfRequested = true;
                            SelectedLayerViewModel = bestMasterGuideLayerCandidate;

                            surgicalGuideStackingAndAttachmentControl.SetAsBaseToggleButton.IsChecked = true;
                            bestMasterGuideLayerCandidate.IsBaseLayer = true;
                        }
                    }

                    RaisePropertyChanged("StackableGuideAttachmentsSummary");
                    RaisePropertyChanged("AttachmentExpanderPopupStaysOpen");
                    RaisePropertyChanged("SetAsBaseToggleButtonImageSource");
                    RaisePropertyChanged("SetAsBaseToggleButtonString");
                    RaisePropertyChanged("SetAsBaseToggleButtonToolTipString");
                    RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
                    RaisePropertyChanged("IsLayerSelectedAndHasComponents");
                    RaisePropertyChanged("SetAsBaseToggleButtonString");

                    RaiseEvent(new RoutedEventArgs(SolverenExpanderAttachmentExpandedEvent, sender));
                }
            }

            AddBridgeAdorner(stackingAndAttachmentToolWindow, solverenExpanderPopupAttachments);

            surgicalGuideStackingAndAttachmentControl.ParentControl.SelectedLayerViewModel = SelectedLayerViewModel;
            // Runs on every expand, including when the window already existed.
            surgicalGuideStackingAndAttachmentControl.UpdateLayerWithAttachmentsVisibility(SelectedLayerViewModel, true);
        }

        /// <summary>
        /// Every bridge between a tool window and its expander uses the same layout and the
        /// "MaterialDesignPaper" brush, which is null when that resource is not found.
        /// </summary>
        private void AddBridgeAdorner(UIElement targetElement, FrameworkElement popupPlacementTarget, bool flipToTheLeft = false)
        {
            BridgeAdornerPopup.AddAdorner(targetElement,
                                          popupPlacementTarget,
                                          0,
                                          flipToTheLeft,
                                          new Thickness(0, 4, 0, 4),
                                          new Thickness(-50, 0, 0, 0),
                                          TryFindResource("MaterialDesignPaper") as System.Windows.Media.Brush,
                                          21,
                                          2,
                                          2,
                                          SolverenPopupBridgeType.Material);
        }

        /// <summary>
        /// Forwarded as a routed event with the original source, so the container decides what to
        /// show or hide.
        /// </summary>
        public void ShowHideLayer_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SolverenExpanderAttachmentClickToShowHideLayerEvent, e.OriginalSource));
        }

        /// <summary>
        /// Selecting a layer in the attachment list selects it here and recomputes attachment
        /// visibility for all layers. Example with base B and unstacked U: selecting U shows U, and
        /// B is hidden if B has a dictionary entry. Selecting B right after U shows B even when its
        /// entry is false. The selection event is always re-raised for the container.
        /// </summary>
        public void ActiveLayerAttachment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var vo = e.AddedItems[0];
                if (vo is LayerObjectViewModel selectedLayer)
                {
                    if (surgicalGuideStackingAndAttachmentControl != null)
                    {
                        SelectedLayerViewModel = selectedLayer;

                        // Records whether the layer left behind was neither stacked nor base; that
                        // decides the second override for the base layer below.
                        bool unstackedLayerWasPreviouslySelected = e.RemovedItems.Count > 0 && e.RemovedItems[0] is LayerObjectViewModel previouslySelectedLayer && !previouslySelectedLayer.IsUsedAsStackableLayer && !previouslySelectedLayer.IsBaseLayer;

                        // actually it's not necessary to update all layers, but we have to update
                        // the visibility of all layers at the beginning, this is more easy
                        AllLayerViewModelsForSelectedJaw.ForEach(lovm =>
                                                                 {
                                                                     // The base layer or newly selected will always visible, all other guides will disappear
                                                                     // the only exception is that the user currently selects a stacking tab and draws an unstacked attachment.

                                                                     bool show = ReferenceEquals(lovm, selectedLayer) || lovm.IsBaseLayer;

                                                                     if (lovm.IsBaseLayer && LayerWithAttachmentsShownOrHiddenDictionary.ContainsKey(lovm))
                                                                     {
                                                                         show = LayerWithAttachmentsShownOrHiddenDictionary[lovm];
                                                                         
                                                                         // Base Attachments and unstacked layer guide shown at moment --> restore these attachments
                                                                         // also change visibility to true of this base attachment and reverse it explicitely
                                                                         if (!selectedLayer.IsUsedAsStackableLayer && !selectedLayer.IsBaseLayer)
                                                                         {
                                                                             show = false;
                                                                         }
                                                                         // Unstacked layer attachments or base attachment shown at edit time of stackable attachment and user want to switch to unstacked attacments edit --> turn lcoator visibility back
                                                                         else if ((selectedLayer.IsBaseLayer || lovm.IsBaseLayer) && unstackedLayerWasPreviouslySelected)
                                                                         {
                                                                             show = true;
                                                                         }
                                                                     }
                                                                     surgicalGuideStackingAndAttachmentControl.UpdateLayerWithAttachmentsVisibility(lovm, show);
                                                                 });
                    }
                }
            }

            // raise selection changed event and pass it to the container for that it can update its visual shutter state
            RaiseEvent(new SelectionChangedEventArgs(SolverenExpanderAttachmentActiveLayerSelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }

        /// <summary>
        /// Marks the row's layer stackable and syncs it, which drops FullJaw parts from a stacked
        /// layer, then selects it and reloads the attachment libraries. The base layer's
        /// attachments are shown and combined layer rendering is switched off.
        /// </summary>
        public void AddStackableLayer_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || surgicalGuideStackingAndAttachmentControl == null || surgicalGuideStackingAndAttachmentControl.ParentControl == null || ProcessorControl == null)
            {
                return;
            }

            if (e.OriginalSource is Button targetButton)
            {
                LayerObjectViewModel stackableLayerInListToBeAdded = targetButton.DataContext as LayerObjectViewModel;
                if (stackableLayerInListToBeAdded != null)
                {
                    stackableLayerInListToBeAdded.IsUsedAsStackableLayer = true;

                    UpdateStackingInformationInPersistenceLayersIfNecessary(stackableLayerInListToBeAdded);

                    surgicalGuideStackingAndAttachmentControl.ParentControl.SelectedLayerViewModel = stackableLayerInListToBeAdded;

                    surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander?.PopulateAttachmentLibraries();

                    surgicalGuideStackingAndAttachmentControl.UpdateLayerWithAttachmentsVisibility(BaseLayer, true);
                    ProcessorControl.ShowHideLayersWithAttachments(false);

                    RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
                }
            }
        }

        /// <summary>
        /// Unstacks the row's layer and restores its parts. The processor's update with false takes
        /// its existing connector attachments out of the stacked setup, then the layer is selected
        /// and the libraries are reloaded.
        /// </summary>
        public void RemoveStackableLayer_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || ProcessorControl == null)
            {
                return;
            }

            if (e.OriginalSource is Button targetButton)
            {
                LayerObjectViewModel nonStackableLayerInListToBeAdded = targetButton.DataContext as LayerObjectViewModel;
                if (nonStackableLayerInListToBeAdded != null)
                {
                    nonStackableLayerInListToBeAdded.IsUsedAsStackableLayer = false;

                    UpdateStackingInformationInPersistenceLayersIfNecessary(nonStackableLayerInListToBeAdded);

                    // cancel the case that we remove it from a stacked layer, this will allow positioning in unstacked layers only
                    UpdateStackedLayerWithExistingConnectorAttachments(nonStackableLayerInListToBeAdded, false);

                    surgicalGuideStackingAndAttachmentControl.ParentControl.SelectedLayerViewModel = nonStackableLayerInListToBeAdded;

                    surgicalGuideStackingAndAttachmentControl.attachmentControlInExpander.PopulateAttachmentLibraries();

                    ProcessorControl.ShowHideLayersWithAttachments(false);

                    RaisePropertyChanged("AttachmentExpanderInfoBoxTextString");
                }
            }
        }

        /// <summary>
        /// Refreshes the two texts that show layer names after a rename in the data grid.
        /// </summary>
        public void SurgicalGuideAllLayersDataGrid_LayerNameEditFinished(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("GuidesSummaryString");
            RaisePropertyChanged("StackableGuideAttachmentsSummary");
        }

        /// <summary>
        /// Looks up the processor control's guide layer by case-insensitive name and jaw type and
        /// hands it to the processor; true adds the connector attachments and false removes them.
        /// Without a match nothing happens.
        /// </summary>
        public void UpdateStackedLayerWithExistingConnectorAttachments(LayerObjectViewModel layer, bool trueAddFalseRemoveAttachments)
        {
            if (Processor == null || ProcessorControl == null || layer == null)
            {
                return;
            }

            SurgicalGuideLayerInformation activeLayer = ProcessorControl.AllGuideLayers.FirstOrDefault(l => l.Name.Equals(layer.Name, StringComparison.InvariantCultureIgnoreCase) && l.JawType == layer.JawType);
            if (activeLayer != null)
            {
                Processor.UpdateStackedLayerWithExistingConnectorAttachments(activeLayer, trueAddFalseRemoveAttachments);
            }
        }

        #endregion

        #endregion
    }
}
