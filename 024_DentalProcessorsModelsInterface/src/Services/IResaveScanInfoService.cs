/*
 * Declares resaving the scan info file of one tooth part, reporting the outcome as a bool.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IResaveScanInfoService
{
    bool ReSaveScanInfoFile(ToothPart tp);
}
