/*
 * Displays a paginated document in a viewer and prints it on request through the standard print
 * dialog. The constructor keeps the document so that the print handler can reuse its paginator.
 */
using System.Windows;
using System.Windows.Documents;

namespace ObvoTix.Pages.Reports
{
    /// <summary>
    /// Print Preview Window for FixedDocument
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        private readonly IDocumentPaginatorSource _document;

        public PrintPreviewWindow(IDocumentPaginatorSource document)
        {
            InitializeComponent();

            _document = document;
            Viewer.Document = document;
        }

        /// <summary>
        /// Print button click event
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new System.Windows.Controls.PrintDialog();

            // ShowDialog returns a nullable bool, so printing happens only when the user confirms
            // the dialog; cancelling it prints nothing.
            if (printDialog.ShowDialog() == true)
            {
                // The print queue always shows this fixed job title, whatever document was passed
                // in.
                printDialog.PrintDocument(
                    _document.DocumentPaginator,
                    "Student Report"
                );
            }
        }

        /// <summary>
        /// Close button click event
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
