/*
 * Shows, as a list, the tooth parts of the processor's applicable teeth whose type is in the
 * chosen part types, and keeps only the selected part visible in the scene. Initialize stores the
 * processor, copies its jaw and builds the items. ToothPartType and ToothPartTypes are kept in
 * step, and a change to either rebuilds the items. The control's template is a ListBox built in
 * code and bound back to this selector's ItemsSource and SelectedItem. The ListBox's selection
 * changes show the chosen parts, hide the rest and, when DisableFreeformingWhenHidden is set,
 * switch FreeformingAllowed the same way.
 */
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media;

using EnumerableExtensions;
using DentalProcessorControls.Converters;

namespace DentalProcessorControls.Utility
{
	public class ToothPartTypeSelector : Selector
	{	
		#region DependencyProperties
			
		/// <summary>
		/// Set only privately, from the processor in Initialize; the icon bindings and
		/// UpdateIconIndicator read the surgical guide data from it.
		/// </summary>
		public static readonly DependencyProperty JawProperty =
			DependencyProperty.Register("Jaw", typeof(Jaw), typeof(ToothPartTypeSelector));
		public Jaw Jaw 
		{
			get { return (Jaw)GetValue(JawProperty); }
			private set { SetValue(JawProperty, value); }
		}
		
		/// <summary>
		/// Defaults to Unspecified; setting it replaces ToothPartTypes with a one-element
		/// collection, which in turn rebuilds the items.
		/// </summary>
		public static readonly DependencyProperty ToothPartTypeProperty =
			DependencyProperty.Register("ToothPartType", typeof(ToothPartType), typeof(ToothPartTypeSelector), new PropertyMetadata(ToothPartType.Unspecified, ToothPartTypeChanged));
		public ToothPartType ToothPartType 
		{
			get { return (ToothPartType)GetValue(ToothPartTypeProperty); }
			set { SetValue(ToothPartTypeProperty, value); }
		}
		
		public static readonly DependencyProperty ToothPartTypesProperty =
			DependencyProperty.Register("ToothPartTypes", typeof(ToothPartTypeCollection), typeof(ToothPartTypeSelector), new PropertyMetadata(ToothPartTypesChanged));
		/// <summary>
		/// Read with "as", so a value of another type reads as null, and SetupItems then clears the
		/// list.
		/// </summary>
		public ToothPartTypeCollection ToothPartTypes 
		{
			get { return GetValue(ToothPartTypesProperty) as ToothPartTypeCollection; }
			set { SetValue(ToothPartTypesProperty, value); }
		}

		/// <summary>
		/// When true, every visibility change made by this control also sets FreeformingAllowed to
		/// match; toggling it updates all items except the selected one.
		/// </summary>
		public static readonly DependencyProperty DisableFreeformingWhenHiddenProperty =
			DependencyProperty.Register("DisableFreeformingWhenHidden", typeof(bool), typeof(ToothPartTypeSelector), new PropertyMetadata(false, DisableFreeformingWhenHiddenChanged));
		public bool DisableFreeformingWhenHidden 
		{
			get { return (bool)GetValue(DisableFreeformingWhenHiddenProperty); }
			set { SetValue(DisableFreeformingWhenHiddenProperty, value); }
		}

		public static readonly DependencyProperty ShowToothNumbersProperty =
			DependencyProperty.Register("ShowToothNumbers", typeof(bool), typeof(ToothPartTypeSelector), new PropertyMetadata(false, ShowToothNumbersChanged));
		/// <summary>
		/// Chooses which text binding the item template uses, so changing it rebuilds the template.
		/// </summary>
		public bool ShowToothNumbers
		{
			get { return (bool)GetValue(ShowToothNumbersProperty); }
			set { SetValue(ShowToothNumbersProperty, value); }
		}

		/// <summary>
		/// true, if any item in the item collection has a visible icon indicator, false if all icon indicators are invisible, and null if the itemsource is null
		/// </summary>
		public static readonly DependencyProperty IsAnyIconIndicatorVisibleProperty =
			DependencyProperty.Register("IsAnyIconIndicatorVisible", typeof(bool?), typeof(ToothPartTypeSelector), new PropertyMetadata(null));
		/// <summary>
		/// Written by UpdateIconIndicator and read by the template's visibility, tooltip and
		/// IsEnabled bindings.
		/// </summary>
		public bool? IsAnyIconIndicatorVisible
		{
			get { return (bool?)GetValue(IsAnyIconIndicatorVisibleProperty); }
			set { SetValue(IsAnyIconIndicatorVisibleProperty, value); }
		}

		public static readonly DependencyProperty UpdateAllIconsProperty =
			DependencyProperty.Register("UpdateAllIcons", typeof(bool), typeof(ToothPartTypeSelector), new PropertyMetadata(false));
		public bool UpdateAllIcons
		{
			get { return (bool)GetValue(UpdateAllIconsProperty); }
			set { SetValue(UpdateAllIconsProperty, value); }
		}

		public static readonly DependencyProperty IconIndicatorBrushProperty =
			DependencyProperty.Register("IconIndicatorBrush", typeof(Brush), typeof(ToothPartTypeSelector), new PropertyMetadata(new SolidColorBrush(Colors.Black), IconIndicatorRelatedPropertiesChanged));
		/// <summary>
		/// This brush and the next three properties are copied into the element factories as fixed
		/// values when the template is built, so each change rebuilds the template to take effect.
		/// </summary>
		public Brush IconIndicatorBrush
		{
			get { return (Brush)GetValue(IconIndicatorBrushProperty); }
			set { SetValue(IconIndicatorBrushProperty, value); }
		}

		public static readonly DependencyProperty IconIndicatorBackgroundBrushProperty =
			DependencyProperty.Register("IconIndicatorBackgroundBrush", typeof(Brush), typeof(ToothPartTypeSelector), new PropertyMetadata(new SolidColorBrush(Colors.Transparent), IconIndicatorRelatedPropertiesChanged));
		public Brush IconIndicatorBackgroundBrush
		{
			get { return (Brush)GetValue(IconIndicatorBackgroundBrushProperty); }
			set { SetValue(IconIndicatorBackgroundBrushProperty, value); }
		}

		public static readonly DependencyProperty IconIndicatorProperty =
			DependencyProperty.Register("IconIndicator", typeof(ImageSource), typeof(ToothPartTypeSelector), new PropertyMetadata(null, IconIndicatorRelatedPropertiesChanged));
		public ImageSource IconIndicator
		{
			get { return (ImageSource)GetValue(IconIndicatorProperty); }
			set { SetValue(IconIndicatorProperty, value); }
		}

		public static readonly DependencyProperty IconIndicatorMultiValueConverterProperty =
			DependencyProperty.Register("IconIndicatorMultiValueConverter", typeof(IMultiValueConverter), typeof(ToothPartTypeSelector), new PropertyMetadata(null, IconIndicatorRelatedPropertiesChanged));
		public IMultiValueConverter IconIndicatorMultiValueConverter
		{
			get { return (IMultiValueConverter)GetValue(IconIndicatorMultiValueConverterProperty); }
			set { SetValue(IconIndicatorMultiValueConverterProperty, value); }
		}

		#endregion
		
		
		/// <summary>
		/// The template is first built with default property values; later property changes rebuild
		/// it through their callbacks.
		/// </summary>
		public ToothPartTypeSelector()
		{
			Loaded += ToothPartTypeSelector_Loaded;
			ResetTemplate();
		}
		
		/// <summary>
		/// Null until Initialize; SetupItems, the zoom and the redraw calls all check it first.
		/// </summary>
		IProcessor m_processor;
		/// <summary>
		/// The same list instance is assigned as ItemsSource, so it holds exactly the parts shown
		/// in the list.
		/// </summary>
		List<ToothPart> _items;
		/// <summary>
		/// Must be called with a processor before any items appear; the processor is used without a
		/// null check.
		/// </summary>
		public void Initialize(IProcessor _processor)
		{
			m_processor = _processor;
			
			SetValue(JawProperty, m_processor.GetJaw());
			SetupItems();
		}

        /// <summary>
        /// Sets the SelectedItem in the selector from the current visibility. Only one item is selected (the first selected/visibly found). 
        /// </summary>
        public void SetSelectedItemFromCurrentVisibility()
        {
            if (_items == null)
            {
                return;
            }

            // Deferred query, evaluated again by each Any, Count and Contains call below.
            IEnumerable<ToothPart> visibleItems = _items.Where(toothPart => toothPart.Visible);

            if (!visibleItems.Any())
            {
                ClearValue(Selector.SelectedItemProperty);
                return;
            }
            else if(visibleItems.Count() > 1)
            {
                // With two or more visible parts the first of all items is selected, not the first
                // visible one: items [A, B, C] with B and C visible select A.
                SelectedItem = _items.FirstOrDefault();
            }
            else
            {
                SelectedItem = visibleItems.FirstOrDefault();
            }
            if (DisableFreeformingWhenHidden)
            {
                // Hidden parts lose freeforming; the selected part's own flags are not touched
                // here.
                _items.Where(toothpart => !visibleItems.Contains(toothpart)).GetOrDefault().ForEach(tp => tp.FreeformingAllowed = false);
            }
        }
		
		private void SetupItems()
		{
			// Without a processor or any part types the list is emptied in place, and selection
			// and source are cleared.
			if (m_processor == null || ToothPartTypes.IsNullOrEmpty())
			{
				ClearValue(Selector.SelectedItemProperty);
				ClearValue(ItemsControl.ItemsSourceProperty);
				_items?.Clear();
				return;
			}
			
			// Parts from all applicable teeth are joined in tooth order; Distinct drops a part
			// returned by more than one tooth, and the first remaining part becomes the selection.
			_items = m_processor.ApplicableTeeth.SelectMany(tooth => tooth.GetAllPartsByType(ToothPartTypes)).Distinct().ToList();
			ItemsSource = _items;
			SelectedItem = _items.FirstOrDefault();
		}

        /// <summary>
        /// properly updates the visibility of the icon based on the icon indicator's multivalue converter Intersecting with master guide is true/false
        /// </summary>
        /// <returns>true, if one icon is visible. false, if all are invisible. null indicates that the itemsource is empty, and there are no icons to update</returns>
        public bool? UpdateIconIndicator()
        {
            // Only this converter type triggers a recalculation; otherwise the stored value is
            // returned unchanged.
            if(IconIndicatorMultiValueConverter is IntersectingWithMasterGuideToVisibilityConverter && _items != null)
            {
                // Reset to null, set to true at the first part whose merged guide intersects the
                // stacked guide, and otherwise set to false, so this branch never returns null:
                // three parts with no intersection give false.
                IsAnyIconIndicatorVisible = null;
                foreach(ToothPart tp in _items)
                {
                    // The lookup can return null for a part without a guide layer; such parts do
                    // not count.
                    var surgicalGuideLayerInfo = Jaw.SurgicalGuideData.GetSurgicalGuideLayerByItsMergedGuideIfExisting(tp);
                    if (surgicalGuideLayerInfo != null && surgicalGuideLayerInfo.IsMergedGuideIntersectingWithStackedGuide)
                    {
                        IsAnyIconIndicatorVisible = true;
                        break;
                    }
                }
                if (IsAnyIconIndicatorVisible == null) { IsAnyIconIndicatorVisible = false; }
            }
            return IsAnyIconIndicatorVisible;
        }

		#region Freeforming/Visibility Stuff

        /// <summary>
        /// Shows the first item and hides every other one, however many there are; freeforming
        /// follows visibility only when DisableFreeformingWhenHidden is set.
        /// </summary>
        public void ResetAllItemsVisibility()
        {
            if (_items == null)
            {
                return;
            }

            for (int i = 0; i < _items.Count; i++)
            {
                var ob = _items[i];

                // if it's the first, in that case activate
                if (i == 0)
                {
                    ob.Visible = true;
                    if (DisableFreeformingWhenHidden)
                    {
                        ob.FreeformingAllowed = true;
                    }
                }
                // the second is the contralateral, so hide that one.
                else
                {
                    ob.Visible = false;
                    if (DisableFreeformingWhenHidden)
                    {
                        ob.FreeformingAllowed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the template: a ListBox whose items are a DockPanel holding a right-docked Grid
        /// (background ellipse under a RecoloredPresenter that wraps the icon image) and the name
        /// TextBlock.
        /// </summary>
        private void ResetTemplate()
		{
			var listBoxFactory = new FrameworkElementFactory(typeof(ListBox));
			listBoxFactory.Name = "itemsListBox";
			
			var alternativeElementFactory = new FrameworkElementFactory(typeof(TextBlock));
			alternativeElementFactory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
			alternativeElementFactory.SetValue(DockPanel.DockProperty, Dock.Left);
			alternativeElementFactory.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            alternativeElementFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            alternativeElementFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 4, 2, 4));

			// The path-less binding hands the whole ToothPart to the converter; the other branch
			// binds a single property of the part.
			if(ShowToothNumbers)
			{
				var toothPartConverter = new ToothPartToDisplayNameConverter();
				var nameBinding = new Binding();
				nameBinding.Converter = toothPartConverter;

				alternativeElementFactory.SetBinding(TextBlock.TextProperty, nameBinding);
			}
			else
			{
				var nameBinding = new Binding("NameOverrideForDisplayOrName");

				alternativeElementFactory.SetBinding(TextBlock.TextProperty, nameBinding);
			}

			var grid1Factory = new FrameworkElementFactory(typeof(DockPanel));
			// These negative margins offset the TextBlock's positive margin.
			grid1Factory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, -4, -2, -4));

            var ellipseFactory = new FrameworkElementFactory(typeof(Ellipse));
			var recoloredPresenter = new FrameworkElementFactory(typeof(RecoloredPresenter));
			ellipseFactory.SetValue(Shape.FillProperty, IconIndicatorBackgroundBrush);
			ellipseFactory.SetValue(FrameworkElement.WidthProperty, 20.0);
			ellipseFactory.SetValue(FrameworkElement.HeightProperty, 20.0);
			recoloredPresenter.SetValue(RecoloredPresenter.FillProperty, IconIndicatorBrush);

			var grid2Factory = new FrameworkElementFactory(typeof(Grid));
			grid2Factory.SetValue(DockPanel.DockProperty, Dock.Right);
			grid2Factory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			var imageFactory = new FrameworkElementFactory(typeof(Image));
			imageFactory.SetValue(FrameworkElement.WidthProperty, 14.0);
			imageFactory.SetValue(FrameworkElement.HeightProperty, 14.0);
			imageFactory.SetValue(Image.SourceProperty, IconIndicator);

            // Only with this converter are the icon's visibility, tooltip and enabled state bound;
            // otherwise the icon grid keeps its default visibility.
            if (IconIndicatorMultiValueConverter is IntersectingWithMasterGuideToVisibilityConverter)
			{
                var multiBinding = new MultiBinding();
                multiBinding.Converter = IconIndicatorMultiValueConverter;
				// Collapsed is used when the multi-binding cannot produce a value.
				multiBinding.FallbackValue = Visibility.Collapsed;

                // Path-less binding passing the item's ToothPart itself to the converter; it and
                // the jaw binding are reused in the tooltip binding.
                var sgLayerInfoBinding = new Binding();
                multiBinding.Bindings.Add(sgLayerInfoBinding);
                
                var jawBinding = new Binding("Jaw") { Source = this };
                multiBinding.Bindings.Add(jawBinding);

                // A null IsAnyIconIndicatorVisible reaches the converter as Collapsed.
                var isAnyIconVisibleBinding = new Binding("IsAnyIconIndicatorVisible") { Source = this, TargetNullValue = Visibility.Collapsed };
                multiBinding.Bindings.Add(isAnyIconVisibleBinding);

				grid2Factory.SetBinding(VisibilityProperty, multiBinding);

                var tooltipMultiBinding = new MultiBinding();
                tooltipMultiBinding.Converter = new IntersectingWithMasterGuideToToolTipConverter();
                tooltipMultiBinding.Bindings.Add(sgLayerInfoBinding);
                tooltipMultiBinding.Bindings.Add(jawBinding);

                var isAnyIconVisibleBindingTooltip = new Binding("IsAnyIconIndicatorVisible") { Source = this, TargetNullValue = false };
                tooltipMultiBinding.Bindings.Add(isAnyIconVisibleBindingTooltip);
                // The image is enabled only when some icon is visible, and with ShowOnDisabled
                // false its tooltip appears only then.
                imageFactory.SetBinding(IsEnabledProperty, isAnyIconVisibleBindingTooltip);
				imageFactory.SetBinding(ToolTipProperty, tooltipMultiBinding);
				imageFactory.SetValue(ToolTipService.ShowOnDisabledProperty, false);
            }

			grid1Factory.SetValue(DockPanel.DockProperty, Dock.Right);
			grid1Factory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			// The ellipse is added before the presenter, so it is drawn behind the icon.
			grid2Factory.AppendChild(ellipseFactory);
			grid2Factory.AppendChild(recoloredPresenter);
			recoloredPresenter.AppendChild(imageFactory);

			grid1Factory.AppendChild(grid2Factory);
			grid1Factory.AppendChild(alternativeElementFactory);

			listBoxFactory.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate(typeof(ToothPart)) { VisualTree = grid1Factory });
			listBoxFactory.SetValue(ListBoxHelper.DisableUnselectLast, true);
			// False switches the ListBox to physical, pixel-based scrolling.
			listBoxFactory.SetValue(ScrollViewer.CanContentScrollProperty, false);

			var itemsSourceBinding = new Binding()
			{
				Source = this,
				Path = new PropertyPath(ItemsSourceProperty)
			};
			// Binding the inner ListBox to this control's ItemsSource and SelectedItem lets code
			// that sets those on the selector drive the visible list.
			listBoxFactory.SetBinding(ItemsControl.ItemsSourceProperty, itemsSourceBinding);

			var selectedItemBinding = new Binding()
			{
				Source = this,
				Path = new PropertyPath(SelectedItemProperty)
			};
			listBoxFactory.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);

			// Selection changes made in the inner ListBox come here; the handler marks the event
			// handled.
			listBoxFactory.AddHandler(SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectionChanged));

			Template = new ControlTemplate() { VisualTree = listBoxFactory };
		}
		
		/// <summary>
		/// Cleared while ToothPartTypesChanged runs, so its own write to ToothPartType does not
		/// start the cycle again.
		/// </summary>
		bool handleToothPartTypeChanges = true;

		private static void ToothPartTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(!(d is ToothPartTypeSelector thiz) || !thiz.handleToothPartTypeChanges)
				return;
	
			// Triggers ToothPartTypesChanged: setting X gives {X}, which has one entry, so
			// ToothPartType is set to X again and SetupItems runs once.
			thiz.ToothPartTypes = new ToothPartTypeCollection { thiz.ToothPartType };
		}

		private static void ToothPartTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(!(d is ToothPartTypeSelector thiz) || !thiz.handleToothPartTypeChanges)
				return;
	
			thiz.handleToothPartTypeChanges = false;
			// A null collection or one with two or more types clears ToothPartType back to
			// Unspecified.
			if(thiz.ToothPartTypes?.Count == 1)
				thiz.ToothPartType = thiz.ToothPartTypes.First();
			else
				thiz.ClearValue(ToothPartTypeProperty);
			
			thiz.SetupItems();
			// Re-enabled only after SetupItems returns.
			thiz.handleToothPartTypeChanges = true;
		}
		
		private static void DisableFreeformingWhenHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if(!(d is ToothPartTypeSelector thiz) || thiz._items == null)
				return;
	
			var allOtherItems = thiz._items;
			var toothPart = thiz.SelectedItem as ToothPart;
			// Every item except the selected one gets the inverse of the flag; with no selection
			// the list passed to Except holds only null, so all items are updated.
			allOtherItems.Except(new List<ToothPart> { toothPart }).ForEach(tp => tp.FreeformingAllowed = !thiz.DisableFreeformingWhenHidden);
		}
		
		private static void ShowToothNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ResetToothPartTypeSelectorTemplate(d);
        }

		private static void IconIndicatorRelatedPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            ResetToothPartTypeSelectorTemplate(d);
        }

        private static void ResetToothPartTypeSelectorTemplate(DependencyObject d)
        {
            if (d is ToothPartTypeSelector thiz)
                thiz.ResetTemplate();
        }

		/// <summary>
		/// The inner list loses its selection when the control is reloaded, so it is restored from
		/// the parts' current visibility.
		/// </summary>
		private void ToothPartTypeSelector_Loaded(object sender, RoutedEventArgs e)
		{
			// when this got reloaded the selection is gone as well, so we need to re-set it based on the visibility
            var toothPartTypeSelector = sender as ToothPartTypeSelector;
            if(toothPartTypeSelector == null) { return; }

			toothPartTypeSelector.SetSelectedItemFromCurrentVisibility();
			
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Stops the ListBox's SelectionChanged from bubbling further up the tree.
			e.Handled = true;
			
			if(_items == null)
				return;
	
			// Everything not newly added is hidden, including the parts in RemovedItems.
			var allOtherItems = _items.Except(e.AddedItems.OfType<ToothPart>());
			foreach(var ob in allOtherItems)
			{
				ob.Visible = false;
				if(DisableFreeformingWhenHidden)
					ob.FreeformingAllowed = false;
			}
			
			// New items have more opacity
			foreach(var tp in e.AddedItems)
			{
				if(tp is ToothPart part)
				{
					part.Visible = true;
			        if(DisableFreeformingWhenHidden)
						part.FreeformingAllowed = true;

                    // Newly selected parts are set fully opaque.
                    part.Opacity = 1;
                }
			}

			// zoom to objects if anything was selected
			if(e.AddedItems.Count > 0)
				m_processor?.GetScene()?.ZoomToObjects(e.AddedItems.OfType<ToothPart>());

            // A redraw is requested on every selection change, even when nothing was added.
            m_processor?.GetScene()?.EnforceDrawSoon();
        }

		#endregion
	}

}
