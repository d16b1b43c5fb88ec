/*
 * Drives a 3D-print part picker: a product list cascades to a selected product, then to its first
 * category, and that category's parts feed a Material-grouped, filtered collection view. When the
 * category changes, the old parts' PropertyChanged handlers are detached, the new parts are
 * deselected and subscribed, and some may be auto-selected. p_PropertyChanged keeps the selection
 * to one material and shade, spreads a picked shade to visible parts of the same material, and
 * refreshes CanPrint. The _ignorePropertyChangedRaised flag keeps the view model's own bulk edits
 * from re-entering that handler. Parts flagged HideByDefault stay filtered out until
 * ShowHiddenPartsCommand runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using DentalConfig;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using System.Windows.Data;
using DentalGUIHelper;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using ZendeNo.InterOp._FENDELOR.Model;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		string _projectId;
		IList<ProductViewModel> _products;
		ProductViewModel _product;

		bool _ignorePropertyChangedRaised;

		ProductCategoryViewModel _productCategory;

		ICollectionView _partsForPringingGrouped;

		// There can be hidden parts for printing, that might be shown in the UI 
		// or because they where previously selected before the user changed the product category
		// or the user pressed CTRL or TAB in one of th FENDELOR programs product catgegories to show hidden items
		bool _forceShowHiddenParts;

		/// <summary>
		/// Setting Products runs the whole product, category and parts cascade inside the
		/// constructor. A null or empty printer list leaves SelectedPrinterModel null.
		/// </summary>
		public MainViewModel(IList<ProductViewModel> products, string projectId,List<PrinterModelInfo> printerModels)
		{
			this.PrinterModelList = printerModels;
			if (printerModels != null)
			{
				if(printerModels.Count>0)
				{
					// A model marked IsDefault wins; otherwise the first entry is used.
					this.SelectedPrinterModel= printerModels.FirstOrDefault(p => p.IsDefault);
					if(this.SelectedPrinterModel == null)
					{
						this.SelectedPrinterModel = printerModels[0];
                    }
				}
			}
			Products = products;
			_projectId = projectId;
			SelectAllInGroupCommand = new RelayCommand<IEnumerable<object>>(ExecuteSelectAllInGroup);
			DeselectAllInGroupCommand = new RelayCommand<IEnumerable<object>>(ExecuteDeselectAllInGroup);
			ShowHiddenPartsCommand = new RelayCommand(ExecuteHiddenParts);
		}

		public string Title
		{
			get { return Config.ApplicationSettings.VendorProductName; }
		}

		public string ProjectId
		{
			get
			{
				// Each underscore is doubled, so "A_1" becomes "A__1".
				return _projectId.Replace("_", "__");
			}
		}

		public List<PrinterModelInfo> PrinterModelList { get; set; }
		public PrinterModelInfo SelectedPrinterModel { get; set; }

		public bool ShowPrinterModelSelection
		{
			get
			{
				// The selector also appears with a single model when the debug setting is on.
				return Config.ApplicationSettings.DebugPrinterModelSelection || (this.PrinterModelList != null && this.PrinterModelList.Count > 1);
			}
        }

		public IList<ProductViewModel> Products
		{
			get { return _products; }
			set
			{
				Set(() => Products, ref _products, value);
				if (value != null)
				{
                    ProductViewModel selProduct = null;
					// A single product is taken as is. With more than one, the product keyed
					// "Prepamod_fewer_materials" is preferred, falling back to the first. An empty
					// list yields null.
					switch(value.Count)
					{
						case 1:
							selProduct = value[0];
                            break;
						default:
                            selProduct = value.FirstOrDefault(p => p.Keyword == "Prepamod_fewer_materials");
							if(selProduct == null)
                                selProduct = value.FirstOrDefault();
							break;
					}
					Product = selProduct;
                }
				else
					Product = null;

                RaisePropertyChanged(() => Product);
            }
		}

		public ProductViewModel Product
		{
			get { return _product; }
			set
			{
				// ProductCategories is read from the new product, so the notification must be
				// raised before the first category is picked.
				Set(() => Product, ref _product, value);
				RaisePropertyChanged(() => ProductCategories);
				if (ProductCategories != null)
					ProductCategory = ProductCategories.FirstOrDefault();
				else
					ProductCategory = null;
			}
		}

		public IList<ProductCategoryViewModel> ProductCategories
		{
			get
			{
				if (Product != null)
					return Product.ProductCategories;
				else
					return null;
			}
		}

		public ProductCategoryViewModel ProductCategory
		{
			get { return _productCategory; }
			set
			{

				// Detach PropertyChanged Listener
				IEnumerable<PrintPartViewModel> currentPrintParts = PartsForPrinting;
				// The flag stays set while parts are deselected and auto-selected, so
				// p_PropertyChanged ignores these bulk changes.
				_ignorePropertyChangedRaised = true;
				try
				{

					// Handlers are removed from the old category's parts before the field changes,
					// so parts that are no longer shown stop driving selection.
					foreach (var p in currentPrintParts)
					{
						p.PropertyChanged -= p_PropertyChanged;
					}

					Set(() => ProductCategory, ref _productCategory, value);
                    // Unselect all parts when category changes
                    currentPrintParts = PartsForPrinting;
					if (currentPrintParts != null)
					{
						foreach (var p in currentPrintParts)
						{
							p.IsSelected = false;
							p.PropertyChanged += p_PropertyChanged;
						}
						if (Config.ApplicationSettings.AutoSelectPartsBasedOnFirstCompletePart)
						{
							// Try to selected the first complety defined part and all other parts that share the same material and shade
							var template = currentPrintParts.FirstOrDefault(p => p.Material != null && (!p.ShowShades || (p.ShowShades && p.Shade != null)) && IsPartVisibleInUI(p));
							if (template != null)
							{
								// Only visible parts with the template's material are selected.
								// When the template shows shades, their shade must also match.
								var partsWithSimilarMaterial = currentPrintParts.Where(p => Equals(p.Material,template.Material) && (!template.ShowShades | Equals(template.Shade,p.Shade)) && IsPartVisibleInUI(p)).ToList();
								partsWithSimilarMaterial.ForEach(p => { p.IsSelected = true; });
							}
						}
					}

					_ignorePropertyChangedRaised = false;
                    RaisePropertyChanged(() => PartsForPrinting);
					RaisePropertyChanged(() => AnyPartsAvailable);
					// Setup collection view that works with grouping();
					PartsForPringingGrouped = CollectionViewSource.GetDefaultView(PartsForPrinting);
					if (PartsForPringingGrouped != null)
                    {
						PartsForPringingGrouped.GroupDescriptions.Clear();
						PartsForPringingGrouped.GroupDescriptions.Add(new PropertyGroupDescription("Material"));
					}

					// Reset hidden parts items view
                    _forceShowHiddenParts = false;
					RaisePropertyChanged(() => AnyHiddenPart);
					PartsForPringingGrouped.Filter = ShowThisPart;
                    RaisePropertyChanged(() => PartsForPringingGrouped);
					RaisePropertyChanged(() => PartsForPrintingVisible);
					RaisePropertyChanged(() => CanPrint);
				}
				finally
				{
					_ignorePropertyChangedRaised = false;
				}

			}
		}

		public IEnumerable<PrintPartViewModel> PartsForPrinting
		{
			get
			{
                if (ProductCategory != null)
					return ProductCategory.Parts;
				else
					return new ObservableCollection<PrintPartViewModel>();
			}
		}

		public bool AnyHiddenPart
		{
			get
			{
                // This is false while hidden parts are forced visible, and false when there are no
                // parts.
                bool? rv =  !_forceShowHiddenParts ?  PartsForPrinting?.Any(p => p.HideByDefault) : null;
				return rv ?? false;
			}
		}


		/// <summary>
		/// This is the view's filter predicate. Objects that are not PrintPartViewModel are
		/// filtered out.
		/// </summary>
		private bool ShowThisPart(object o)
		{
			if(_forceShowHiddenParts)
                return true;

            PrintPartViewModel VM = o as PrintPartViewModel;
            if(VM == null)
                return false;
            
            return !VM.HideByDefault;

		}

        public bool AnyPartsAvailable
		{
			get
			{
				return PartsForPrinting.Any();
			}
		}

		public ICollectionView PartsForPringingGrouped
		{
			get { return _partsForPringingGrouped; }
			private set { _partsForPringingGrouped = value; }
		}

		public bool PartsForPrintingVisible
		{
			get
			{
				return PartsForPrinting != null;
			}
		}

		public IList<PrintPartViewModel> SelectedParts
		{
			get
			{
				var parts = PartsForPrinting;
				// Returns a new list on every read, so changing it does not alter any part's
				// selection.
				return parts?.Where(p => p.IsSelected).ToList() ?? new List<PrintPartViewModel>();
			}

		}

		/// <summary>
		/// This handler is attached only to the current category's parts, by the ProductCategory
		/// setter.
		/// </summary>
		void p_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_ignorePropertyChangedRaised)
				return;

			PrintPartViewModel part = sender as PrintPartViewModel;
			if (part == null)
				return;


			// IsSelected changed AND Material available --> Auto Select parts with the same material
			bool materialSelected = e.PropertyName == "IsSelected";
			// Shade Selected -->  Change alle shades of the same material
			bool shadeSelected = e.PropertyName == "Shade";
			// Hidden state changed
			bool hiddenStateChanged = e.PropertyName == "HideByDefault";

			MaterialViewModel mat = part.Material;
			MaterialShadeViewModel shade = part.Shade;

			// Selecting a part that has both a material and a shade first deselects mismatched
			// parts. Then it selects every other visible part with that same material and shade,
			// with the flag set so these selections do not cascade.
			if (materialSelected && part.IsSelected)
			{
				if (mat != null && shade != null)
				{
					try
					{
						_ignorePropertyChangedRaised = true;

 						UnselectNotMatching(part);

						var partsWithSimilarMaterial = PartsForPrinting.Where(p =>
							p != part &&
							Object.Equals(p.Material, mat) &&
							Object.Equals(p.Shade, shade)).ToList();

						
						foreach (var p in partsWithSimilarMaterial.Where(p => IsPartVisibleInUI(p)))
						{
							p.IsSelected = true;
						}

					}
					finally
					{
						_ignorePropertyChangedRaised = false;
					}
				}
			}
			if (shadeSelected && shade != null)
			{
				// Selecting parts belonging to the current product, 
				//	-that are no hidden or
				//  - hidden ones that user wants to see explicitly

				var partsWithSimilarMaterials = PartsForPrinting.Where(p => Object.Equals(p.Material, mat) && !Object.Equals(p.Shade, shade) && IsPartVisibleInUI(p)).ToList();
				partsWithSimilarMaterials.ForEach(p => { p.Shade = shade; });
			}

			if ((hiddenStateChanged || materialSelected || shadeSelected) && !_forceShowHiddenParts)
				RaisePropertyChanged(() => AnyHiddenPart);
			if (materialSelected || shadeSelected || hiddenStateChanged )
				RaisePropertyChanged(() => CanPrint);
		}

		private bool IsPartVisibleInUI(PrintPartViewModel p)
		{
			// True when the part is not HideByDefault, or when hidden parts have been forced
			// visible.
			return  
				((!p.HideByDefault) || (p.HideByDefault && _forceShowHiddenParts));
		}

		public bool CanPrint
		{
			get
			{
				// Printing needs at least one selected part, and every selected part must have
				// valid print info.
				return SelectedParts != null && SelectedParts.Count > 0 && !SelectedParts.Any(p => !p.IsPrintInfoValid);
			}
		}

		public ICommand SelectAllInGroupCommand { get; set; }

		/// <summary>
		/// Deselects every selected part whose material differs from the template's, or whose shade
		/// differs when the template shows shades. For example, with template A/2 and selections
		/// A/2, A/3 and B/2, two parts are deselected and reported in one message. No message is
		/// sent when nothing changes.
		/// </summary>
		void UnselectNotMatching(PrintPartViewModel template)
		{
			// A part is removed when its material or, if shades are shown, its shade differs.
			// Only parts sharing both stay selected.
			List<PrintPartViewModel> partsDeselectedBecauseOfMaterialChange = SelectedParts.Where(p => !Object.Equals(p.Material, template.Material) || (template.ShowShades && !Object.Equals(p.Shade, template.Shade))).ToList();
			int deselectedPartsCount = partsDeselectedBecauseOfMaterialChange.Count;
			partsDeselectedBecauseOfMaterialChange.ForEach(p => p.IsSelected = false);
			if (deselectedPartsCount > 0)
			{
				// Send message that some parts were deselected because part selection of a different Material/shade occured.
				Messenger.Default.Send<PartsDeselectedBecauseOfPartSelectionWithDifferentMaterialMessage>(new PartsDeselectedBecauseOfPartSelectionWithDifferentMaterialMessage(partsDeselectedBecauseOfMaterialChange));
			}
		}

		/// <summary>
		/// The parts argument is the group's items, and the first PrintPartViewModel in it serves
		/// as the template.
		/// </summary>
		void ExecuteSelectAllInGroup(IEnumerable<object> parts)
		{
			bool alreadySelected = false;
			try
			{
				_ignorePropertyChangedRaised = true;
				bool deselectUnmatchingParts = false;
				
				var visiblePartsInGroup = parts.OfType<PrintPartViewModel>().ToList();
				var template = visiblePartsInGroup.FirstOrDefault();
				
				if(visiblePartsInGroup.Count>0)
				{
					if (template != null)
					{
						foreach (var p in visiblePartsInGroup)
						{
							// An unselected part is selected only if its print info is valid and
							// its material matches the template's. When the template shows shades,
							// its shade must match too. Any other unselected part sets
							// alreadySelected.
							if (!p.IsSelected)
							{
								if  (p.IsPrintInfoValid &&
									Object.Equals(template.Material,p.Material) && 
									(!template.ShowShades || Object.Equals(template.Shade, p.Shade)))
								{
									p.IsSelected = true;
									deselectUnmatchingParts = true;
								}
								else
								{
									alreadySelected = true;
								}
							}
						}

						// Mismatched selections from other groups are cleared only when this group
						// added at least one part.
						if (deselectUnmatchingParts)
							UnselectNotMatching(template);
					}
				}
			}
			finally
			{
				_ignorePropertyChangedRaised = false;
			}
			// The notification is shown after the flag is reset, outside the try block.
			if (alreadySelected)
			{
				SolverenNotification.Show(SylaNex.Resources.Language.Translate("InfoTitle", "Info"),
					SylaNex.Resources.Language.Translate("TransferTo3DPrinter.SelectionsKept", "One or more parts already selected were kept, because they violate the, possible material/shade settings of the other parts selected."),
					MessageBoxImage.Exclamation);
			}

            RaisePropertyChanged(() => CanPrint);

        }

		public ICommand DeselectAllInGroupCommand { get; set; }

		/// <summary>
		/// The flag is not set here, so each deselection reaches p_PropertyChanged, which raises
		/// AnyHiddenPart and CanPrint for it.
		/// </summary>
		void ExecuteDeselectAllInGroup(IEnumerable<object> parts)
		{
			foreach (var prt in parts.OfType<PrintPartViewModel>())
			{
				prt.IsSelected = false;
			}
		}


		public ICommand ShowHiddenPartsCommand { get; set; }
		void ExecuteHiddenParts()
		{
			_forceShowHiddenParts = true;
			RaisePropertyChanged(() => AnyHiddenPart);
            // Refreshing re-runs ShowThisPart, which now lets every part through.
            var view = PartsForPringingGrouped;
			if (view != null)
				view.Refresh();
		}

	}
}
