/*
 * Lists partial denture set types, flexible or metal, with Unknown as default.
 */
namespace SylaNex.DSCore.Model.Api
{
	public enum PartialDentureSetType
	{
		Unknown,
		FLEXIBLE_DENTURE,
		METAL_DENTURE
	}
}
