// Stand-in for the CAD host's DentalHelperLib.Printer: prints a visual with the print dialog.
using System.Windows;
using PrintDialog = System.Windows.Controls.PrintDialog;
using System.Windows.Media;

namespace DentalHelperLib
{
    public static class Printer
    {
        // The PDF printer of the machine; the stand-in has none that writes files.
        public static PdfPrinter DefaultPdfPrinter { get; } = new PdfPrinter();

        public static void Print(Visual visual)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(visual, null);
            }
        }
    }
}
