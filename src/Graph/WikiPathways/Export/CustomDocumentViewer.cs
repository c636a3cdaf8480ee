/*
 * Overrides the viewer's print command so printing starts from the local default print queue in
 * landscape and shows the print dialog. If the user confirms, it writes the displayed fixed
 * document asynchronously to the chosen queue, using the dialog's ticket.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Printing;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    class CustomDocumentViewer : DocumentViewer
    {
        protected override void OnPrintCommand()
        {


            PrintDialog printDialog = new PrintDialog();
            printDialog.PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
            printDialog.PrintTicket = printDialog.PrintQueue.DefaultPrintTicket;

            // The cast requires the viewer to hold a FixedDocument; any other document type throws
            // InvalidCastException before the dialog opens.
            FixedDocument document = (FixedDocument)Document;
  

            // Landscape is set before ShowDialog so the dialog opens with it preselected; the user
            // may still change it.
            printDialog.PrintTicket.PageOrientation = PageOrientation.Landscape;

            var print = printDialog.ShowDialog();
            if (print != true)
            {
                return;
            }

            // Update printticket and reassign to document
            document.PrintTicket = printDialog.PrintTicket;

            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(printDialog.PrintQueue);
            writer.WriteAsync(document, printDialog.PrintTicket);
        }
    }
}
