/*
 * Shows surgical-guide layers in a DataGrid and exposes bindable settings for them. The grid's
 * clicks and selection changes are raised again as bubbling routed events on this control, so
 * hosts handle them here rather than inside the grid. Setting LayersItemsSource hands the
 * collection straight to GuidesDataGrid and takes a snapshot of each item's Name into
 * LayersNameList. While a name is edited, that snapshot is rebuilt without the text the box held
 * when it got focus. When the box loses focus, a typed name that matches another layer gets a
 * numeric suffix. Escape cancels the edit and sets a flag so the focus loss caused by that cancel
 * skips the check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.SurgicalGuide
{
    /// <summary>
    /// Interaction logic for SurgicalGuideAllLayersDataGrid.xaml
    /// </summary>
    public partial class SurgicalGuideAllLayersDataGrid : UserControl
    {
        /// <summary>
        /// Changing this value replaces the grid's ItemsSource and rebuilds the name snapshot
        /// through the change callback rather than through a binding.
        /// </summary>
        public static readonly DependencyProperty LayersItemsSourceProperty = DependencyProperty.Register(
                                                                                "LayersItemsSource",
                                                                                typeof(IEnumerable),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(null, LayersItemsSourcePropertyChanged)
                                                                            );

        /// <summary>
        /// Only a non-null new value scrolls the grid; setting null leaves the scroll position as
        /// it was.
        /// </summary>
        public static readonly DependencyProperty SelectedLayerProperty = DependencyProperty.Register(
                                                                                "SelectedLayer",
                                                                                typeof(object),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(null, SelectedLayerPropertyChanged)
                                                                            );

        public static readonly DependencyProperty HasBaseLayerProperty = DependencyProperty.Register(
                                                                                "HasBaseLayer",
                                                                                typeof(bool),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(false)
                                                                            );

        /// <summary>
        /// Defaults to true, so delete clicks are passed on unless a host turns this off.
        /// </summary>
        public static readonly DependencyProperty IsLayerDeletableProperty = DependencyProperty.Register(
                                                                                "IsLayerDeletable",
                                                                                typeof(bool),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(true)
                                                                            );

        public static readonly DependencyProperty IsLayerNameEditableProperty = DependencyProperty.Register(
                                                                                "IsLayerNameEditable",
                                                                                typeof(bool),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(true)
                                                                            );

        /// <summary>
        /// Defaults to false, so show/hide clicks are swallowed and not raised again until a host
        /// enables this.
        /// </summary>
        public static readonly DependencyProperty IsLayerShowHideableProperty = DependencyProperty.Register(
                                                                                "IsLayerShowHideable",
                                                                                typeof(bool),
                                                                                typeof(SurgicalGuideAllLayersDataGrid),
                                                                                new PropertyMetadata(false)
                                                                            );

        /// <summary>
        /// Registered under the same name as its CLR event wrapper further down; because it
        /// bubbles, ancestors of this control can also handle it.
        /// </summary>
        public static readonly RoutedEvent DeleteLayerFromTheList_ClickEvent = EventManager.RegisterRoutedEvent(
                                                                                "ClickToDeleteLayer",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(RoutedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        public static readonly RoutedEvent ShowHideLayerFromTheList_ClickEvent = EventManager.RegisterRoutedEvent(
                                                                                "ClickToShowHideLayer",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(RoutedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        public static readonly RoutedEvent AddStackableLayerFromTheList_ClickEvent = EventManager.RegisterRoutedEvent(
                                                                                "ClickToAddStackableLayerFromTheList",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(RoutedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        public static readonly RoutedEvent RemoveStackableLayerFromTheList_ClickEvent = EventManager.RegisterRoutedEvent(
                                                                                "ClickToRemoveStackableLayerFromTheList",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(RoutedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        public static readonly RoutedEvent LayerNameEditFinished_Event = EventManager.RegisterRoutedEvent(
                                                                                "LayerNameEditFinished",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(RoutedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        /// <summary>
        /// Uses SelectionChangedEventHandler so handlers receive the added and removed items copied
        /// from the grid's own selection event.
        /// </summary>
        public static readonly RoutedEvent LayerSelectionChangedEvent = EventManager.RegisterRoutedEvent(
                                                                                "LayerSelectionChanged",
                                                                                RoutingStrategy.Bubble,
                                                                                typeof(SelectionChangedEventHandler),
                                                                                typeof(SurgicalGuideAllLayersDataGrid)
                                                                            );

        /// <summary>
        /// Snapshot of layer names used for duplicate detection, null while no source is set. It is
        /// rebuilt only when the source is replaced or an edit box gets keyboard focus, not when
        /// the collection's contents change.
        /// </summary>
        private IEnumerable<string> LayersNameList = null;
        /// <summary>
        /// True in normal operation; Escape sets it to false, and the next LostFocus restores it
        /// instead of checking for duplicates.
        /// </summary>
        private bool _isCommitted = true;

        public IEnumerable LayersItemsSource
        {
            get { return (IEnumerable)GetValue(LayersItemsSourceProperty); }
            set { SetValue(LayersItemsSourceProperty, value); }
        }

        /// <summary>
        /// Instance half of the change callback; a null collection clears the grid and leaves
        /// LayersNameList null.
        /// </summary>
        private void LayersItemsSourcePropertyChanged(IEnumerable itemsSource)
        {
            GuidesDataGrid.ItemsSource = itemsSource;
            PopulateLayersNameList();
        }

        private static void LayersItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SurgicalGuideAllLayersDataGrid instance))
                return;

            instance.LayersItemsSourcePropertyChanged((IEnumerable)e.NewValue);
        }

        public object SelectedLayer
        {
            get { return GetValue(SelectedLayerProperty); }
            set { SetValue(SelectedLayerProperty, value); }
        }

        private static void SelectedLayerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SurgicalGuideAllLayersDataGrid instance) || e.NewValue is null)
            {
                return;
            }

            // The layout pass runs first so that a row for a just-added item exists before
            // ScrollIntoView looks for it.
            instance.GuidesDataGrid.UpdateLayout();
            instance.GuidesDataGrid.ScrollIntoView(e.NewValue);
        }

        public bool HasBaseLayer
        {
            get { return (bool)GetValue(HasBaseLayerProperty); }
            set { SetValue(HasBaseLayerProperty, value); }
        }

        /// <summary>
        /// Determines whether UI shows Delete button.
        /// </summary>
        public bool IsLayerDeletable
        {
            get { return (bool)GetValue(IsLayerDeletableProperty); }
            set { SetValue(IsLayerDeletableProperty, value); }
        }

        /// <summary>
        /// Determines whether UI shows elements associated with layer visibility.
        /// </summary>
        public bool IsLayerShowHideable
        {
            get { return (bool)GetValue(IsLayerShowHideableProperty); }
            set { SetValue(IsLayerShowHideableProperty, value); }
        }

        /// <summary>
        /// Determines whether UI shows elements associated with layer name editing.
        /// </summary>
        public bool IsLayerNameEditable
        {
            get { return (bool)GetValue(IsLayerNameEditableProperty); }
            set { SetValue(IsLayerNameEditableProperty, value); }
        }

        public event RoutedEventHandler ClickToDeleteLayer
        {
            add { this.AddHandler(DeleteLayerFromTheList_ClickEvent, value); }
            remove { this.RemoveHandler(DeleteLayerFromTheList_ClickEvent, value); }
        }

        public event RoutedEventHandler ClickToShowHideLayer
        {
            add { this.AddHandler(ShowHideLayerFromTheList_ClickEvent, value); }
            remove { this.RemoveHandler(ShowHideLayerFromTheList_ClickEvent, value); }
        }

        public event RoutedEventHandler ClickToAddStackableLayerFromTheList
        {
            add { this.AddHandler(AddStackableLayerFromTheList_ClickEvent, value); }
            remove { this.RemoveHandler(AddStackableLayerFromTheList_ClickEvent, value); }
        }

        public event RoutedEventHandler ClickToRemoveStackableLayerFromTheList
        {
            add { this.AddHandler(RemoveStackableLayerFromTheList_ClickEvent, value); }
            remove { this.RemoveHandler(RemoveStackableLayerFromTheList_ClickEvent, value); }
        }

        public event RoutedEventHandler LayerNameEditFinished
        {
            add { this.AddHandler(LayerNameEditFinished_Event, value); }
            remove { this.RemoveHandler(LayerNameEditFinished_Event, value); }
        }

        public event SelectionChangedEventHandler LayerSelectionChanged
        {
            add { this.AddHandler(LayerSelectionChangedEvent, value); }
            remove { this.RemoveHandler(LayerSelectionChangedEvent, value); }
        }

        public SurgicalGuideAllLayersDataGrid()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The mouse event is marked handled before the permission check, so the click never
        /// reaches the grid row even when show/hide is disabled; the clicked element becomes the
        /// routed event's source.
        /// </summary>
        private void ShowHideLayerFromTheList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (!IsLayerShowHideable) return;

            RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.ShowHideLayerFromTheList_ClickEvent, sender));
        }

        private void DeleteLayerFromTheList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

			// Same pattern as show/hide: the click is consumed either way and raised again only
			// when deletion is allowed.
			if (!IsLayerDeletable) return;

			RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.DeleteLayerFromTheList_ClickEvent, sender));
        }


        private void GuidesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Propagate the event since DataGrid doesn't automatically do this.
            RaiseEvent(new SelectionChangedEventArgs(LayerSelectionChangedEvent, e.RemovedItems, e.AddedItems));
        }

        private void AddStackableLayerFromTheList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This will tell my datagrid to not work ... also the button event won't fire
            e.Handled = true;

            // Unlike delete and show/hide, no setting gates this event; it is raised every time,
            // with the clicked element as source.
            RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.AddStackableLayerFromTheList_ClickEvent, sender));
        }

        private void RemoveStackableLayerFromTheList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This will tell my datagrid to not work ... also the button event won't fire
            e.Handled = true;

            RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.RemoveStackableLayerFromTheList_ClickEvent, sender));
        }


        /// <summary>
        /// Every current-cell change is reported as a finished name edit, so hosts hear about it
        /// even when the user leaves the cell without Enter or the finish button.
        /// </summary>
        private void GuidesDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.LayerNameEditFinished_Event, sender));
        }

        private void EditLayerNameFromTheList_Click(object sender, RoutedEventArgs e)
        {
            // Puts the grid's current cell into edit mode, so the cell that becomes editable
            // depends on which cell is current at click time.
            GuidesDataGrid.BeginEdit();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Places the caret after the existing text instead of selecting it, then takes
                // focus so typing can start at once.
                textBox.SelectionStart = textBox.Text.Length;
                textBox.Focus();
            }
        }

        private void FinishEditLayerNameFromTheList_Click(object sender, RoutedEventArgs e)
        {
            // Commits the change to the model
            GuidesDataGrid.CommitEdit();

            // Do this to make the textbox lose the focus
            GuidesDataGrid.MoveFocus(
                new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Previous)
            );

            // Raised last, after the commit and the focus move, with whatever triggered the finish
            // as its source: the button, or the grid when Enter was pressed.
            RaiseEvent(new RoutedEventArgs(SurgicalGuideAllLayersDataGrid.LayerNameEditFinished_Event, sender));
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Enter:
                    // The grid is passed as sender and null as the event args, which the finish
                    // handler never reads.
                    FinishEditLayerNameFromTheList_Click(GuidesDataGrid, null);
                    break;
                case System.Windows.Input.Key.Escape:
                    // Cancelling moves focus away, which fires LostFocus; this flag, set first,
                    // makes that one call skip the duplicate check.
                    _isCommitted = false;
                    // CancelEdit restores the cell's value from before the edit and ends edit
                    // mode.
                    GuidesDataGrid.CancelEdit();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills LayersNameList from each item's Name property, read by reflection through
        /// TypeDescriptor so any item type works. Items whose name equals ignoreName are left out,
        /// and an empty ignoreName leaves every name in. Example: names A, B, C with ignoreName B
        /// give [A, C].
        /// </summary>
        private void PopulateLayersNameList(string ignoreName = "")
        {
            if (LayersItemsSource == null)
            {
                LayersNameList = null;
                return;
            }

            List<string> layerNames = new List<string>();

            foreach (var item in LayersItemsSource)
            {
                string layerName;
                var properties = System.ComponentModel.TypeDescriptor.GetProperties(item.GetType());
                try
                {
                    // If the item type has no Name property, the indexer yields null and null is
                    // stored; a getter that throws falls back to the item's ToString.
                    layerName = properties["Name"]?.GetValue(item)?.ToString();
                }
                catch
                {
                    layerName = item.ToString();
                }

                // Every item that matches ignoreName is dropped, so if two layers share the edited
                // name, both are left out of the list.
                if (ignoreName.Length <= 0 || !ignoreName.Equals(layerName))
                    layerNames.Add(layerName);
            }

            LayersNameList = layerNames;
        }

        /// <summary>
        /// Runs the duplicate check when the edit box loses focus. If the text matches a name in
        /// the snapshot, "_N" is appended, where N is the snapshot's size plus one. Example: layers
        /// A, B, C while editing B give the snapshot [A, C], so typing A becomes A_3.
        /// </summary>
        private void EditableTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Uses up the Escape flag: this single LostFocus only sets the flag back to true and
            // changes no text.
            if (!_isCommitted)
                _isCommitted = true;
            else
            if (sender is TextBox textBox)
            {
                if (LayersNameList.Contains(textBox.Text))
                {
                    // The suffixed name is not checked against the list a second time.
                    textBox.Text = $"{textBox.Text}_{LayersNameList.Count() + 1}";
                }
            }
        }

        private void EditableTextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // Leaves out the text present when focus arrives, which is the layer's current
                // name, so keeping the name unchanged never counts as a duplicate of itself.
                PopulateLayersNameList(textBox.Text);
            }
        }
    }
}
