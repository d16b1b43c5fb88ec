/*
 * Groups print parts under a keyword whose description is looked up in the translation table.
 * Parts are added one at a time and exposed as an observable collection.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using DentalConfig;

namespace ZendeNo.InterOp._FENDELOR.ViewModel
{
	public class ProductCategoryViewModel : ViewModelBase
	{
		ObservableCollection<PrintPartViewModel> _parts = new ObservableCollection<PrintPartViewModel>();

		public ProductCategoryViewModel(string keyword)
		{
			this.Keyword = keyword;
			// The lookup key is the keyword plus ".CategoryDescription".
			Description = Config.Translation[keyword + ".CategoryDescription"];
		}

		public string Keyword { get; set; }
		public string Description { get; set; }

		public ObservableCollection<PrintPartViewModel> Parts { get { return _parts; } }

		public void AddPartForPrinting(PrintPartViewModel part)
		{
			_parts.Add(part);
		}
	}
}
