using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZendeNo.InterOp._FENDELOR.Model;
using ZendeNo.InterOp._FENDELOR.ViewModel;

namespace ZendeNo.InterOp._FENDELOR
{
    /// <summary>
    /// Writes the print job that the printer software opens: the chosen parts' files with their
    /// material, shade and build style.
    /// </summary>
    public class PrintJobExporter : IExporter
    {
        private readonly IList<PrintPartViewModel> _parts;

        public PrintJobExporter(IList<PrintPartViewModel> parts)
        {
            _parts = parts;
        }

        public PrinterModelInfo PrinterModel2Use { get; set; }

        public bool IsPrinterModelRequired => false;

        public bool IsEscapeOnCmdLineRequired => true;

        // Each part brings its file, and the job takes material and shade from the part rows.
        public bool IsPartInfoMissing(PartSource source) => false;

        /// <summary>
        /// Saves projectDir\&lt;projectId&gt;.printjob.xml and returns its path.
        /// </summary>
        public OpResult<string> Generate(string projectDir, string projectId)
        {
            try
            {
                var job = new XElement("PrintJob",
                    new XAttribute("Project", projectId),
                    new XAttribute("Format", Config.ApplicationSettings.OutputFormat),
                    new XAttribute("PrinterModel", PrinterModel2Use?.Id ?? ""),
                    _parts.Select(p => new XElement("Part",
                        new XAttribute("File", p.FileName),
                        new XAttribute("Material", p.Material.Name),
                        new XAttribute("Shade", p.Shade?.Name ?? ""),
                        new XAttribute("BuildStyle", p.BuildStyle ?? ""))));
                var path = Path.Combine(projectDir, projectId + ".printjob.xml");
                job.Save(path);
                return OpResult.FromSuccess(path);
            }
            catch (Exception e)
            {
                return OpResult.FromError<string>(e);
            }
        }
    }
}
