/*
 * Describes a product by keyword, with a 400-suffixed icon, a translated description and an
 * observable list of categories, which MainViewModel uses to build its category list.
 */
using System.Collections.ObjectModel;
using DentalConfig;
using GalaSoft.MvvmLight;
using System.Windows.Media.Imaging;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
	public class ProductViewModel : ViewModelBase
	{
		ObservableCollection<ProductCategoryViewModel> _productCategories = new ObservableCollection<ProductCategoryViewModel>();

		public ProductViewModel(string key)
		{
			Keyword = key;
			// The icon key is the keyword with "400" appended, so "X" becomes "X400".
			Image = Config.Icon[key + "400"];
		}

		public string Keyword { get; private set; }
		public string Description 
		{ 
			get 
			{
                string desc = Keyword;
				// desc starts as Keyword, so the keyword itself is returned unless TryTranslate
				// replaces it with the ".FullDescription" text.
				Config.Translation.TryTranslate(desc + ".FullDescription", ref desc);
				return desc;
			} 
		}



		public BitmapSource Image { get; private set; }


		public ObservableCollection<ProductCategoryViewModel> ProductCategories { get { return _productCategories; } }

		public void AddCategory(ProductCategoryViewModel cat)
		{
			_productCategories.Add(cat);
		}
	}
}
