/*
 * Callback taking a CNC view and a file name, returning a bool result.
 */
namespace DentalProcessorControls.NestingControls
{
    public delegate bool CNCViewControlDeleteCNCFileDelegate(CNCViewControl cncView, string cncFileName);
}
