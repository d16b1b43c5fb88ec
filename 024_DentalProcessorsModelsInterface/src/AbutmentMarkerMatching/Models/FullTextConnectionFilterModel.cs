using DentalConfig.ComponentModel;
using System;
using System.Linq;

namespace DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
/// <summary>
/// ViewModel for full-text filtering connections in <see cref="ImplantSupplierModel"/>, and in extension <see cref="ImplantConnectionModel"/> and <see cref="ImplantConnectionPlatformSizeModel"/>, from a search string.
/// </summary>
public class FullTextConnectionFilterModel : NotifyPropertyChangedBase
{
	/// <summary>
	/// A CLR user-provided search string to filter connections in one or more <see cref="ImplantSupplierModel"/>'s <see cref="ImplantSupplierModel.Connections"/> property.<br/>
	/// When <see langword="null"/>, indicates that no full-text filter is applied.
	/// </summary>
	public string SearchString { get; set; }
	/// <summary>
	/// A supplier matches when any platform size of any of its connections matches. A supplier with
	/// no connections never matches, even with no search string.
	/// </summary>
	public Func<ImplantSupplierModel, bool> SupplierFilterPredicate =>
		supplier => supplier.Connections.Any(ConnectionFilterPredicate);
	public Func<ImplantConnectionModel, bool> ConnectionFilterPredicate =>
		connection => connection.PlatformSizes.Any(PlatformSizeFilterPredicate);
	public Func<ImplantConnectionPlatformSizeModel, bool> PlatformSizeFilterPredicate =>
		platformSize => MatchesSearchString(platformSize.SupplierDisplayName) ||
						MatchesSearchString(platformSize.ConnectionDisplayName) ||
						MatchesSearchString(platformSize.PlatformSizeDisplayName);

	/// <summary>
	/// A null SearchString matches everything. Otherwise it is a case-insensitive substring test,
	/// so "abc" matches "ABC 4.1".
	/// </summary>
	private bool MatchesSearchString(string stringToCompare)
		=> SearchString is null ||
		   stringToCompare.Contains(SearchString, System.StringComparison.InvariantCultureIgnoreCase);
}
