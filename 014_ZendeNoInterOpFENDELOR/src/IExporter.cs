/*
 * Contract for exporters: generate output for a project directory and id, and report printer-model
 * needs, missing part info per source, and command-line escaping.
 */
using DentalConfig;
using ZendeNo.InterOp._FENDELOR.Model;
using ZendeNo.InterOp._FENDELOR.ViewModel;

namespace ZendeNo.InterOp._FENDELOR
{
    public interface IExporter
    {
        PrinterModelInfo PrinterModel2Use { get; set; }

        bool IsPrinterModelRequired
        {
            get;
        }

        OpResult<string> Generate(string projectDir, string projectId);

        bool IsPartInfoMissing(PartSource source);

        bool IsEscapeOnCmdLineRequired
        {
            get;
        }
    }
}
