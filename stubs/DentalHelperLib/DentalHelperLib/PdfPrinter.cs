// Stand-in for the CAD host's DentalHelperLib.PdfPrinter: prints a document into a PDF file. No PDF printer is installed
// here, so no file is written (the caller reports the missing file).
namespace DentalHelperLib
{
    public class PdfPrinter
    {
        public void PrintDocument(System.Windows.Documents.DocumentPaginator paginator, string fileName, bool waitForCompletion)
        {
        }
    }
}
