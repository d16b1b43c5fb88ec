/*
 * Declares a source of import mappings, returned wrapped in an operation result.
 */
using DentalConfig;
using SylaNex.Base.WorkParameters.Model;

namespace SylaNex.DSCore.FormatConversion
{
	public interface IFormatConversionMappingProvider
	{
		OpResult<ImportMappings> GetMapping();
	}
}
