/*
 * Code-behind for a reusable product selection panel for one tooth. Callers fill its slots through
 * dependency properties: extra filter, sub-selection, info text and confirm content, plus brushes,
 * icon names and translation keywords. At runtime it focuses the search box whenever that box
 * becomes visible. It scrolls the product list to its selected item when the list loads or a
 * non-null data context arrives. It also forwards key presses to the nearest ProcessorViewBase
 * ancestor for hotkey handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DentalHelperLib;
using DentalGUIHelper;

namespace DentalProcessors.Views.Selection
{
    public partial class SingleToothProductSelectionView : UserControl
    {
        public SingleToothProductSelectionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every property below is registered without metadata, so each defaults to null until set.
        /// None has a change callback, so this class itself reacts to no value changes.
        /// </summary>
        public static readonly DependencyProperty SearchTextHintTranslationKeywordProperty =
            DependencyProperty.Register(nameof(SearchTextHintTranslationKeyword), typeof(string), typeof(SingleToothProductSelectionView));

        public string SearchTextHintTranslationKeyword
        {
            get => (string)GetValue(SearchTextHintTranslationKeywordProperty);
            set => SetValue(SearchTextHintTranslationKeywordProperty, value);
        }

        /// <summary>
        /// Slots typed as FrameworkElement let a host supply its own controls rather than data.
        /// </summary>
        public static readonly DependencyProperty ExtraFilterContentProperty =
            DependencyProperty.Register(nameof(ExtraFilterContent), typeof(FrameworkElement), typeof(SingleToothProductSelectionView));

        public FrameworkElement ExtraFilterContent
        {
            get => (FrameworkElement)GetValue(ExtraFilterContentProperty);
            set => SetValue(ExtraFilterContentProperty, value);
        }

        public static readonly DependencyProperty SubSelectionContentProperty =
            DependencyProperty.Register(nameof(SubSelectionContent), typeof(FrameworkElement), typeof(SingleToothProductSelectionView));

        public FrameworkElement SubSelectionContent
        {
            get => (FrameworkElement)GetValue(SubSelectionContentProperty);
            set => SetValue(SubSelectionContentProperty, value);
        }

        public static readonly DependencyProperty InfoTextContentProperty =
            DependencyProperty.Register(nameof(InfoTextContent), typeof(FrameworkElement), typeof(SingleToothProductSelectionView));

        public FrameworkElement InfoTextContent
        {
            get => (FrameworkElement)GetValue(InfoTextContentProperty);
            set => SetValue(InfoTextContentProperty, value);
        }

        public static readonly DependencyProperty ConfirmContentProperty =
            DependencyProperty.Register(nameof(ConfirmContent), typeof(FrameworkElement), typeof(SingleToothProductSelectionView));

        public FrameworkElement ConfirmContent
        {
            get => (FrameworkElement)GetValue(ConfirmContentProperty);
            set => SetValue(ConfirmContentProperty, value);
        }

        public static readonly DependencyProperty BackgroundBrushProperty =
            DependencyProperty.Register(nameof(BackgroundBrush), typeof(Brush), typeof(SingleToothProductSelectionView));

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty TileBackgroundBrushProperty =
            DependencyProperty.Register(nameof(TileBackgroundBrush), typeof(Brush), typeof(SingleToothProductSelectionView));

        public Brush TileBackgroundBrush
        {
            get => (Brush)GetValue(TileBackgroundBrushProperty);
            set => SetValue(TileBackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty ProductFallbackIconNameProperty =
            DependencyProperty.Register(nameof(ProductFallbackIconName), typeof(string), typeof(SingleToothProductSelectionView));

        public string ProductFallbackIconName
        {
            get => (string)GetValue(ProductFallbackIconNameProperty);
            set => SetValue(ProductFallbackIconNameProperty, value);
        }

        /// <summary>
        /// Product and supplier settings come in matching sets: a count keyword, plus an icon name
        /// and keyword for the empty case.
        /// </summary>
        public static readonly DependencyProperty ProductCountTranslationKeywordProperty =
            DependencyProperty.Register(nameof(ProductCountTranslationKeyword), typeof(string), typeof(SingleToothProductSelectionView));

        public string ProductCountTranslationKeyword
        {
            get => (string)GetValue(ProductCountTranslationKeywordProperty);
            set => SetValue(ProductCountTranslationKeywordProperty, value);
        }

        public static readonly DependencyProperty NoProductsIconNameProperty =
            DependencyProperty.Register(nameof(NoProductsIconName), typeof(string), typeof(SingleToothProductSelectionView));

        public string NoProductsIconName
        {
            get => (string)GetValue(NoProductsIconNameProperty);
            set => SetValue(NoProductsIconNameProperty, value);
        }

        public static readonly DependencyProperty NoProductsTranslationKeywordProperty =
            DependencyProperty.Register(nameof(NoProductsTranslationKeyword), typeof(string), typeof(SingleToothProductSelectionView));

        public string NoProductsTranslationKeyword
        {
            get => (string)GetValue(NoProductsTranslationKeywordProperty);
            set => SetValue(NoProductsTranslationKeywordProperty, value);
        }

        public static readonly DependencyProperty SupplierCountTranslationKeywordProperty =
            DependencyProperty.Register(nameof(SupplierCountTranslationKeyword), typeof(string), typeof(SingleToothProductSelectionView));

        public string SupplierCountTranslationKeyword
        {
            get => (string)GetValue(SupplierCountTranslationKeywordProperty);
            set => SetValue(SupplierCountTranslationKeywordProperty, value);
        }

        public static readonly DependencyProperty NoSuppliersIconNameProperty =
            DependencyProperty.Register(nameof(NoSuppliersIconName), typeof(string), typeof(SingleToothProductSelectionView));

        public string NoSuppliersIconName
        {
            get => (string)GetValue(NoSuppliersIconNameProperty);
            set => SetValue(NoSuppliersIconNameProperty, value);
        }

        public static readonly DependencyProperty NoSuppliersTranslationKeywordProperty =
            DependencyProperty.Register(nameof(NoSuppliersTranslationKeyword), typeof(string), typeof(SingleToothProductSelectionView));

        public string NoSuppliersTranslationKeyword
        {
            get => (string)GetValue(NoSuppliersTranslationKeywordProperty);
            set => SetValue(NoSuppliersTranslationKeywordProperty, value);
        }

        /// <summary>
        /// Pulls focus to the search TextBox each time the visibility of the view changes to Visiblie.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checks the search box's own IsVisible, not the event's new value, so focus moves
            // only when the box is actually shown; a hide event leaves focus unchanged.
            if (this.searchTextBox.IsVisible)
            {
                this.searchTextBox.Focus();
            }
        }

        private void ProductListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Covers a list that already has a selection when it first loads.
            this.ScrollToCurrentItem(sender);
        }

        private void ScrollToCurrentItem(object sender)
        {
            // The pattern test rejects senders that are not a ListBox and lists with no selection.
            if (sender is ListBox lb && lb.SelectedItem != null)
            {
                // Queued at ContextIdle so it runs after higher-priority layout and render work,
                // once item containers exist; Invoke waits for it. SelectedItem is read again when
                // the deferred call runs.
                lb.Dispatcher.Invoke(new Action(() => { lb.ScrollIntoView(lb.SelectedItem); }), DispatcherPriority.ContextIdle);
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored when this control's own Visibility is Hidden or Collapsed;
            // IsVisible is not checked here.
            if (this.Visibility != Visibility.Visible) return;

            //try to obtain a parent processor to handle hotkeys
            var processor = UIHelper.FindParent<ProcessorViewBase>(this);
            // With no ProcessorViewBase ancestor, the key is dropped; only e.Key is passed on, and
            // e.Handled is not set here.
            processor?.HandleHotkey(sender, e.Key);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null context is skipped; otherwise productListBox is scrolled to its current
            // selection, if it has one.
            if (this.DataContext == null) return;
            this.ScrollToCurrentItem(this.productListBox);
        }
    }
}
